/*
 * Tests the word-level rules. Word.Parse classifies single tokens, taking the preceding word into
 * account, and splits slash dates and "tomorrow" into several words. SearchResult turns a word
 * list into a DateTime, resolving am/pm and an ambiguous day by its weekday. Candidates are scored
 * by confidence. KMeansClusterAlgorithm checks its arguments and call order. The Classify and
 * ConvertedDate helpers build these inputs directly, without running a full DateFinder search.
 */
using DateExtractor.Clustering;
using DateExtractor.Processing.Words;
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace DateExtractor.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Parses the optional preceding word at position 0 and passes it as context when parsing
        /// the text at position 1, returning the first word produced.
        /// </summary>
        static Word Classify(string text, string preceding = null)
        {
            var precedingWord = preceding == null ? null : Word.Parse(null, preceding, 0)[0];
            return Word.Parse(precedingWord, text, 1)[0];
        }

        [Fact]
        public void WordClassifiesNamesNumbersAndTimes()
        {
            int year = DateTime.Today.Year;
            Func<string, string, (DateWordType, DateWordConfidence, int?)> kind = (text, preceding) =>
            {
                var word = Classify(text, preceding);
                return (word.DateWordType, word.MatchConfidence, word.NumericValue);
            };

            Assert.Equal((DateWordType.Month, DateWordConfidence.Definite, (int?)12), kind("DEC", null));
            Assert.Equal((DateWordType.DayOfWeek, DateWordConfidence.Definite, (int?)4), kind("thursday", null));
            Assert.Equal((DateWordType.Day, DateWordConfidence.Maybe, (int?)9), kind("9", null));
            // The same "9" after "in" becomes None, so a preceding word can overrule a bare
            // number.
            Assert.Equal((DateWordType.None, DateWordConfidence.None, (int?)null), kind("9", "in"));
            // An ordinal suffix raises a day number to Definite, while 32nd is rejected as out of
            // the day range.
            Assert.Equal((DateWordType.Day, DateWordConfidence.Definite, (int?)23), kind("23rd", null));
            Assert.Equal(DateWordType.None, kind("32nd", null).Item1);
            // A bare year is accepted one year back and ten years ahead after "in", and rejected
            // two years back or eleven ahead.
            Assert.Equal((DateWordType.Year, DateWordConfidence.Maybe, (int?)(year - 1)), kind((year - 1).ToString(), null));
            Assert.Equal(DateWordType.Year, kind((year + 10).ToString(), "in").Item1);
            Assert.Equal(DateWordType.None, kind((year - 2).ToString(), null).Item1);
            Assert.Equal(DateWordType.None, kind((year + 11).ToString(), null).Item1);
            Assert.Equal(DateWordType.Time, kind("10:30", null).Item1);
            Assert.Equal(DateWordType.TimeAmPm, kind("PM", null).Item1);
        }

        [Fact]
        public void WordSplitsSlashDatesAndTomorrow()
        {
            // One slash token becomes three words, month, day and year in that order, all sharing
            // the token's position 3.
            var slashDate = Word.Parse(null, "4/9/" + DateTime.Today.Year, 3);
            Assert.Equal(new[] { (DateWordType.Month, 4, 3), (DateWordType.Day, 9, 3), (DateWordType.Year, DateTime.Today.Year, 3) },
                slashDate.Select(w => (w.DateWordType, w.NumericValue.Value, w.Position)));
            int twoDigitYear = DateTime.Today.Year % 100;
            // A two-digit year is expanded the same way the invariant calendar's ToFourDigitYear
            // does it.
            Assert.Equal(CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(twoDigitYear), Word.Parse(null, "4/9/" + twoDigitYear.ToString("00"), 3)[2].NumericValue);

            var morrow = DateTime.Today.AddDays(1);
            // "Tomorrow" expands into day, month and year words for tomorrow's date, each marked
            // as a pseudo word.
            var tomorrow = Word.Parse(null, "Tomorrow", 0);
            Assert.Equal(new[] { (DateWordType.Day, morrow.Day), (DateWordType.Month, morrow.Month), (DateWordType.Year, morrow.Year) },
                tomorrow.Select(w => (w.DateWordType, w.NumericValue.Value)));
            Assert.All(tomorrow, w => Assert.True(w.PseudoWord));

            // After "from", "tomorrow" yields a single None word instead of a date.
            Assert.Equal(new[] { DateWordType.None }, Word.Parse(Classify("from"), "tomorrow", 1).Select(w => w.DateWordType));
        }

        /// <summary>
        /// Puts every classified word of the parsed text into one candidate, whose date is
        /// converted using the year given to SearchResult.
        /// </summary>
        static DateTime ConvertedDate(string text, int year)
        {
            var finder = new DateFinder(year);
            finder.LoadText(text);
            finder.ParseText();

            var result = new SearchResult(new SearchConfiguration(), year);
            result.AddCandidate(finder.ParsedWords.Where(w => w.DateWordType != DateWordType.None).ToList());
            return result.AllCandidates[0].ConvertedDate;
        }

        /// <summary>
        /// Each row traces one case: 12:05 am gives hour 0, a bare 9:15 reads as 21:15, and no time
        /// at all gives noon.
        /// </summary>
        [Theory]
        [InlineData("9:15 am", 9, 15)]
        [InlineData("12:05 am", 0, 5)]
        [InlineData("9:15 pm", 21, 15)]
        [InlineData("9:15", 21, 15)]
        [InlineData("", 12, 0)]
        public void SearchResultReadsTheTimeWithAmPm(string time, int hour, int minute)
        {
            int year = DateTime.Today.Year;
            Assert.Equal(new DateTime(year, 4, 9, hour, minute, 0), ConvertedDate("April 9 " + time, year));
        }

        [Fact]
        public void SearchResultPicksTheDayThatFitsTheDayOfWeek()
        {
            int year = DateTime.Today.Year;
            var tenth = new DateTime(year, 4, 10, 12, 0, 0);

            // "April 9 10" offers two day numbers; naming the weekday of the 10th selects it,
            // while without a weekday the 9th is kept.
            Assert.Equal(tenth, ConvertedDate(tenth.DayOfWeek + " April 9 10", year));
            Assert.Equal(tenth.AddDays(-1), ConvertedDate("April 9 10", year));
        }

        [Fact]
        public void CandidateScoreWeighsAMaybeWordByTheMaybeWordsOfItsType()
        {
            // "April" is a Definite month and "9" a Maybe day, each parsed on its own at positions
            // 0 and 1.
            var words = Word.Parse(null, "April", 0).Concat(Word.Parse(null, "9", 1)).ToList();
            var result = new SearchResult(new SearchConfiguration(), DateTime.Today.Year);
            result.AddCandidate(words);

            // month 1 + day 1/2, and the breadth 1.5 once for each word
            Assert.Equal(4.5, result.AllCandidates[0].Score);
        }

        [Fact]
        public void KMeansRefusesMissingInputAndLateObservations()
        {
            // Both a missing calculator and a missing observation are refused with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new KMeansClusterAlgorithm<Word>(null));

            var algorithm = new KMeansClusterAlgorithm<Word>(new WordsClusteringCalculator(DateWordType.Month));
            Assert.Throws<ArgumentNullException>(() => algorithm.AddObservation(null));

            // A lone day word clustered by a Month calculator yields no clusters.
            algorithm.AddObservation(Classify("9"));
            algorithm.Execute();
            Assert.Empty(algorithm.Clusters);
            // Once Execute has run, adding another observation throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => algorithm.AddObservation(Classify("April")));
        }
    }
}
