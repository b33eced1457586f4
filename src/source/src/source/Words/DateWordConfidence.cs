/*
 * Levels of match confidence, ordered so a descending sort puts Definite before Maybe.
 */
namespace DateExtractor.Processing.Words
{
	public enum DateWordConfidence
	{
		None,
		Maybe,
		Definite
	}
}
