/*
 * Links a person to an academic unit under a required role name, with an optional date-only start
 * and end. It forms the child side of AcademicUnit.AcademicUnitRoles and the person's
 * AcademicUnitRoles collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class AcademicUnitRole : ModifiableEntity
{
    public int AcademicUnitId { get; set; }
    public int PersonId { get; set; }

    [Required]
    [StringLength(50)]
    public string Role { get; set; }

    /// <summary>
    /// Null start or end means that date is not set.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? StartDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? EndDate { get; set; }

    [ForeignKey("AcademicUnitId")]
    [InverseProperty("AcademicUnitRoles")]
    public virtual AcademicUnit AcademicUnit { get; set; }

    [ForeignKey("PersonId")]
    [InverseProperty("AcademicUnitRoles")]
    public virtual Person Person { get; set; }
}
