/*
 * Classifies a single text token as a date part and gives it a numeric value. Parse checks the
 * token in a fixed order: month names, day-of-week names, plain integers read as a day or year,
 * ordinals such as 3rd, clock times and am/pm, month/day dates with an optional year, and the word
 * tomorrow. The first match sets the type and a Definite or Maybe confidence. It can return extra
 * words that share the token's text and position, so one token may yield a month, day and year.
 * WordsClusteringCalculator feeds these words to the k-means algorithm, using position as the only
 * coordinate.
 */
using DateExtractor.Clustering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DateExtractor.Processing.Words
{

    public class Word : ICloneable
    {
        private string text = "";
        private int? numericValue = null;
        private int position;
        private bool pseudoWord;
        private DateWordType wordType;
        private DateWordConfidence matchConfidence;
        static string[] daysOfWeek = null;
        /// <summary>
        /// Lowercase day-of-week spellings with Sunday as 0; single letters such as m, t and s
        /// count, so a lone token M is read as Monday.
        /// </summary>
        private static Dictionary<string, int> dowMap = new Dictionary<string, int>() 
            { 
                { "sunday", 0 }, { "sun", 0 }, { "su", 0 }, 
                { "monday", 1 }, { "mon", 1 }, { "m", 1 }, 
                { "tuesday", 2 }, { "tue", 2 }, { "t", 2 }, 
                { "wednesday", 3 }, { "wed", 3 }, { "w", 3 }, 
                { "thursday", 4 }, { "thurs", 4 }, { "th", 4 }, 
                { "friday", 5 }, { "fri", 5 }, { "f", 5 }, 
                { "saturday", 6 },  { "sat", 6 }, { "s", 6 },
            };

        /// <summary>
        /// Lowercase month names and abbreviations mapped to 1 through 12.
        /// </summary>
        private static Dictionary<string, int> monthMap = new Dictionary<string, int>()
        {
            {"january", 1}, {"jan", 1}, {"february", 2},{ "feb", 2 },{ "march", 3 },  { "mar", 3 },
            {"april", 4},{ "apr", 4 },{ "may", 5}, { "june", 6},{ "july", 7},
            {"august", 8 },{ "aug", 8 }, {"september", 9}, { "sep", 9 }, { "sept", 9 },
            { "october", 10 }, { "oct", 10 }, {"november", 11},{ "nov", 11 }, {"december", 12},{ "dec", 12 }
        };
        static string[] months = null;
        /// <summary>
        /// Not anchored, so it finds hour:minute anywhere in a token, as in 10:30pm.
        /// </summary>
        public static Regex timeRegex = new Regex(@"(?<hour>\d{1,2}):(?<minute>\d{2})");
        /// <summary>
        /// Month first, then day, with -, / or . between them and an optional 2-to-4-digit year.
        /// Only the end is anchored, so a match may start partway in: 12/25/24 gives month 12, day
        /// 25 and year 24, while 25/12 matches from the 5 as month 5, day 12.
        /// </summary>
        public static Regex simpleDateRegex = new Regex(@"(?<month>0?[1-9]|1[012])[-\/.](?<day>0?[1-9]|[12][0-9]|3[01])([-\/.](?<year>\d{2,4}))?$");

        private static string[] amPm = new string[] { "am", "pm" };
        /// <summary>
        /// Anchored at the start only: one or two digits followed by th, rd, st or nd, so 21st
        /// gives 21. The suffix isn't checked against the number, and 40th or higher doesn't match.
        /// </summary>
        private static Regex numericRegex = new Regex("^([1-9]|[1-3][0-9])(th|rd|st|nd)");


        public int? NumericValue
        {
            get { return numericValue; }
        }

        public DateWordConfidence MatchConfidence
        {
            get { return matchConfidence; }
        }

        public bool PseudoWord
        {
            get { return pseudoWord; }
        }

        public DateWordType DateWordType
        {
            get { return wordType; }
        }

        public int Position
        {
            get { return position; }
        }

        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Field initializers run before this body, so both maps exist here; the key arrays built
        /// from them drive the case-insensitive name checks in InterrogateText.
        /// </summary>
        static Word()
        {
            List<string> wordList = new List<string>();
            foreach (var mon in monthMap.Keys)
            {
                wordList.Add(mon);
            }

            months = wordList.ToArray();

            wordList.Clear();
            foreach (var dow in dowMap.Keys)
            {
                wordList.Add(dow);
            }

            daysOfWeek = wordList.ToArray();
        }

        /// <summary>
        /// Leaves the type as None and Position at 0; only text, value and confidence are set.
        /// </summary>
        public Word(string text, int value, DateWordConfidence confidence)
        {
            this.text = text;
            numericValue = value;
            matchConfidence = confidence;
        }


        /// <summary>
        /// Copies every instance field, including Position, which is how extra day, month and year
        /// words get their source token's position.
        /// </summary>
        public Word(Word toCopy)
        {
            matchConfidence = toCopy.matchConfidence;
            numericValue = toCopy.numericValue;
            position = toCopy.position;
            wordType = toCopy.wordType;
            text = toCopy.text;
            pseudoWord = toCopy.pseudoWord;
        }

        private Word(DateWordConfidence confidence, DateWordType wordType, int? numericValue)
        {
            this.matchConfidence = confidence;
            this.wordType = wordType;
            this.numericValue = numericValue;
        }

        /// <summary>
        /// Every parsed token starts from this constructor as an untyped word at its position.
        /// </summary>
        Word(string text, int position)
        {
            this.text = text;
            this.position = position;
        }
        /// <summary>
        /// The first element is always the word for the text itself, typed None when nothing
        /// matched; any extra words for a split date or for tomorrow follow it.
        /// </summary>
        public static Word[] Parse(Word precedingWord, string text, int position)
        {
            return InterrogateText(precedingWord, text, position).ToArray();
        }

        private static List<Word> InterrogateText(Word precedingWord, string text, int position)
        {
            List<Word> returnResults = new List<Word>();
            Word autoMatch = new Word(text, position);
            returnResults.Add(autoMatch);

            // Name checks are case-insensitive, so March, MAR and mar all give Month 3 with
            // Definite confidence.
            if (months.Contains(text, StringComparer.OrdinalIgnoreCase))
            {
                autoMatch.matchConfidence = DateWordConfidence.Definite;
                autoMatch.wordType = DateWordType.Month;
                autoMatch.numericValue = GetNumericMonthValue(text);
            }

            else if (daysOfWeek.Contains(text, StringComparer.OrdinalIgnoreCase))
            {
                autoMatch.matchConfidence = DateWordConfidence.Definite;
                autoMatch.wordType = DateWordType.DayOfWeek;
                autoMatch.numericValue = GetNumericDoWValue(text);
            }

            else
            {
                int numericParsed = 0;
                // Plain integers get only Maybe confidence, unlike names and ordinals.
                if (int.TryParse(text, out numericParsed))
                {
                    // 1 to 31 is a day unless the previous token is "in", so "in 15" leaves 15
                    // untyped; numbers in this range never become years.
                    if (numericParsed >= 1 && numericParsed <= 31)
                    {
                        // but it could also be a year!
                        if (precedingWord == null || string.Compare(precedingWord.Text, "in", StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            autoMatch.numericValue = numericParsed;
                            autoMatch.matchConfidence = DateWordConfidence.Maybe;
                            autoMatch.wordType = DateWordType.Day;
                        }
                    }

                    else if (numericParsed >= DateTime.Today.Year - 1)
                    {
                        // Uses the machine clock, not DateFinder's currentYear: with today's year
                        // Y, values from Y - 1 to Y + 10 become years, and other values such as 0
                        // or 32 stay untyped.
                        if (numericParsed <= DateTime.Today.Year + 10)
                        {
                            autoMatch.numericValue = numericParsed;
                            autoMatch.matchConfidence = DateWordConfidence.Maybe;
                            autoMatch.wordType = DateWordType.Year;
                        }
                    }
                }
                
                else
                {
                    // numeric match maybe?
                    if (numericRegex.IsMatch(text))
                    {
                        // The range check below only rejects 32 to 39, the values above 31 that
                        // the pattern lets through.
                        numericParsed = int.Parse(numericRegex.Matches(text)[0].Groups[1].Value);
                        if (numericParsed >= 1 && numericParsed <= 31)
                        {
                            autoMatch.matchConfidence = DateWordConfidence.Definite;
                            autoMatch.wordType = DateWordType.Day;
                            autoMatch.numericValue = numericParsed;
                        }
                    }


                    // time regex
                    if (autoMatch.wordType == DateWordType.None)
                    {
                        // Times get type Time but no numeric value; am and pm on their own are
                        // only Maybe.
                        if (timeRegex.IsMatch(text))
                        {
                            autoMatch.matchConfidence = DateWordConfidence.Definite;
                            autoMatch.wordType = DateWordType.Time;
                        }

                        // time modifier am/pm
                        else if (amPm.Contains(text, StringComparer.OrdinalIgnoreCase))
                        {
                            autoMatch.matchConfidence = DateWordConfidence.Maybe;
                            autoMatch.wordType = DateWordType.TimeAmPm;
                        }
                    }

                    // simple xx-xx or xx/xx or xx.xx date match
                    if (autoMatch.wordType == DateWordType.None)
                    {
                        // The token itself becomes the Month word; the day and optional year are
                        // new copies at the same position, all Definite.
                        var simpleDateMatch = simpleDateRegex.Match(text);
                        if (simpleDateMatch.Success)
                        {
                            autoMatch.wordType = DateWordType.Month;
                            autoMatch.numericValue = int.Parse(simpleDateMatch.Groups["month"].Value);
                            autoMatch.matchConfidence = DateWordConfidence.Definite;

                            Word day = new Word(autoMatch);
                            day.wordType = DateWordType.Day;
                            day.numericValue = int.Parse(simpleDateMatch.Groups["day"].Value);
                            day.matchConfidence = DateWordConfidence.Definite;
                            returnResults.Add(day);
                            if (!string.IsNullOrEmpty(simpleDateMatch.Groups["year"].Value))
                            {
                                Word year = new Word(autoMatch);
                                year.wordType = DateWordType.Year;
                                // Two-digit years are expanded by the invariant calendar's
                                // two-digit-year window; values of 100 or more are kept as
                                // written.
                                year.numericValue = CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(int.Parse(simpleDateMatch.Groups["year"].Value));
                                year.matchConfidence = DateWordConfidence.Definite;
                                returnResults.Add(year);
                            }
                        }
                    }

                    // let's do something silly and hard-code tomorrow (and make sure it 
                    // isn't preceded by the word "from" - that's an exclusion rule)
                    if (autoMatch.wordType == DateWordType.None && string.Compare(text, "tomorrow", true) == 0)
                    {
                        // Unless it follows "from", tomorrow becomes pseudo day, month and year
                        // words for the day after today at parse time: parsed on 31 December, it
                        // gives day 1, month 1 and the next year.
                        if (precedingWord == null || string.Compare(precedingWord.Text, "from", StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            var theMorrow = DateTime.Today.AddDays(1);
                            autoMatch.wordType = DateWordType.Day;
                            autoMatch.numericValue = theMorrow.Day;
                            autoMatch.pseudoWord = true;
                            autoMatch.matchConfidence = DateWordConfidence.Maybe;

                            Word month = new Word(autoMatch);
                            month.wordType = DateWordType.Month;
                            month.numericValue = theMorrow.Month;
                            month.pseudoWord = true;
                            month.matchConfidence = DateWordConfidence.Maybe;
                            returnResults.Add(month);

                            Word year = new Word(autoMatch);
                            year.wordType = DateWordType.Year;
                            year.numericValue = theMorrow.Year;
                            year.pseudoWord = true;
                            year.matchConfidence = DateWordConfidence.Maybe;
                            returnResults.Add(year);
                        }
                    }
                }
            }

            return returnResults;
        }

        /// <summary>
        /// Returns -1 when the lowercased text is not a key.
        /// </summary>
        private static int GetNumericDoWValue(string day)
        {
            day = day.ToLowerInvariant();
            if (dowMap.ContainsKey(day))
            {
                return dowMap[day];
            }

            return -1;
        }

        /// <summary>
        /// Returns -1 when the lowercased text is not a key; InterrogateText only calls it after a
        /// case-insensitive name match.
        /// </summary>
        private static int GetNumericMonthValue(string month)
        {
            month = month.ToLowerInvariant();
            if (monthMap.ContainsKey(month))
            {
                return monthMap[month];
            }

            return -1;
        }

        public override string ToString()
        {
            return string.Format("{0}, position {1}", this.text, this.position);
        }

        /// <summary>
        /// Satisfies ICloneable, so each Observation holds its own copy of a word rather than the
        /// parsed instance.
        /// </summary>
        public object Clone()
        {
            return new Word(this);
        }
    }


    /// <summary>
    /// Clusters words by Position alone, and the configured word type decides how many clusters
    /// there are.
    /// </summary>
    internal class WordsClusteringCalculator : IKMeansClusterCalculator<Word>
    {
        DateWordType wordType;
        public WordsClusteringCalculator(DateWordType wordType)
        {
            this.wordType = wordType;
        }

        /// <summary>
        /// Makes one cluster per word of the chosen type: three Month words among ten typed words
        /// give k = 3, and none gives 0, which makes Execute stop.
        /// </summary>
        public int GetK(ObservationCollection<Word> observations)
        {
            return observations.Count((o) => { return o.Data.DateWordType == wordType; });
        }

        /// <summary>
        /// The centroid is the mean position as a boxed double, or null for an empty cluster.
        /// </summary>
        public object CalculateCentroid(ObservationCollection<Word> observations)
        {
            if (observations.Count == 0)
            {
                return null;
            }

            return observations.Average((o) => { return o.Data.Position; });
        }

        /// <summary>
        /// A null centroid means an empty cluster, and returning double.MaxValue keeps it from
        /// attracting any observation. Any other centroid must be the double that CalculateCentroid
        /// returns.
        /// </summary>
        public double CalculateDistance(object centroid, Observation<Word> observation)
        {
            if (centroid == null)
            {
                return double.MaxValue;
            }

            double pos = (double)centroid;
            return Math.Abs(pos - observation.Data.Position);
        }

        /// <summary>
        /// k here is the index of the cluster being filled. Observations are cut into contiguous
        /// chunks of ceil(count / clusters) in list order, with the last cluster taking the
        /// remainder: 10 observations in 3 clusters give 4, 4 and 2, and 9 in 6 give 2, 2, 2, 2, 1
        /// and an empty last cluster.
        /// </summary>
        public ObservationCollection<Word> GetInitialClusterMembers(ObservationCollection<Word> observations, int k, int totalClusterCount)
        {
            int numberPerCluster = (int)Math.Ceiling((double)observations.Count / totalClusterCount);
            IEnumerable<Observation<Word>> set = null;

            if (k == totalClusterCount - 1)
            {
                // if last cluster, get remainder
                set = observations.Skip(k * numberPerCluster);
            }

            else
            {
                set = observations.Skip(k * numberPerCluster).Take(numberPerCluster);
            }

            ObservationCollection<Word> returnValue = new ObservationCollection<Word>(set);
            return returnValue;
        }
    }
}
