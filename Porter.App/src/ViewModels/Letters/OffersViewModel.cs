/*
 * Backs the offer list page: Filters holds the user's criteria, the four option lists feed the
 * filter dropdowns, and Offers holds one row per offer milestone found. The constructor fills the
 * option lists and Offers so a view can enumerate them, but it leaves Filters null until set.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.App.Validation;

namespace Porter.App.ViewModels.Letters
{
    public class OffersViewModel
    {
        public IEnumerable<SelectListItem> Divisions { get; set; }
        public IEnumerable<SelectListItem> Departments { get; set; }
        public IEnumerable<SelectListItem> OfferStatuses { get; set; }
        public IEnumerable<SelectListItem> Ranks { get; set; }
        public OffersFilters Filters { get; set; }
        public IEnumerable<Offer> Offers { get; set; }

        public OffersViewModel() 
        {
            Divisions = new List<SelectListItem>();
            Departments = new List<SelectListItem>();
            OfferStatuses = new List<SelectListItem>();
            Ranks = new List<SelectListItem>();
            Offers = new List<Offer>();
        }

        public class OffersFilters : Filters
        {
            public string Name { get; set; }
            /// <summary>
            /// The multi-select filters are nullable lists and stay null when nothing is bound for
            /// them.
            /// </summary>
            public List<string>? Divisions { get; set; }
            public List<int>? DepartmentIds { get; set; }
            public List<string>? OfferStatuses { get; set; }
            public List<string>? Ranks { get; set; }
            /// <summary>
            /// Each date filter arrives as a string checked by DateRange, and it lines up by name
            /// with a DateTime? column on Offer.
            /// </summary>
            [DateRange]
            public string LetterDate { get; set; }
            [DateRange]
            public string ResponseDate { get; set; }
            [DateRange]
            public string ResponseDeadline { get; set; }
            [DateRange]
            public string StartDate { get; set; }

        }

        public class Offer
        {
            public Offer()
            {
                DeptIds = new List<int>();
            }

            public int MilestoneId { get; set; }
            public string Name { get; set; }
            public string DivisionDisplay { get; set; }
            public string DepartmentDisplay { get; set; }
            public string OfferStatus { get; set; }
            public string Rank { get; set; }
            public string AcademicYear { get; set; }
            [RealDate]
            public DateTime? LetterDate { get; set; }
            [RealDate]
            public DateTime? ResponseDate { get; set; }
            [RealDate]
            public DateTime? ResponseDeadline { get; set; }
            [RealDate]
            public DateTime? StartDate { get; set; }
            /// <summary>
            /// Department ids of the offer. The constructor sets this to an empty list, so adding
            /// to it needs no null check.
            /// </summary>
            public List<int> DeptIds { get; set; }
            public bool IsDeletable { get; set; }
        }
    }
}
