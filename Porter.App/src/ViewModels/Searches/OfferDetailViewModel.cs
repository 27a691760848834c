namespace Porter.App.ViewModels.Searches
{
    /// <summary>
    /// The offers tab of a search (_OfferDetail): one row for each milestone with an offer status.
    /// </summary>
    public class OfferDetailViewModel
    {
        public int SearchId { get; set; }
        public IEnumerable<OfferDetailRow> OfferDetails { get; set; } = new List<OfferDetailRow>();
    }

    public class OfferDetailRow
    {
        public int Id { get; set; }
        public int PersonId { get; set; }
        public string? PersonName { get; set; }
        public string? OfferStatus { get; set; }
    }
}
