/*
 * Entity classes mapped to tables in the workday schema, plus one plain result type. Six of the
 * entities inherit a long key, a creation time and a one-character status from a shared base
 * class, while the import settings table stands alone with an int key. Persons own appointment and
 * degree rows, which point back through StagingPersonId; academic units, leaves and schools
 * declare no relationships. Data-annotation attributes set the column lengths and types that
 * Entity Framework uses for mapping and for validation before saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.DataImporter.Models
{
	/// <summary>
	/// Shared base for the staged rows: Id, CreatedOn and StatusCode are present on every derived
	/// entity.
	/// </summary>
	public class Workday
	{
		[Required, Key]
		public long Id { get; set; }
		[Required, DataType(DataType.DateTime)]
		public DateTime CreatedOn { get; set; }
		/// <summary>
		/// Required rejects null and blank text and StringLength(1) caps it at one, so the status
		/// must be one non-blank character in a fixed char column.
		/// </summary>
		[Required, Column(TypeName = "char"), StringLength(1)]
		public string StatusCode { get; set; }
	}
	/// <summary>
	/// Staged academic unit that flattens its place in the hierarchy into name and id pairs, one
	/// pair for each level from section up to center.
	/// </summary>
	[Table("AcademicUnits", Schema = "workday")]
	public class WorkdayAcademicUnit : Workday
	{
		/// <summary>
		/// Nullable, so a row can exist before any value is assigned here.
		/// </summary>
		public int? ActualAcademicUnitId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcademicUnitName { get; set; }
		[StringLength(50), MaxLength(50)]
		public string Subtype { get; set; }
		[StringLength(50), MaxLength(50)]
		public string SubtypeId { get; set; }
		[StringLength(500), MaxLength(500)]
		public string SupervisoryOrgs { get; set; }
		[StringLength(200), MaxLength(200)]
		public string WorkdayReferenceId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string SectName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string SectId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string ProgName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string ProgId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string DeptName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string DeptId { get; set; }
		/// <summary>
		/// Unlike its neighbours this field has no StringLength, so only MaxLength limits it; the
		/// Display name affects labels only.
		/// </summary>
		[MaxLength(100), Display(Name = "Divn name")]
		public string DivnName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string DivnId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string SchoolName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string SchoolId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string FasName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string FasId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string Office1Name { get; set; }
		[StringLength(100), MaxLength(100)]
		public string Office1Id { get; set; }
		[StringLength(100), MaxLength(100)]
		public string Office2Name { get; set; }
		[StringLength(100), MaxLength(100)]
		public string Office2Id { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcadInstitute { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcadInstituteId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcadCenter { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcadCenterId { get; set; }
		/// <summary>
		/// Held as text up to 50 characters rather than as a bool, unlike IsInactive on
		/// WorkdaySchool.
		/// </summary>
		[StringLength(50), MaxLength(50)]
		public string Inactive { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? EffDate { get; set; }
	}
	/// <summary>
	/// Staged appointment that belongs to exactly one staged person through StagingPersonId.
	/// </summary>
	[Table("Appointments", Schema = "workday")]
	public class WorkdayAppointment : Workday
	{
		[Required]
		public long StagingPersonId { get; set; }
		public decimal? TimeInRank { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? ReviewDeadline { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? HighestTermEndDate { get; set; }
		[StringLength(50), MaxLength(50)]
		public string FastapDecision { get; set; }
		/// <summary>
		/// Nullable bool, so null, true and false are three distinct stored states.
		/// </summary>
		public bool? CurrentApptStatus { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? RankStartDate { get; set; }
		[StringLength(200), MaxLength(200)]
		public string ApptAcademicUnit { get; set; }
		[StringLength(200), MaxLength(200)]
		public string ApptAcademicUnitId { get; set; }
		/// <summary>
		/// Each level is stored as a name field and a matching Id field, both up to 200 characters.
		/// </summary>
		[StringLength(200), MaxLength(200)]
		public string AuhLevel3 { get; set; }
		[StringLength(200), MaxLength(200)]
		public string AuhLevel3Id { get; set; }
		[StringLength(200), MaxLength(200)]
		public string AuhLevel4 { get; set; }
		[StringLength(200), MaxLength(200)]
		public string AuhLevel4Id { get; set; }
		[StringLength(200), MaxLength(200)]
		public string AuhLevel5 { get; set; }
		[StringLength(200), MaxLength(200)]
		public string AuhLevel5Id { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? ApptStartDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? ApptEndDate { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcademicRank { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcademicRankId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcademicTenureStatus { get; set; }
		[StringLength(100), MaxLength(100)]
		public string AcademicTenureStatusId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string TrackType { get; set; }
		[StringLength(100), MaxLength(100)]
		public string TrackTypeId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string TrackTypeCategory { get; set; }
		[StringLength(100), MaxLength(100)]
		public string TrackTypeCategoryId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string ApptIdentifier { get; set; }
		[StringLength(100), MaxLength(100)]
		public string ApptIdentifierId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string ApptIdentifierType { get; set; }
		[StringLength(100), MaxLength(100)]
		public string ApptIdentifierTypeId { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? TrackStartDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? TrackEndDate { get; set; }
		[StringLength(500), MaxLength(500)]
		public string TrackEndReason { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? FastapDecisionDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? TenureProbationaryEndDate { get; set; }

		/// <summary>
		/// Required on the navigation makes the relationship mandatory, so EF keeps the key column
		/// not null and by convention cascades deletes from the person to this row.
		/// </summary>
		[ForeignKey("StagingPersonId"), Required]
		public WorkdayPerson WorkdayPerson { get; set; }
	}

	/// <summary>
	/// Staged degree that belongs to one staged person; it uses the same required key and
	/// navigation pattern as appointments.
	/// </summary>
	[Table("Degrees", Schema = "workday")]
	public class WorkdayDegree : Workday
	{
		[Required]
		public long StagingPersonId { get; set; }

		[StringLength(250), MaxLength(250)]
		public string Name { get; set; }
		/// <summary>
		/// Display only sets the label; a null sort order or year is allowed.
		/// </summary>
		[Display(Name = "Sort order")]
		public int? SortOrder { get; set; }
		[StringLength(250), MaxLength(250)]
		public string FieldOfStudy { get; set; }
		[StringLength(500), MaxLength(500)]
		public string SchoolLocation { get; set; }
		[StringLength(500), MaxLength(500)]
		public string SchoolName { get; set; }
		[Display(Name = "Year received")]
		public int? YearReceived { get; set; }
		[StringLength(50), MaxLength(50)]
		public string DegreeCode { get; set; }

		[ForeignKey("StagingPersonId"), Required]
		public WorkdayPerson WorkdayPerson { get; set; }
	}
	/// <summary>
	/// Name and value row that does not inherit the shared base class and has its own int key.
	/// </summary>
	[Table("ImportSettings", Schema = "workday")]
	public class WorkdayImportSetting
	{
		[Required, Key]
		public int Id { get; set; }
		/// <summary>
		/// AllowEmptyStrings lets "" pass validation, while null is still rejected.
		/// </summary>
		[Required(AllowEmptyStrings = true), StringLength(50), MaxLength(50)]
		public string Name { get; set; }
		/// <summary>
		/// Every typed value column is nullable, so a setting may fill any subset of bit, int,
		/// decimal and string.
		/// </summary>
		public bool? BitValue { get; set; }
		public int? IntValue { get; set; }
		public decimal? DecimalValue { get; set; }
		[StringLength(2000), MaxLength(2000)]
		public string StringValue { get; set; }
	}
	/// <summary>
	/// Staged leave record with no declared relationship to a person: UPI is a plain nullable int,
	/// not a foreign key.
	/// </summary>
	[Table("Leaves", Schema = "workday")]
	public class WorkdayLeave : Workday
	{
		public int? ActualLeaveId { get; set; }
		public int? UPI { get; set; }
		public DateTime? LastDayOfWork { get; set; }
		public DateTime? FirstDayOfLeave { get; set; }
		public DateTime? LastDayOfLeave { get; set; }
		public DateTime? EstLastDayOfLeave { get; set; }
		/// <summary>
		/// StringLength alone also sets the column size in EF, so these columns are limited to 200
		/// characters without MaxLength.
		/// </summary>
		[StringLength(200)]
		public string LeaveRequestStatus { get; set; }
		[StringLength(200)]
		public string LeaveType { get; set; }
		[StringLength(200)]
		public string LeaveTypeId { get; set; }
		[StringLength(200)]
		public string LeaveCategory { get; set; }
		[StringLength(200)]
		public string LeaveCategoryId { get; set; }

	}
	/// <summary>
	/// Staged person record and the parent of staged appointments and degrees.
	/// </summary>
	[Table("Persons", Schema = "workday")]
	public class WorkdayPerson : Workday
	{
		public int? ActualPersonId { get; set; }
		/// <summary>
		/// Must not be null, but may be an empty string.
		/// </summary>
		[Required(AllowEmptyStrings = true), StringLength(50), MaxLength(50)]
		public string Source { get; set; }
		/// <summary>
		/// Required on a non-nullable int is always met, so a person built without a value is saved
		/// with 0.
		/// </summary>
		[Required]
		public int Upi { get; set; }
		[StringLength(10), MaxLength(10)]
		public string NetId { get; set; }
		public int? EmployeeId { get; set; }
		[StringLength(100), MaxLength(100)]
		public string LegalLastName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string LegalFirstName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string LegalMiddleName { get; set; }
		[StringLength(50), MaxLength(50)]
		public string LegalNamePrefix { get; set; }
		[StringLength(50), MaxLength(50)]
		public string LegalNameSuffix { get; set; }
		[StringLength(200), MaxLength(200)]
		public string LegalFullName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string PreferredLastName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string PreferredFirstName { get; set; }
		[StringLength(100), MaxLength(100)]
		public string PreferredMiddleName { get; set; }
		[StringLength(50), MaxLength(50)]
		public string PreferredNamePrefix { get; set; }
		[StringLength(50), MaxLength(50)]
		public string PreferredNameSuffix { get; set; }
		[StringLength(200), MaxLength(200)]
		public string PrimaryWorkEmail { get; set; }
		public bool? IsCurrent { get; set; }
		[StringLength(50), MaxLength(50)]
		public string Gender { get; set; }
		[StringLength(50), MaxLength(50)]
		public string GenderCode { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? AcademicTenureDate { get; set; }
		[StringLength(500), MaxLength(500)]
		public string BusinessTitle { get; set; }
		[StringLength(500), MaxLength(500)]
		public string CitizenshipCountries { get; set; }
		[StringLength(500), MaxLength(500)]
		public string CitizenshipStatus { get; set; }
		[StringLength(500), MaxLength(500)]
		public string CitizenshipStatusId { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? ContinuousServiceDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? DateOfBirth { get; set; }
		[StringLength(500), MaxLength(500)]
		public string EmployeeType { get; set; }
		[StringLength(500), MaxLength(500)]
		public string EmployeeTypeId { get; set; }
		/// <summary>
		/// Stored as single strings up to 500 characters; nothing in this model splits them into
		/// separate values.
		/// </summary>
		[StringLength(500), MaxLength(500)]
		public string Ethnicities { get; set; }
		[StringLength(500), MaxLength(500)]
		public string EthnicitiesIds { get; set; }
		/// <summary>
		/// Nullable decimal with no precision set in these annotations.
		/// </summary>
		public decimal? Fte { get; set; }
		public bool? HasTenure { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? HireDate { get; set; }
		public bool? IsHispanicOrLatino { get; set; }
		[StringLength(100), MaxLength(100)]
		public string MaritalStatus { get; set; }
		[StringLength(100), MaxLength(100)]
		public string MaritalStatusId { get; set; }
        [DataType(DataType.DateTime)]
		public DateTime? OriginalHireDate { get; set; }
		[StringLength(500), MaxLength(500)]
		public string PrimaryNationality { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? RetirementDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? TerminationDate { get; set; }
		[StringLength(500), MaxLength(500)]
		public string TerminationReason { get; set; }

		[StringLength(200), MaxLength(200)]
		public string SupervisoryOrg { get; set; }
		[StringLength(200), MaxLength(200)]
		public string SupervisoryOrgId { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? TtcEnd { get; set; }

		[StringLength(200), MaxLength(200)]
		public string Address { get; set; }
		[StringLength(100), MaxLength(100)]
		public string City { get; set; }
		[StringLength(100), MaxLength(100)]
		public string State { get; set; }
		[StringLength(10), MaxLength(10)]
		public string StateCode { get; set; }
		[StringLength(20), MaxLength(20), DataType(DataType.PostalCode)]
		public string Zip { get; set; }
		[StringLength(50), MaxLength(50)]
		public string HomePhone { get; set; }
		/// <summary>
		/// These two dates also exist on WorkdayAppointment; nothing in the model ties the copies
		/// together.
		/// </summary>
		[DataType(DataType.DateTime)]
		public DateTime? HighestTermEndDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime? ReviewDeadline { get; set; }
		public int? WDIFPositionId { get; set; }
		[StringLength(500), MaxLength(500)]
		public string AppointmentTitle { get; set; }
		/// <summary>
		/// These are the inverse sides of the StagingPersonId keys; they are not virtual, so EF
		/// does not lazy-load them, and they are filled only by explicit loading or relationship
		/// fix-up.
		/// </summary>
		public ICollection<WorkdayAppointment> WorkdayAppointments { get; set; }
		public ICollection<WorkdayDegree> WorkdayDegrees { get; set; }

		/// <summary>
		/// Starting with empty lists lets code add appointments and degrees to a new person without
		/// a null check; EF then inserts them along with the person on save.
		/// </summary>
		public WorkdayPerson()
		{
			WorkdayAppointments = new List<WorkdayAppointment>();
			WorkdayDegrees = new List<WorkdayDegree>();
		}
	}
	/// <summary>
	/// Plain carrier of a success flag and a message; the context has no set for it and no entity
	/// refers to it.
	/// </summary>
	public class WorkdayProcResult
	{
		public bool IsSuccess { get; set; }
		public string Message { get; set; }
	}
	/// <summary>
	/// Staged school record with no length attributes, so EF maps each string to an nvarchar(max)
	/// column by default.
	/// </summary>
	[Table("Schools", Schema = "workday")]
	public class WorkdaySchool : Workday
	{
		public string SchoolName { get; set; }
		public string SchoolWorkdayId { get; set; }
		public string SchoolType { get; set; }
		public string SchoolTypeWorkdayId { get; set; }
		public string StateProvinceName { get; set; }
		public string StateProvinceCode { get; set; }
		public string CountryName { get; set; }
		public string CountryCode { get; set; }
		/// <summary>
		/// A non-nullable bool gives a NOT NULL column, and it defaults to false when not set.
		/// </summary>
		public bool IsInactive { get; set; }
	}
}
