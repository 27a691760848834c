/*
 * Holds what the retentions index page needs: the retention rows to list, the filters the user
 * chose, and option lists for each picker. Every list on the page model and its filters starts
 * empty rather than null, so a view can enumerate it before any data is loaded. Filter date fields
 * are range strings tagged DateRange, while each row's dates are DateTime values tagged RealDate.
 */
using Porter.App.Validation;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Retentions
{
    public class RetentionsIndexViewModel
    {
        public List<Retention> Retentions { get; set; } = new List<Retention>();
        public RetentionFilters Filters { get; set; } = new RetentionFilters();

        public IEnumerable<SelectListItem> Persons { get; set; } = new List<SelectListItem>();
        public IEnumerable<SelectListItem> RetentionStatuses { get; set; } = new List<SelectListItem>();
        public IEnumerable<SelectListItem> Divisions { get; set; } = new List<SelectListItem>();
        public IEnumerable<SelectListItem> Departments { get; set; } = new List<SelectListItem>();
        public IEnumerable<SelectListItem> Tracks { get; set; } = new List<SelectListItem>();
        public IEnumerable<SelectListItem> Ranks { get; set; } = new List<SelectListItem>();

        public class RetentionFilters : Filters
        {
            public string? Name { get; set; }

            [DateRange]
            public string? InitiationDate { get; set; }
            [DateRange]
            public string? EffectiveDate { get; set; }
            [DateRange]
            public string? StatusDate { get; set; }

            public List<string> Divisions { get; set; } = new List<string>();
            /// <summary>
            /// Departments are filtered by numeric id, while divisions, statuses, tracks and ranks
            /// are filtered by their string values.
            /// </summary>
            public List<int> DepartmentIds { get; set; } = new List<int>();
            public List<string> RetentionStatuses { get; set; } = new List<string>();
            public List<string> Tracks { get; set; } = new List<string>();
            public List<string> Ranks { get; set; } = new List<string>();
        }

        public class Retention
        {
            /// <summary>
            /// RetentionId is the only non-nullable value on a row.
            /// </summary>
            public int RetentionId { get; set; }
            public string? PersonName { get; set; }
            public string? DepartmentDisplay { get; set; }
            public string? RankDisplay { get; set; }
            [RealDate]
            public DateTime? InitiationDate { get; set; }
            public string? RetentionStatus { get; set; }
            [RealDate]
            public DateTime? StatusDate { get; set; }
            [RealDate]
            public DateTime? EffectiveDate { get; set; }
            /// <summary>
            /// Unlike the page's lists, this has no default and stays null until set.
            /// </summary>
            public IEnumerable<string>? TrackTypeCategories { get; set; }
        }
    }
}
