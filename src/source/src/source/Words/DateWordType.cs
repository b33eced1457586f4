/*
 * Kinds of date or time part that a word can be recognized as.
 */
using System;

namespace DateExtractor.Processing.Words
{
	public enum DateWordType
	{
		None,
		DayOfWeek,
		Month,
		Day,
		Year,
		Time,
		TimeAmPm
	}
}
