/*
 * Holds a person's identifiers, legal and preferred names, contact and demographic details, and
 * employment dates and flags. It also holds collections of related records such as applicants,
 * milestones and committee memberships. Three computed properties are ignored by the database
 * mapping; each picks the applicant with the highest Id and reads a value from that applicant's
 * search. Properties typed as date columns store no time of day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Porter.Data.Models
{
    public class Person : ModifiableEntity
    {
        /// <summary>
        /// Most navigation collections start as empty sets so items can be added without null
        /// checks. InclusiveSearchDiscussions is not created here and starts as null.
        /// </summary>
        public Person()
        {
            AcademicUnitRoles = new HashSet<AcademicUnitRole>();
            Applicants = new HashSet<Applicant>();
            Appointments = new HashSet<Appointment>();
            CommitteeMembers = new HashSet<CommitteeMember>();
            Degrees = new HashSet<Degree>();
            LetterStakeholders = new HashSet<LetterStakeholder>();
            LetterStakeholderLookups = new HashSet<LetterStakeholderLookup>();
            Milestones = new HashSet<Milestone>();
            SearchCommitteeMembers = new HashSet<SearchCommitteeMember>();
            VoteParticipants = new HashSet<VoteParticipant>();
            WorkdayCandidateMergeIgnores = new HashSet<WorkdayCandidateMergeIgnore>();
        }

        [Column("UPI")]
        public int? Upi { get; set; }

        [StringLength(50)]
        public string NetId { get; set; }

        public int? EmployeeId { get; set; }

        [StringLength(250)]
        public string EmployeeType { get; set; }

        /// <summary>
        /// Required makes these names non-null. StringLength caps them at 100 characters (200 for
        /// FullLegalName), both for validation and for column size.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string FirstName { get; set; }

        [StringLength(100)]
        public string MiddleName { get; set; }

        [Required]
        [StringLength(100)]
        public string LastName { get; set; }

        [StringLength(100)]
        public string PrefFirstName { get; set; }

        [StringLength(100)]
        public string PrefMiddleName { get; set; }

        [StringLength(100)]
        public string PrefLastName { get; set; }

        [Required]
        [StringLength(200)]
        public string FullLegalName { get; set; }

        [StringLength(200)]
        public string PrimaryWorkEmail { get; set; }

        [Column(TypeName = "date")]
        public DateTime? DateOfBirth { get; set; }

        [StringLength(50)]
        public string Gender { get; set; }

        [StringLength(250)]
        public string Address { get; set; }

        [StringLength(50)]
        public string City { get; set; }

        [StringLength(2)]
        public string State { get; set; }

        [StringLength(10)]
        public string Zip { get; set; }

        [StringLength(50)]
        public string HomePhone { get; set; }

        [StringLength(100)]
        public string MaritalStatus { get; set; }

        [StringLength(500)]
        public string PrimaryNationality { get; set; }

        [StringLength(500)]
        public string CitizenshipCountries { get; set; }

        [StringLength(500)]
        public string CitizenshipStatus { get; set; }

        [StringLength(500)]
        public string Ethnicities { get; set; }

        /// <summary>
        /// Nullable, so null keeps "not recorded" apart from false.
        /// </summary>
        public bool? IsHispanicOrLatino { get; set; }

        [StringLength(500)]
        public string BusinessTitle { get; set; }

        [Column(TypeName = "date")]
        public DateTime? ReviewDeadline { get; set; }

        /// <summary>
        /// Stored as decimal(18, 2), so values keep two decimal places, e.g. 0.75.
        /// </summary>
        [Column("FTE", TypeName = "decimal(18, 2)")]
        public decimal? Fte { get; set; }

        public bool? HasTenure { get; set; }

        [Column(TypeName = "date")]
        public DateTime? AcademicTenureDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? HireDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? OriginalHireDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? ContinuousServiceDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? HighestTermEndDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? RetirementDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? TerminationDate { get; set; }

        [StringLength(500)]
        public string LeavingReason { get; set; }

        /// <summary>
        /// These flags are non-nullable and default to false on a newly created object.
        /// </summary>
        public bool IsCurrent { get; set; }

        public bool IsInWorkday { get; set; }

        public int? WDIFPositionId { get; set; }

        /// <summary>
        /// Sorts Applicants by Id descending and takes the first. With applicants 3 and 7 it reads
        /// applicant 7's Search Id. It gives null when Applicants is null or empty or when that
        /// applicant has no Search. It never falls back to a lower-Id applicant.
        /// </summary>
        [NotMapped]
        public int? SearchIdForMerge =>
            Applicants?
                .OrderByDescending(x => x.Id)
                .FirstOrDefault()?
                .Search?
                .Id;

        /// <summary>
        /// Makes the same pick as SearchIdForMerge but returns the search's FASSearchId. Each of
        /// these properties sorts the collection again on every read.
        /// </summary>
        [NotMapped]
        public int? FASSearchIdForMerge =>
            Applicants?
                .OrderByDescending(x => x.Id)
                .FirstOrDefault()?
                .Search?
                .FASSearchId;

        /// <summary>
        /// Makes the same pick but returns the search's IFPositionId.
        /// </summary>
        [NotMapped]
        public int? IFPositionIdForMerge =>
            Applicants?
                .OrderByDescending(x => x.Id)
                .FirstOrDefault()?
                .Search?
                .IFPositionId;

        [InverseProperty("Person")]
        public virtual ICollection<AcademicUnitRole> AcademicUnitRoles { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<Applicant> Applicants { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<Appointment> Appointments { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<CommitteeMember> CommitteeMembers { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<Degree> Degrees { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<InclusiveSearchDiscussion> InclusiveSearchDiscussions { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<LetterStakeholder> LetterStakeholders { get; set; }
        
        [InverseProperty("Person")]
        public virtual ICollection<LetterStakeholderLookup> LetterStakeholderLookups { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<Milestone> Milestones { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<SearchCommitteeMember> SearchCommitteeMembers { get; set; }

        [InverseProperty("Person")]
        public virtual ICollection<VoteParticipant> VoteParticipants { get; set; }

        /// <summary>
        /// Unlike the other collections, this one pairs with the CandidatePerson property of
        /// WorkdayCandidateMergeIgnore.
        /// </summary>
        [InverseProperty("CandidatePerson")]
        public virtual ICollection<WorkdayCandidateMergeIgnore> WorkdayCandidateMergeIgnores { get; set; }
    }
}
