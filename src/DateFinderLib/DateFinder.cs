/*
 * Finds the most likely date in a block of text. LoadText stores the source, and each FindDate
 * pass restores it, strips text matching RemovalExpressions and splits the rest into whitespace
 * tokens that Word.Parse classifies. The pass then either calls SearchRegex or groups the
 * date-like words by position with k-means, trims outliers and adds each group as a candidate to a
 * SearchResult. Execute runs three clustering passes seeded by month, day-of-week and day words,
 * picks the highest positive-scoring result and records up to five distinct alternate dates in
 * TopHits.
 */
using DateExtractor.Clustering;
using DateExtractor.Processing.Words;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace DateExtractor
{
    public partial class DateFinder
    {
        /// <summary>
        /// Matches three consecutive lines that each start with Date:, Sent:, From: or To:, in any
        /// mix, each ending in a newline.
        /// </summary>
        public static Regex EmailHeaderRegex = new Regex(@"((Date|Sent|From|To)\:[^\n]*\n){3}", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Matches one or two lines framed above and below by runs of at least five dashes; it is
        /// built with Environment.NewLine, so the line breaks must match the platform's.
        /// </summary>
        public static Regex BannerRegex = new Regex(@"-{5,}" + Environment.NewLine + @"([^\n]+" + Environment.NewLine + "){1,2}-{5,}", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Returns the live list: regexes added here are applied in order to strip text at the
        /// start of every FindDate pass.
        /// </summary>
        public List<Regex> RemovalExpressions
        {
            get { return removalExpressions; }
        }

        public List<Word> ParsedWords
        {
            get { return parsedWords; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored hits; it reflects the last Execute
        /// call and is empty if that call found no date.
        /// </summary>
        public DateTime[] TopHits
        {
            get { return topHits.ToArray(); }
        }
        List<DateTime> topHits = new List<DateTime>();

        List<Word> parsedWords = new List<Word>();
        /// <summary>
        /// Splits on each single whitespace character, so runs of spaces produce empty pieces that
        /// still advance the token index in ParseText.
        /// </summary>
        private Regex wordSplitRegex = new Regex(@"\s", RegexOptions.Multiline);
        private List<Regex> removalExpressions = new List<Regex>();
        /// <summary>
        /// Stripped from every token before classification, so "May," is read as "May".
        /// </summary>
        private string[] punctuation = new string[] { ",", "." };

        /// <summary>
        /// originalText stays unchanged between passes, while text holds the copy that removal
        /// expressions cut down.
        /// </summary>
        string originalText = "";
        string text = "";
        /// <summary>
        /// Passed to every SearchResult; the constructor overwrites this default.
        /// </summary>
        int currentYear = DateTime.Today.Year;

        public DateFinder(int currentYear)
        {
            this.currentYear = currentYear;
        }

        /// <summary>
        /// Replaces the source and discards words parsed from any earlier text.
        /// </summary>
        public void LoadText(string text)
        {
            originalText = text;
            Reset();
        }

        /// <summary>
        /// Restores the working text and starts a new word list; FindDate calls it first because
        /// both the removal step and ParseText change these fields.
        /// </summary>
        internal void Reset()
        {
            text = originalText;
            parsedWords = new List<Word>();
        }

        /// <summary>
        /// Appends to parsedWords without clearing it, so calling it twice without Reset duplicates
        /// every word.
        /// </summary>
        public void ParseText()
        {
            // Turns <BR>, <br/> and similar HTML line breaks into spaces so the words on either
            // side split apart.
            string cleanedUp = Regex.Replace(text, @"\<BR\/?\>", " ", RegexOptions.IgnoreCase);

            var words = wordSplitRegex.Split(cleanedUp);
            // index counts every split piece, empty ones included, and becomes each word's
            // Position, so positions measure distance in the raw text rather than in kept words.
            int index = 0;
            Word previousWord = null;

            foreach (var w in words)
            {
                var wordPart = w;
                if (!string.IsNullOrWhiteSpace(wordPart))
                {
                    // remove punctuation
                    foreach (var punct in punctuation)
                    {
                        wordPart = wordPart.Replace(punct, "");
                    }

                    // previousWord is the last word produced for the prior token, which may be an
                    // extra day, month or year word; these share that token's text, so checks on
                    // the preceding text still work.
                    parsedWords.AddRange(Word.Parse(previousWord, wordPart, index));
                    previousWord = parsedWords.LastOrDefault();
                }

                index++;
            }
        }

        /// <summary>
        /// Runs one search pass on a fresh copy of the text; a SearchMethod other than Regex or
        /// KClustering returns the result without any search.
        /// </summary>
        internal SearchResult FindDate(SearchConfiguration config)
        {
            SearchResult result = new SearchResult(config, currentYear);

            Reset();
            foreach (var regex in removalExpressions)
            {
                text = regex.Replace(text, "");
            }

            ParseText();

            if (config.SearchMethod == SearchMethod.Regex)
            {
                SearchRegex(result);
            }

            else if (config.SearchMethod == SearchMethod.KClustering)
            {
                SearchKMeans(result);
            }

            return result;
        }

        /// <summary>
        /// Groups typed words by position and hands each trimmed cluster to the result as one
        /// candidate.
        /// </summary>
        private void SearchKMeans(SearchResult result)
        {
            // perform calculation
            var clusterCalculator = new WordsClusteringCalculator(result.SearchConfiguration.ClusteringWordType);
            var algorithm = new KMeansClusterAlgorithm<Word>(clusterCalculator);

            // Words of type None carry no date meaning and are left out; each added word is cloned
            // into its observation.
            foreach (var word in parsedWords.Where((w) => { return w.DateWordType != DateWordType.None; }))
            {
                algorithm.AddObservation(word);
            }

            algorithm.Execute();

            List<Cluster<Word>> foundClusters = new List<Cluster<Word>>();
            // The clones are trimmed, so RemoveOutliers' sorting and removal leave the algorithm's
            // own clusters untouched.
            algorithm.Clusters.ForEach((c) => { foundClusters.Add(c.Clone()); });

            // loop through found clusters
            foreach (var foundCluster in foundClusters)
            {
                RemoveOutliers(foundCluster);

                var wordsInCluster = foundCluster.Observations.Select((o) => { return o.Data; }).ToList();
                result.AddCandidate(wordsInCluster);
            }
        }

        /// <summary>
        /// Expects the list sorted by Position. rank is n% of Count; when rank - 1 is whole, the
        /// values at that index and the next are averaged, otherwise the value at the rounded-up
        /// index is used. With 4 items, n = 25 gives rankI 0 and averages items 0 and 1; with 1
        /// item, each n up to 75 lands on index 0. The average uses integer division, so positions
        /// 3 and 6 give 4.
        /// </summary>
        private static double Percentile(int n, ObservationCollection<Word> list)
        {
            double percent = n / 100.0;
            double rank = percent * list.Count;
            double rankI = rank - 1;

            double returnValue = 0.0;
            if (rankI % 1 == 0)
            {
                var index = Convert.ToInt32(rankI);
                returnValue = (list[index].Data.Position + list[index + 1].Data.Position) / 2;
            }
            else
            {
                returnValue = list[Convert.ToInt32(Math.Ceiling(rankI))].Data.Position;
            }

            return returnValue;
        }

        /// <summary>
        /// Drops words far from the cluster's middle by position, using fences of median ± 1.5 ×
        /// IQR. For example, positions 10, 12, 14 and 40 give Q1 11, median 13, Q3 27 and IQR 16,
        /// so the keep range is -11 to 37 and 40 is removed.
        /// </summary>
        void RemoveOutliers(Cluster<Word> cluster)
        {
            if (cluster.Observations.Count == 0)
            {
                // we can't operate on as empty cluster, bail out.
                return;
            }

            // Percentile reads observations by index, so they must be in position order first.
            cluster.Observations.Sort((a, b) => { return a.Data.Position.CompareTo(b.Data.Position); });
            double firstQuartile = Percentile(25, cluster.Observations);
            double median = Percentile(50, cluster.Observations);
            double thirdQuartile = Percentile(75, cluster.Observations);

            double iqr = thirdQuartile - firstQuartile;
            double maximum = iqr * 1.5 + median;
            double minimum = median - iqr * 1.5;

            cluster.Observations.RemoveAll((o) => { return o.Data.Position < minimum || o.Data.Position > maximum; });

            // Throws if no observation lies inside the fences.
            if (cluster.Observations.Count == 0)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Tries three clustering passes, one per seed word type, and returns the current time when
        /// no pass scores above zero.
        /// </summary>
        public DateTime Execute()
        {
            List<SearchConfiguration> searchConfigurations = new List<SearchConfiguration>() {
                new SearchConfiguration()
                    {
                        SearchMethod = SearchMethod.KClustering,
                        ClusteringWordType = DateWordType.Month
                    },
                new SearchConfiguration()
                    {
                        SearchMethod = SearchMethod.KClustering,
                        ClusteringWordType = DateWordType.DayOfWeek
                    },
                new SearchConfiguration()
                    {
                        SearchMethod = SearchMethod.KClustering,
                        ClusteringWordType = DateWordType.Day
                    }
            };

            List<SearchResult> allResults = new List<SearchResult>();
            topHits.Clear();

            foreach (var config in searchConfigurations)
            {
                var r = FindDate(config);
                r.CalculateScore();
                allResults.Add(r);
            }

            // OrderByDescending is stable, so on equal scores the Month pass wins over DayOfWeek,
            // and DayOfWeek wins over Day.
            var firstResult = allResults.OrderByDescending((sr) => { return sr.CalculateScore(); }).Where((sr) => { return sr.CalculateScore() > 0; }).FirstOrDefault();
            if (firstResult == null)
            {
                // sad, no date found!
                return DateTime.Now;
            }

            // The alternates that follow pool candidates from all three passes, keep the five best
            // positive scores and then drop repeated dates, so fewer than five hits can remain.
            var winner = firstResult.GetWinner();

            // Generate alternate "best guesses"
            topHits.AddRange(allResults.SelectMany((r) => { return r.AllCandidates; }).ToList().OrderByDescending((c) => { return c.Score; })
              .Where((c) => { return c.Score > 0; }).Take(5).Select((c) => { return c.ConvertedDate; }).Distinct());

            return winner.ConvertedDate;
        }

        private DateTime ConverToDate(List<Word> bestCluster)
        {
            return DateTime.Now;
        }
    }
}
