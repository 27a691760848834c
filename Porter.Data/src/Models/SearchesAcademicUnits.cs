/*
 * Joins a search to an academic unit and flags whether that unit is primary, which
 * Search.GetDivisionSortOrder ranks first. It carries its own ModifiedOn and ModifiedBy columns
 * instead of inheriting ModifiableEntity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    public class SearchesAcademicUnits
    {
        public int SearchId { get; set; }

        public int AcademicUnitId { get; set; }

        public bool IsPrimary { get; set; }

        [Column(TypeName = "datetime")]
        public DateTime? ModifiedOn { get; set; }

        [StringLength(50)]
        public string ModifiedBy { get; set; }

        [ForeignKey("AcademicUnitId")]
        [InverseProperty("SearchesAcademicUnits")]
        public virtual AcademicUnit AcademicUnit { get; set; }

        [ForeignKey("SearchId")]
        [InverseProperty("SearchesAcademicUnits")]
        public virtual Search Search { get; set; }
    }
}
