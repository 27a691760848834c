/*
 * Carries a list of academic units for display. Each unit is a flat record whose string lengths
 * are capped by data-annotation attributes for validation. The list is created empty, so views can
 * enumerate it without a null check.
 */
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Admin
{
    public class AcademicUnitListViewModel
    {
        public AcademicUnitListViewModel()
        {
            AcademicUnits = new List<AcademicUnitListViewModel.AcademicUnit>();
        }

        public IEnumerable<AcademicUnitListViewModel.AcademicUnit> AcademicUnits { get; set; }

        public class AcademicUnit
        {
            public int Id { get; set; }

            /// <summary>
            /// The name is the only required field. The other strings may be null, and StringLength
            /// passes null, so for them only the length is checked.
            /// </summary>
            [Required, StringLength(100)]
            public string AcademicUnitName { get; set; }

            [StringLength(20)]
            public string? Code { get; set; }

            [StringLength(100)]
            public string? Subtype { get; set; }

            [StringLength(50)]
            public string? School { get; set; }

            [StringLength(50)]
            public string? Division { get; set; }

            [StringLength(50)]
            public string? PrimaryArea { get; set; }

            [StringLength(50)]
            public string? PrimaryDivision { get; set; }

            [StringLength(100)]
            public string? IFAUName { get; set; }

            /// <summary>
            /// These plain flags fall back to false when no value is supplied.
            /// </summary>
            public bool IsDepartment { get; set; }
            public bool IsProgram { get; set; }
            public bool IsFAS { get; set; }
            public bool IsExcludedFromLOV { get; set; }

            /// <summary>
            /// These nullable flags, unlike the ones above, can hold an unset state that is
            /// distinct from false.
            /// </summary>
            public bool? IsFacultySlotHolder { get; set; }
            public bool? IsSoleAppointingBody { get; set; }
            public bool? IsJointOnly { get; set; }

            /// <summary>
            /// This is the longest capped field, at 200 characters.
            /// </summary>
            [StringLength(200)]
            public string? WorkdayReferenceId { get; set; }
            public DateTime? ModifiedOn { get; set; }

            [StringLength(50)]
            public string? ModifiedBy { get; set; }
        }
    }
}
