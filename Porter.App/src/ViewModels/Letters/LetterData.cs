/*
 * A letter's form data: data-annotation attributes declare the validation rules (required dates,
 * 50-character caps, a 0–100 FTE range), and the constructor starts every collection empty so
 * callers can add items without null checks.
 */
using System.ComponentModel.DataAnnotations;
using Porter.Data.Models;
using Porter.App.Validation;

namespace Porter.App.ViewModels.Letters;

public class LetterData : Referrable
{
  /// <summary>
  /// The range is inclusive and FTE starts at 100, so 0 and 100 pass while 120 fails with this
  /// message.
  /// </summary>
  [Range(0, 100, ErrorMessage = "Must be between 0 and 100.")]
  public decimal FTE { get; set; } = 100;

  public LetterData()
  {
    LetterFunding = new List<LetterFunding>();
    LetterStakeholders = new List<LetterStakeholder>();
    LetterAppointments = new List<LetterAppointment>();
    LetterSignatories = new List<int>();
    LetterCCs = new List<int>();
  }

  public bool ConfirmOnSave { get; set; }

  public string PersonName { get; set; }

  public int Id { get; set; }

  public int MilestoneId { get; set; }

  [Required]
  [StringLength(50)]
  public string Status { get; set; }

  /// <summary>
  /// The date is nullable so Required can flag a missing value; a plain DateTime always holds one
  /// and would never fail.
  /// </summary>
  [Required]
  [RealDate]
  public DateTime? LetterDate { get; set; }

  [RealDate]
  public DateTime? ResponseDate { get; set; }

  [RealDate]
  public DateTime? ResponseDeadline { get; set; }

  [Required]
  [RealDate]
  public DateTime? StartDate { get; set; }

  [RealDate]
  public DateTime? EndDate { get; set; }

  public bool BenefitsEligibility { get; set; }

  public bool EarlyLeave { get; set; }

  public bool EarlyTuitionAssistance { get; set; }

  public string OtherAgreementTerms { get; set; }

  /// <summary>
  /// Without Required, null or empty passes and only text over 50 characters fails.
  /// </summary>
  [StringLength(50)]
  public string LetterType { get; set; }

  [StringLength(50)]
  public string CoursesPerYear { get; set; }

  public bool IsRenewable { get; set; }

  public string Notes { get; set; }

  public virtual Milestone Milestone { get; set; }
  public virtual List<LetterFunding> LetterFunding { get; set; }
  public virtual List<LetterAppointment> LetterAppointments { get; set; }
  public virtual List<int> LetterSignatories { get; set; }
  public virtual List<int> LetterCCs { get; set; }
  public virtual List<LetterStakeholder> LetterStakeholders { get; set; }

}
