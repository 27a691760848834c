using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

/// <summary>
/// Represents an academic appointment for a person
/// </summary>
public class Appointment : ModifiableEntity
{
    /// <summary>
    /// Foreign key to AcademicUnit
    /// </summary>
    public int AcademicUnitId { get; set; }

    /// <summary>
    /// Foreign key to Person
    /// </summary>
    public int PersonId { get; set; }

    /// <summary>
    /// Indicates if this is the current / active appointment for the person
    /// </summary>
    public bool IsCurrent { get; set; }

    /// <summary>
    /// The date when the appointment starts
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime ApptStartDate { get; set; }

    /// <summary>
    /// The date when the appointment ends
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? ApptEndDate { get; set; }

    /// <summary>
    /// The rank of the person in this appointment
    /// </summary>
    [StringLength(500)]
    public string AcademicRank { get; set; }

    /// <summary>
    /// The academic tenure status of the person in this appointment
    /// </summary>
    [StringLength(500)]
    public string AcademicTenureStatus { get; set; }

    /// <summary>
    /// The time in the current rank
    /// </summary>
    [Column("TimeInRank", TypeName = "decimal(18, 2)")]
    public decimal? TimeInRank { get; set; }

    /// <summary>
    /// The type of track
    /// </summary>
    [Required]
    [StringLength(500)]
    public string TrackType { get; set; }

    /// <summary>
    /// The category of the track
    /// </summary>
    [Required]
    [StringLength(500)]
    public string TrackTypeCategory { get; set; }

    /// <summary>
    /// The start date of the track
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? TrackStartDate { get; set; }

    /// <summary>
    /// The end date of the track
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? TrackEndDate { get; set; }

    /// <summary>
    /// The reason for the end of the track
    /// </summary>
    [StringLength(500)]
    public string TrackEndReason { get; set; }

    /// <summary>
    /// The type of appointment
    /// </summary>
    [Required]
    [StringLength(500)]
    public string ApptType { get; set; }

    /// <summary>
    /// The FAS TAP decision
    /// </summary>
    [Column("FASTAPDecision")]
    [StringLength(500)]
    public string FASTAPDecision { get; set; }

    /// <summary>
    /// The date of the FAS TAP decision
    /// </summary>
    [Column("FASTAPDecisionDate", TypeName = "date")]
    public DateTime? FASTAPDecisionDate { get; set; }

    /// <summary>
    /// The end date of the probationary period
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? ProbationaryEndDate { get; set; }

    /// <summary>
    /// Navigation property for the associated AcademicUnit
    /// </summary>
    [ForeignKey("AcademicUnitId")]
    [InverseProperty("Appointments")]
    public virtual AcademicUnit AcademicUnit { get; set; }

    /// <summary>
    /// Navigation property for the associated Person
    /// </summary>
    [ForeignKey("PersonId")]
    [InverseProperty("Appointments")]
    public virtual Person Person { get; set; }
}
