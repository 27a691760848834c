/*
 * Describes a school with Workday identifiers, location codes and an inactive flag. Milestones
 * reference it as the before or after institution.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class School : ModifiableEntity
    {
        [Required]
        [StringLength(500)]
        public string SchoolName { get; set; }

        [StringLength(500)]
        public string SchoolWorkdayId { get; set; }

        [StringLength(500)]
        public string SchoolType { get; set; }

        [StringLength(500)]
        public string SchoolTypeWorkdayId { get; set; }

        [StringLength(200)]
        public string StateProvinceName { get; set; }

        [StringLength(3)]
        public string StateProvinceCode { get; set; }

        [StringLength(200)]
        public string CountryName { get; set; }

        [StringLength(3)]
        public string CountryCode { get; set; }

        [Required]
        public bool IsInactive { get; set; }

        /// <summary>
        /// Appends the country code when one is present: SchoolName "Example" with CountryCode "GB"
        /// gives "Example (GB)". A null or empty code gives the name alone. Not stored.
        /// </summary>
        [NotMapped]
        public string DisplayName => !string.IsNullOrEmpty(CountryCode) ? $"{SchoolName} ({CountryCode})" : SchoolName;

        /// <summary>
        /// These collections are neither virtual nor created in a constructor, so they are null
        /// until assigned or loaded.
        /// </summary>
        [InverseProperty("BeforeInstitution")]
        public ICollection<Milestone> BeforeMilestones { get; set; }

        [InverseProperty("AfterInstitution")]
        public ICollection<Milestone> AfterMilestones { get; set; }
    }
}
