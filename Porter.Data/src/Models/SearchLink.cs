/*
 * Pairs a primary search with a related search by their ids and navigations.
 */
namespace Porter.Data.Models
{
    public class SearchLink
    {
        public int PrimarySearchId { get; set; }

        public int RelatedSearchId { get; set; }

        public Search PrimarySearch { get; set; }

        public Search RelatedSearch { get; set; }
    }
}
