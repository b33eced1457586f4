/*
 * Lists the two ways a date search can be carried out.
 */
namespace DateExtractor
{
	internal enum SearchMethod
	{
		KClustering,
		Regex
	}
}
