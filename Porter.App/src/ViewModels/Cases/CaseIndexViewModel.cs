/*
 * Holds the case list page: the filter option lists, the submitted CaseFilters and the resulting
 * rows as CaseBaseViewModel.Case items. CaseFilters also renders itself as a single log line
 * through GetLogString.
 */
using Porter.App.Validation;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Cases
{
    public class CaseIndexViewModel : CaseBaseViewModel
    {
        /// <summary>
        /// Starts the results, most option lists and the filters empty so the page can render
        /// before any search. CaseNextSteps and the inherited CancellationReasons, Departments,
        /// FASTAPSystems, FromRanks and NextSteps are left null.
        /// </summary>
        public CaseIndexViewModel()
        {
            Cases = [];
            Divisions = [];
            CaseTypes = [];
            ToRanks = [];
            VotingBodyTypes = [];
            FinalStatuses = [];
            AcademicYears = [];
            TrackTypes = [];
            Filters = new CaseFilters();
        }

        public IEnumerable<SelectListItem> AcademicYears { get; set; }
        public IEnumerable<SelectListItem> TrackTypes { get; set; }
        public IEnumerable<SelectListItem> CaseNextSteps { get; set; }

        public CaseFilters Filters { get; set; }

        public List<CaseBaseViewModel.Case> Cases { get; set; }

        public class CaseFilters : Filters
        {

            public string? Name { get; set; }
            public List<string>? Divisions { get; set; }
            public List<int>? Departments { get; set; }
            public List<string>? CaseNextSteps { get; set; }
            /// <summary>
            /// The vote date range arrives as one string and is checked by the DateRange attribute.
            /// </summary>
            [DateRange]
            public string? VoteDate { get; set; }
            public List<string>? CaseTypes { get; set; }
            public List<string>? ToRanks { get; set; }
            public List<string>? VotingBodyTypes { get; set; }
            public List<string>? FinalStatuses { get; set; }
            public List<string>? TrackTypes { get; set; }
            public List<string>? AcademicYears { get; set; }
            public bool IncludeFinishedCases { get; set; }
            public bool IncludeRecordedVotes { get; set; }
            public bool IncludeTentativeDatesOnly { get; set; }

            /// <summary>
            /// Appends Name and VoteDate only when non-empty, and each list only when non-null, so
            /// an empty list still writes its label. The three flags are always written, while
            /// Divisions, Departments and CaseNextSteps are never written. With Name X, CaseTypes
            /// [A, B] and all flags false the result is "FILTERS: Cases - Name: X CaseTypes: A,B
            /// IncludeFinishedCases False IncludeRecordedVotes False IncludeTentativeDatesOnly
            /// False".
            /// </summary>
            public override string GetLogString()
            {
                string ret = "FILTERS: Cases -";
                if (!string.IsNullOrEmpty(Name))
                {
                    ret += " Name: " + Name;
                }
                if (!string.IsNullOrEmpty(VoteDate))
                {
                    ret += " VoteDate: " + VoteDate;
                }
                if (!(CaseTypes == null))
                {
                    ret += " CaseTypes: " + string.Join(',', CaseTypes);
                }
                if (!(ToRanks == null))
                {
                    ret += " ToRanks: " + string.Join(',', ToRanks);
                }
                if (!(VotingBodyTypes == null))
                {
                    ret += " VotingBodyTypes: " + string.Join(',', VotingBodyTypes);
                }
                if (!(FinalStatuses == null))
                {
                    ret += " FinalStatuses: " + string.Join(',', FinalStatuses);
                }
                if (!(TrackTypes == null))
                {
                    // TrackTypes is logged under the label Policies.
                    ret += " Policies: " + string.Join(',', TrackTypes);
                }
                if (!(AcademicYears == null))
                {
                    ret += " AcademicYears " + string.Join(',', AcademicYears);
                }
                ret += $" IncludeFinishedCases {IncludeFinishedCases}";
                ret += $" IncludeRecordedVotes {IncludeRecordedVotes}";
                ret += $" IncludeTentativeDatesOnly {IncludeTentativeDatesOnly}";
                return ret;
            }
        }

        
    }
}
