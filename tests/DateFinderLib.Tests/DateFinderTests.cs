using DateExtractor.Processing.Words;
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace DateExtractor.Tests
{
    public class DateFinderTests
    {
        static readonly int year = DateTime.Today.Year + 1;

        [Fact]
        public void ParseTextClassifiesTheLoadedWords()
        {
            var finder = new DateFinder(year);
            finder.LoadText("Meet me Friday March 6th at 10:30");
            finder.ParseText();

            var dateWords = finder.ParsedWords.Where(w => w.DateWordType != DateWordType.None).Select(w => (w.DateWordType, w.Position));
            Assert.Equal(new[] { (DateWordType.DayOfWeek, 2), (DateWordType.Month, 3), (DateWordType.Day, 4), (DateWordType.Time, 6) }, dateWords);
        }
    }
}
