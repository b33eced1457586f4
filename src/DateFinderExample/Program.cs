using System;

namespace DateExtractor.Example
{
    // Reads a text from standard input and prints the date it speaks of, then the alternatives, one a line.
    class Program
    {
        static void Main(string[] args)
        {
            var finder = new DateFinder(DateTime.Today.Year);
            finder.RemovalExpressions.Add(DateFinder.EmailHeaderRegex);
            finder.RemovalExpressions.Add(DateFinder.BannerRegex);
            finder.LoadText(Console.In.ReadToEnd());

            // Execute answers the current time when it finds no date, and TopHits, read after it,
            // is then empty.
            Console.WriteLine(finder.Execute());
            foreach (var hit in finder.TopHits)
            {
                Console.WriteLine(hit);
            }
        }
    }
}
