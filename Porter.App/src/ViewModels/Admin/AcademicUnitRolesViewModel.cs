/*
 * Holds drop-down choices, the selected filters and the result rows for a listing of people
 * holding roles in academic units, built on the shared report model. The SelectListItem
 * collections feed the role, unit and division pickers, and the filter object carries the chosen
 * values back. Each row carries validation attributes with field-specific messages, so it can be
 * checked as input as well as shown.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.App.Validation;
using Porter.App.ViewModels.Json;
using Porter.App.ViewModels.Reports;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Admin
{
    public class AcademicUnitRolesViewModel : ReportViewModel
    {
        public IEnumerable<SelectListItem> AcademicUnitRoles { get; set; }
        public IEnumerable<SelectListItem> AcademicUnits { get; set; }
        public IEnumerable<SelectListItem> Divisions { get; set; }

        public AcademicUnitRolesViewModel.AcademicUnitRoleFilters Filters { get; set; }
        public List<AcademicUnitRolesViewModel.AcademicUnitRoleRow> Rows { get; set; }

        /// <summary>
        /// Every collection and the filter object start empty and non-null, so views can enumerate
        /// them without null checks.
        /// </summary>
        public AcademicUnitRolesViewModel()
        {
            AcademicUnitRoles = new List<SelectListItem>();
            AcademicUnits = new List<SelectListItem>();
            Divisions = new List<SelectListItem>();

            this.Filters = new AcademicUnitRolesViewModel.AcademicUnitRoleFilters();
            Rows = new List<AcademicUnitRolesViewModel.AcademicUnitRoleRow>();
        }

        public class AcademicUnitRoleFilters : Filters
        {
            public AcademicUnitRoleFilters()
            {
                Divisions = new List<string>();
                DepartmentIds = new List<int>();
                Roles = new List<string>();
            }

            public string? Name { get; set; }
            public List<string> Divisions { get; set; }
            public List<int> DepartmentIds { get; set; }
            public List<string> Roles { get; set; }

            /// <summary>
            /// The start and end filters are strings checked by [DateRange], while AsOfDate is a
            /// typed date.
            /// </summary>
            [DateRange]
            public string? StartDate { get; set; }
            [DateRange]
            public string? EndDate { get; set; }
            public DateTime? AsOfDate { get; set; }
        };
        public class AcademicUnitRoleRow : JsonBase
        {
            [Required]
            public int AcademicUnitRoleId { get; set; }

            /// <summary>
            /// The ids are nullable ints so that an empty selection stays null and [Required]
            /// rejects it with the custom message. A plain int would default to 0 and pass.
            /// </summary>
            [Required(ErrorMessage = "The Academic Unit field is required.")]
            public int? AcademicUnitId { get; set; }
            public string? AcademicUnitName { get; set; }

            [Required(ErrorMessage = "The Person field is required.")]
            public int? PersonId { get; set; }
            public string? PersonName { get; set; }
            public string? Email { get; set; }
            public string? Phone { get; set; }

            [Required]
            public string? Role { get; set; }

            [Required(ErrorMessage = "The Start Date field is required.")]
            public DateTime? StartDate { get; set; }
            /// <summary>
            /// EndDate has no Required attribute, so a row validates without one, unlike StartDate.
            /// </summary>
            public DateTime? EndDate { get; set; }
            public string? ModifiedBy { get; set; }
            public DateTime? ModifiedOn { get; set; }

            /// <summary>
            /// RoleSortOrder carries no validation and is 0 unless set.
            /// </summary>
            public int RoleSortOrder { get; set; }
        }
    }
}
