/*
 * Maps the application's entity classes onto an existing SQL Server database for Entity Framework
 * Core. It exposes one DbSet per mapped type. Conventions are adjusted in ConfigureConventions,
 * which runs before OnModelCreating, so the explicit settings made there take precedence.
 * OnModelCreating places a few types in the log, import and lu schemas, marks many string columns
 * as non-Unicode, and wires up the foreign keys under named constraints. It also declares the
 * composite keys of the link tables and maps a keyless type onto a view.
 */
using Microsoft.EntityFrameworkCore;
using Porter.Data.Api;
using Porter.Data.Import;
using Porter.Data.Logs;
using Porter.Data.Lookups;
using Porter.Data.Models;
using Porter.Data.Workday;

namespace Porter.Data;

public class PorterDbContext : DbContext, IPorterDbContext, IDbContext
{
    /// <summary>
    /// Leaves all options at the base defaults, so the provider and connection must come from
    /// somewhere other than this constructor before the context can query.
    /// </summary>
    public PorterDbContext()
    {
    }

    /// <summary>
    /// Takes the provider and connection from the options built by the caller. The generic options
    /// type ties them to this context class.
    /// </summary>
    public PorterDbContext(DbContextOptions<PorterDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// The `null!` only silences nullable warnings. DbContext assigns every DbSet property that has
    /// a public setter when it is constructed. Being virtual, the sets can be overridden by a
    /// subclass or proxy. Tables not renamed below take the property name, so this set maps to
    /// table ApiUsers.
    /// </summary>
    public virtual DbSet<ApiUser> ApiUsers { get; set; } = null!;
    public virtual DbSet<AcademicUnitRole> AcademicUnitRoles { get; set; } = null!;
    public virtual DbSet<AcademicUnit> AcademicUnits { get; set; } = null!;
    public virtual DbSet<Applicant> Applicants { get; set; } = null!;
    public virtual DbSet<Appointment> Appointments { get; set; } = null!;
    public virtual DbSet<Case> Cases { get; set; } = null!;
    public virtual DbSet<ClusterHire> ClusterHires { get; set; } = null!;
    public virtual DbSet<ClusterHiresAcademicUnits> ClusterHiresAcademicUnits { get; set; } = null!;
    public virtual DbSet<CommitteeMember> CommitteeMembers { get; set; } = null!;
    public virtual DbSet<Committee> Committees { get; set; } = null!;
    public virtual DbSet<Degree> Degrees { get; set; } = null!;
    public virtual DbSet<Departure> Departures { get; set; } = null!;
    public virtual DbSet<InclusiveSearchDiscussion> InclusiveSearchDiscussions { get; set; } = null!;
    public virtual DbSet<Leave> Leaves { get; set; } = null!;
    public virtual DbSet<LetterAppointment> LetterAppointments { get; set; } = null!;
    /// <summary>
    /// By convention this maps to a table named LetterFunding, because the table name comes from
    /// this property name and not from the class name.
    /// </summary>
    public virtual DbSet<LetterFunding> LetterFunding { get; set; } = null!;
    public virtual DbSet<LetterStakeholder> LetterStakeholders { get; set; } = null!;
    public virtual DbSet<LetterStakeholderLookup> LetterStakeholderLookups { get; set; } = null!;
    public virtual DbSet<Letter> Letters { get; set; } = null!;
    public virtual DbSet<LetterTemplate> LetterTemplates { get; set; } = null!;
    public virtual DbSet<Milestone> Milestones { get; set; } = null!;
    public virtual DbSet<Person> Persons { get; set; } = null!;
    public virtual DbSet<Retention> Retentions { get; set; } = null!;
    public virtual DbSet<School> Schools { get; set; } = null!;
    public virtual DbSet<SearchApproval> SearchApprovals { get; set; } = null!;
    public virtual DbSet<SearchCommitteeMember> SearchCommitteeMembers { get; set; } = null!;
    public virtual DbSet<Search> Searches { get; set; } = null!;
    public virtual DbSet<SearchLink> SearchLinks { get; set; } = null!;
    public virtual DbSet<SearchesAcademicUnits> SearchesAcademicUnits { get; set; } = null!;
    public virtual DbSet<VoteParticipant> VoteParticipants { get; set; } = null!;
    public virtual DbSet<Vote> Votes { get; set; } = null!;
    public virtual DbSet<WorkdayCandidateMergeIgnore> WorkdayCandidateMergeIgnores { get; set; } = null!;
    /// <summary>
    /// Backed by the keyless view set up at the end of OnModelCreating, so it can be queried but
    /// not saved through.
    /// </summary>
    public virtual DbSet<WorkdayCandidateMatch> WorkDayCandidateMatches { get; set; } = null!;
    public virtual DbSet<AppLog> AppLogs { get; set; } = null!;
    public virtual DbSet<ImportLog> ImportLogs { get; set; } = null!;
    public virtual DbSet<LookupValue> LookupValues { get; set; } = null!;
    public virtual DbSet<State> States { get; set; } = null!;
    public virtual DbSet<WorkdayAcademicUnit> WorkdayAcademicUnits { get; set; } = null!;
    public virtual DbSet<WorkdayAppointment> WorkdayAppointments { get; set; } = null!;
    public virtual DbSet<WorkdayDegree> WorkdayDegrees { get; set; } = null!;
    public virtual DbSet<WorkdayImportSetting> WorkdayImportSettings { get; set; } = null!;
    public virtual DbSet<WorkdayPerson> WorkdayPersons { get; set; } = null!;
    /// <summary>
    /// Shares its table name with Searches and is kept apart from it only by the import schema set
    /// in OnModelCreating.
    /// </summary>
    public virtual DbSet<ImportSearch> ImportSearches { get; set; } = null!;

    /// <summary>
    /// Strings are optional unless marked [Required], as in the SQL Server schema; the nullable
    /// annotations of this project do not make columns NOT NULL.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // An IsRequired call or a [Required] attribute on a property still makes it NOT NULL. Only
        // the inference from a non-nullable reference type is switched off.
        configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableReferencePropertyConvention));
    }

    /// <summary>
    /// Entities with no ToTable call here land in the provider's default schema, under their DbSet
    /// property names. For example, Person maps to Persons. Relationships configured without
    /// OnDelete get EF's default: cascade when the foreign key is required, ClientSetNull when it
    /// is optional.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<AppLog>(e =>
        {
            e.ToTable("AppLog", "log");
        });

        modelBuilder.Entity<ImportLog>(e =>
        {
            e.ToTable("ImportLog", "log");
        });

        // Search maps to a table also called Searches in the default schema, so the schema
        // argument is all that separates the two mappings.
        modelBuilder.Entity<ImportSearch>(e =>
        {
            e.ToTable("Searches", "import");
        });

        modelBuilder.Entity<LookupValue>(e =>
        {
            e.ToTable("LookupValues", "lu");

            // The model calls the property Name while the table column is Value. Queries on
            // lv.Name are therefore translated against Value.
            e.Property(lv => lv.Name).HasColumnName("Value");
        });

        modelBuilder.Entity<State>(e =>
        {
            e.ToTable("States", "lu");
        });

        modelBuilder.Entity<AcademicUnitRole>(entity =>
        {
            // IsUnicode(false) makes SQL Server use varchar instead of nvarchar, both for the
            // column and for the parameters compared against it. Characters outside the column's
            // code page are not stored as typed. The same applies to every IsUnicode(false) below.
            entity.Property(e => e.Role).IsUnicode(false);

            // With ClientSetNull the database constraint takes no action on delete. EF nulls
            // AcademicUnitId only on roles it is already tracking when their academic unit is
            // deleted. If the column is not nullable, SaveChanges fails instead. Untracked rows
            // are left to the constraint.
            entity.HasOne(d => d.AcademicUnit).WithMany(p => p.AcademicUnitRoles)
                .HasForeignKey(d => d.AcademicUnitId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_AURoles_AcademicUnits");

            // Same delete rule as the academic unit link: deleting a tracked Person nulls PersonId
            // on tracked roles rather than deleting them.
            entity.HasOne(d => d.Person).WithMany(p => p.AcademicUnitRoles)
                .HasForeignKey(d => d.PersonId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_AURoles_Persons");
        });

        modelBuilder.Entity<AcademicUnit>(entity =>
        {
            entity.Property(e => e.Code).IsUnicode(false);
            entity.Property(e => e.Division).IsUnicode(false);
            entity.Property(e => e.IFAUName).IsUnicode(false);
            entity.Property(e => e.AcademicUnitName).IsUnicode(false);
            entity.Property(e => e.PrimaryArea).IsUnicode(false);
            entity.Property(e => e.PrimaryDivision).IsUnicode(false);
            entity.Property(e => e.School).IsUnicode(false);
            entity.Property(e => e.WorkdayReferenceId).IsUnicode(false);
        });

        modelBuilder.Entity<Applicant>(entity =>
        {
            entity.Property(e => e.ApplicationStatus).IsUnicode(false);
            entity.Property(e => e.CompletenessLevel).IsUnicode(false);
            entity.Property(e => e.Disability).IsUnicode(false);
            entity.Property(e => e.Ethnicity).IsUnicode(false);
            entity.Property(e => e.Gender).IsUnicode(false);
            entity.Property(e => e.HighestDegree).IsUnicode(false);
            entity.Property(e => e.HighestDegreeSchool).IsUnicode(false);
            entity.Property(e => e.Phone).IsUnicode(false);
            entity.Property(e => e.Race).IsUnicode(false);
            entity.Property(e => e.RankAtBeforeInst).IsUnicode(false);
            entity.Property(e => e.Source).IsUnicode(false);
            entity.Property(e => e.State).IsUnicode(false);
            entity.Property(e => e.VeteranStatus).IsUnicode(false);
            entity.Property(e => e.Zip).IsUnicode(false);

            entity.HasOne(d => d.Person).WithMany(p => p.Applicants)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_Applicants_Persons");

            // No constraint name is given, so EF uses its conventional name,
            // FK_Applicants_Searches_SearchId. That must match the database if the schema is
            // compared or migrated.
            entity.HasOne(d => d.Search).WithMany(p => p.Applicants)
                .HasForeignKey(d => d.SearchId);
        });

        modelBuilder.Entity<Appointment>(entity =>
        {
            entity.Property(e => e.AcademicRank).IsUnicode(false);
            entity.Property(e => e.ApptType).IsUnicode(false);
            entity.Property(e => e.FASTAPDecision).IsUnicode(false);
            entity.Property(e => e.TrackEndReason).IsUnicode(false);
            entity.Property(e => e.TrackType).IsUnicode(false);
            entity.Property(e => e.TrackTypeCategory).IsUnicode(false);

            entity.HasOne(d => d.AcademicUnit).WithMany(p => p.Appointments)
                .HasForeignKey(d => d.AcademicUnitId)
                .HasConstraintName("FK_Appointments_AcademicUnits");

            entity.HasOne(d => d.Person).WithMany(p => p.Appointments)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_Appointments_Persons");
        });

        modelBuilder.Entity<Case>(entity =>
        {
            entity.Property(e => e.CancellationReason).IsUnicode(false);
            entity.Property(e => e.FASTAPSystem).IsUnicode(false);
            entity.Property(e => e.FromRank).IsUnicode(false);
            entity.Property(e => e.IFCurrentCommittee).IsUnicode(false);
            entity.Property(e => e.IFCurrentStep).IsUnicode(false);
            entity.Property(e => e.IFStatus).IsUnicode(false);
            entity.Property(e => e.NextStep).IsUnicode(false);
            entity.Property(e => e.ToRank).IsUnicode(false);
            entity.Property(e => e.CaseType).IsUnicode(false);
        });

        modelBuilder.Entity<ClusterHire>(entity =>
        {
            entity.Property(e => e.Status).IsUnicode(false);
        });

        modelBuilder.Entity<ClusterHiresAcademicUnits>(entity =>
        {
            // Each academic unit can be attached to a cluster hire at most once. Tracking a second
            // row with the same pair throws, and the database rejects a duplicate key.
            entity.HasKey(e => new { e.ClusterHireId, e.AcademicUnitId });

            entity.HasOne(d => d.AcademicUnit).WithMany(p => p.ClusterHiresAcademicUnits)
                .HasForeignKey(d => d.AcademicUnitId)
                .HasConstraintName("FK_ClusterHiresAcademicUnits_AcademicUnits");

            entity.HasOne(d => d.ClusterHire).WithMany(p => p.ClusterHiresAcademicUnits)
                .HasForeignKey(d => d.ClusterHireId)
                .HasConstraintName("FK_ClusterHiresAcademicUnits_ClusterHires");
        });

        modelBuilder.Entity<CommitteeMember>(entity =>
        {
            entity.Property(e => e.Role).IsUnicode(false);

            entity.HasOne(d => d.Committee).WithMany(p => p.CommitteeMembers)
                .HasForeignKey(d => d.CommitteeId)
                .HasConstraintName("FK_CommitteeMembers_Committees");

            entity.HasOne(d => d.Person).WithMany(p => p.CommitteeMembers)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_CommitteeMembers_Persons");
        });

        modelBuilder.Entity<Committee>(entity =>
        {
            entity.Property(e => e.AppointedBy).IsUnicode(false);
            entity.Property(e => e.Duration).IsUnicode(false);
            entity.Property(e => e.Name).IsUnicode(false);
        });

        modelBuilder.Entity<Degree>(entity =>
        {
            entity.Property(e => e.DegreeCode).IsUnicode(false);
            entity.Property(e => e.FieldOfStudy).IsUnicode(false);
            entity.Property(e => e.Name).IsUnicode(false);
            entity.Property(e => e.SchoolLocation).IsUnicode(false);
            entity.Property(e => e.SchoolName).IsUnicode(false);

            entity.HasOne(d => d.Person).WithMany(p => p.Degrees)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_Degrees_Persons");
        });

        modelBuilder.Entity<Departure>(entity =>
        {
            entity.Property(e => e.Type).IsUnicode(false);
        });

        modelBuilder.Entity<InclusiveSearchDiscussion>(entity =>
        {
            // Configured without a constraint name or delete rule, so both come from EF's
            // conventions for this foreign key.
            entity.HasOne(e => e.Person).WithMany(e => e.InclusiveSearchDiscussions).HasForeignKey(e => e.PersonId);
        });

        modelBuilder.Entity<Leave>(entity =>
        {
            entity.Property(e => e.Category).IsUnicode(false);
            entity.Property(e => e.RequestStatus).IsUnicode(false);
            entity.Property(e => e.Type).IsUnicode(false);
        });

        modelBuilder.Entity<LetterAppointment>(entity =>
        {
            // EF already indexes foreign-key columns by convention. This index and the next get
            // the conventional names IX_LetterAppointments_AcademicUnitId and
            // IX_LetterAppointments_LetterId.
            entity.HasIndex(e => e.AcademicUnitId);
            entity.HasIndex(e => e.LetterId);

            entity.Property(e => e.Rank).IsUnicode(false);

            entity.HasOne(d => d.Letter).WithMany(p => p.LetterAppointments)
                .HasForeignKey(d => d.LetterId)
                .HasConstraintName("FK_LetterAppointments_Letters");

            entity.HasOne(d => d.AcademicUnit).WithMany(p => p.LetterAppointments)
                .HasForeignKey(d => d.AcademicUnitId)
                .HasConstraintName("FK_LetterAppointments_AcademicUnits");
        });

        modelBuilder.Entity<LetterFunding>(entity =>
        {
            entity.Property(e => e.Type).IsUnicode(false);

            entity.HasOne(d => d.Letter).WithMany(p => p.LetterFunding)
                .HasForeignKey(d => d.LetterId)
                .HasConstraintName("FK_LetterFunding_Letters");
        });

        modelBuilder.Entity<LetterStakeholder>(entity =>
        {
            entity.Property(e => e.StakeholderRole).IsUnicode(false);

            entity.HasOne(d => d.Letter).WithMany(p => p.LetterStakeholders)
                .HasForeignKey(d => d.LetterId)
                .HasConstraintName("FK_LetterStakeholders_Letters");

            entity.HasOne(d => d.Person).WithMany(p => p.LetterStakeholders)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_LetterStakeholders_Persons");
        });

        modelBuilder.Entity<LetterStakeholderLookup>(entity =>
        {
            entity.HasOne(d => d.Person).WithMany(p => p.LetterStakeholderLookups)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_LetterStakeholderLookups_Persons");
        });

        modelBuilder.Entity<Letter>(entity =>
        {
            entity.Property(e => e.LetterType).IsUnicode(false);
            entity.Property(e => e.Status).IsUnicode(false);

            entity.HasOne(d => d.Milestone).WithMany(p => p.Letters)
                .HasForeignKey(d => d.MilestoneId)
                .HasConstraintName("FK_Letters_Milestones");
        });

        modelBuilder.Entity<Milestone>(entity =>
        {
            entity.Property(e => e.InitiationYear).IsUnicode(false);
            entity.Property(e => e.OfferStatus).IsUnicode(false);

            // A one-to-one link with the foreign key held on Milestone. EF puts a unique index on
            // CaseId, so a Case has at most one Milestone. When the column is nullable, SQL Server
            // filters that index to non-null values, so many milestones can have no case.
            // Departure, Leave and Retention below follow the same pattern.
            entity.HasOne(d => d.Case).WithOne(p => p.Milestone)
                .HasForeignKey<Milestone>(d => d.CaseId)
                .HasConstraintName("FK_Milestones_Cases");

            entity.HasOne(d => d.Departure).WithOne(p => p.Milestone)
                .HasForeignKey<Milestone>(d => d.DepartureId)
                .HasConstraintName("FK_Milestones_Departures");

            entity.HasOne(d => d.Leave).WithOne(p => p.Milestone)
                .HasForeignKey<Milestone>(d => d.LeaveId)
                .HasConstraintName("FK_Milestones_Leaves");

            entity.HasOne(d => d.Person).WithMany(p => p.Milestones)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_Milestones_Persons");

            entity.HasOne(d => d.Retention).WithOne(p => p.Milestone)
                .HasForeignKey<Milestone>(d => d.RetentionId)
                .HasConstraintName("FK_Milestones_Retentions");

            // Milestone points at School twice, through BeforeInstitution and AfterInstitution.
            // Each navigation is paired here with its own collection and foreign key, so the two
            // links stay distinct and do not clash.
            entity.HasOne(d => d.BeforeInstitution).WithMany(p => p.BeforeMilestones)
                .HasForeignKey(d => d.BeforeInstitutionId)
                .HasConstraintName("FK_Milestones_Schools_BeforeInstId");

            entity.HasOne(d => d.AfterInstitution).WithMany(p => p.AfterMilestones)
                .HasForeignKey(d => d.AfterInstitutionId)
                .HasConstraintName("FK_Milestones_Schools_AfterInstId");

            // Milestone's link to Search is many-to-one, unlike the one-to-one links above. Many
            // milestones may share a search.
            entity.HasOne(d => d.Search).WithMany(p => p.Milestones)
                .HasForeignKey(d => d.SearchId)
                .HasConstraintName("FK_Milestones_Searches");
        });

        modelBuilder.Entity<Person>(entity =>
        {
            entity.Property(e => e.BusinessTitle).IsUnicode(false);
            entity.Property(e => e.EmployeeType).IsUnicode(false);
            entity.Property(e => e.Gender).IsUnicode(false);
            entity.Property(e => e.LeavingReason).IsUnicode(false);
            entity.Property(e => e.ModifiedBy).IsUnicode(false);
            entity.Property(e => e.NetId).IsUnicode(false);
        });

        modelBuilder.Entity<Retention>(entity =>
        {
            entity.Property(e => e.ConfidenceDegree).IsUnicode(false);
            entity.Property(e => e.Priority).IsUnicode(false);
            entity.Property(e => e.Status).IsUnicode(false);
        });

        modelBuilder.Entity<SearchApproval>(entity =>
        {
            entity.Property(e => e.SubmissionType).IsUnicode(false);

            entity.HasOne(d => d.Search).WithMany(p => p.SearchApprovals)
                .HasForeignKey(d => d.SearchId)
                .HasConstraintName("FK_SearchApprovals_Searches");
        });

        modelBuilder.Entity<SearchCommitteeMember>(entity =>
        {
            entity.Property(e => e.Role).IsUnicode(false);

            entity.HasOne(d => d.Person).WithMany(p => p.SearchCommitteeMembers)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_SearchCommitteeMembers_Persons");

            entity.HasOne(d => d.Search).WithMany(p => p.SearchCommitteeMembers)
                .HasForeignKey(d => d.SearchId)
                .HasConstraintName("FK_SearchCommitteeMembers_Searches");
        });

        modelBuilder.Entity<Search>(entity =>
        {
            entity.Property(e => e.FieldOfSpecialization).IsUnicode(false);
            entity.Property(e => e.IFAcademicUnit).IsUnicode(false);
            entity.Property(e => e.IFCurrentStatus).IsUnicode(false);
            entity.Property(e => e.IFOpenStatus).IsUnicode(false);
            entity.Property(e => e.IFPositionName).IsUnicode(false);
            entity.Property(e => e.IFPositionUrl).IsUnicode(false);
            entity.Property(e => e.IFSelectedApplicant).IsUnicode(false);
            entity.Property(e => e.Level).IsUnicode(false);
            entity.Property(e => e.ResourceBase).IsUnicode(false);
            entity.Property(e => e.Status).IsUnicode(false);
            entity.Property(e => e.WestCampusInstitute).IsUnicode(false);

            entity.HasOne(d => d.ClusterHire).WithMany(p => p.Searches)
                .HasForeignKey(d => d.ClusterHireId)
                .HasConstraintName("FK_Searches_ClusterHires");
        });

        modelBuilder.Entity<SearchLink>(entity =>
        {
            // This matches the name the SearchLinks DbSet would give by convention.
            entity.ToTable("SearchLinks");

            // Links searches to searches in one direction. A row (5, 9) appears in search 5's
            // RelatedSearches and in search 9's RelatedSearchOf. The reverse link (9, 5) is a
            // separate row, and the composite key stops the same ordered pair from being stored
            // twice.
            entity.HasKey(e => new { e.PrimarySearchId, e.RelatedSearchId });

            entity.HasOne(e => e.PrimarySearch).WithMany(e => e.RelatedSearches).HasForeignKey(e => e.PrimarySearchId);

            entity.HasOne(e => e.RelatedSearch).WithMany(e => e.RelatedSearchOf).HasForeignKey(e => e.RelatedSearchId);
        });

        modelBuilder.Entity<SearchesAcademicUnits>(entity =>
        {
            // As with the cluster hire link table, a search and an academic unit can be paired
            // only once.
            entity.HasKey(e => new { e.SearchId, e.AcademicUnitId });

            entity.HasOne(d => d.AcademicUnit).WithMany(p => p.SearchesAcademicUnits)
                .HasForeignKey(d => d.AcademicUnitId)
                .HasConstraintName("FK_SearchesAcademicUnits_AcademicUnits");

            entity.HasOne(d => d.Search).WithMany(p => p.SearchesAcademicUnits)
                .HasForeignKey(d => d.SearchId)
                .HasConstraintName("FK_SearchesAcademicUnits_Searches");
        });

        modelBuilder.Entity<VoteParticipant>(entity =>
        {
            entity.Property(e => e.Type).IsUnicode(false);

            entity.HasOne(d => d.Person).WithMany(p => p.VoteParticipants)
                .HasForeignKey(d => d.PersonId)
                .HasConstraintName("FK_VoteParticipants_Persons");

            entity.HasOne(d => d.Vote).WithMany(p => p.VoteParticipants)
                .HasForeignKey(d => d.VoteId)
                .HasConstraintName("FK_VoteParticipants_Votes");
        });

        modelBuilder.Entity<Vote>(entity =>
        {
            entity.Property(e => e.VotingBody).IsUnicode(false);
            entity.Property(e => e.VotingBodyType).IsUnicode(false);

            entity.HasOne(d => d.Case).WithMany(p => p.Votes)
                .HasForeignKey(d => d.CaseId)
                .HasConstraintName("FK_Votes_Cases");

            entity.HasOne(d => d.AcademicUnit).WithMany(p => p.Votes)
                .HasForeignKey(d => d.AcademicUnitId)
                .HasConstraintName("FK_Votes_AcademicUnits");
        });

        modelBuilder.Entity<WorkdayCandidateMergeIgnore>(entity =>
        {
            // Names the dbo schema explicitly. The other tables without ToTable fall to the
            // provider default, which is dbo on SQL Server.
            entity.ToTable("WorkdayCandidateMergeIgnores", "dbo");

            // Composite key
            entity.HasKey(e => new { e.CandidatePersonId, e.WorkdayPersonId });

            // Relationship: Person → WorkdayCandidateMergeIgnore
            entity.HasOne(e => e.CandidatePerson)
                .WithMany(e => e.WorkdayCandidateMergeIgnores)
                .HasForeignKey(e => e.CandidatePersonId);
        });

        modelBuilder.Entity<WorkdayCandidateMatch>(entity =>
        {
            // With no key, rows from the view are never tracked. They can only be read, and
            // SaveChanges cannot insert, update or delete them.
            entity.HasNoKey();
            // ToView tells EF the object already exists as a view, so EF does not try to create it
            // as a table when building the schema.
            entity.ToView("WorkdayCandidateMatches", "dbo");
            // WithMany() with no argument sets up the link with no collection on the other side.
            // Candidate and Workday can be loaded from a match, but nothing navigates back to the
            // matches.
            entity.HasOne(e => e.Candidate).WithMany().HasForeignKey(e => e.CandidateId);
            entity.HasOne(e => e.Workday).WithMany().HasForeignKey(e => e.WorkdayId);
        });
    }
}
