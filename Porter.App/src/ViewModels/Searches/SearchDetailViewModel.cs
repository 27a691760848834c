/*
 * Extends the search page model with two lists of lineage entries, the drop-down choices for
 * approval submission types and statuses, and a flag for whether the search has offers.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

using System.Collections.Generic;
namespace Porter.App.ViewModels.Searches
{
    public class SearchDetailViewModel : SearchViewModel
    {
        public IEnumerable<SearchLineageEntry> SearchLineageDetails { get; set; }
        public IEnumerable<SearchLineageEntry> SearchLineageOptions { get; set; }
        public IEnumerable<SelectListItem> SearchApprovalSubmissionTypes { get; set; }
        public IEnumerable<SelectListItem> SearchStatusesForApprovals { get; set; }
        public bool HasOffers { get; set; } 

        public class SearchLineageEntry
        {
            public int SearchId { get; set; }
            public int FallOfYear { get; set; }
            public string FieldOfSpecialization { get; set; }
            public string Level { get; set; }
            public string Status { get; set; }
            public int? FasSearchId { get; set; }
            public int? IFPositionId { get; set; }
            public string DepartmentDisplay { get; set; }
            /// <summary>
            /// Builds the link from SearchId alone. For SearchId 42 it yields "/Searches/42". The
            /// value is computed on each read and cannot be set.
            /// </summary>
            public string SearchDetailUrl { get => $"/Searches/{ SearchId }"; }
        }


    }
}
