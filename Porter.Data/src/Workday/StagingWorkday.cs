/*
 * Declares attribute-annotated entity classes that map rows for people, their appointments and
 * degrees, academic units, and import settings onto tables in the "workday" schema. Person,
 * appointment, degree and academic-unit rows inherit an integer key and a required creation
 * timestamp from the Workday base class. Appointments and degrees each point to one person through
 * StagingPersonId, and a person holds both as collections that its constructor starts empty.
 * Import settings stand alone with typed nullable value columns, and WorkdayMergeReturn carries a
 * single message and has no table or key attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Workday
{
    /// <summary>
    /// Shared base for the entity types: it carries the key and creation time, while each derived
    /// class names its own table.
    /// </summary>
    public class Workday
    {
        /// <summary>
        /// Id is a non-nullable int, so it can never be null; [Key] is what marks it as the primary
        /// key for every derived table.
        /// </summary>
        [Key]
        [Required]
        public int Id { get; set; }

        /// <summary>
        /// DataType(DateTime) is only a formatting and display hint and does not change the column
        /// type, so the time of day is kept here, unlike the date-only columns declared with
        /// Column(TypeName = "date").
        /// </summary>
        [Required]
        [DataType(DataType.DateTime)]
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>
    /// Flat record of one academic unit, with a name/id string pair for each level of its
    /// hierarchy.
    /// </summary>
    [Table("AcademicUnits", Schema = "workday")]
    public class WorkdayAcademicUnit : Workday
    {
        /// <summary>
        /// Nullable, so a unit row can be saved before or without this link being set.
        /// </summary>
        public int? ActualAcademicUnitId { get; set; }

        /// <summary>
        /// MaxLength sets the database column length, and StringLength gives the same limit to
        /// validation; both must be changed together to keep schema and validation in step.
        /// </summary>
        [MaxLength(100)]
        [StringLength(100)]
        public string? AcademicUnitName { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? Subtype { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? SubtypeId { get; set; }

        /// <summary>
        /// A single 500-character string; nothing here splits or checks its contents.
        /// </summary>
        [MaxLength(500)]
        [StringLength(500)]
        public string? SupervisoryOrgs { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? WorkdayReferenceId { get; set; }

        // Areas 1 - 6
        [MaxLength(100)]
        [StringLength(100)]
        public string? SectName { get; set; }

        /// <summary>
        /// Each level below stores a display name and an id as separate 100-character strings, and
        /// either one may be null on its own.
        /// </summary>
        [MaxLength(100)]
        [StringLength(100)]
        public string? SectId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? ProgName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? ProgId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? DeptName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? DeptId { get; set; }

        /// <summary>
        /// No StringLength here, but MaxLength(100) still limits the column and validation; Display
        /// only changes the label shown in the UI.
        /// </summary>
        [MaxLength(100)]
        [Display(Name = "Divn name")]
        public string? DivnName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? DivnId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? SchoolName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? SchoolId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? FasName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? FasId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? Office1Name { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? Office1Id { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? Office2Name { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? Office2Id { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcadInstitute { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcadInstituteId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcadCenter { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcadCenterId { get; set; }

        /// <summary>
        /// Stored as free text of up to 50 characters rather than a bool, so no true/false parsing
        /// happens at this layer.
        /// </summary>
        [MaxLength(50)]
        [StringLength(50)]
        public string? Inactive { get; set; }

        /// <summary>
        /// The SQL "date" type keeps only the calendar day, so a value such as 2020-03-01 14:30 is
        /// saved as 2020-03-01.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime? EffDate { get; set; }
    }

    /// <summary>
    /// One appointment row belonging to exactly one person through StagingPersonId.
    /// </summary>
    [Table("Appointments", Schema = "workday")]
    public class WorkdayAppointment : Workday
    {
        /// <summary>
        /// Foreign key value for the WorkdayPerson navigation below; it must match an existing
        /// person's Id when the row is saved.
        /// </summary>
        [Required]
        public int StagingPersonId { get; set; }

        public decimal? TimeInRank { get; set; }

        [Column(TypeName = "date")]
        public DateTime? ReviewDeadline { get; set; }

        [Column(TypeName = "date")]
        public DateTime? HighestTermEndDate { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? FastapDecision { get; set; }

        /// <summary>
        /// Nullable, so the status has three states: true, false, or unknown (null).
        /// </summary>
        public bool? CurrentApptStatus { get; set; }

        [Column(TypeName = "date")]
        public DateTime? RankStartDate { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? ApptAcademicUnit { get; set; }

        /// <summary>
        /// The level 3, 4 and 5 fields each come as a 200-character name and id pair, and any of
        /// them may be absent.
        /// </summary>
        [MaxLength(200)]
        [StringLength(200)]
        public string? AuhLevel3 { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? AuhLevel3Id { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? AuhLevel4 { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? AuhLevel4Id { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? AuhLevel5 { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? AuhLevel5Id { get; set; }

        [Column(TypeName = "date")]
        public DateTime? ApptStartDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? ApptEndDate { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcademicRank { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcademicRankId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcademicTenureStatus { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? AcademicTenureStatusId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? TrackType { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? TrackTypeId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? TrackTypeCategory { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? TrackTypeCategoryId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? ApptIdentifier { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? ApptIdentifierId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? ApptIdentifierType { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? ApptIdentifierTypeId { get; set; }

        [Column(TypeName = "date")]
        public DateTime? TrackStartDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? TrackEndDate { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? TrackEndReason { get; set; }

        [Column(TypeName = "date")]
        public DateTime? FastapDecisionDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? TenureProbationaryEndDate { get; set; }

        #region Relationships
        /// <summary>
        /// null! only quiets the compiler's nullable warning; the navigation stays null until it is
        /// assigned or loaded, and [Required] makes the relationship mandatory.
        /// </summary>
        [Required]
        [ForeignKey("StagingPersonId")]
        public WorkdayPerson WorkdayPerson { get; set; } = null!;
        #endregion
    }

    /// <summary>
    /// One degree row belonging to exactly one person through StagingPersonId.
    /// </summary>
    [Table("Degrees", Schema = "workday")]
    public class WorkdayDegree : Workday
    {
        [Required]
        public int StagingPersonId { get; set; }

        [MaxLength(250)]
        [StringLength(250)]
        public string? Name { get; set; }

        /// <summary>
        /// Nullable and unconstrained, so nothing here orders degrees or keeps the values unique.
        /// </summary>
        [Display(Name = "Sort order")]
        public int? SortOrder { get; set; }

        [MaxLength(250)]
        [StringLength(250)]
        public string? FieldOfStudy { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? SchoolLocation { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? SchoolName { get; set; }

        /// <summary>
        /// A plain nullable int with no range check; any year value is accepted.
        /// </summary>
        [Display(Name = "Year received")]
        public int? YearReceived { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? DegreeCode { get; set; }

        #region Relationships
        /// <summary>
        /// Same mandatory link to the owning person as on appointments; a degree cannot be saved
        /// without a matching person Id.
        /// </summary>
        [Required]
        [ForeignKey("StagingPersonId")]
        public WorkdayPerson WorkdayPerson { get; set; } = null!;
        #endregion
    }

    /// <summary>
    /// Does not inherit Workday, so a setting row has its own key and no CreatedOn timestamp.
    /// </summary>
    [Table("ImportSettings", Schema = "workday")]
    public class WorkdayImportSetting
    {
        [Key]
        [Required]
        public int Id { get; set; }

        /// <summary>
        /// AllowEmptyStrings = true lets validation accept "" while still rejecting null, so the
        /// column stays non-nullable.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [MaxLength(50)]
        [StringLength(50)]
        public string Name { get; set; } = null!;

        /// <summary>
        /// Each value type has its own nullable column, and nothing here limits how many of them
        /// are set for one Name.
        /// </summary>
        public bool? BitValue { get; set; }

        public int? IntValue { get; set; }

        public decimal? DecimalValue { get; set; }

        [MaxLength(2000)]
        [StringLength(2000)]
        public string? StringValue { get; set; }
    }

    /// <summary>
    /// Holds a single optional message string and has no Key or Table attribute.
    /// </summary>
    public class WorkdayMergeReturn
    {
        public string? Message { get; set; }
    }

    /// <summary>
    /// One person row; the Appointments and Degrees tables refer back to its Id through
    /// StagingPersonId.
    /// </summary>
    [Table("Persons", Schema = "workday")]
    public class WorkdayPerson : Workday
    {
        public int? ActualPersonId { get; set; }

        /// <summary>
        /// Like the setting Name, validation accepts an empty string here but rejects null.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [MaxLength(50)]
        [StringLength(50)]
        public string Source { get; set; } = null!;

        /// <summary>
        /// Required but separate from the Id key; no unique constraint on it is declared here.
        /// </summary>
        [Required]
        public int Upi { get; set; }

        /// <summary>
        /// The 10-character limit is enforced both by the column length and by validation.
        /// </summary>
        [MaxLength(10)]
        [StringLength(10)]
        public string? NetId { get; set; }

        public int? EmployeeId { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? LegalLastName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? LegalFirstName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? LegalMiddleName { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? LegalNamePrefix { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? LegalNameSuffix { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? LegalFullName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? PreferredLastName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? PreferredFirstName { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? PreferredMiddleName { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? PreferredNamePrefix { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? PreferredNameSuffix { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? PrimaryWorkEmail { get; set; }

        public bool? IsCurrent { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? Gender { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? GenderCode { get; set; }

        [Column(TypeName = "date")]
        public DateTime? AcademicTenureDate { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? BusinessTitle { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? CitizenshipCountries { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? CitizenshipStatus { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? CitizenshipStatusId { get; set; }

        [Column(TypeName = "date")]
        public DateTime? ContinuousServiceDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? DateOfBirth { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? EmployeeType { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? EmployeeTypeId { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? Ethnicities { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? EthnicitiesIds { get; set; }

        /// <summary>
        /// A nullable decimal with no precision attribute, so the column scale is not set in this
        /// class.
        /// </summary>
        public decimal? Fte { get; set; }

        public bool? HasTenure { get; set; }

        [Column(TypeName = "date")]
        public DateTime? HireDate { get; set; }

        public bool? IsHispanicOrLatino { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? MaritalStatus { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? MaritalStatusId { get; set; }

        [Column(TypeName = "date")]
        public DateTime? OriginalHireDate { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? PrimaryNationality { get; set; }

        [Column(TypeName = "date")]
        public DateTime? RetirementDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? TerminationDate { get; set; }

        [MaxLength(500)]
        [StringLength(500)]
        public string? TerminationReason { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? SupervisoryOrg { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? SupervisoryOrgId { get; set; }

        [Column(TypeName = "date")]
        public DateTime? TtcEnd { get; set; }

        [MaxLength(200)]
        [StringLength(200)]
        public string? Address { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? City { get; set; }

        [MaxLength(100)]
        [StringLength(100)]
        public string? State { get; set; }

        [MaxLength(10)]
        [StringLength(10)]
        public string? StateCode { get; set; }

        /// <summary>
        /// DataType.PostalCode is a display hint only, and the value is not checked against any
        /// postal format.
        /// </summary>
        [MaxLength(20)]
        [StringLength(20)]
        [DataType(DataType.PostalCode)]
        public string? Zip { get; set; }

        [MaxLength(50)]
        [StringLength(50)]
        public string? HomePhone { get; set; }

        /// <summary>
        /// Unlike the appointment columns of the same name, these two use no "date" column type, so
        /// they keep the time of day.
        /// </summary>
        [DataType(DataType.DateTime)]
        public DateTime? HighestTermEndDate { get; set; }

        [DataType(DataType.DateTime)]
        public DateTime? ReviewDeadline { get; set; }

        public int? WDIFPositionId { get; set; }

        #region Relationships
        /// <summary>
        /// Inverse side of the StagingPersonId relationship declared on WorkdayAppointment.
        /// </summary>
        public ICollection<WorkdayAppointment> WorkdayAppointments { get; set; }
        public ICollection<WorkdayDegree> WorkdayDegrees { get; set; }
        #endregion Relationships

        /// <summary>
        /// Starts both collections as empty lists so code can add appointments or degrees to a new
        /// person without a null check; when the person is saved, each added child takes the
        /// person's Id as its StagingPersonId.
        /// </summary>
        public WorkdayPerson()
        {
            WorkdayAppointments = new List<WorkdayAppointment>();
            WorkdayDegrees = new List<WorkdayDegree>();
        }
    }
}
