/*
 * Holds academic-year and committee drop-down choices, the selected filters and the result rows
 * for committee membership, built on the shared report model. The filters narrow by fall year,
 * committee ids and roles. Each CommitteeMember row carries validation attributes, so it can be
 * checked as input as well as shown.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.App.Validation;
using Porter.App.ViewModels.Json;
using Porter.App.ViewModels.Reports;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Admin
{
    public class CommitteeMembersViewModel : ReportViewModel
    {
        public List<SelectListItem> AcademicYears { get; set; }
        /// <summary>
        /// Committees and roles are nullable and not set by the constructor, unlike AcademicYears,
        /// so they are null until assigned.
        /// </summary>
        public IEnumerable<SelectListItem>? Committees { get; set; }
        public IEnumerable<SelectListItem>? CommitteeMemberRoles { get; set; }

        public CommitteeMembersViewModel.CommitteeMembersFilters Filters { get; set; }
        public List<CommitteeMembersViewModel.CommitteeMember> Rows { get; set; }

        public CommitteeMembersViewModel()
        {
            AcademicYears = new List<SelectListItem>();
            this.Filters = new CommitteeMembersViewModel.CommitteeMembersFilters();
            Rows = new List<CommitteeMembersViewModel.CommitteeMember>();
        }

        public class CommitteeMembersFilters : Filters
        {
            /// <summary>
            /// ActiveFallOfYear is a plain int and is 0 when no year is supplied.
            /// </summary>
            public int ActiveFallOfYear { get; set; }
            public List<int> CommitteeIds { get; set; }
            public List<string> Roles { get; set; }

            public CommitteeMembersFilters()
            {
                CommitteeIds = new List<int>();
                Roles = new List<string>();
            }
        };
        public class CommitteeMember : JsonBase
        {
            [Required]
            public int CommitteeMemberId { get; set; }

            /// <summary>
            /// The ids are nullable so that an unset selection fails [Required] with the custom
            /// message instead of passing as 0.
            /// </summary>
            [Required(ErrorMessage = "The Committee field is required.")]
            public int? CommitteeId { get; set; }
            public string? CommitteeName { get; set; }

            [Required(ErrorMessage = "The Person field is required.")]
            public int? PersonId { get; set; }
            public string? PersonName { get; set; }

            [Required]
            public string? Role { get; set; }
            public bool IsFall { get; set; }
            public bool IsSpring { get; set; }

            [Required(ErrorMessage = "The Start Date field is required.")]
            public DateTime? StartDate { get; set; }

            /// <summary>
            /// Unlike the academic unit role rows, an end date is required here as well as a start
            /// date.
            /// </summary>
            [Required(ErrorMessage = "The End Date field is required.")]
            public DateTime? EndDate { get; set; }

            /// <summary>
            /// A missing value is reported as a failure to load the current year rather than as an
            /// empty field.
            /// </summary>
            [Required(ErrorMessage = "There was an error loading the current year.")]
            public int? FallOfYear { get; set; }
            public string? ModifiedBy { get; set; }
            public DateTime? ModifiedOn { get; set; }

            /// <summary>
            /// New members default to both terms, so IsFall and IsSpring start true rather than
            /// false.
            /// </summary>
            public CommitteeMember()
            {
               IsFall = true;
               IsSpring = true;
            }
        }
    }
}
