/*
 * Join entity for the many-to-many link between cluster hires and academic units. Each row pairs
 * one ClusterHireId with one AcademicUnitId and exposes both navigations.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

public class ClusterHiresAcademicUnits
{
    public int ClusterHireId { get; set; }
    public int AcademicUnitId { get; set; }

    [ForeignKey("AcademicUnitId")]
    [InverseProperty("ClusterHiresAcademicUnits")]
    public virtual AcademicUnit AcademicUnit { get; set; }

    [ForeignKey("ClusterHireId")]
    [InverseProperty("ClusterHiresAcademicUnits")]
    public virtual ClusterHire ClusterHire { get; set; }
}
