/*
 * Extends the base context interface with one DbSet property per entity type, drawn from the API,
 * import, log, lookup, model and Workday namespaces imported above. Code written against this
 * interface gets both the generic Set, Entry, Remove and save members and named sets for querying
 * each table. The interface holds no state of its own; an implementing context supplies the sets
 * and tracks the changes that the save calls persist.
 */
using Porter.Data.Api;
using Porter.Data.Import;
using Porter.Data.Logs;
using Porter.Data.Lookups;
using Porter.Data.Models;
using Porter.Data.Workday;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.CodeAnalysis;

namespace Porter.Data;

/// <summary>
/// The attribute only silences the named analyzer rule for this type and has no effect at runtime.
/// </summary>
[SuppressMessage("Design", "AV1010:Catch a specific exception instead of Exception, SystemException or ApplicationException", Justification = "Data should not swallow general exceptions. Reevaluate the need thereafter.")]
public interface IPorterDbContext : IDbContext
{
   /// <summary>
   /// The properties have setters, so an implementing DbContext can let EF Core create and assign
   /// the sets.
   /// </summary>
   DbSet<AcademicUnitRole> AcademicUnitRoles { get; set; }
   DbSet<AcademicUnit> AcademicUnits { get; set; }
   DbSet<Applicant> Applicants { get; set; }
   DbSet<AppLog> AppLogs { get; set; }
   DbSet<Appointment> Appointments { get; set; }
   DbSet<Case> Cases { get; set; }
   DbSet<ClusterHire> ClusterHires { get; set; }
   /// <summary>
   /// The property and its entity type share one name, and SearchesAcademicUnits below follows the
   /// same pattern.
   /// </summary>
   DbSet<ClusterHiresAcademicUnits> ClusterHiresAcademicUnits { get; set; }
   DbSet<CommitteeMember> CommitteeMembers { get; set; }
   DbSet<Committee> Committees { get; set; }
   DbSet<Degree> Degrees { get; set; }
   DbSet<Departure> Departures { get; set; }
   DbSet<ImportLog> ImportLogs { get; set; }
   DbSet<ImportSearch> ImportSearches { get; set; }
   DbSet<InclusiveSearchDiscussion> InclusiveSearchDiscussions { get; set; }
   DbSet<Leave> Leaves { get; set; }
   DbSet<LetterAppointment> LetterAppointments { get; set; }
   /// <summary>
   /// Unlike most sets here, this property name is singular, matching its type.
   /// </summary>
   DbSet<LetterFunding> LetterFunding { get; set; }
   DbSet<Letter> Letters { get; set; }
   DbSet<LetterTemplate> LetterTemplates { get; set; }
   DbSet<LetterStakeholderLookup> LetterStakeholderLookups { get; set; }
   DbSet<LetterStakeholder> LetterStakeholders { get; set; }
   DbSet<LookupValue> LookupValues { get; set; }
   DbSet<Milestone> Milestones { get; set; }
   DbSet<Person> Persons { get; set; }
   DbSet<Retention> Retentions { get; set; }
   DbSet<School> Schools { get; set; }
   DbSet<SearchApproval> SearchApprovals { get; set; }
   DbSet<SearchCommitteeMember> SearchCommitteeMembers { get; set; }
   DbSet<Search> Searches { get; set; }
   DbSet<SearchLink> SearchLinks { get; set; }
   DbSet<SearchesAcademicUnits> SearchesAcademicUnits { get; set; }
   DbSet<State> States { get; set; }
   DbSet<VoteParticipant> VoteParticipants { get; set; }
   DbSet<Vote> Votes { get; set; }
   DbSet<WorkdayCandidateMergeIgnore> WorkdayCandidateMergeIgnores { get; set; }
   /// <summary>
   /// The property is spelled WorkDayCandidateMatches, with a capital D unlike its type, so callers
   /// must use that exact casing.
   /// </summary>
   DbSet<WorkdayCandidateMatch> WorkDayCandidateMatches { get; set; }
   DbSet<WorkdayAcademicUnit> WorkdayAcademicUnits { get; set; }
   DbSet<WorkdayAppointment> WorkdayAppointments { get; set; }
   DbSet<WorkdayDegree> WorkdayDegrees { get; set; }
   DbSet<WorkdayImportSetting> WorkdayImportSettings { get; set; }
   DbSet<WorkdayPerson> WorkdayPersons { get; set; }
}
