/*
 * Represents one letter tied to a single milestone through MilestoneId, with its dates, terms and
 * notes. Three child collections hang off it (funding lines, stakeholders and appointments), and
 * each child points back through its own Letter property.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Porter.Data.Models;

public class Letter : ModifiableEntity
{
    /// <summary>
    /// Starts each collection as an empty HashSet, so children can be added to a new letter without
    /// null checks.
    /// </summary>
    public Letter()
    {
        LetterFunding = new HashSet<LetterFunding>();
        LetterStakeholders = new HashSet<LetterStakeholder>();
        LetterAppointments = new HashSet<LetterAppointment>();
    }

    /// <summary>
    /// FTE starts at 100 and IsRenewable at true for a letter built in code; values loaded from the
    /// database replace them.
    /// </summary>
    public decimal FTE { get; set; } = 100;
    public bool IsRenewable { get; set; } = true;
    public int MilestoneId { get; set; }

    [Required, StringLength(50)]
    public string Status { get; set; }

    [Column(TypeName = "date")]
    public DateTime? LetterDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? ResponseDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? ResponseDeadline { get; set; }

    [Column(TypeName = "date")]
    public DateTime? StartDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? EndDate { get; set; }

    public bool? EarlyLeave { get; set; }
    public bool? EarlyTuitionAssistance { get; set; }

    [Column(TypeName = "text")]
    public string OtherAgreementTerms { get; set; }

    [StringLength(50)]
    public string LetterType { get; set; }

    /// <summary>
    /// CoursesPerYear is a string of up to 50 characters, so it can hold non-numeric text.
    /// </summary>
    [StringLength(50)]
    public string CoursesPerYear { get; set; }
    public bool BenefitsEligibility { get; set; }

    [Column(TypeName = "text")]
    public string Notes { get; set; }

    [ForeignKey(nameof(MilestoneId))]
    [InverseProperty(nameof(Milestone.Letters))]
    public virtual Milestone Milestone { get; set; }

    /// <summary>
    /// This property has the same name as the LetterFunding class, so the type is written
    /// Models.LetterFunding. Plain nameof(LetterFunding.Letter) would bind to this collection,
    /// which has no Letter member.
    /// </summary>
    [InverseProperty(nameof(Models.LetterFunding.Letter))]
    public virtual ICollection<LetterFunding> LetterFunding { get; set; }

    [InverseProperty(nameof(LetterStakeholder.Letter))]
    public virtual ICollection<LetterStakeholder> LetterStakeholders { get; set; }

    [InverseProperty(nameof(LetterAppointment.Letter))]
    public virtual ICollection<LetterAppointment> LetterAppointments { get; set; }
}
