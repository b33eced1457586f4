/*
 * Selects the search method and the word type that seeds clustering for one pass.
 */
namespace DateExtractor
{
    using DateExtractor.Processing.Words;

    class SearchConfiguration
    {
        public SearchMethod SearchMethod { get; set; }

        public DateWordType ClusteringWordType { get; set; }
    }
}
