/*
 * Finds date phrases in the loaded text with one regular expression and turns each match into a
 * candidate made of already parsed words. A match is a character span, so its start and end are
 * converted to word positions by counting word-split matches. That count only lines up if it runs
 * on the same text the parsed words came from, and if parsedWords already holds those words.
 */
using DateExtractor.Processing.Words;
using System.Linq;
using System.Text.RegularExpressions;

namespace DateExtractor
{
    public partial class DateFinder
    {
        // [day of week] month day[st|nd|rd|th] [year], or month/day[/year]; either one followed by an optional h:mm [am|pm]
        private static Regex datePhraseRegex = new Regex(
            @"\b(((sunday|monday|tuesday|wednesday|thursday|friday|saturday|sun|mon|tue|wed|thurs|fri|sat)[,.]?\s+)?" +
            @"(january|february|march|april|may|june|july|august|september|october|november|december|jan|feb|mar|apr|aug|sept|sep|oct|nov|dec)\.?\s+" +
            @"([1-9]|[12][0-9]|3[01])(st|nd|rd|th)?(,?\s+\d{4})?" +
            @"|(0?[1-9]|1[012])[-\/.](0?[1-9]|[12][0-9]|3[01])([-\/.]\d{2,4})?)\b" +
            @"(,?\s+(at\s+)?\d{1,2}:\d{2}(\s*(am|pm)\b)?)?",
            RegexOptions.IgnoreCase);

        private void SearchRegex(SearchResult result)
        {
            // match against the text as ParseText splits it, so that positions line up
            string cleanedUp = Regex.Replace(text, @"\<BR\/?\>", " ", RegexOptions.IgnoreCase);

            // Every match adds its own candidate, so a text with two date phrases gives two
            // candidates.
            foreach (Match match in datePhraseRegex.Matches(cleanedUp))
            {
                // The index of the match's first word is the number of word splits in the text
                // ahead of it.
                int first = wordSplitRegex.Matches(cleanedUp.Substring(0, match.Index)).Count;
                // The end index adds the splits inside the match, and both bounds are used
                // inclusively below.
                int last = first + wordSplitRegex.Matches(match.Value).Count;

                // Words in the range that were classified as None are left out, so the candidate
                // holds only date parts.
                var wordsInMatch = parsedWords.Where((w) => { return w.DateWordType != DateWordType.None && w.Position >= first && w.Position <= last; }).ToList();
                result.AddCandidate(wordsInMatch);
            }
        }
    }
}
