using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

/// <summary>
/// Represents a cluster hire for a faculty position
/// </summary>
public class ClusterHire : Entity
{
    /// <summary>
    /// Both collections start empty so that units and searches can be attached before the first
    /// save.
    /// </summary>
    public ClusterHire()
    {
        ClusterHiresAcademicUnits = new HashSet<ClusterHiresAcademicUnits>();
        Searches = new HashSet<Search>();
    }

    /// <summary>
    /// The topic of the cluster hire
    /// </summary>
    [Required]
    [Column(TypeName = "text")]
    public string Topic { get; set; }

    /// <summary>
    /// The submission date of the cluster hire
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime SubmissionDate { get; set; }

    /// <summary>
    /// The response date of the cluster hire
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? ResponseDate { get; set; }

    /// <summary>
    /// The status of the cluster hire
    /// </summary>
    [Required]
    [StringLength(50)]
    public string Status { get; set; }

    /// <summary>
    /// The reason for cancelation of the cluster hire
    /// </summary>
    [Column(TypeName = "text")]
    public string CancelationReason { get; set; }

    /// <summary>
    /// Notes about the cluster hire
    /// </summary>
    [Column(TypeName = "text")]
    public string Notes { get; set; }

    /// <summary>
    /// Navigation property for the many-to-many relationship with AcademicUnit
    /// </summary>
    [InverseProperty("ClusterHire")]
    public virtual ICollection<ClusterHiresAcademicUnits> ClusterHiresAcademicUnits {get;set;}

    /// <summary>
    /// Navigation property for the associated Searches
    /// </summary>
    [InverseProperty("ClusterHire")]
    public virtual ICollection<Search> Searches { get; set; }
}
