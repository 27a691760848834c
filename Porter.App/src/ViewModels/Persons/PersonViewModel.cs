/*
 * Backs the person edit page: Form carries one person's fields with their validation and labels,
 * and Genders feeds the gender dropdown. Neither is set by a constructor, so both are null until
 * assigned.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.Data.Models;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Persons
{
    public class PersonViewModel : Messageable
    {

        public IEnumerable<SelectListItem> Genders { get; set; }

        public Person Form { get; set; }

        public class Person : ModifiableViewModel
        {
            /// <summary>
            /// A new form starts with IsCurrent true. Setting IsInWorkday and HasTenure to false
            /// repeats the bool default, so only IsCurrent differs from a plain object.
            /// </summary>
            public Person()
            {
                IsCurrent = true;
                IsInWorkday = false;
                HasTenure = false;
            }

            public int Id { get; set; }
            [Display(Name = "UPI")]
            public int? Upi { get; set; }
            [Display(Name = "NetID")]
            public string? NetId { get; set; }
            [Display(Name = "Employee ID")]
            public int? EmployeeId { get; set; }

            public string EmployeeType { get; set; }

            /// <summary>
            /// The legal and preferred first and last names are all Required, so a blank in any of
            /// the four, or in FullLegalName, fails validation; middle names are optional.
            /// </summary>
            [Required]
            public string FirstName { get; set; }

            public string? MiddleName { get; set; }

            [Required]
            public string LastName { get; set; }

            [Required]
            public string PrefFirstName { get; set; }

            public string? PrefMiddleName { get; set; }

            [Required]
            public string PrefLastName { get; set; }

            [Required]
            public string FullLegalName { get; set; }

            [EmailAddress, Display(Name = "Primary Work Email")]
            public string PrimaryWorkEmail { get; set; }

            [Display(Name = "Date of Birth")]
            public DateTime? DateOfBirth { get; set; }

            public string Gender { get; set; }

            [Phone, Display(Name = "Home Phone")]
            public string HomePhone { get; set; }

            public string BusinessTitle { get; set; }

            public bool HasTenure { get; set; }

            public bool IsCurrent { get; set; }

            public bool IsInWorkday { get; set; }
        }
    }
}
