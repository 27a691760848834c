/*
 * Holds the app's fixed values: a regular expression that parses a single date or an open or
 * closed date range, tooltip texts keyed by name, and nested static classes of string constants
 * for roles, statuses, types and ranks, plus enums for lookups, cookies, logs, messages and sort
 * order. The regex is built by joining a shared date pattern, so that pattern must be set before
 * the regex field is initialized. Many texts repeat across classes, so a bare string does not
 * always show which class it came from.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Porter.Data.Models;

public static class Constants
{
    /// <summary>
    /// Building block for DateRangeRx. It takes a month of one or two digits whose optional first
    /// digit is 0 or 1, a day whose optional first digit is 0 to 3, and a four-digit year starting
    /// 19, 20 or 21, all separated by slashes. It checks shape only, so 19/39/2020 matches as well
    /// as 12/31/2020. Static initializers run in textual order, so this field must stay above
    /// DateRangeRx; placed below it, it would still be null there and the pattern would get empty
    /// groups.
    /// </summary>
    private static string _datePattern = @"[01]?\d\/[0123]?\d\/(?:19|20|21)\d{2}";
    /// <summary>
    /// Anchored at both ends, with two alternatives. The first is an optional start date, a hyphen
    /// with at most one whitespace on each side, and an optional end date; the second is one date
    /// alone, captured as SingleDate. Examples: "3/1/2020 - 6/30/2021" fills StartDate and EndDate,
    /// "3/1/2020-" fills only StartDate, "-6/30/2021" fills only EndDate, and "3/1/2020" fills only
    /// SingleDate because the first alternative needs the hyphen. A bare "-" also matches with no
    /// group captured, so each Group.Success needs checking. Compiled makes first use slower and
    /// later matches faster.
    /// </summary>
    public static Regex DateRangeRx = new Regex(@"^(?<StartDate>" + _datePattern +
        @")?\s?\-\s?(?<EndDate>" + _datePattern + @")?$|" +
        @"^(?<SingleDate>" + _datePattern + @")$", RegexOptions.Compiled);

    /// <summary>
    /// Fixed school id of 1. It is static readonly rather than const, so other assemblies read the
    /// value at run time instead of copying it in at compile time.
    /// </summary>
    public static readonly int FensaniaSchoolId = 1;

    /// <summary>
    /// Builds a new dictionary on every read, so each caller gets its own copy and changes to it
    /// never reach other callers; the cost is rebuilding it on each access. Reading a key that is
    /// not listed here through the indexer throws KeyNotFoundException, and TryGetValue avoids
    /// that.
    /// </summary>
    public static Dictionary<string, string> TooltipMessages
    {
        get
        {
            // The DateRange text is HTML: line breaks and a table with CSS classes listing the
            // four forms DateRangeRx accepts. It shows zero-padded mm/dd/yyyy, but the regex also
            // takes one-digit months and days and a space on either side of the hyphen. Shown as
            // plain text, the tags would appear literally.
            return new Dictionary<string, string>()
            {
                { "DateRange", "This field can accept a single date or a date range in the following formats:" +
                "<br /><br />" +
                "<table class=\"table table-striped table-hover table-sm\">" +
                "<tr><td class=\"font-weight-bold\">Single Date:</td><td>mm/dd/yyyy</td></tr>" +
                "<tr><td class=\"font-weight-bold\">Date Range</td><td>mm/dd/yyyy-mm/dd/yyyy</td></tr>" +
                "<tr><td class=\"font-weight-bold\">Open End Range</td><td>mm/dd/yyyy-</td></tr>" +
                "<tr><td class=\"font-weight-bold\">Open Start Range</td><td>-mm/dd/yyyy</td></tr>" +
                "</table>"},
                { "AdminOnlyField", "This field is only editable by Admin users."     },
                { "FutureApptDateLock", "This field is locked from automated changes due to manual user input." }
            };
        }
    }


    /// <summary>
    /// Role names within an academic unit. Const strings are copied into each referencing assembly
    /// at compile time, so changing any const value in these nested classes means rebuilding those
    /// assemblies. Chair here has the same text as CommitteeMemberRole.Chair and
    /// SearchCommitteeMemberRole.Chair.
    /// </summary>
    public static class AcademicUnitRoleRole
    {
        public const string ActingChair = "Acting Chair";
        public const string Chair = "Chair";
        public const string ChairsAssistant = "Chair's Assistant";
        public const string JBPOQuorumMember = "JBPO Quorum Member";
        public const string LeadAdministrator = "Lead Administrator";
        public const string OperationsManager = "Operations Manager";
        public const string OtherAdminStaff = "Other Admin Staff";
        public const string DirectorOfUndergraduateStudies = "Director of Undergraduate Studies";
        public const string DirectorOfGraduateStudies = "Director of Graduate Studies";
    }

    /// <summary>
    /// Kinds of academic unit; Department has the same text as VotingBodyType.Department.
    /// </summary>
    public static class AcademicUnitSubtype
    {
        public const string Department = "Department";
        public const string Program = "Program";
        public const string School = "School";
        public const string AcademicInstitute = "Academic Institute";
        public const string AcademicCenter = "Academic Center";
    }

    /// <summary>
    /// Enums here without explicit values are numbered from 0 in declaration order, so inserting or
    /// reordering members shifts the numbers of every later member.
    /// </summary>
    public enum AcademicYearArea
    {
        AcademicUnitRoles,
        CommitteeMembers
    }

    /// <summary>
    /// Cancellation reasons, worded separately for internal candidates, external candidates and
    /// department decisions.
    /// </summary>
    public static class CaseCancellationReason
    {
        public const string InternalCandidateDeclinedReview = "Internal candidate declined review";
        public const string InternalCandidateResignedMidReview = "Internal candidate resigned mid-review";
        public const string ExternalCandidateWithdrewApplication = "External candidate withdrew application";
        public const string DepartmentCanceledReview = "Department canceled review";
        public const string DepartmentNoLongerConsideringApplicant = "Department no longer considering applicant";
    }

    /// <summary>
    /// Case steps, ending in Finished. The declaration lists department, committee, JBPO and
    /// corporation votes in that order, but nothing here enforces that sequence.
    /// </summary>
    public static class CaseNextStep
    {
        public const string DepartmentVote = "Department Vote";
        public const string CommitteeVote = "Committee Vote";
        public const string JBPOVote = "JBPO Vote";
        public const string CorporationVote = "Corporation Vote";
        public const string Finished = "Finished";
    }

    public static class CaseType
    {
        public const string ExternalAppointment = "External Appointment";
        public const string InternalAppointmentTransfer = "Internal Appointment Transfer";
        public const string InternalReappointment = "Internal Reappointment";
        public const string InternalPromotion = "Internal Promotion";
        public const string InternalFullyJointAppointment = "Internal Fully Joint Appointment";
        public const string InternalSecondaryAppointment = "Internal Secondary Appointment";
    }

    /// <summary>
    /// Fourteen committee roles, ordered alphabetically by value. The Acting variants are separate
    /// strings rather than a flag on the base role.
    /// </summary>
    public static class CommitteeMemberRole
    {
        public const string ActingAreaChair = "Acting Area Chair";
        public const string ActingDean = "Acting Dean";
        public const string ActingDivisionalDean = "Acting Divisional Dean";
        public const string AreaChair = "Area Chair";
        public const string Chair = "Chair";
        public const string Dean = "Dean";
        public const string DeputyDean = "Deputy Dean";
        public const string DivisionalDean = "Divisional Dean";
        public const string DivisionalDirector = "Divisional Director";
        public const string Member = "Member";
        public const string NonVotingAdvisoryFaculty = "Non-voting Advisory Faculty";
        public const string OutsideMember = "Outside Member";
        public const string Staff = "Staff";
        public const string ViceChair = "Vice Chair";
    }


    /// <summary>
    /// Filter keys for six index pages. ToString on a member returns its name, so renaming a member
    /// changes any key text built that way.
    /// </summary>
    public enum CookieKey
    {
        SearchIndexFilters,
        CaseIndexFilters,
        CandidatesIndexFilters,
        OffersIndexFilters,
        RetentionsIndexFilters,
        DeparturesIndexFilters
    }

    /// <summary>
    /// RetiredPhased holds Retired-Phased, with a hyphen. Every value fits the 50-character
    /// StringLength on Departure.Type.
    /// </summary>
    public static class DepartureType
    {
        public const string Deceased = "Deceased";
        public const string DeclinedReview = "Declined Review";
        public const string DidNotPassReview = "Did Not Pass Review";
        public const string Resigned = "Resigned";
        public const string Retired = "Retired";
        public const string RetiredPhased = "Retired-Phased";
    }
    /// <summary>
    /// SchoolOfEngineeringAndAppliedScience holds an ampersand, so a text written with "and" will
    /// not match it.
    /// </summary>
    public static class Divisions
    {
        public const string BiologicalScience = "Biological Science";
        public const string Humanities = "Humanities";
        public const string MedicalSchool = "Medical School";
        public const string PhysicalScience = "Physical Science";
        public const string ProfessionalSchool = "Professional School";
        public const string SchoolOfEngineeringAndAppliedScience = "School of Engineering & Applied Science";
        public const string SocialScience = "Social Science";
    }

    public static class FastapSystems
    {
        public const string Fastap2007 = "FASTAP 2007";
        public const string Fastap2016 = "FASTAP 2016";
        public const string NA = "N/A";
    }
    /// <summary>
    /// NonBinary holds Non-binary, with a lowercase b after the hyphen.
    /// </summary>
    public static class Gender
    {
        public const string Male = "Male";
        public const string Female = "Female";
        public const string NonBinary = "Non-binary";
    }

    /// <summary>
    /// These values are icon CSS class names, not display text.
    /// </summary>
    public static class IconLinkType
    {
        public const string CreateLink = "fa-plus-circle";
        public const string EditLink = "fa-edit";
        public const string DeleteLink = "fa-trash";
    }

    /// <summary>
    /// Titles for letter appointments, mostly in alphabetical order of member name. The longest
    /// value is 41 characters, which fits the 50-character StringLength on LetterAppointment.Rank.
    /// Some texts are the same as in Rank, such as Lector, Lecturer and Professor Adjunct. Rank
    /// uses a code for others, so AP there never equals Assistant Professor here.
    /// </summary>
    public static class LetterAppointmentRank
    {
        public const string ActingChair = "Acting Chair";
        public const string AssistantClinicalProfessor = "Assistant Clinical Professor";
        public const string AssistantProfessor = "Assistant Professor";
        public const string AssistantProfessorAdjunct = "Assistant Professor Adjunct";
        public const string AssociateClinicalProfessor = "Associate Clinical Professor";
        public const string AssociateProfessorAdjunct = "Associate Professor Adjunct";
        public const string AssociateProfessorAdjunctofResearch = "Associate Professor Adjunct of Research";
        public const string AssociateProfessorinthePractice = "Associate Professor in the Practice";
        public const string AssociateProfessorOnTerm = "Associate Professor on Term";
        public const string AssociateProfessorTenure = "Associate Professor Tenure";
        public const string AssociateResearchScholar = "Associate Research Scholar";
        public const string AssociateResearchScientist = "Associate Research Scientist";
        public const string Chair = "Chair";
        public const string ChairForTheCouncilOfHeadsOfCollege = "Chair for the Council of Heads of College";
        public const string ClinicalFellow = "Clinical Fellow";
        public const string ClinicalProfessor = "Clinical Professor";
        public const string Critic = "Critic";
        public const string Dean = "Dean";
        public const string DeputyProvost = "Deputy Provost";
        public const string Director = "Director";
        public const string DivisionDirector = "Division Director";
        public const string Emeritus = "Emeritus";
        public const string FasDean = "FAS Dean";
        public const string GibbsAssistantProfessor = "Gibbs Assistant Professor";
        public const string HeadOfCollege = "Head of College";
        public const string Instructor = "Instructor";
        public const string InterimChair = "Interim Chair";
        public const string InterimDean = "Interim Dean";
        public const string LaboratoryAssociate = "Laboratory Associate";
        public const string Lector = "Lector";
        public const string Lecturer = "Lecturer";
        public const string LecturerConvertible = "Lecturer Convertible";
        public const string MasterInactive = "Master (Inactive)";
        public const string NewRecruit = "New Recruit";
        public const string PostdoctoralAssociate = "Postdoctoral Associate";
        public const string PostdoctoralFellow = "Postdoctoral Fellow";
        public const string PostgraduateAssociate = "Postgraduate Associate";
        public const string PostgraduateFellow = "Postgraduate Fellow";
        public const string President = "President";
        public const string Professor = "Professor";
        public const string ProfessorAdjunct = "Professor Adjunct";
        public const string ProfessorAdjunctOfResearch = "Professor Adjunct of Research";
        public const string ProfessorInTheField = "Professor in the Field";
        public const string ProfessorInThePractice = "Professor in the Practice";
        public const string ProfessorPhasedRetirement = "Professor Phased Retirement";
        public const string ProfessorialLecturer = "Professorial Lecturer";
        public const string Provost = "Provost";
        public const string ResearchFellowInLaw = "Research Fellow in Law";
        public const string ResearchProfessor = "Research Professor";
        public const string ResearchScholar = "Research Scholar";
        public const string ResearchScientist = "Research Scientist";
        public const string SectionChief = "Section Chief";
        public const string SeniorLector = "Senior Lector";
        public const string SeniorLectorI = "Senior Lector I";
        public const string SeniorLectorII = "Senior Lector II";
        public const string SeniorLecturer = "Senior Lecturer";
        public const string SeniorResearchScholar = "Senior Research Scholar";
        public const string SeniorResearchScientist = "Senior Research Scientist";
        public const string SeniorResearchScientistScholar = "Senior Research Scientist/Scholar";
        public const string ViceProvost = "Vice Provost";
        public const string VisitingAdjunctProfessor = "Visiting Adjunct Professor";
        public const string VisitingAssistantProfessor = "Visiting Assistant Professor";
        public const string VisitingAssociateProfessor = "Visiting Associate Professor";
        public const string VisitingFellow = "Visiting Fellow";
        public const string VisitingLecturer = "Visiting Lecturer";
        public const string VisitingProfessor = "Visiting Professor";
        public const string VisitingResearchScholar = "Visiting Research Scholar";
        public const string VisitingResearchScientist = "Visiting Research Scientist";
        public const string VisitingSeniorResearchScientist = "Visiting Senior Research Scientist";
    }

    /// <summary>
    /// The member FullyJoint holds Fully Joint with a space, so the member name is not the stored
    /// text.
    /// </summary>
    public static class LetterAppointmentType
    {
        public const string Primary = "Primary";
        public const string FullyJoint = "Fully Joint";
        public const string Secondary = "Secondary";
    }

    /// <summary>
    /// LabSetupFromSdf holds Lab Setup from SDF, with SDF in uppercase. Every value fits the
    /// 50-character StringLength on LetterFunding.Type.
    /// </summary>
    public static class LetterFundingType
    {
        public const string CourseRelease = "Course Release";
        public const string GraduateStudentSupport = "Graduate Student Support";
        public const string LabSetupFromSdf = "Lab Setup from SDF";
        public const string MortgageAssistance = "Mortgage Assistance";
        public const string MovingExpenses = "Moving Expenses";
        public const string ResearchFunds = "Research Funds";
        public const string Salary = "Salary";
        public const string SummerCompensation = "Summer Compensation";
        public const string Supplement = "Supplement";
        public const string ZalvavikSupport = "ZALVAVIK Support";
    }

    /// <summary>
    /// One fixed person id held as an int const, so its number is copied into callers at compile
    /// time.
    /// </summary>
    public static class LetterStakeholderIds
    {
        public const int EmilyBakemeier = 51569;
    }

    /// <summary>
    /// Values start at 1, so default(LetterStakeholderRole), which is 0, matches no named member;
    /// an unset field of this type reads 0, not CC.
    /// </summary>
    public enum LetterStakeholderRole
    {
        CC=1,
        Signatory=2
    }

    /// <summary>
    /// DraftLetter and LetterSent have the same text as the RetentionStatus members of the same
    /// names.
    /// </summary>
    public static class LetterStatus
    {
        public const string DraftLetter = "Draft Letter";
        public const string TermSheetSent = "Term Sheet Sent";
        public const string LetterSent = "Letter Sent";
        public const string InformallyAccepted = "Informally Accepted";
        public const string FormallyAccepted = "Formally Accepted";
        public const string Declined = "Declined";
        public const string Superseded = "Superseded";
    }

    /// <summary>
    /// Each value equals its member name and fits the 100-character MaxLength on
    /// LetterTemplate.Name.
    /// </summary>
    public static class LetterTemplates
    {
        public const string RefInsLetAPReappF2016 = "RefInsLetAPReappF2016";
        public const string RefReqEmailTenureF2007 = "RefReqEmailTenureF2007";
        public const string RefReqEmailTenureF2016 = "RefReqEmailTenureF2016";
    }

    public static class LetterType
    {
        public const string LadderOffer = "Ladder Offer";
        public const string Retention = "Retention";
    }

    public enum LogType
    {
        AppLog,
        ImportLog
    }

    /// <summary>
    /// Twenty-seven lookup categories. Many share a name with a nested class here, such as CaseType
    /// or OfferStatus. Inside Constants an unqualified CaseType means the nested class, so the enum
    /// member has to be written LookupType.CaseType. Others, such as CaseStatus and
    /// WestCampusInstitute, have no matching class.
    /// </summary>
    public enum LookupType
    {
        AcademicUnitRole,
        CancellationReason,
        CaseToRank,
        CaseStatus,
        CaseType,
        CommitteeMemberRole,
        DepartureType,
        Gender,
        LetterAppointmentRank,
        LetterAppointmentType,
        LetterFundingFrequency,
        LetterFundingType,
        LetterStakeholderRole,
        LetterStatus,
        LetterType,
        OfferStatus,
        RetentionConfidenceDegree,
        RetentionPriority,
        RetentionStatus,
        SearchApprovalSubmissionType,
        SearchCommitteeMemberRole,
        SearchLevel,
        SearchStatus,
        TrackTypeCategory,
        VoteParticipantRole,
        VotingBodyType,
        WestCampusInstitute
    }

    /// <summary>
    /// The trailing comma after Error is allowed by C# and adds no member.
    /// </summary>
    public enum MessageType
    {
        Success,
        Info,
        Warning,
        Danger,
        Error,
    }

    /// <summary>
    /// Six texts repeat in SearchStatus, from Case Under Review through Offer Declined. PendingFsq
    /// here and PendingFSQ there differ in member-name case but hold the same string.
    /// </summary>
    public static class OfferStatus
    {
        public const string Shortlisted = "Shortlisted";
        public const string CaseUnderReview = "Case Under Review";
        public const string PendingFsq = "Pending FSQ";
        public const string DraftingOffer = "Drafting Offer";
        public const string OfferOut = "Offer Out";
        public const string OfferAccepted = "Offer Accepted";
        public const string OfferDeclined = "Offer Declined";
        public const string WithdrewBeforeFormalOffer = "Withdrew Before Formal Offer";
        public const string FensaniaCanceledOffer = "Fensania Canceled Offer";
    }

    /// <summary>
    /// Member names are lowercase, so ToString returns them as written, and Enum.Parse without
    /// ignoreCase needs that exact case.
    /// </summary>
    public enum PronounTypes
    {
        subjective,
        objective,
        possessive
    }

    /// <summary>
    /// Mixes short codes (AP, AOPN, AOPT, PROF, PROFPH, LC) with full titles. It includes Senior
    /// Lecturer II, which LetterAppointmentRank lacks.
    /// </summary>
    public static class Rank
    {
        public const string AP = "AP";
        public const string AOPN = "AOPN";
        public const string AOPT = "AOPT";
        public const string PROF = "PROF";
        public const string PROFPH = "PROFPH";
        public const string ProfessorInThePractice = "Professor in the Practice";
        public const string LC = "LC";
        public const string Lecturer = "Lecturer";
        public const string SeniorLecturer = "Senior Lecturer";
        public const string SeniorLecturerII = "Senior Lecturer II";
        public const string Lector = "Lector";
        public const string SeniorLectorI = "Senior Lector I";
        public const string SeniorLectorII = "Senior Lector II";
        public const string AssociateProfessorAdjunct = "Associate Professor Adjunct";
        public const string ProfessorAdjunct = "Professor Adjunct";
    }

    public static class RetentionStatus
    {
        public const string Negotiating = "Negotiating";
        public const string DraftLetter = "Draft Letter";
        public const string LetterSent = "Letter Sent";
        public const string Successful = "Successful";
        public const string Unsuccessful = "Unsuccessful";
    }

    /// <summary>
    /// The three questionnaire values differ only in the suffix after " - ".
    /// </summary>
    public static class SearchApprovalSubmissionType
    {
        public const string InclusiveSearchDiscussion = "Inclusive Search Discussion";
        public const string FacultySearchQuestionnaireDO = "Faculty Search Questionnaire - DO";
        public const string FacultySearchQuestionnaireOEIA = "Faculty Search Questionnaire - OEIA";
        public const string FacultySearchQuestionnairePO = "Faculty Search Questionnaire - PO";
        public const string FacultySearchReport = "Faculty Search Report";
        public const string InitialSearchMaterials = "Initial Search Materials";
        public const string InterviewApprovalForm = "Interview Approval Form";
        public const string SearchRequest = "Search Request";
    }

    public static class SearchCommitteeMemberRole
    {
        public const string Chair = "Chair";
        public const string DiversityRep = "Diversity Rep";
        public const string Member = "Member";
    }

    /// <summary>
    /// Two values hold parentheses and one holds a slash, so a match has to use the exact text, for
    /// example Non-Tenured (Ladder).
    /// </summary>
    public static class SearchLevel
    {
        public const string Instructional = "Instructional";
        public const string NonTenuredLadder = "Non-Tenured (Ladder)";
        public const string AssistantAssociate = "Assistant/Associate";
        public const string OpenLadder = "Open (Ladder)";
        public const string Tenured = "Tenured";
    }

    /// <summary>
    /// Twenty-one statuses, running from approval through applications, interviews and offers to
    /// closing states. FinalCandidatesSelected holds Final Candidate(s) Selected.
    /// </summary>
    public static class SearchStatus
    {
        public const string PendingApproval = "Pending Approval";
        public const string Approved = "Approved";
        public const string ConditionallyApproved = "Conditionally Approved";
        public const string Postponed = "Postponed";
        public const string Rejected = "Rejected";
        public const string AcceptingApplications = "Accepting Applications";
        public const string ReviewingApplications = "Reviewing Applications";
        public const string Interviewing = "Interviewing";
        public const string InterviewingLonglist = "Interviewing Longlist";
        public const string InterviewingShortlist = "Interviewing Shortlist";
        public const string FinalCandidatesSelected = "Final Candidate(s) Selected";
        public const string CaseUnderReview = "Case Under Review";
        public const string PendingFSQ = "Pending FSQ";
        public const string DraftingOffer = "Drafting Offer";
        public const string OfferOut = "Offer Out";
        public const string OfferAccepted = "Offer Accepted";
        public const string OfferDeclined = "Offer Declined";
        public const string MultipleOffers = "Multiple Offers";
        public const string Canceled = "Canceled";
        public const string Paused = "Paused";
        public const string Superseded = "Superseded";
    }

    /// <summary>
    /// Ascending is 0, so it is also the default value.
    /// </summary>
    public enum SortOrder
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// Each value equals its member name, so nameof on the member gives the same text.
    /// </summary>
    public static class TACCode
    {
        public const string HTAC = "HTAC";
        public const string PSETAC = "PSETAC";
        public const string SSTAC = "SSTAC";
        public const string TACBS = "TACBS";
    }

    /// <summary>
    /// NonLadderTeaching holds Non Ladder - Teaching, with spaces around the hyphen.
    /// </summary>
    public static class TrackTypeCategory
    {
        public const string AcademicAdministration = "Academic Administration";
        public const string AcademicAffiliation = "Academic Affiliation";
        public const string Ladder = "Ladder";
        public const string NonLadderTeaching = "Non Ladder - Teaching";
        public const string ProfessionalPractice = "Professional Practice";
        public const string Research = "Research";
        public const string Training = "Training";
    }

    /// <summary>
    /// TAC here is the bare text TAC, which equals none of the longer TACCode values.
    /// </summary>
    public static class VotingBodyType
    {
        public const string Department = "Department";
        public const string TAC = "TAC";
        public const string JBPO = "JBPO";
        public const string Corporation = "Corporation";
        public const string ACE = "ACE";
        public const string TRAC = "TRAC";
    }
}
