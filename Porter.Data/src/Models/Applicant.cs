using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models;

/// <summary>
/// Represents an applicant for a faculty position
/// </summary>
public class Applicant : ModifiableEntity
{
    /// <summary>
    /// Required on a non-nullable int never fails validation, because 0 counts as a value. The
    /// foreign key constraint is what rejects an unknown person.
    /// </summary>
    [Required]
    public int PersonId { get; set; }

    /// <summary>
    /// The same holds here: a missing SearchId arrives as 0 and is caught by the foreign key, not
    /// by this attribute.
    /// </summary>
    [Required]
    public int SearchId { get; set; }

    /// <summary>
    /// The origin of the applicant as a single-character code
    /// </summary>
    [Required]
    [StringLength(1)]
    public string Source { get; set; }

    /// <summary>
    /// The first name of the applicant
    /// </summary>
    [Required]
    [StringLength(100)]
    public string FirstName { get; set; }

    /// <summary>
    /// The middle name of the applicant
    /// </summary>
    [StringLength(100)]
    public string MiddleName { get; set; }

    /// <summary>
    /// The last name of the applicant
    /// </summary>
    [Required]
    [StringLength(100)]
    public string LastName { get; set; }

    /// <summary>
    /// The full legal name of the applicant
    /// </summary>
    [Required]
    [StringLength(200)]
    public string FullLegalName { get; set; }

    /// <summary>
    /// Email address of the applicant
    /// </summary>
    [StringLength(100)]
    public string Email { get; set; }

    /// <summary>
    /// The first line of the applicant's address
    /// </summary>
    [StringLength(100)]
    public string Address { get; set; }
    
    /// <summary>
    /// The second line of the applicant's address
    /// </summary>
    [StringLength(100)]
    public string Address2 { get; set; }

    /// <summary>
    /// The city of the applicant's address
    /// </summary>
    [StringLength(50)]
    public string City { get; set; }

    /// <summary>
    /// The state of the applicant's address
    /// </summary>
    [StringLength(2)]
    public string State { get; set; }

    /// <summary>
    /// The zip code of the applicant's address
    /// </summary>
    [StringLength(10)]
    public string Zip { get; set; }

    /// <summary>
    /// The country of the applicant's address
    /// </summary>
    [StringLength(50)]
    public string Country { get; set; }

    /// <summary>
    /// The phone number of the applicant
    /// </summary>
    [StringLength(50)]
    public string Phone { get; set; }

    /// <summary>
    /// The highest degree the applicant has earned
    /// </summary>
    [StringLength(50)]
    public string HighestDegree { get; set; }

    /// <summary>
    /// The school where the highest degree was earned
    /// </summary>
    [StringLength(100)]
    public string HighestDegreeSchool { get; set; }

    /// <summary>
    /// The year the highest degree was earned
    /// </summary>
    [Range(1900, 2100,
        ErrorMessage ="Highest Degree Year must be between 1900 and 2100")
    ]
    public int? HighestDegreeYear { get; set; } 

    /// <summary>
    /// The status of the application
    /// </summary>
    [StringLength(50)]
    public string ApplicationStatus { get; set; }

    /// <summary>
    /// The level of completeness of the information for the applicant record
    /// </summary>
    [StringLength(50)]
    public string CompletenessLevel { get; set; }

    /// <summary>
    /// The average rating of the applicant
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal? AverageRating { get; set; }

    /// <summary>
    /// The gender of the applicant
    /// </summary>
    [StringLength(50)]
    public string Gender { get; set; }

    /// <summary>
    /// The ethnicity of the applicant
    /// </summary>
    [StringLength(100)]
    public string Ethnicity { get; set; }

    /// <summary>
    /// The race of the applicant
    /// </summary>
    [StringLength(100)]
    public string Race { get; set; }

    /// <summary>
    /// The disability of the applicant
    /// </summary>
    [StringLength(1)]
    public string Disability { get; set; }

    /// <summary>
    /// The veteran status of the applicant
    /// </summary>
    [StringLength(1)]
    public string VeteranStatus { get; set; }

    /// <summary>
    /// Record id for the related Incitefull applicant
    /// </summary>
    [Column("IFApplicantId")]
    public int? IFApplicantId { get; set; }

    /// <summary>
    /// Whether the applicant was tenured at their prior institution
    /// </summary>
    public bool IsTenuredAtBeforeInst { get; set; }

    /// <summary>
    /// If the applicant has been selected as a qualified for offer
    /// </summary>
    public bool? IsQualifiedForOffer { get; set; }

    /// <summary>
    /// The rank of the applicant at their prior institution
    /// </summary>
    [StringLength(50)]
    public string RankAtBeforeInst { get; set; }

    /// <summary>
    /// Navigation property for the associated Person
    /// </summary>
    [ForeignKey("PersonId")]
    [InverseProperty("Applicants")]
    public virtual Person Person { get; set; }

    /// <summary>
    /// Navigation property for the associated Search
    /// </summary>
    [ForeignKey("SearchId")]
    [InverseProperty("Applicants")]
    public virtual Search Search { get; set; }
}
