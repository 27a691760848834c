/*
 * Carries the search list page: the active filters, the matching rows, and the choices for the
 * division, department, level, year and status filters. SearchFilters holds lists, so several
 * values per field can be chosen at once, plus a FASSearchId, an IFPositionId, a text field and a
 * ShowAll flag. Each SearchRow nests the offer rows for that search.
 */
using Porter.Data.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace Porter.App.ViewModels.Searches
{
    public class SearchIndexViewModel
    {
        public SearchFilters Filters { get; set; }
        public IEnumerable<SearchRow> Rows { get; set; }
        public IEnumerable<SelectListItem> Divisions { get; set; }
        public IEnumerable<SelectListItem> Departments { get; set; }
        public IEnumerable<SelectListItem> Levels { get; set; }
        public IEnumerable<SelectListItem> AcademicYears { get; set; }
        public IEnumerable<SelectListItem> SearchStatuses { get; set; }

        /// <summary>
        /// None of the filter lists is initialized here, so each one stays null until it is bound
        /// or set. Code that applies the filters has to treat null as no selection.
        /// </summary>
        public class SearchFilters : Filters
        {
            public int? FASSearchId { get; set; }
            public int? IFPositionId { get; set; }            
            public IEnumerable<string> Divisions { get; set; }
            public IEnumerable<int> DepartmentIds { get; set; }
            public IEnumerable<string> Levels { get; set; }
            public string FieldOfSpecialization { get; set; }
            public IEnumerable<int> FallOfYears { get; set; }
            public IEnumerable<string> SearchStatuses { get; set; }
            public bool ShowAll { get; set; }
        }

        public class SearchRow
        {
            public int Id { get; set; }
            public int? FASSearchId { get; set; }
            public int? IFPositionId { get; set; }
            public string Division { get; set; }
            public string Department { get; set; }
            public string Level { get; set; }
            public string LevelCode { get; set; }
            public string FieldOfSpecialization { get; set; }
            /// <summary>
            /// On rows, FallOfYear and both external ids are nullable, unlike the Required fields
            /// on the form.
            /// </summary>
            public int? FallOfYear { get; set; }
            public string Status { get; set; }
            public string Notes { get; set; }
            /// <summary>
            /// Nested offers for this search, each with its id, the person's name and the offer
            /// status.
            /// </summary>
            public IEnumerable<OfferRow> OfferRows { get; set; }
        }

        public class OfferRow
        {
            public int Id { get; set; }
            public string PersonName { get; set; }
            public string OfferStatus { get; set; }
        }
    }
}
