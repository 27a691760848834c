/*
 * Pairs a list of signatory lookup records with one record of the same nested type used as a form.
 */
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Admin
{
    public class SignatoryLookupViewModel
    {
        /// <summary>
        /// Neither Rows nor Form is initialized here.
        /// </summary>
        public IEnumerable<SignatoryLookupViewModel.SignatoryLookup> Rows { get; set; }
        public SignatoryLookupViewModel.SignatoryLookup Form { get; set; }

        public class SignatoryLookup
        {
            public int Id { get; set; }

            /// <summary>
            /// PersonId is nullable, so an unset selection fails [Required] instead of binding to
            /// 0.
            /// </summary>
            [Required]
            public int? PersonId { get; set; }
            public string? PersonName { get; set; }

            [Required]
            public string? Type { get; set; }
            /// <summary>
            /// The academic unit, role and dates are optional and carry no validation.
            /// </summary>
            public int? AcademicUnitId { get; set; }
            public string? AcademicUnitName { get; set; }
            public string? AcademicUnitRole { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? EndDate { get; set; }
            public string? ModifiedBy { get; set; }
            public DateTime? ModifiedOn { get; set; }
        }
    }
}
