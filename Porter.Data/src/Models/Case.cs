using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

/// <summary>
/// A review case. It starts as a full review, with no votes attached.
/// </summary>
public class Case : ModifiableEntity
{
    /// <summary>
    /// Votes is created empty so that votes can be added before the case is saved.
    /// </summary>
    public Case()
    {
        Votes = new HashSet<Vote>();
    }

    /// <summary>
    /// The column name is given explicitly so that the database name stays fixed even if the
    /// property is renamed.
    /// </summary>
    [Column("FASTAPSystem")]
    [StringLength(50)]
    public string FASTAPSystem { get; set; }

    /// <summary>
    /// Determines whether a case is a full review
    /// </summary>
    public bool IsFullReview { get; set; } = true;

    /// <summary>
    /// Determines whether a case is treated as an eminence exception.
    /// </summary>
    public bool IsEminenceException { get; set; }

    /// <summary>
    /// FromRank is optional while ToRank is required, so a case can record a target rank without a
    /// prior rank.
    /// </summary>
    [StringLength(50)]
    public string FromRank { get; set; }

    /// <summary>
    /// CaseType and NextStep are also required strings of at most 50 characters. Saving fails if
    /// any of them is null.
    /// </summary>
    [Required]
    [StringLength(50)]
    public string ToRank { get; set; }

    [Required]
    [StringLength(50)]
    public string CaseType { get; set; }

    /// <summary>
    /// The next step of the case
    /// </summary>
    [Required]
    [StringLength(50)]
    public string NextStep { get; set; }

    /// <summary>
    /// Date that the case is due
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? DueDate { get; set; }

    /// <summary>
    /// Reason for the case to be cancelled.
    /// </summary>
    [StringLength(50)]
    public string CancellationReason { get; set; }

    /// <summary>
    /// User-entered notes about the case.
    /// </summary>
    public string Notes { get; set; }

    #region System Integration Fields
    /// <summary>
    /// Record id for the related Incitefull case
    /// </summary>
    [Column("IFCaseId")]
    public int? IFCaseId { get; set; }

    /// <summary>
    /// The current step of the Incitefull case
    /// </summary>
    [Column("IFCurrentStep")]
    [StringLength(50)]
    public string IFCurrentStep { get; set; }

    /// <summary>
    /// the current IF committee
    /// </summary>
    [Column("IFCurrentCommittee")]
    [StringLength(500)]
    public string IFCurrentCommittee { get; set; }

    /// <summary>
    /// the date the IF case was created
    /// </summary>
    [Column("IFCreationDate", TypeName = "datetime")]
    public DateTime? IFCreationDate { get; set; }

    /// <summary>
    /// The date the IF case was closed
    /// </summary>
    [Column("IFCloseDate", TypeName = "datetime")]
    public DateTime? IFCloseDate { get; set; }

    /// <summary>
    /// The due date of the IF case
    /// </summary>
    [Column("IFDueDate", TypeName = "date")]
    public DateTime? IFDueDate { get; set; }

    /// <summary>
    /// The current status of the IF case
    /// </summary>
    [Column("IFStatus")]
    [StringLength(50)]
    public string IFStatus { get; set; }
    #endregion

    #region future appointment fields
    /// <summary>
    /// The start date of the future appointment the case pertains to
    /// </summary>
    [Column("FutureApptStartDate", TypeName = "date")]
    public DateTime? FutureApptStartDate { get; set; }

    /// <summary>
    /// Whether the future appointment start date is locked
    /// </summary>
    public bool IsFutureApptStartDateLocked {get;set;}

    /// <summary>
    /// The end date of the future appointment the case pertains to
    /// </summary>
    [Column("FutureApptEndDate", TypeName = "date")]
    public DateTime? FutureApptEndDate { get; set; }

    /// <summary>
    /// Whether the future appointment end date is locked
    /// </summary>
    public bool IsFutureApptEndDateLocked { get; set; }
    #endregion

    /// <summary>
    /// Relationship with Milestone entity
    /// </summary>
    [InverseProperty("Case")]
    public virtual Milestone Milestone { get; set; }

    /// <summary>
    /// Relationship with Vote entities
    /// </summary>
    [InverseProperty("Case")]
    public virtual ICollection<Vote> Votes { get; set; }
}
