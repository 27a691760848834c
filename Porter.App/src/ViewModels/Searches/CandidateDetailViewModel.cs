/*
 * Holds the rows of a search's candidates tab, one CandidateDetailRow per candidate, tied to the
 * search by SearchId.
 */
namespace Porter.App.ViewModels.Searches
{
    /// <summary>
    /// The candidates tab of a search (_CandidateDetail).
    /// </summary>
    public class CandidateDetailViewModel
    {
        public int SearchId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a view can enumerate it with no null check when no rows are
        /// set.
        /// </summary>
        public IEnumerable<CandidateDetailRow> CandidateDetails { get; set; } = new List<CandidateDetailRow>();
    }

    public class CandidateDetailRow
    {
        public int CandidateId { get; set; }
        public string? CandidateName { get; set; }
        /// <summary>
        /// The person and case ids may be null, so a view must check them before building links.
        /// </summary>
        public int? PersonId { get; set; }
        public int? CaseId { get; set; }
        public string? CurrentInstitution { get; set; }
        public string? RankAtBeforeInst { get; set; }
        public string? CaseNextStep { get; set; }
        public string? ApplicationStatus { get; set; }
        public int? MilestoneId { get; set; }
        public string? OfferStatus { get; set; }
    }
}
