/*
 * Holds the edit and create data for a person's departure, with the required person, type and
 * dates checked by data annotations. DivisionDisplay builds a summary from the Divisions list.
 */
using Porter.App.Validation;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Departures;

// Edit/Create DTO
public class DepartureData
{
    public DepartureData()
    {
        Divisions = [];
    }

    public int? PersonId { get; set; }
    public int? MilestoneId { get; set; }
    /// <summary>
    /// Validation keys on the name field; PersonId carries no Required attribute of its own.
    /// </summary>
    [Required(ErrorMessage = "You must select a valid person from the drop-down list")]
    public string PersonName { get; set; }
    public List<string?> Divisions { get; set; }

    public int? AfterInstitutionId { get; set; }
    public string? AfterInstitutionName { get; set; }
    public string? AfterInstitutionOther { get; set; }

    public string? LeavingReason { get; set; }

    [RealDate]
    public DateTime? TerminationDate { get; set; }
    [RealDate]
    public DateTime? RetirementDate { get; set; }

    [Required]
    public int Id { get; set; }

    [Required]
    [RealDate]
    [Display(Name = "Initiation Date")]
    public DateTime? InitiationDate { get; set; }

    [RealDate]
    [Display(Name = "Phased Retirement Start Date")]
    public DateTime? PhasedRetirementStartDate { get; set; }
    [Required]
    [Display(Name = "Departure Type")]
    public string Type { get; set; }
    [Required]
    [RealDate]
    [Display(Name = "Departure Date")]
    public DateTime? DepartureDate { get; set; }
    /// <summary>
    /// A byte, so any rating lies between 0 and 255.
    /// </summary>
    public byte? NextPlacementRating { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// Returns null for a null or empty list, otherwise joins the non-empty entries with "; ". [A,
    /// null, "", B] gives "A; B", while a list of only null or empty entries gives an empty string,
    /// not null.
    /// </summary>
    public string? DivisionDisplay { get
        {
            if (Divisions == null || (Divisions != null && Divisions.Count == 0))
            {
                return null;
            }
            return string.Join("; ", Divisions.Where(x => !String.IsNullOrEmpty(x)));
        } }
}
