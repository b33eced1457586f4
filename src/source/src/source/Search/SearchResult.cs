/*
 * Collects candidate word groups found by a date search, turns each into a concrete date and ranks
 * them by score. AddCandidate builds a Candidate, which stores the words and their type coverage,
 * then resolves a DateTime through FindDate and FindHourMinutes. CalculateScore must run after the
 * last AddCandidate, because adding clears the chosen winner, so GetWinner and PrimeCandidate
 * return null until scoring runs again. Each Candidate computes its score lazily on first read and
 * caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DateExtractor.Processing.Words;

namespace DateExtractor
{
	internal class SearchResult
	{
		private Candidate primeCandidate;
		private List<Candidate> allCandidates = new List<Candidate>();
		private int currentYear;
		private SearchConfiguration configuration;

		public SearchResult(SearchConfiguration configuration, int currentYear)
		{
			this.configuration = configuration;
			this.currentYear = currentYear;
		}

		public Candidate PrimeCandidate { get { return primeCandidate; } }
		public Candidate[] AllCandidates { get { return allCandidates.ToArray(); } }

		/// <summary>
		/// Picks the candidate with the highest positive score as the winner and returns that
		/// score, or double.MinValue when no candidate scores above zero, including when the list
		/// is empty.
		/// </summary>
		public double CalculateScore()
		{
			allCandidates.OrderByDescending(c => c.Score).ToList();

			primeCandidate = allCandidates.OrderByDescending(c => c.Score).Where(c => c.Score > 0).FirstOrDefault();
		
			if(primeCandidate != null)
				return primeCandidate.Score;

			return double.MinValue;
		}

		public SearchConfiguration SearchConfiguration { get { return configuration; } }

		public class Candidate
		{
			private List<Word> words;
			/// <summary>
			/// Filled on the first read of Score and reused afterwards; later changes to Words or
			/// Breadth do not recompute it.
			/// </summary>
			private double? score = null;

			public double Score
			{
				get
				{
					if (!score.HasValue)
					{
						// Candidates with no covered word types or no resolvable date get
						// double.MinValue, so CalculateScore never picks them.
						if (this.Breadth == 0)
							this.score = double.MinValue;
						else if (ConvertedDate == DateTime.MinValue)
							this.score = double.MinValue;
						else
						{
							this.score = 0;

							foreach (var word in words)
							{
								switch (word.DateWordType)
								{
									case DateWordType.Day:
										// A Definite word counts fully; a Maybe word counts
										// 1/(1+n), where n is the number of Maybe words of the
										// same type, so ambiguous guesses share credit. For
										// example, one Maybe day adds 0.5.
										this.score += word.MatchConfidence == DateWordConfidence.Definite ? 1 : 1.0 / (1 + words.Count(w => w.DateWordType == word.DateWordType && w.MatchConfidence == DateWordConfidence.Maybe));
										break;
									case DateWordType.DayOfWeek:
										this.score += 0.8 * (word.MatchConfidence == DateWordConfidence.Definite ? 1 : 1.0 / (1 + words.Count(w => w.DateWordType == word.DateWordType && w.MatchConfidence == DateWordConfidence.Maybe)));
										break;
									case DateWordType.Month:
										this.score += word.MatchConfidence == DateWordConfidence.Definite ? 1 : 1.0 / (1 + words.Count(w => w.DateWordType == word.DateWordType && w.MatchConfidence == DateWordConfidence.Maybe));
										break;
									case DateWordType.Year:
										this.score += 0.75 * (word.MatchConfidence == DateWordConfidence.Definite ? 1 : 1.0 / (1 + words.Count(w => w.DateWordType == word.DateWordType && w.MatchConfidence == DateWordConfidence.Maybe)));
										break;
									case DateWordType.Time:
										this.score += 0.5 * (word.MatchConfidence == DateWordConfidence.Definite ? 0.5 : 0.25);
										break;
									case DateWordType.TimeAmPm:
										this.score += 0.5;
										break;
								}

								// Breadth is added once per word, not once per candidate. Example:
								// a Definite day and month plus one Maybe year give Breadth 2.5
								// and a score of 1 + 1 + 0.375 + 3 × 2.5 = 9.875.
								this.score += this.Breadth;
							}
						}
					}

					return score.Value;
				}
			}
			public double Breadth { get; set; }

			public List<Word> Words
			{
				get
				{
					return words;
				}
				set
				{
					words = value;
					this.Breadth = CalculateCoverage(words);
				}
			}
			public DateTime ConvertedDate { get; set; }

			/// <summary>
			/// Counts each DateWordType, None included, as 1 if any Definite word has it and as 0.5
			/// if only Maybe words do, so the result ranges from 0 to 7.
			/// </summary>
			private double CalculateCoverage(List<Word> words)
			{
				var coverage = 0.0;
				foreach (DateWordType wordType in Enum.GetValues(typeof(DateWordType)))
				{
					if (words.Any(w => w.DateWordType == wordType && w.MatchConfidence == DateWordConfidence.Definite))
						coverage++;
					else if (words.Any(w => w.DateWordType == wordType && w.MatchConfidence == DateWordConfidence.Maybe))
						coverage += 0.5;
				}

				return coverage;
			}
		}

		public void AddCandidate(List<Word> words)
		{
			primeCandidate = null;

			// Words is set before ConvertedDate, so Breadth is computed before FindDate removes
			// pseudo words from this same list.
			var candidate = new Candidate() { Words = words, ConvertedDate = FindDate(words) };
			allCandidates.Add(candidate);
		}

		private DateTime FindDate(List<Word> words)
		{
			// A real, non-pseudo day or month makes pseudo days, months and years redundant, and a
			// real year makes pseudo years redundant; RemoveAll changes the caller's list in
			// place.
			if (words.Count(w => w.DateWordType == DateWordType.Day && !w.PseudoWord) > 0)
			{
				words.RemoveAll(w => w.DateWordType == DateWordType.Day && w.PseudoWord);
				words.RemoveAll(w => w.DateWordType == DateWordType.Year && w.PseudoWord);
			}

			if (words.Count(w => w.DateWordType == DateWordType.Month && !w.PseudoWord) > 0)
			{
				words.RemoveAll(w => w.DateWordType == DateWordType.Month && w.PseudoWord);
				words.RemoveAll(w => w.DateWordType == DateWordType.Year && w.PseudoWord);
			}

			if (words.Count(w => w.DateWordType == DateWordType.Year && !w.PseudoWord) > 0)
			{
				words.RemoveAll(w => w.DateWordType == DateWordType.Year && w.PseudoWord);
			}

			List<Word> years = words.Where(w => w.DateWordType == DateWordType.Year).OrderByDescending(w => w.MatchConfidence).ToList();
			// When there is no year word, the current year given to the constructor is assumed as
			// a Definite year.
			if (years.Count == 0)
				years.Add(new Word(currentYear.ToString(), currentYear, DateWordConfidence.Definite));

			List<Word> months = words.Where(w => w.DateWordType == DateWordType.Month).OrderByDescending(w => w.MatchConfidence).ToList();
			// A Maybe month may really be a day number, so it is also tried as a day; the inner
			// loop below skips pairing a word with itself.
			List<Word> days = words.Where(w => w.DateWordType == DateWordType.Day || (w.DateWordType == DateWordType.Month && w.MatchConfidence == DateWordConfidence.Maybe)).OrderByDescending(w => w.MatchConfidence).ToList();
			List<Word> dayOfWeeks = words.Where(w => w.DateWordType == DateWordType.DayOfWeek).ToList();

			var timeWord = words.FirstOrDefault(w => w.DateWordType == DateWordType.Time);
			var timeAmPmWord = words.FirstOrDefault(w => w.DateWordType == DateWordType.TimeAmPm);

			int? hour;
			int? minute;
			FindHourMinutes(timeWord, timeAmPmWord, out hour, out minute);

			// Holds the last valid date built, which is returned when no combination matches a
			// day-of-week word; it stays MinValue if no combination forms a valid date, such as
			// February 30.
			DateTime lastDate = DateTime.MinValue;

			foreach (var year in years)
			{
				foreach (var month in months)
				{
					foreach (var day in days.Where(d => d != month))
					{
						DateTime dt;
						try
						{
							// The DateTime constructor throws on out-of-range parts, and that is
							// how impossible combinations are discarded. Definite words are tried
							// first, because the lists are sorted descending by confidence.
							dt = new DateTime(year.NumericValue.Value, month.NumericValue.Value, day.NumericValue.Value, hour.Value, minute.Value, 0);
							lastDate = dt;
						}
						catch
						{
							continue;  // Invalid combination
						}

						if (dayOfWeeks.Count == 0)	// No DOW to check
							return (dt);
						else if (dayOfWeeks.Select(w => w.NumericValue.Value).Contains((int)dt.DayOfWeek))
							return (dt);
					}
				}
			}

			return lastDate;
		}

		/// <summary>
		/// Resolves hour and minute and always leaves both set. Without an am/pm word, hours below
		/// 12 are read as afternoon, so 9:30 becomes 21:30; 12 am becomes 0; with no time word the
		/// result is 12:00.
		/// </summary>
		private void FindHourMinutes(Word timeWord, Word amPmWord, out int? hour, out int? minute)
		{
			hour = null;
			minute = null;

			if (timeWord != null)
			{
				var timeMatch = Word.timeRegex.Match(timeWord.Text);
				if (timeMatch.Success)
				{
					hour = int.Parse(timeMatch.Groups["hour"].Value);
					minute = int.Parse(timeMatch.Groups["minute"].Value);
				}
			}

			if (amPmWord != null)
			{
				// Any text other than "am", compared case-insensitively, is treated as pm.
				if (String.Compare(amPmWord.Text, "am", true) == 0)
				{
					if (hour.HasValue && hour == 12)
						hour = 0;
				}
				else
				{
					if (hour.HasValue && hour < 12)
						hour = hour + 12;
				}
			}
			else
			{
				if (hour.HasValue && hour < 12)
					hour = hour + 12;
			}

			if (!minute.HasValue)
				minute = 0;

			if (!hour.HasValue)
				hour = 12;
		}

		/// <summary>
		/// Returns the winner chosen by the last CalculateScore, or null if none was chosen or a
		/// candidate has been added since.
		/// </summary>
		public Candidate GetWinner()
		{
			return primeCandidate;
		}
	}
}
