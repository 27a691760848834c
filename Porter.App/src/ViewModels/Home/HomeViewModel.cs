/*
 * Gathers the home page work lists: current cases as an id-to-text map, offers still to draft,
 * letters past their response deadline and pending search approvals. The constructor starts all
 * four empty, so the page can loop over them when nothing is due.
 */
using Porter.Data.Models;

namespace Porter.App.ViewModels.Home
{
    public class HomeViewModel : Messageable
    {
        public HomeViewModel()
        {
            CurrentCases = new Dictionary<int, string>();
            OffersToDraft = new List<OfferToDraft>();
            LettersPastResponseDeadline = new List<LetterPastResponseDeadline>();
            PendingSearchApprovals = new List<PendingSearchApproval>();
        }
        public Dictionary<int, string> CurrentCases { get; set; }
        public List<OfferToDraft> OffersToDraft { get; set; }
        public List<LetterPastResponseDeadline> LettersPastResponseDeadline { get; set; }
        public List<PendingSearchApproval> PendingSearchApprovals { get; set; }



        public class OfferToDraft
        {
            public int Id { get; set; }
            /// <summary>
            /// Not initialized here, so it is null unless the caller sets it.
            /// </summary>
            public IEnumerable<AcademicUnit> AcademicUnits { get; set; }
            public string? DivisionDisplay { get; set; }
            public string? DepartmentDisplay { get; set; }
            public string? Rank { get; set;}
            public string? Name { get; set; }
            public string? OfferStatus { get; set; }
        }
        public class LetterPastResponseDeadline
        {
            public int Id { get; set; }
            public IEnumerable<AcademicUnit> AcademicUnits { get; set; }
            public string? DivisionDisplay { get; set; }
            public string? DepartmentDisplay { get; set; }
            public string? Rank { get; set; }
            public string? Name { get; set; }
            /// <summary>
            /// Non-nullable, so every row carries a deadline; if it is never set it reads as
            /// DateTime.MinValue.
            /// </summary>
            public DateTime ResponseDeadline { get; set; }
        }
        public class PendingSearchApproval
        {
            public int SearchId { get; set; }
            public int ApprovalId { get; set; }
            public string? SearchString { get; set; }
        }
    }
}
