/*
 * Identity user keyed by an integer id, extended with optional first and last names and a default
 * homepage, plus read-only strings built from those names for display and sorting.
 */
using Microsoft.AspNetCore.Identity;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.Models.Security
{
    public class ApplicationUser : IdentityUser<int>
    {
        [StringLength(100)]
        public string? FirstName { get; set; }
        [StringLength(100)]
        public string? LastName { get; set; }
        /// <summary>
        /// Holds a homepage key; the users repository offers only "FAS" and "SEAS" as choices for
        /// it.
        /// </summary>
        [StringLength(20)]
        public string? DefaultHomepage { get; set; }

        public virtual string FullName
        {
            get
            {
                return $"{FirstName} {LastName}";
            }
        }

        /// <summary>
        /// Null names interpolate as empty text, so a user with no names set yields just ", ".
        /// </summary>
        public virtual string SortName
        {
            get
            {
                return $"{LastName}, {FirstName}";
            }
        }

        public virtual string LongDisplayName
        {
            get
            {
                return $"{LastName}, {FirstName} ({UserName})";
            }
        }
    }
}
