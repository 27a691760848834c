/*
 * Builds the AutoMapper configuration that turns data-layer entities into view-model rows, report
 * rows, JSON payloads and edit data, plus one map from PersonViewModel.Person back to Person. The
 * constructor registers every map. Member expressions reach through related entities such as a
 * milestone's person, search, letters and case. Several maps pick a milestone's active letter or
 * the milestone whose SearchId matches an applicant's search. Maps that need more than an
 * expression hand off to the classes below it: ITypeConverter classes build the whole destination
 * object, and IValueConverter classes produce one display string or dictionary from the source
 * passed to them. The validation-report row maps inherit a shared Milestone base map through
 * IncludeBase and override members where a report needs a different value.
 */
using AutoMapper;
using Porter.App.Repositories;
using Porter.App.ViewModels.Admin;
using Porter.App.ViewModels.Json;
using Porter.Data.Import;
using Porter.Data.Logs;
using Porter.Data.Lookups;
using Porter.App.ViewModels.Cases;
using Porter.App.ViewModels.Departures;
using Porter.App.ViewModels.Letters;
using Porter.App.ViewModels.Milestones;
using Porter.App.ViewModels.Persons;
using Porter.App.ViewModels.Reports.Validation;
using Porter.App.ViewModels.Retentions;
using Porter.App.ViewModels.Searches;
using Porter.App.ViewModels.Users;
using Porter.App.Models.Security;
using Porter.Data.Extensions;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Porter.App.Data
{
	public partial class MappingProfile : Profile
	{
		/// <summary>
		/// Every map is declared here; AutoMapper reads them when this profile is added to its
		/// configuration, and members not named in a ForMember are filled by matching names.
		/// </summary>
		public MappingProfile()
		{
			// Each milestone on the search becomes one offer row built inline, so no separate
			// Milestone-to-OfferRow map is needed. Division and Department are passed the whole
			// Search rather than one member, because their converters read the linked units and
			// sort them.
			CreateMap<Search, SearchIndexViewModel.SearchRow>()
				.ForMember(dest => dest.OfferRows, opt => opt.MapFrom(src => src.Milestones.Select(x => new SearchIndexViewModel.OfferRow()
				{
					Id = x.Id,
					OfferStatus = x.OfferStatus,
					PersonName = x.Person.GetDisplayName()
				})))
				.ForMember(dest => dest.Division, opt => opt.ConvertUsing(new GetDivisionStringForSearch(), src => src))
				.ForMember(dest => dest.Department, opt => opt.ConvertUsing(new GetDepartmentStringForSearch(), src => src));

			// Departments is filled through the SearchesAcademicUnits-to-SearchDepartment map
			// declared next, one entry per linked unit.
			CreateMap<Search, SearchData>()
				.ForMember(dest => dest.SearchStatus, opt => opt.MapFrom(src => src.Status))
				.ForMember(dest => dest.Departments, opt => opt.MapFrom(src => src.SearchesAcademicUnits));
			// The department name comes from the unit's display-name extension, not from a stored
			// column.
			CreateMap<SearchesAcademicUnits, SearchData.SearchDepartment>()
				.ForMember(dest => dest.DepartmentName, opt => opt.MapFrom(src => src.AcademicUnit.GetDisplayName()));
			// Lineage entries reuse the same department converter as the search index, so both
			// screens show the same string for one search.
			CreateMap<Search, SearchDetailViewModel.SearchLineageEntry>()
				.ForMember(dest => dest.SearchId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.DepartmentDisplay, opt => opt.ConvertUsing(new GetDepartmentStringForSearch(), src => src));
			// Only the Id needs renaming; other members match by name.
			CreateMap<SearchApproval, SearchApprovalDetailViewModel.SearchApprovalDetailRow>()
				.ForMember(dest => dest.ApprovalId, opt => opt.MapFrom(src => src.Id));
			// The JsonBase(src) constructor receives the whole result, then Id is overwritten with
			// NewId, so a caller gets the key of a newly created record. ConvertUsing skips all
			// member-by-member mapping for this pair.
			CreateMap<RepoResult, JsonBase>()
				.ConvertUsing(src => new JsonBase(src) { Id = src.NewId });

			// The committee member's name and discussion date both come through the linked Person,
			// and the date also reads the member's Search for its fall year.
			CreateMap<SearchCommitteeMember, SearchCommitteeMembersDetailViewModel.SearchCommitteeMemberDetailRow>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetDisplayName()))
				.ForMember(dest => dest.InclusiveSearchDiscussionDateString, opt => opt.MapFrom((src, dest, destMember, context) =>
				{
					// Only discussions in the search's fall year count when FallOfYear is set;
					// with no year, every discussion qualifies. The earliest remaining date wins,
					// and no discussions leaves the member's date null.
					return src.Person.InclusiveSearchDiscussions?
						.Where(x =>
							!src.Search.FallOfYear.HasValue ||
							x.Date.IsInFallOfYear(src.Search.FallOfYear.Value))
						?.OrderBy(x => x.Date)
						.FirstOrDefault()?
						.Date.GetDateDisplay();
				}));
			// Takes the applicant record for this milestone's search; a person with no applicant
			// on that search makes FirstOrDefault return null and the .Id access fails.
			CreateMap<ApplicationUser, UserEditViewModel>();
			// The nested Data type maps from the same user entity by matching member names only.
			CreateMap<ApplicationUser, UserEditViewModel.Data>();

			// PersonName uses the massive-name format, which differs from the display and sort
			// names used elsewhere in this profile.
			CreateMap<LetterStakeholderLookup, SignatoryLookupViewModel.SignatoryLookup>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetMassiveName()))
				// The unit, role and dates are those of the person's latest unit role.
				.AfterMap((src, dest) =>
				{
					// Sorting by StartDate descending makes the most recently started role come
					// first. A null Person gives a null role, and no roles give null from
					// FirstOrDefault.
					var role = src.Person?.AcademicUnitRoles.OrderByDescending(r => r.StartDate).FirstOrDefault();
					// AfterMap runs after member mapping, so these assignments override any
					// same-named values matched by convention. When role is null, all five members
					// become null.
					dest.AcademicUnitId = role?.AcademicUnitId;
					dest.AcademicUnitName = role?.AcademicUnit?.AcademicUnitName;
					dest.AcademicUnitRole = role?.Role;
					dest.StartDate = role?.StartDate;
					dest.EndDate = role?.EndDate;
				});
			// Contact fields are the person's primary work email and home phone. Other person
			// phone or email fields are not used.
			CreateMap<AcademicUnitRole, AcademicUnitRolesViewModel.AcademicUnitRoleRow>()
				.ForMember(dest => dest.AcademicUnitRoleId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.AcademicUnitName, opt => opt.MapFrom(src => src.AcademicUnit.AcademicUnitName))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetMassiveName()))
				.ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.Person.PrimaryWorkEmail))
				.ForMember(dest => dest.Phone, opt => opt.MapFrom(src => src.Person.HomePhone));
			// Renames Id to CommitteeMemberId so the row's key is not confused with the person's.
			CreateMap<CommitteeMember, CommitteeMembersViewModel.CommitteeMember>()
				.ForMember(dest => dest.CommitteeMemberId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetMassiveName()));
			// The lookup, search, log and log-import maps below copy members by matching names
			// only.
			CreateMap<LookupValue, LookupValueIndexViewModel.LookupValue>();
			CreateMap<ImportSearch, ValidateSearchCommitteeMembersViewModel.SearchRow>();
			// Both AppLog and ImportLog map to the same LogEntry type, so one log view can list
			// entries of either kind.
			CreateMap<AppLog, LogViewModel.LogEntry>();
			CreateMap<ImportLog, LogViewModel.LogEntry>();

			// The converter builds the row by hand, so no ForMember on this pair would take
			// effect.
			CreateMap<Applicant, CandidateDetailRow>()
				.ConvertUsing(new SearchDetailCandidateViewModelConverter());

			// Only the person's display name needs setting; other offer fields map by name.
			CreateMap<Milestone, OfferDetailRow>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetDisplayName()));

			// The milestone maps into a candidate by lifting person fields up to top-level
			// members. The applicant Id is found by matching the milestone's SearchId against the
			// person's applicants. SearchDisplay checks Search for null, while IFPositionId reads
			// it directly.
			CreateMap<Milestone, CandidateViewModel.Candidate>()
				.ForMember(dest => dest.PersonId, opt => opt.MapFrom(src => src.Person.Applicants.FirstOrDefault(x => x.SearchId == src.SearchId).Id))
				.ForMember(dest => dest.Milestone, opt => opt.MapFrom(src => src))
				.ForMember(dest => dest.FirstName, opt => opt.MapFrom(src => src.Person.FirstName))
				.ForMember(dest => dest.MiddleName, opt => opt.MapFrom(src => src.Person.MiddleName))
				.ForMember(dest => dest.LastName, opt => opt.MapFrom(src => src.Person.LastName))
				.ForMember(dest => dest.FullLegalName, opt => opt.MapFrom(src => src.Person.FullLegalName))
				.ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.Person.PrimaryWorkEmail))
				.ForMember(dest => dest.SearchDisplay, opt => opt.MapFrom(src => src.Search == null ? null : src.Search.GetSearchString()))
				.ForMember(dest => dest.IFPositionId, opt => opt.MapFrom(src => src.Search.IFPositionId));

			// A plain name-matched map. AutoMapper uses it wherever a Milestone has to become a
			// MilestoneViewModel.
			CreateMap<Milestone, MilestoneViewModel>();

			// The milestone on the applicant's own search carries the offer status; with none the
			// candidate is shortlisted.
			CreateMap<Applicant, CandidateViewModel.Candidate>()
				.ForMember(dest => dest.ApplicantId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.Milestone, opt => opt.MapFrom(src => src.Person.Milestones.FirstOrDefault(m => m.SearchId == src.SearchId)))
				.ForMember(dest => dest.OfferStatus, opt => opt.MapFrom(src => src.Person.Milestones.Where(m => m.SearchId == src.SearchId).Select(m => m.OfferStatus).FirstOrDefault() ?? "Shortlisted"))
				.ForMember(dest => dest.SearchDisplay, opt => opt.MapFrom(src => src.Search.GetSearchString()))
				.ForMember(dest => dest.IFPositionId, opt => opt.MapFrom(src => src.Search.IFPositionId));

			// PersonName uses the sort-name form for list ordering. OfferStatus falls back to
			// "Shortlisted" when the person has no milestone on this search. For example, an
			// applicant on search 12 whose only milestone is on search 9 shows "Shortlisted".
			CreateMap<Applicant, CandidatesViewModel.Candidate>()
				.ForMember(dest => dest.ApplicantId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetSortName()))
				.ForMember(dest => dest.FASSearchId, opt => opt.MapFrom(src => src.Search.FASSearchId))
				.ForMember(dest => dest.SearchDepartment, opt => opt.ConvertUsing(new GetDepartmentStringForCandidate(), src => src))
				.ForMember(dest => dest.FieldOfSpecialization, opt => opt.MapFrom(src => src.Search.FieldOfSpecialization))
				.ForMember(dest => dest.IFPositionId, opt => opt.MapFrom(src => src.Search.IFPositionId))
				.ForMember(dest => dest.OfferStatus, opt => opt.MapFrom(src => src.Person.Milestones.Where(m => m.SearchId == src.SearchId).Select(m => m.OfferStatus).FirstOrDefault() ?? "Shortlisted"));

			// Applicants is ignored, so it keeps its default value and AutoMapper does not try to
			// fill it from the person's Applicants collection.
			CreateMap<Person, PersonsViewModel.PersonRow>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.GetSortName()))
				.ForMember(dest => dest.Applicants, opt => opt.Ignore());
			// Both directions are registered, so a view model can be mapped back onto a Person
			// entity by matching member names.
			CreateMap<Person, PersonViewModel.Person>();
			CreateMap<PersonViewModel.Person, Person>();

			// LetterCount counts all letters on the milestone, not only active ones. SearchDisplay
			// uses the function form with a null-conditional, so a milestone without a search
			// gives null.
			CreateMap<Milestone, OfferViewModel.Milestone>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetMassiveName()))
				.ForMember(dest => dest.SearchDisplay, opt => opt.MapFrom((src, dest) => src.Search?.GetSearchString()))
				.ForMember(dest => dest.BeforeInstitutionName, opt => opt.MapFrom(src => src.GetBeforeInstitutionName()))
				.ForMember(dest => dest.AfterInstitutionName, opt => opt.MapFrom(src => src.GetAfterInstitutionName()))
				.ForMember(dest => dest.LetterCount, opt => opt.MapFrom(src => src.Letters.Count))
				.ForMember(dest => dest.DepartmentDisplay, opt => opt.ConvertUsing(new GetDepartmentStringForOffer(), src => src));

			// Salary and ResearchFunds each sum the funding rows of one type. A letter with no
			// rows of that type gets 0, because Sum over an empty sequence is 0. For example,
			// salary rows of 100000 and 5000 give 105000.
			CreateMap<Letter, OfferViewModel.Letter>()
				.ForMember(dest => dest.LetterStatus, opt => opt.MapFrom(src => src.Status))
				.ForMember(dest => dest.Salary, opt => opt.MapFrom(src => src.LetterFunding.Where(f => f.Type == LetterFundingType.Salary).Sum(f => f.Amount)))
				.ForMember(dest => dest.ResearchFunds, opt => opt.MapFrom(src => src.LetterFunding.Where(f => f.Type == LetterFundingType.ResearchFunds).Sum(f => f.Amount)));

			// The list shows each offer by its active letter; ranks keep the lookup's long names,
			// which the rank filter compares against.
			CreateMap<Milestone, OffersViewModel.Offer>()
				.ForMember(dest => dest.MilestoneId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Person.GetMassiveName()))
				.ForMember(dest => dest.DivisionDisplay, opt => opt.ConvertUsing(new GetDivisionStringForOffer(), src => src))
				.ForMember(dest => dest.DepartmentDisplay, opt => opt.ConvertUsing(new GetDepartmentStringForOffer(), src => src))
				.ForMember(dest => dest.Rank, opt => opt.MapFrom((src, dest) => string.Join("; ", src.GetActiveLetter()?.LetterAppointments.Select(x => x.Rank).Distinct() ?? new List<string>())))
				.ForMember(dest => dest.AcademicYear, opt => opt.MapFrom(src => src.GetAcademicYearForOffer()))
				.ForMember(dest => dest.LetterDate, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.LetterDate))
				.ForMember(dest => dest.ResponseDate, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.ResponseDate))
				.ForMember(dest => dest.ResponseDeadline, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.ResponseDeadline))
				.ForMember(dest => dest.StartDate, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.StartDate))
				.ForMember(dest => dest.DeptIds, opt => opt.MapFrom((src, dest) => src.GetDepartmentIds()?.ToList() ?? new List<int>()))
				.ForMember(dest => dest.IsDeletable, opt => opt.MapFrom(src => src.RetentionId == null && src.DepartureId == null && src.CaseId == null));

			// DepartmentIds keeps only department-level votes that name a unit. TacDate is the
			// latest TAC vote date.
			CreateMap<Case, CaseBaseViewModel.Case>()
				.ForMember(dest => dest.PersonId, opt => opt.MapFrom(src => src.Milestone.PersonId))
				.ForMember(dest => dest.SearchId, opt => opt.MapFrom(src => src.Milestone.SearchId))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Milestone.Person.GetSortName()))
				.ForMember(dest => dest.DepartmentIds, opt => opt.MapFrom(src => src.Votes.Where(v => v.VotingBodyType == "Department" && v.AcademicUnitId != null).Select(v => v.AcademicUnitId.Value)))
				.ForMember(dest => dest.AcademicFallOfYear, opt => opt.MapFrom(src => src.GetAcademicFallOfYear()))
				.ForMember(dest => dest.TacDate, opt => opt.MapFrom(src => src.Votes.Where(v => v.VotingBodyType == "TAC").Max(v => v.VoteDate)))
				.ForMember(dest => dest.FinalStatus, opt => opt.MapFrom(src => src.GetFinalStatus()));
			// The participants collection goes through VoteParticipantConverter, so the view gets
			// one entry per participant type rather than one per person.
			CreateMap<Vote, CaseBaseViewModel.Vote>()
				.ForMember(dest => dest.VoteParticipants, opt => opt.ConvertUsing(new VoteParticipantConverter(), src => src.VoteParticipants));
			// The rank and next-step fields come from the vote's case, so every vote on one case
			// shows the same values.
			CreateMap<Vote, VoteViewModel.Vote>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Case.Milestone.Person.GetSortName()))
				.ForMember(dest => dest.FromRank, opt => opt.MapFrom(src => src.Case.FromRank))
				.ForMember(dest => dest.ToRank, opt => opt.MapFrom(src => src.Case.ToRank))
				.ForMember(dest => dest.NextStep, opt => opt.MapFrom(src => src.Case.NextStep));
			// The name is built from preferred first and last names joined by one space. This is
			// the same form VoteParticipantConverter uses.
			CreateMap<VoteParticipant, VoteViewModel.VoteParticipant>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.PrefFirstName + " " + src.Person.PrefLastName));

			// The converter computes department and rank as of the retention's status date, so the
			// conversion is done by hand.
			CreateMap<Retention, RetentionsIndexViewModel.Retention>()
				.ConvertUsing(new RetentionsIndexViewModelConverter());

			// The person and the competing institution are held on the retention's milestone.
			CreateMap<Retention, RetentionData>()
				.ForMember(dest => dest.PersonId, opt => opt.MapFrom(src => src.Milestone.PersonId))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Milestone.Person.GetMassiveName()))
				.ForMember(dest => dest.DepartmentDisplay, opt => opt.ConvertUsing(new GetDepartmentStringForRetention(), src => src))
				.ForMember(dest => dest.HasLetters, opt => opt.MapFrom(src => src.Milestone.Letters.Any()))
				.ForMember(dest => dest.CompetingInstitutionId, opt => opt.MapFrom(src => src.Milestone.AfterInstitutionId))
				.ForMember(dest => dest.CompetingInstitutionName, opt => opt.MapFrom(src => src.Milestone.AfterInstitution.DisplayName))
				.ForMember(dest => dest.CompetingInstitutionOther, opt => opt.MapFrom(src => src.Milestone.AfterInstitutionOther));

			// Like retentions, departures are built by a converter that reads appointments as of
			// the departure date.
			CreateMap<Departure, DeparturesIndexViewModel.Departure>()
				.ConvertUsing(new DeparturesIndexViewModelConverter());

			// Stakeholders are split by comparing the stored role string with the enum member's
			// name. A stakeholder whose role matches neither Signatory nor CC is left out of both
			// lists. Each list holds person ids, not names.
			CreateMap<Letter, LetterData>()
				.ForMember(dest => dest.LetterSignatories, opt => opt.MapFrom(src => src.LetterStakeholders.Where(s => s.StakeholderRole == LetterStakeholderRole.Signatory.ToString()).Select(s => s.PersonId)))
				.ForMember(dest => dest.LetterCCs, opt => opt.MapFrom(src => src.LetterStakeholders.Where(s => s.StakeholderRole == LetterStakeholderRole.CC.ToString()).Select(s => s.PersonId)));
			// Both data and view namespaces define LetterFunding, LetterAppointment and
			// LetterStakeholder, so each is written fully qualified to keep the pair unambiguous.
			CreateMap<Porter.Data.Models.LetterFunding, Porter.App.ViewModels.Letters.LetterFunding>();
			// The unit name is flattened from the linked AcademicUnit.
			CreateMap<Porter.Data.Models.LetterAppointment, Porter.App.ViewModels.Letters.LetterAppointment>()
				.ForMember(dest => dest.AcademicUnitName, opt => opt.MapFrom(src => src.AcademicUnit.AcademicUnitName));
			// Stakeholder names use the massive-name form, matching the signatory lookup.
			CreateMap<Porter.Data.Models.LetterStakeholder, Porter.App.ViewModels.Letters.LetterStakeholder>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetMassiveName()));

			// Each non-empty primary area across the person's appointments appears once.
			CreateMap<Departure, DepartureData>()
				.ForMember(dest => dest.Divisions, opt => opt.MapFrom(src => src.Milestone.Person.Appointments.Where(x => !string.IsNullOrEmpty(x.AcademicUnit.PrimaryArea)).Select(appt => appt.AcademicUnit.PrimaryArea).Distinct()))
				.ForMember(dest => dest.PersonId, opt => opt.MapFrom(src => src.Milestone.PersonId))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Milestone.Person.GetMassiveName()))
				.ForMember(dest => dest.AfterInstitutionId, opt => opt.MapFrom(src => src.Milestone.AfterInstitutionId))
				.ForMember(dest => dest.AfterInstitutionName, opt => opt.MapFrom(src => src.Milestone.AfterInstitution.DisplayName))
				.ForMember(dest => dest.AfterInstitutionOther, opt => opt.MapFrom(src => src.Milestone.AfterInstitutionOther))
				.ForMember(dest => dest.LeavingReason, opt => opt.MapFrom(src => src.Milestone.Person.LeavingReason))
				.ForMember(dest => dest.TerminationDate, opt => opt.MapFrom(src => src.Milestone.Person.TerminationDate))
				.ForMember(dest => dest.RetirementDate, opt => opt.MapFrom(src => src.Milestone.Person.RetirementDate));

			// A departure begun from a milestone has no departure date yet; it shows as empty.
			CreateMap<DateTime, DateTime?>()
				.ConvertUsing(new RequiredDateToOptionalDateConverter());

			// Validation reports
			CreateMap<Milestone, ValidationReportRowBase>()
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Person.GetDisplayName()))
				.ForMember(dest => dest.PersonDepartment, opt => opt.MapFrom(src => src.Person.GetDepartmentString(false)));
			// IncludeBase applies the base map's PersonName and PersonDepartment first. The
			// PersonDepartment set here then replaces the base value, so this report shows the
			// active letter's department instead of the person's. With no active letter, it is
			// null.
			CreateMap<Milestone, AcceptedOffersWithoutCasesViewModel.ReportRow>().IncludeBase<Milestone, ValidationReportRowBase>()
				.ForMember(dest => dest.MilestoneId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.PersonDepartment, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.GetDepartmentString()))
				.ForMember(dest => dest.Rank, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.GetRankString()))
				.ForMember(dest => dest.AcademicYear, opt => opt.MapFrom(src => src.GetAcademicYearForOffer()))
				.ForMember(dest => dest.LetterResponseDate, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.ResponseDate));
			// The diversity rep is the first committee member whose role is exactly "Diversity
			// Rep". Each step is null-conditional, so a search without one gives null for both id
			// and name.
			CreateMap<Search, SearchFlowViewModel.ReportRow>()
				.ForMember(dest => dest.Department, opt => opt.ConvertUsing(new GetDepartmentStringForSearch(), src => src))
				.ForMember(dest => dest.DivRepId, opt => opt.MapFrom((src, dest) => src.SearchCommitteeMembers?.FirstOrDefault(x => x.Role == "Diversity Rep")?.PersonId))
				.ForMember(dest => dest.DivRepName, opt => opt.MapFrom((src, dest) => src.SearchCommitteeMembers?.FirstOrDefault(x => x.Role == "Diversity Rep")?.Person?.GetDisplayName()));
			// Only the department string needs a converter; other members map by name.
			CreateMap<Search, PendingSearchApprovalsViewModel.ReportRow>()
				.ForMember(dest => dest.Department, opt => opt.ConvertUsing(new GetDepartmentStringForSearch(), src => src));
			// All letter fields come from the active letter and become null when there is none.
			// The rank fields read the milestone's Case directly.
			CreateMap<Milestone, CaseAndLetterStatusViewModel.ReportRow>().IncludeBase<Milestone, ValidationReportRowBase>()
				.ForMember(dest => dest.MilestoneId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.LetterStatus, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.Status))
				.ForMember(dest => dest.LetterDate, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.LetterDate))
				.ForMember(dest => dest.LetterType, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.LetterType))
				.ForMember(dest => dest.OfferDate, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.StartDate))
				.ForMember(dest => dest.FromRank, opt => opt.MapFrom(src => src.Case.FromRank))
				.ForMember(dest => dest.ToRank, opt => opt.MapFrom(src => src.Case.ToRank));
			// The department comes from the letter's own units rather than from the person's
			// appointments.
			CreateMap<Letter, LetterDateViewModel.ReportRow>()
				.ForMember(dest => dest.PersonId, opt => opt.MapFrom(src => src.Milestone.PersonId))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Milestone.Person.GetDisplayName()))
				.ForMember(dest => dest.PersonDepartment, opt => opt.MapFrom(src => src.GetDepartmentString()));
			// Same shape as the letter-date row above, filling a different report's row type.
			CreateMap<Letter, OverdueResponsesViewModel.ReportRow>()
				.ForMember(dest => dest.PersonId, opt => opt.MapFrom(src => src.Milestone.PersonId))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Milestone.Person.GetDisplayName()))
				.ForMember(dest => dest.PersonDepartment, opt => opt.MapFrom(src => src.GetDepartmentString()));
			// Adds only the milestone id to the shared base row.
			CreateMap<Milestone, RetentionDepartureCheckViewModel.ReportRow>().IncludeBase<Milestone, ValidationReportRowBase>()
				.ForMember(dest => dest.MilestoneId, opt => opt.MapFrom(src => src.Id));
			// TacDate takes the first TAC vote in collection order, where the case map above takes
			// the latest. Votes are sorted by VotingBodyTypeSortOrder before being mapped with the
			// Vote-to-CasesAndVotes map below.
			CreateMap<Case, CasesAndVotesViewModel.ReportRow>()
				.ForMember(dest => dest.CaseId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.PersonId, opt => opt.MapFrom(src => src.Milestone.PersonId))
				.ForMember(dest => dest.InitiationYear, opt => opt.MapFrom(src => src.Milestone.InitiationYear))
				.ForMember(dest => dest.PersonName, opt => opt.MapFrom(src => src.Milestone.Person.GetDisplayName()))
				.ForMember(dest => dest.PersonDepartment, opt => opt.MapFrom(src => src.GetDepartmentString()))
				.ForMember(dest => dest.FirstDivision, opt => opt.MapFrom(src => src.GetFirstDivision()))
				.ForMember(dest => dest.DivisionCodeDisplay, opt => opt.MapFrom(src => src.GetDivisionCodeString()))
				.ForMember(dest => dest.FromRankTenure, opt => opt.MapFrom(src => src.FromRank.GetTenureType()))
				.ForMember(dest => dest.ToRankTenure, opt => opt.MapFrom(src => src.ToRank.GetTenureType()))
				.ForMember(dest => dest.TacDate, opt => opt.MapFrom((src, dest) => src.Votes.FirstOrDefault(v => v.VotingBodyType == "TAC")?.VoteDate))
				.ForMember(dest => dest.FinalStatus, opt => opt.MapFrom(src => src.GetFinalStatus()))
				.ForMember(dest => dest.Votes, opt => opt.MapFrom(src => src.Votes.OrderBy(v => v.VotingBodyTypeSortOrder)));
			// Each vote shows its unit's code and a tally string built by the vote's own
			// extension.
			CreateMap<Vote, CasesAndVotesViewModel.Vote>()
				.ForMember(dest => dest.Code, opt => opt.MapFrom(src => src.AcademicUnit.Code))
				.ForMember(dest => dest.VoteTalliesDisplay, opt => opt.MapFrom(src => src.GetVoteTalliesDisplay()));
			// This row pairs the departure date recorded on the milestone with the person's
			// termination date.
			CreateMap<Milestone, DepartureComparisonDateViewModel.ReportRow>().IncludeBase<Milestone, ValidationReportRowBase>()
				.ForMember(dest => dest.MilestoneId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.PorterDepartureDate, opt => opt.MapFrom(src => src.Departure.DepartureDate))
				.ForMember(dest => dest.TerminationDate, opt => opt.MapFrom(src => src.Person.TerminationDate));
			// This row shows the person's leaving reason next to the shared base fields.
			CreateMap<Milestone, DepartureComparisonReasonViewModel.ReportRow>().IncludeBase<Milestone, ValidationReportRowBase>()
				.ForMember(dest => dest.MilestoneId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.LeavingReason, opt => opt.MapFrom(src => src.Person.LeavingReason));
			// CandidateId is found by matching SearchId against the person's applicants and is
			// null when none matches. TrackEndDate is the person's HighestTermEndDate.
			CreateMap<Milestone, MissingInstitutionViewModel.ReportRow>().IncludeBase<Milestone, ValidationReportRowBase>()
				.ForMember(dest => dest.MilestoneId, opt => opt.MapFrom(src => src.Id))
				.ForMember(dest => dest.CandidateId, opt => opt.MapFrom((src, dest) => src.Person.Applicants.FirstOrDefault(a => a.SearchId == src.SearchId)?.Id))
				.ForMember(dest => dest.LetterStatus, opt => opt.MapFrom((src, dest) => src.GetActiveLetter()?.Status))
				.ForMember(dest => dest.TerminationDate, opt => opt.MapFrom(src => src.Person.TerminationDate))
				.ForMember(dest => dest.TrackEndDate, opt => opt.MapFrom(src => src.Person.HighestTermEndDate));
		}
	}

	/// <summary>
	/// This converter builds a search-detail candidate row from an applicant and the milestone on
	/// the same search.
	/// </summary>
	public class SearchDetailCandidateViewModelConverter : ITypeConverter<Applicant, CandidateDetailRow>
	{
		/// <summary>
		/// CandidateName and RankAtBeforeInst come from the applicant record itself, not from the
		/// person. Case, offer and institution values come from the matched milestone.
		/// </summary>
		public CandidateDetailRow Convert(Applicant source, CandidateDetailRow destination, ResolutionContext context)
		{
			// The milestone for the applicant's own search supplies case, offer and institution
			// fields; with none, those stay null.
			var milestone = source.Person.Milestones.FirstOrDefault(x => x.SearchId == source.SearchId);

			return new CandidateDetailRow
			{
				CandidateId = source.Id,
				CandidateName = source.FullLegalName,
				PersonId = source.PersonId,
				CaseId = milestone?.CaseId,
				CurrentInstitution = milestone?.GetBeforeInstitutionName(),
				RankAtBeforeInst = source.RankAtBeforeInst,
				CaseNextStep = milestone?.Case?.NextStep,
				ApplicationStatus = source.ApplicationStatus,
				MilestoneId = milestone?.Id,
				OfferStatus = milestone?.OfferStatus
			};
		}
	}
	
	/// <summary>
	/// This converter builds a retention index row whose person details are read as of the
	/// retention's status date.
	/// </summary>
	public class RetentionsIndexViewModelConverter : ITypeConverter<Retention, RetentionsIndexViewModel.Retention>
	{
		/// <summary>
		/// GetAppointmentsOnStatusDate is called once and its result is reused for department, rank
		/// and track.
		/// </summary>
		public RetentionsIndexViewModel.Retention Convert(Retention source, RetentionsIndexViewModel.Retention destination, ResolutionContext context)
		{
			// Department, rank and track all come from the appointments held on the status date,
			// so they describe the person as of that date, not today.
			var appointments = source.GetAppointmentsOnStatusDate();
			// EffectiveDate is the latest StartDate among the milestone's letters. The person name
			// uses source.Milestone without a null check, while EffectiveDate uses a
			// null-conditional.
			return new RetentionsIndexViewModel.Retention
			{
				RetentionId = source.Id,
				PersonName = source.Milestone.Person.GetMassiveName(),
				DepartmentDisplay = appointments?.Select(x => x.AcademicUnit)?.GetDepartmentDisplayString(),
				RankDisplay = appointments?.GetRankDisplayString(),
				InitiationDate = source.InitiationDate,
				RetentionStatus = source.Status,
				StatusDate = source.StatusDate,
				EffectiveDate = source.Milestone?.Letters?.Max(let => let.StartDate),
				TrackTypeCategories = appointments?.Select(x=>x.TrackTypeCategory)
			};
		}
	}

	/// <summary>
	/// This converter builds a departure index row from the appointments held on the departure
	/// date.
	/// </summary>
	public class DeparturesIndexViewModelConverter : ITypeConverter<Departure, DeparturesIndexViewModel.Departure>
	{
		/// <summary>
		/// The appointment list is fetched once and feeds the department, rank and track members.
		/// </summary>
		public DeparturesIndexViewModel.Departure Convert(Departure source, DeparturesIndexViewModel.Departure destination, ResolutionContext context)
		{
			// Appointments are read as of the departure date, so the row shows the department and
			// rank the person left from.
			var appointments = source.GetAppointmentsOnDepartureDate();
			// PhasedRetirementStartDate and Type are copied straight from the departure; only the
			// display strings depend on appointments.
			return new DeparturesIndexViewModel.Departure
			{
				Id = source.Id,
				Name = source.Milestone.Person.GetMassiveName(),
				DepartmentDisplay = appointments?.Select(x => x.AcademicUnit)?.GetDepartmentDisplayString(),
				RankDisplay = appointments?.GetRankDisplayString(),
				DepartureDate = source.DepartureDate,
				InitiationDate = source.InitiationDate,
				PhasedRetirementStartDate = source.PhasedRetirementStartDate,
				Type = source.Type,
				TrackTypeCategories = appointments?.Select(x => x.TrackTypeCategory)
			};
		}
	}

	/// <summary>
	/// Registered as the map for DateTime to DateTime?, so it applies wherever this configuration
	/// maps a required date into an optional one.
	/// </summary>
	public class RequiredDateToOptionalDateConverter : ITypeConverter<DateTime, DateTime?>
	{
		public DateTime? Convert(DateTime src, DateTime? dest, ResolutionContext context)
		{
			// DateTime.MinValue is treated as "no date", so an unset required date maps to null
			// rather than showing year 1.
			return src == DateTime.MinValue ? default(DateTime?) : src;
		}
	}

	/// <summary>
	/// This converter produces a search's division string from its linked academic units.
	/// </summary>
	public class GetDivisionStringForSearch : IValueConverter<Search, string>
	{
		public string Convert(Search sea, ResolutionContext context)
		{
			// Primary units come first, then division sort order; units without a division name
			// are dropped and repeated codes appear once, joined with "; ". No linked units gives
			// null, not an empty string.
			if (sea?.SearchesAcademicUnits?.Any() == true)
				return string.Join("; ", sea.SearchesAcademicUnits
						.Where(x => !string.IsNullOrEmpty(x.AcademicUnit.FASDivisionName))
						.OrderByDescending(x => x.IsPrimary)
						.ThenBy(x => x.AcademicUnit.DivisionSortOrder)
						.Select(x => x.AcademicUnit.FASDivisionCodeOrName)
						.Distinct());
			return null;
		}
	}

	/// <summary>
	/// This converter produces a search's department string, used by the index, lineage and report
	/// maps.
	/// </summary>
	public class GetDepartmentStringForSearch : IValueConverter<Search, string>
	{
		/// <summary>
		/// A search with no linked units gives an empty string, because Join over no items returns
		/// "". A null search gives null.
		/// </summary>
		public string Convert(Search sea, ResolutionContext context)
		{
			// Same ordering as the division string but by unit name; a non-null search is assumed
			// to have a non-null unit collection.
			if (sea != null)
				return string.Join("; ", sea.SearchesAcademicUnits.OrderByDescending(x => x.IsPrimary).ThenBy(x => x.AcademicUnit.AcademicUnitName).Select(x => x.AcademicUnit.GetCodeOrName()).Distinct());
			return null;
		}
	}

	/// <summary>
	/// This converter produces a candidate's department text for the candidates list.
	/// </summary>
	public class GetDepartmentStringForCandidate : IValueConverter<Applicant, string>
	{
		public string Convert(Applicant app, ResolutionContext context)
		{
			// Units come from the candidate's milestone on this search; when they give no text,
			// the search's own units are the fallback, so a candidate without an offer still shows
			// departments.
			var mil = app?.Person?.Milestones?.FirstOrDefault(m => m.SearchId == app?.SearchId);
			// mil can be null here, so GetAcademicUnitsForCandidatesAndOffers is called with a
			// null receiver.
			string depts = mil.GetAcademicUnitsForCandidatesAndOffers()?.GetDepartmentDisplayString(addPrimaryArea: true);
			// The fallback runs only when the milestone gave no text and the search has at least
			// one linked unit. Otherwise depts is returned as is, which may be null or empty.
			if (string.IsNullOrEmpty(depts) && app?.Search?.SearchesAcademicUnits.IsNullOrEmpty() == false)
				depts = app.Search.SearchesAcademicUnits.Select(x => x.AcademicUnit).GetDepartmentDisplayString(addPrimaryArea: true);
			return depts;
		}
	}

	/// <summary>
	/// This converter produces an offer's division string from the units returned by
	/// GetAcademicUnitsForCandidatesAndOffers.
	/// </summary>
	public class GetDivisionStringForOffer : IValueConverter<Milestone, string>
	{
		public string Convert(Milestone mil, ResolutionContext context)
		{
			var depts = mil.GetAcademicUnitsForCandidatesAndOffers();
			// No units for the offer yields null rather than an empty display string.
			if (depts == null) return null;
			return depts.GetDivisionDisplayString();
		}
	}

	/// <summary>
	/// This converter works the same way as the division converter above but returns department
	/// text, with the primary area added.
	/// </summary>
	public class GetDepartmentStringForOffer : IValueConverter<Milestone, string>
	{
		public string Convert(Milestone mil, ResolutionContext context)
		{
			var depts = mil.GetAcademicUnitsForCandidatesAndOffers();
			if (depts == null) return null;
			return depts.GetDepartmentDisplayString(addPrimaryArea: true);
		}
	}

	/// <summary>
	/// This converter produces a retention's department text from the appointments held on its
	/// status date.
	/// </summary>
	public class GetDepartmentStringForRetention : IValueConverter<Retention, string>
	{
		public string Convert(Retention ret, ResolutionContext context)
		{
			// A null retention, or no appointment list, gives null rather than an empty string.
			if (ret != null)
			{
				return ret.GetAppointmentsOnStatusDate()?.Select(x => x.AcademicUnit).GetDepartmentDisplayString();
			}
			return null;
		}
	}

	/// <summary>
	/// This converter turns a vote's participants into a map from participant type to a
	/// comma-separated list of names.
	/// </summary>
	public class VoteParticipantConverter : IValueConverter<IEnumerable<VoteParticipant>, Dictionary<string, string>>
	{
		public Dictionary<string, string> Convert(IEnumerable<VoteParticipant> source, ResolutionContext context)
		{
			// The empty dictionary is created first, so a null source gives an empty map rather
			// than null.
			var participants = new Dictionary<string, string>();
			if (source == null) return participants;

			// Each distinct participant type becomes one key, shortened when it appears here and
			// kept as stored otherwise, so an unlisted type still shows under its full name.
			var DATABASE_TYPE_MAP = new Dictionary<string, string>
			{
				{ "Chair", "C" },
				{ "Presenter", "P" },
				{ "Lead Reader", "LR" },
				{ "Primary Reviewer", "PR" },
				{ "Secondary Reviewer", "SR" },
				{ "Reappointment Sub-Committee" , "SC" },
				{ "Recused" , "R" }
			};

			// Iterating distinct types keeps Dictionary.Add from throwing on a duplicate key;
			// names for one type join in source order, e.g. two chairs give "C" -> "Ann Lee, Bo
			// Ray".
			foreach (var type in source.Select(vp => vp.Type).Distinct())
				participants.Add(DATABASE_TYPE_MAP.ContainsKey(type) ? DATABASE_TYPE_MAP[type] : type,
								 string.Join(", ", source.Where(vp => vp.Type == type).Select(vp => vp.Person.PrefFirstName + " " + vp.Person.PrefLastName)));

			// Keys keep the order in which each type first appears in the source.
			return participants;
		}
	}
}
