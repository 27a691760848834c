/*
 * Carries everything a departures listing page needs: the rows to show, the filter values the user
 * submitted, and the option lists for the filter dropdowns. The option lists and the filter lists
 * share names but differ in role: options are SelectListItem entries, while the filters hold only
 * the chosen values.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Departures
{
    public class DeparturesIndexViewModel
    {
        /// <summary>
        /// Collections here start empty rather than null, so a view can loop over them even when
        /// nothing was loaded.
        /// </summary>
        public List<Departure> Departures { get; set; } = new List<Departure>();

        public DepartureFilters Filters { get; set; } = new DepartureFilters();

        public IEnumerable<SelectListItem> Divisions { get; set; } = new List<SelectListItem>();

        public IEnumerable<SelectListItem> Departments { get; set; } = new List<SelectListItem>();

        public IEnumerable<SelectListItem> DepartureTypes { get; set; } = new List<SelectListItem>();

        public IEnumerable<SelectListItem> Tracks { get; set; } = new List<SelectListItem>();

        public IEnumerable<SelectListItem> Ranks { get; set; } = new List<SelectListItem>();

        public class DepartureFilters : Filters
        {
            public string? Name { get; set; }

            public List<string> Divisions { get; set; } = new List<string>();

            /// <summary>
            /// Departments are filtered by integer id, while divisions, types, tracks and ranks are
            /// filtered by string value.
            /// </summary>
            public List<int> DepartmentIds { get; set; } = new List<int>();

            public List<string> DepartureTypes { get; set; } = new List<string>();

            public List<string> Tracks { get; set; } = new List<string>();

            public List<string> Ranks { get; set; } = new List<string>();

            /// <summary>
            /// Date filters stay strings checked by the DateRange attribute rather than binding
            /// straight to DateTime.
            /// </summary>
            [Porter.App.Validation.DateRange]
            public string? InitiationDate { get; set; }

            [Porter.App.Validation.DateRange]
            public string? DepartureDate { get; set; }

            [Porter.App.Validation.DateRange]
            public string? PhasedRetirementStartDate { get; set; }
        }

        public class Departure
        {
            public int Id { get; set; }

            public string? Name { get; set; }

            public string? DepartmentDisplay { get; set; }

            public string? RankDisplay { get; set; }

            [Porter.App.Validation.RealDate]
            public DateTime? DepartureDate { get; set; }

            [Porter.App.Validation.RealDate]
            public DateTime? InitiationDate { get; set; }

            [Porter.App.Validation.RealDate]
            public DateTime? PhasedRetirementStartDate { get; set; }

            public string? Type { get; set; }

            /// <summary>
            /// This has no initializer, so unlike the other collections it can be null.
            /// </summary>
            public IEnumerable<string>? TrackTypeCategories { get; set; }
        }
    }
}
