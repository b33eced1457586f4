/*
 * Tests DateFinder from loaded text to result. They cover Execute picking one date and filling
 * TopHits, and TopHits being replaced when new text is loaded. They also cover the fallback to the
 * current time, RemovalExpressions, ParseText word positions, and a regex-only FindDate search.
 * Each date is built in one year, and its phrase carries the matching weekday, so the weekday in
 * the text never contradicts the day number.
 */
using DateExtractor.Processing.Words;
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace DateExtractor.Tests
{
    public class DateFinderTests
    {
        /// <summary>
        /// Next calendar year, used both for the test dates and as the year handed to the
        /// DateFinder constructor.
        /// </summary>
        static readonly int year = DateTime.Today.Year + 1;

        // "Thursday April 9" for the given date, its day of week taken from the date itself
        internal static string Phrase(DateTime date)
        {
            // The invariant culture keeps the weekday and month names in English on any machine,
            // e.g. 9 April of a year where it falls on a Thursday gives "Thursday April 9".
            return date.ToString("dddd MMMM d", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ExecuteFindsTheDateAndTimeAmongOtherWords()
        {
            var date = new DateTime(year, 4, 9);
            var finder = new DateFinder(year);
            finder.LoadText("Lunch is on " + Phrase(date) + " at 12:30 pm, see you.");

            Assert.Equal(date.AddHours(12).AddMinutes(30), finder.Execute());
        }

        [Fact]
        public void TopHitsListsBothDatesOfATwoDateText()
        {
            var first = new DateTime(year, 3, 6, 10, 0, 0);
            var second = new DateTime(year, 10, 20, 15, 15, 0);
            var finder = new DateFinder(year);
            finder.LoadText("The report is due " + Phrase(first) + " at 10:00 am and we talk it over with the whole team on " + Phrase(second) + " at 3:15 pm.");

            var found = finder.Execute();

            // In xUnit's argument order, this only requires the result to be one of the two dates,
            // not a particular one.
            Assert.Contains(found, new[] { first, second });
            Assert.Contains(first, finder.TopHits);
            Assert.Contains(second, finder.TopHits);

            // The same finder is reused, so these checks show that loading new text replaces the
            // earlier TopHits rather than adding to them.
            var third = new DateTime(year, 4, 9, 12, 30, 0);
            finder.LoadText("Lunch is on " + Phrase(third) + " at 12:30 pm.");
            Assert.Equal(third, finder.Execute());
            Assert.Equal(new[] { third }, finder.TopHits);
        }

        [Fact]
        public void ExecuteAnswersNowWhenTheTextHoldsNoPossibleDate()
        {
            var finder = new DateFinder(year);
            // April has 30 days, so the only date-like phrase cannot become a real date.
            finder.LoadText("The form asks for April 31 and nothing else.");

            // Reading the clock before and after the call brackets the fallback value Execute
            // returns.
            var before = DateTime.Now;
            var found = finder.Execute();

            Assert.InRange(found, before, DateTime.Now);
            Assert.Empty(finder.TopHits);
        }

        [Fact]
        public void RemovalExpressionsKeepHeaderAndBannerDatesOut()
        {
            var header = new DateTime(year, 1, 5, 8, 0, 0);
            var banner = new DateTime(year, 2, 10, 12, 0, 0);
            var body = new DateTime(year, 6, 18, 14, 45, 0);
            var finder = new DateFinder(year);
            finder.RemovalExpressions.Add(DateFinder.EmailHeaderRegex);
            finder.RemovalExpressions.Add(DateFinder.BannerRegex);
            // The header lines and the dash-fenced banner each carry a date, and only the body
            // date may remain once both removal expressions are applied.
            finder.LoadText("From: Ann\nSent: " + Phrase(header) + " 8:00 am\nTo: Bob\n" +
                "-----" + Environment.NewLine + "Office closed " + Phrase(banner) + Environment.NewLine + "-----" + Environment.NewLine +
                "Can we meet " + Phrase(body) + " at 2:45 pm?\n");

            Assert.Equal(body, finder.Execute());
            Assert.Equal(new[] { body }, finder.TopHits);
        }

        [Fact]
        public void ParseTextClassifiesTheLoadedWords()
        {
            var finder = new DateFinder(year);
            finder.LoadText("Meet me Friday March 6th at 10:30");
            finder.ParseText();

            var dateWords = finder.ParsedWords.Where(w => w.DateWordType != DateWordType.None).Select(w => (w.DateWordType, w.Position));
            // Positions are zero-based word indexes: Meet 0, me 1, Friday 2, March 3, 6th 4, at 5,
            // 10:30 6, with "at" and the other plain words filtered out as None.
            Assert.Equal(new[] { (DateWordType.DayOfWeek, 2), (DateWordType.Month, 3), (DateWordType.Day, 4), (DateWordType.Time, 6) }, dateWords);
        }

        [Fact]
        public void RegexSearchPrefersTheFullerPhrase()
        {
            var date = new DateTime(year, 11, 23, 9, 30, 0);
            var finder = new DateFinder(DateTime.Today.Year);
            // The <BR> is turned into a space by SearchRegex, so "3/14" and the later phrase
            // become two separate matches, hence two candidates.
            finder.LoadText("Moved from 3/14<BR>to " + Phrase(date) + ", " + date.Year + " at 9:30 am.");

            var result = finder.FindDate(new SearchConfiguration() { SearchMethod = SearchMethod.Regex });
            // Scores are calculated before PrimeCandidate is read. The full phrase, with its
            // weekday, year and time, outranks the bare 3/14.
            result.CalculateScore();

            Assert.Equal(2, result.AllCandidates.Length);
            Assert.Equal(date, result.PrimeCandidate.ConvertedDate);
        }
    }
}
