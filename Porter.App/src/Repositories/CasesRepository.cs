/*
 * Loads, filters and saves review cases and their votes for the web layer, working on the
 * inherited _db context and mapping entities to view models with AutoMapper. Creating a case
 * validates the form, finds or creates the person's milestone, derives default votes from rank,
 * case type and departments, and saves once. Changing a verdict on the vote form saves the vote,
 * recomputes the case's NextStep from its pending votes, and for external appointments may move
 * the milestone's offer status and, through TriggerSearchStatusChangeOnOfferStatusUpdate, the
 * search status. GetLetterTemplates gathers recipients from committee and unit roles and renders
 * Handlebars templates. The current user from IUserResolverService decides which edits are
 * admin-only and fills the modified stamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Security.Claims;
using System.Text.RegularExpressions;
using NLog;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ClosedXML.Excel;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Cases;
using Porter.Data;
using Porter.Data.Models;
using Porter.Data.Extensions;
using Porter.App.Extensions;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using AutoMapper;
using Porter.App.Services;
using Porter.App.ViewModels.Searches;
using HandlebarsDotNet;
using Porter.App.Models.LetterTemplates;

namespace Porter.App.Repositories
{
	/// <summary>
	/// Entity changes made here stay tracked on the shared _db until an UpdateDbAsync call commits
	/// them, so helpers that only mutate entities depend on a later save by their caller. Most
	/// writes stamp ModifiedBy with the current identity name and ModifiedOn with local
	/// DateTime.Now.
	/// </summary>
	public class CasesRepository : Repository
	{
		private readonly IMapper _mapper;
		private readonly IUserResolverService _userService;
		/// <summary>
		/// Logger named after this class; it records one info line per filtered index query and the
		/// errors raised while generating votes.
		/// </summary>
		private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

		public CasesRepository(PorterDbContext db, IMapper mapper, IUserResolverService userService) : base(db)
		{
			_mapper = mapper;
			_userService = userService;
		}

        /// <summary>
        /// Returns the case index. With no active filters it lists every case whose NextStep isn't
        /// "Finished", with all of its votes. Otherwise database-side WhereIf filters run first,
        /// then in-memory filters on the loaded entities and on the mapped view models, then
        /// per-case trimming of votes. Both paths end in the same sort and the same lookup fill.
        /// </summary>
        public async Task<CaseIndexViewModel> GetIndexAsync(CaseIndexViewModel.CaseFilters filters)
        {
            var vm = new CaseIndexViewModel();

            // Holds the caller's object, which may be null; the default object created below
            // replaces only the local variable, not vm.Filters.
            vm.Filters = filters;

            List<Case> data = new List<Case>();

            // A null filter object or one whose ReallyExists is false counts as no filtering, so
            // no log line is written and no vote is trimmed.
            if (filters == null || !filters.ReallyExists)
            {
                // Do Defaults
                filters = new CaseIndexViewModel.CaseFilters();

                // No filters are active. Just show the default list.
                data = await _db.Cases
                    .Include(x => x.Milestone.Person.Appointments).ThenInclude(a => a.AcademicUnit)
                    .Include(x => x.Votes).ThenInclude(v => v.AcademicUnit)
                    .Include(x => x.Votes).ThenInclude(v => v.VoteParticipants).ThenInclude(vp => vp.Person)
                    .Where(x => x.NextStep != "Finished")
                    .ToListAsync();

                // Map to view model and continue
                vm.Cases = _mapper.Map<List<CaseBaseViewModel.Case>>(data);
            }
            else
            {
                var u = _userService.User.Identity.Name;
                // Audit line combining the filter summary from GetLogString with the caller's
                // identity name.
                _logger.Info($"{filters.GetLogString()} ByUser: {u}");

                // Each WhereIf is given the emptiness test of its filter, so an empty list places
                // no restriction. Divisions match any TAC vote whose VotingBody is listed,
                // Departments any Department vote whose AcademicUnitId is listed, and
                // VotingBodyTypes any vote of a listed type. Example: Divisions [HTAC] keeps a
                // case that has a TAC vote for HTAC, whatever its other votes are.
                data = await _db.Cases
                    .Include(x => x.Milestone.Person.Appointments).ThenInclude(a => a.AcademicUnit)
                    .Include(x => x.Votes).ThenInclude(v => v.AcademicUnit)
                    .Include(x => x.Votes).ThenInclude(v => v.VoteParticipants).ThenInclude(vp => vp.Person)
                    .WhereIf(!filters.IncludeFinishedCases, x => x.NextStep != "Finished")
                    .WhereIf(!filters.CaseTypes.IsNullOrEmpty(), c => filters.CaseTypes.Contains(c.CaseType))
                    .WhereIf(!filters.Divisions.IsNullOrEmpty(), c => c.Votes.Any(v => v.VotingBodyType == "TAC" && filters.Divisions.Contains(v.VotingBody)))
                    .WhereIf(!filters.Departments.IsNullOrEmpty(), c => c.Votes.Any(v => v.VotingBodyType == "Department" && filters.Departments.Contains(v.AcademicUnitId.Value)))
                    .WhereIf(!filters.ToRanks.IsNullOrEmpty(), c => filters.ToRanks.Contains(c.ToRank))
                    .WhereIf(!filters.VotingBodyTypes.IsNullOrEmpty(), c => c.Votes.Any(v => filters.VotingBodyTypes.Contains(v.VotingBodyType)))
                    .WhereIf(!filters.TrackTypes.IsNullOrEmpty(), c => filters.TrackTypes.Contains(c.FASTAPSystem))
                    .WhereIf(!filters.CaseNextSteps.IsNullOrEmpty(), c => filters.CaseNextSteps.Contains(c.NextStep))
                    .ToListAsync();

                // Name matching runs through IsNameMatch on the entities already fetched, so it
                // can only narrow the rows the database query returned.
                if (!filters.Name.IsNullOrEmpty()) {
                    data = data.Where(c => c.Milestone.Person.IsNameMatch(filters.Name)).ToList();
                }

                // Map to view model and continue
                vm.Cases = _mapper.Map<List<CaseBaseViewModel.Case>>(data);

                // The academic year is DueDate.GetTimelineValue() of the mapped case compared with
                // the selected years. A null or empty selection of years or final statuses lets
                // every case through.
                vm.Cases = vm.Cases.Where(c => filters.AcademicYears.IsNullOrEmpty() || filters.AcademicYears.Contains(c.DueDate.GetTimelineValue()))
                    .Where(c => filters.FinalStatuses.IsNullOrEmpty() || filters.FinalStatuses.Contains(c.FinalStatus)).ToList();

                // Trims each case's votes. Recorded ones (Verdict set) are dropped unless
                // IncludeRecordedVotes is on, non-tentative ones are dropped when
                // IncludeTentativeDatesOnly is on, and a VoteDate filter string is parsed by a new
                // DateRangeFilter for every vote tested. VotingBodyTypes is applied again here so
                // that votes of other types are hidden inside cases that passed the database
                // filter.
                foreach (var c in vm.Cases)
                {
                    c.Votes = c.Votes
                        .Where(v => filters.IncludeRecordedVotes || v.Verdict == null)
                        .Where(v => !filters.IncludeTentativeDatesOnly || v.IsTentativeDate == true)
                        .Where(v => filters.VotingBodyTypes.IsNullOrEmpty() || filters.VotingBodyTypes.Contains(v.VotingBodyType))
                        .Where(v => string.IsNullOrEmpty(filters.VoteDate) || new DateRangeFilter(filters.VoteDate).Matches(v.VoteDate))
                        .ToList();
                }

                // A case stays only if a vote survived trimming, it has a cancellation reason, or
                // it is finished and finished cases were requested. Example: a case whose votes
                // all carry verdicts, with IncludeRecordedVotes off and no cancellation reason,
                // disappears from the list.
                vm.Cases = vm.Cases.Where(c => c.Votes.Any() || !String.IsNullOrEmpty(c.CancellationReason) || (filters.IncludeFinishedCases && c.NextStep == "Finished")).ToList();

            }

            // Sort
            vm.Cases = vm.Cases
                .OrderBy(c => c.IsFinished)
                .ThenByDescending(c => c.AcademicFallOfYear)
                .ThenByDescending(c => c.TacDate.HasValue).ThenBy(c => c.TacDate)
                .ThenBy(c => c.DepartmentDisplay)
                .ThenBy(c => c.PersonName).ToList();

            // Get Select Lists
            await FillIndexLookupsAsync(vm);

            return vm;
        }

        /// <summary>
        /// Fills every dropdown on the index page; both the default and the filtered path call it.
        /// </summary>
        private async Task FillIndexLookupsAsync(CaseIndexViewModel vm)
        {
            // Division options leave out the Medical School area. Each option shows
            // GetDivisionTACDisplay() as its text and carries GetTACCode() as its value, and the
            // Divisions filter compares these codes with the VotingBody of TAC votes.
            vm.Divisions = (await GetPrimaryAreasAsync())
                .Where(x => x != "Medical School")
                .Select(x => new SelectListItem(x.GetDivisionTACDisplay(), x.GetTACCode()))
                .ToList();
            vm.Departments = await GetDepartmentsLOVAsync();
            vm.CaseTypes = await GetCaseTypesAsync();
            vm.VotingBodyTypes = await GetVotingBodyTypesAsync();
            vm.ToRanks = await GetToRanksAsync();
            vm.FinalStatuses = GetFinalStatuses();
            vm.TrackTypes = GetFASTAPSystems(true);
            // Next-step options come from the distinct NextStep values stored on cases, not from
            // the fixed GetNextSteps list used on the edit form.
            vm.CaseNextSteps = (await _db.Cases.Select(x => x.NextStep).Distinct().ToListAsync()).ToSelectListItems();

            var dates = await _db.Cases.Where(x => x.DueDate.HasValue).Select(x => x.DueDate).Distinct().ToListAsync();
            // Several due dates can share one timeline value, hence the second Distinct; the years
            // are listed newest first.
            vm.AcademicYears = dates.Select(x => x.GetTimelineValue()).Distinct().OrderByDescending(x => x).ToSelectListItems();
        }

        /// <summary>
        /// Returns null when GetCase finds nothing. Otherwise it maps the case and, for a case
        /// linked to a search, adds that search's display string read through the milestone.
        /// </summary>
        public async Task<CaseViewModel> GetCaseViewAsync(int id)
        {
            var vm = new CaseViewModel();

            var data = await GetCase(id);

            if (data == null) { return null; }
            vm.Form = _mapper.Map<CaseBaseViewModel.Case>(data);

            if (vm.Form.SearchId.HasValue)
            {
                vm.Form.SearchDisplay = data.Milestone.Search.GetSearchString();
            }

            return vm;
        }

        /// <summary>
        /// Creates a form that carries only lookups, with departments included and FASTAP 2007 left
        /// out of the system list.
        /// </summary>
        public async Task<CaseTinyViewModel> GetCreateCaseTinyAsync()
        {
            var vm = new CaseTinyViewModel();

            await FillCaseLookupsAsync(vm, includeDepartments: true, includeFastap2007: false);

            return vm;
        }

        /// <summary>
        /// Pre-fills a new-case form for a person. Departments, division and a ToRank guess come
        /// from the given milestone when one is passed, otherwise from the person. The FASTAP
        /// system is inferred from active primary appointments, and a warning is added when a case
        /// exists for a near initiation year. Internal and external cases then get different
        /// system, rank and search defaults, and at the end each option list is combined with the
        /// value chosen for it.
        /// </summary>
        public async Task<CaseViewModel> GetCreateCaseAsync(int personId, string caseType, int? searchId, int? milestoneId = null)
        {
            // Current initiation year. IsNearInitYear compares it with milestone years to find
            // existing cases and reusable milestones.
            var initYear = DateTime.Now.GetInitiationYear();

            var vm = new CaseViewModel();

            // FASTAP 2007 is left out of the options here. If it is inferred below, it reaches the
            // list only through the UnionCurrentValue step at the end.
            await FillCaseLookupsAsync(vm, true, false);

            var q = _db.Persons
                  .Include(p => p.Applicants)
                  .Include(p => p.Appointments).ThenInclude(a => a.AcademicUnit)
                  .Include(p => p.Milestones).ThenInclude(m => m.Search.SearchesAcademicUnits).ThenInclude(x => x.AcademicUnit);

            // Letters and their appointments are loaded only when a milestone is given, because
            // only that branch reads the active letter.
            if (milestoneId.HasValue)
            {
                q = q.Include(p => p.Milestones).ThenInclude(x => x.Letters).ThenInclude(x => x.LetterAppointments).ThenInclude(x => x.AcademicUnit);
            }

            var person = await q.FirstOrDefaultAsync(p => p.Id == personId);

            vm.Form.PersonId = personId;
            vm.Form.PersonName = person.GetMassiveName();
            vm.Form.CaseType = caseType;
            vm.Form.SearchId = searchId;
            vm.Form.NextStep = "Department Vote";
            vm.Form.IsFullReview = true;

            // With no milestone id the departments come from the person; with one they come from
            // that milestone. A milestone id that isn't among the person's milestones gives an
            // empty list rather than null.
            vm.Form.DepartmentIds = (!milestoneId.HasValue ? person.GetDepartmentIds() : person.Milestones.FirstOrDefault(x => x.Id == milestoneId.Value)?.GetDepartmentIds())?.ToList() ?? new List<int>();
            // Uses the same source rule as the departments; an unknown milestone id leaves
            // Division null.
            vm.Form.Division = !milestoneId.HasValue ? person.GetDivisionString() : person.Milestones.FirstOrDefault(x => x.Id == milestoneId.Value)?.GetDivisionString();

            vm.IsCaseTypeExternal = IsCaseTypeExternal(caseType);

            // If tenure-line, try to auto-set values
            if (milestoneId.HasValue)
            {
                // If a milestone was provided, that's our candidate
                var lvs = person.Milestones
                    ?.FirstOrDefault(x => x.Id == milestoneId.Value)
                    ?.GetActiveLetter()
                    ?.LetterAppointments
                    ?.Where(x => x.ApptType == "Primary" || x.ApptType == "Fully Joint")
                    ?.Select(x => x.Rank).Distinct().ToList();

                // Maps rank names found on letter appointments to the short codes that ToRank
                // holds; a name missing from this map sets nothing.
                var ranks = new Dictionary<string, string> {
                    { "Professor Phased Retirement", "PROFPH" },
                    { "Professor", "PROF" },
                    { "Associate Professor Tenure", "AOPT" },
                    { "Associate Professor on Term", "AOPN" },
                    { "Assistant Professor", "AP" },
                    { "Lecturer Convertible", "LC" }
                };

                // ToRank is set only when the primary and fully joint appointments on the active
                // letter share exactly one distinct rank and that rank is in the map. Example: two
                // rows that both read Professor give PROF, while Professor plus Assistant
                // Professor leave ToRank empty.
                if (lvs?.Count() == 1 && ranks.ContainsKey(lvs.First()))
                {
                    // Single primary appointment rank found
                    vm.Form.ToRank = ranks[lvs.First()];
                }
            }

            // Try to guess if this person is Med School
            var primaryAppts = person.Appointments.Where(a => a.IsActiveAppointment() && a.IsPrimaryAppointment());
            // True as soon as any active primary appointment lies in the Medical School area. The
            // chain below takes the first match: YSM, then an explicit FASTAP 2007 decision, an
            // explicit 2016 decision, a Ladder track that isn't tenured (2007), a Ladder category
            // (2016), and otherwise N/A. Example: no FASTAPDecision, TrackType Ladder and a status
            // other than Tenure give FASTAP 2007.
            vm.IsMedSchoolOnly = !primaryAppts.IsNullOrEmpty() && primaryAppts.Any(a => a.AcademicUnit.PrimaryArea == "Medical School");
            if (vm.IsMedSchoolOnly)
            {
                vm.Form.InternalFASTAPSystem = "YSM";
            }
            else if (primaryAppts.Any(a => a.FASTAPDecision == "FASTAP 2007"))
            {
                vm.Form.InternalFASTAPSystem = "FASTAP 2007";
            }
            else if (primaryAppts.Any(a => a.FASTAPDecision == "FASTAP 2016"))
            {
                vm.Form.InternalFASTAPSystem = "FASTAP 2016";
            }
            else if (primaryAppts.Any(a => a.TrackType == "Ladder" && a.AcademicTenureStatus != "Tenure"))
            {
                vm.Form.InternalFASTAPSystem = "FASTAP 2007";
            }
            else if (primaryAppts.Any(a => a.TrackTypeCategory == "Ladder"))
            {
                vm.Form.InternalFASTAPSystem = "FASTAP 2016";
            }
            else
            {
                vm.Form.InternalFASTAPSystem = "N/A";
            }

            // FromRank is the short rank of the first active primary appointment in loaded order;
            // with no such appointment it stays null.
            vm.Form.FromRank = primaryAppts?.FirstOrDefault()?.AcademicRank?.GetShortRank();

            // Runs after the letter guess, so a reappointment's ToRank ends equal to FromRank,
            // which ValidateCase also requires.
            if (caseType == "Internal Reappointment")
            {
                // Force a reappointment be same rank as FROM
                vm.Form.ToRank = vm.Form.FromRank;
            }

            // The due date falls one year before the person's highest term end date; with no end
            // date it stays null.
            vm.Form.DueDate = person.HighestTermEndDate?.AddYears(-1);

            // Finds the newest milestone, by initiation year and then case id, that already has a
            // case and a near initiation year. It only raises the warning and doesn't block
            // creation.
            var milestone = person.Milestones?.OrderByDescending(m => m.InitiationYear).ThenByDescending(m => m.CaseId).FirstOrDefault(m => m.CaseId.HasValue && initYear.IsNearInitYear(m.InitiationYear));

            if (milestone != null)
            {
                vm.AddMessage(Constants.MessageType.Warning, $"<strong>WARNING:</strong> This person already has a case entered for this or the prior initiation year. <a href=\"/Cases/View/{milestone.CaseId}\">View it here</a>");
            }

            if (!vm.IsCaseTypeExternal)
            {
                // Internal cases take the inferred system as the selected one. Medical School
                // candidates keep every rank enabled; for others, ladder ranks are disabled when
                // the system is N/A, and lecturer and lector ranks are disabled otherwise.
                vm.Form.FASTAPSystem = vm.Form.InternalFASTAPSystem;

                if (!vm.IsMedSchoolOnly)
                {
                    if (vm.Form.FASTAPSystem == "N/A")
                    {
                        // Disable ladder ranks since we know this candidate is not ladder
                        foreach (var r in vm.FromRanks.Where(r => new string[] { "AP", "AOPN", "AOPT" }.Contains(r.Value)))
                        {
                            r.Disabled = true;
                        }

                    }
                    else
                    {
                        // Disable lecturer ranks
                        foreach (var r in vm.FromRanks.Where(r => new string[] { "Lecturer", "Senior Lecturer", "Senior Lecturer II", "Lector", "Senior Lector I", "Senior Lector II" }.Contains(r.Value)))
                        {
                            r.Disabled = true;
                        }
                    }
                }
            }
            else
            {
                // External cases use the inferred values only for the Medical School test,
                // choosing between YSM and FASTAP 2016.
                if (vm.IsMedSchoolOnly)
                {
                    vm.Form.FASTAPSystem = "YSM";
                }
                else
                {
                    vm.Form.FASTAPSystem = "FASTAP 2016";
                }

                // With no search passed, a near-year milestone that has a search but no case is
                // reused. Its id goes into the form, so PostCreateCaseAsync attaches the new case
                // to it instead of creating a new milestone.
                if (!searchId.HasValue)
                {
                    // If there is a search already, just grab it
                    var existingMilestone = person.Milestones?.OrderByDescending(m => m.InitiationYear).FirstOrDefault(m => m.SearchId.HasValue && !m.CaseId.HasValue && initYear.IsNearInitYear(m.InitiationYear));

                    if (existingMilestone != null)
                    {
                        vm.Form.MilestoneId = existingMilestone.Id;

                        vm.Form.SearchId = existingMilestone.SearchId;
                        vm.Form.SearchDisplay = existingMilestone.Search.GetSearchString();

                        vm.AddMessage(Constants.MessageType.Info, "<strong>INFO:</strong> <span id=\"association-message\">There is a Search already associated with this person. If you proceed this case will be associated with the current milestone.<br /><a href=\"#\" onclick=\"removeMilestone(); return false;\">Click here to remove this case from being attached to the current milestone entry.</a></span>");
                    }
                }
                else
                {
                    // Auto-fill some dept data if not using a milestone
                    var search = await _db.Searches.Include(x => x.SearchesAcademicUnits).ThenInclude(x => x.AcademicUnit).FirstOrDefaultAsync(x => x.Id == searchId);

                    // When a search id is passed, the search is loaded for its display string and
                    // for its academic units.
                    vm.Form.SearchId = searchId;
                    vm.Form.SearchDisplay = search.GetSearchString();

                    // make sure this is not a FAS search, because we don't want to pull their depts!
                    if (!milestoneId.HasValue && search?.FASSearchId != 7777)
                    {
                        // Replaces the departments chosen earlier with the search's units. This
                        // happens only when no milestone id was given and the search's FASSearchId
                        // differs from the value in the condition.
                        vm.Form.DepartmentIds = search.SearchesAcademicUnits.Select(x => x.AcademicUnitId).ToList();
                    }
                }
            }

            // Runs after all defaults are set, so each list is combined with the value the form
            // now holds. This is how an inferred FASTAP 2007 appears even though the lookups left
            // it out.
            vm.FASTAPSystems = vm.FASTAPSystems.UnionCurrentValue(vm.Form.FASTAPSystem);
            vm.FromRanks = vm.FromRanks.UnionCurrentValue(vm.Form.FromRank);
            vm.ToRanks = vm.ToRanks.UnionCurrentValue(vm.Form.ToRank);
            vm.NextSteps = vm.NextSteps.UnionCurrentValue(vm.Form.NextStep);
            vm.CancellationReasons = vm.CancellationReasons.UnionCurrentValue(vm.Form.CancellationReason);

            return vm;
        }

        /// <summary>
        /// Shared by the create and edit forms. Both rank lists come from GetRanksAsync,
        /// departments are loaded only on request, and FASTAP 2007 is offered only when
        /// includeFastap2007 is true.
        /// </summary>
        private async Task FillCaseLookupsAsync(CaseBaseViewModel vm, bool includeDepartments, bool includeFastap2007)
        {
            vm.CancellationReasons = await GetCancellationReasonsAsync();

            vm.CaseTypes = await GetCaseTypesAsync();
            vm.FromRanks = await GetFromRanksAsync();
            vm.ToRanks = await GetToRanksAsync();
            vm.NextSteps = GetNextSteps();

            vm.FASTAPSystems = GetFASTAPSystems(includeFastap2007);

            if (includeDepartments)
            {
                vm.Departments = await GetDepartmentsLOVAsync();
            }
        }

        /// <summary>
        /// Creates a case in this order: validate the form, load the person, build the case, find
        /// or create its milestone, link both sides, generate votes, adjust future appointment
        /// dates, save once and compute a redirect. A validation or vote error returns before the
        /// save.
        /// </summary>
        public async Task<RepoResult> PostCreateCaseAsync(CaseBaseViewModel.Case form)
        {
            var repRes = new RepoResult();

            var userName = _userService.User.Identity.Name;
            // Only admins may set future appointment dates on creation; for other users the form's
            // values are dropped.
            var userIsAdmin = _userService.User.IsAdmin();
            var isCaseTypeExternal = IsCaseTypeExternal(form.CaseType);

            // Validate Case data
            repRes = ValidateCase(form);
            // Validation runs before any database load, and on failure its RepoResult is returned
            // as it stands.
            if (repRes.Errors.Any()) return repRes;

            var person = await _db.Persons
                .Include(p => p.Applicants)
                .Include(p => p.Appointments).ThenInclude(a => a.AcademicUnit)
                .Include(x => x.Milestones).ThenInclude(m => m.Search)
                .FirstOrDefaultAsync(p => p.Id == form.PersonId.Value);
            // An unknown person ends the call with an error before anything is created.
            if (person == null)
            {
                repRes.AddError("Could not load Person record");
                return repRes;
            }

            // Create Case
            var cas = new Case()
            {
                ToRank = form.ToRank,
                CaseType = form.CaseType,
                NextStep = form.NextStep,
                FASTAPSystem = form.FASTAPSystem,
                CancellationReason = form.CancellationReason,
                DueDate = form.DueDate,
                IFCaseId = form.IFCaseId,
                IsFullReview = form.IsFullReview,
                Notes = form.Notes,
                ModifiedBy = userName,
                ModifiedOn = DateTime.Now,
            };

            if (userIsAdmin)
            {
                cas.FutureApptStartDate = form.FutureApptStartDate;
                cas.FutureApptEndDate = form.FutureApptEndDate;
            }

            // Find, or create, milestone
            Milestone milestone = null;

            // An explicit milestone id wins, but only if that milestone has no case yet. Otherwise
            // a search id picks the newest milestone for that search that has no case, and if
            // neither finds one, a new milestone is created below. Example: an explicit id whose
            // milestone already has a case leads to a new milestone, not to the search match.
            if (form.MilestoneId.HasValue)
            {
                // Milestone passed via case creation, most likely from the person page

                milestone = person.Milestones.FirstOrDefault(m => m.Id == form.MilestoneId.Value && !m.CaseId.HasValue);
            }
            else if (form.SearchId.HasValue)
            {
                // Check person for existing milestone related to this search, and no case
                milestone = person.Milestones.OrderByDescending(m => m.InitiationYear).FirstOrDefault(m => m.SearchId == form.SearchId && !m.CaseId.HasValue);
            }

            // On a reused milestone, external cases other than those to AP or AOPN set the offer
            // status to Case Under Review, and a missing search id is filled in from the form.
            if (milestone != null)
            {
                // Existing, set form data
                if (isCaseTypeExternal && !(new string[] { "AP", "AOPN" }.Contains(form.ToRank)))
                {
                    // Only move it to Under-Review we are submitting an external candidate
                    milestone.OfferStatus = "Case Under Review";
                }

                // Update SearchId
                if (isCaseTypeExternal && !milestone.SearchId.HasValue && form.SearchId.HasValue)
                {
                    milestone.SearchId = form.SearchId;
                }

                milestone.ModifiedBy = userName;
                milestone.ModifiedOn = DateTime.Now;
            }
            else
            {
                // Milestone was not found, we have to create a new one and related to create case/person
                milestone = new Milestone()
                {
                    InitiationYear = DateTime.Now.GetInitiationYear(),
                    PersonId = (int)form.PersonId,
                    Person = person,
                    SearchId = (isCaseTypeExternal ? form.SearchId : null) ?? null,
                    ModifiedBy = userName,
                    ModifiedOn = DateTime.Now,
                };

                // Adding the milestone to the loaded person's collection makes the context track
                // it, so the save inserts it together with the case.
                person.Milestones.Add(milestone);
            }

            // Both navigation ends are set so the case and the milestone are saved together and
            // point at each other.
            milestone.Case = cas;

            cas.Milestone = milestone;

            // External cases record the eminence exception and leave FromRank unset; internal
            // cases record FromRank and ignore the eminence flag.
            if (isCaseTypeExternal)
            {
                cas.IsEminenceException = form.IsEminenceException;
            }
            else
            {
                cas.FromRank = form.FromRank;
            }

            // Finished cases get no votes. CreateNewVotes throws a message starting with "TAC
            // Vote" when the first department has no TAC code, and that failure becomes a form
            // error. Any other exception is only logged, and the case is then saved without
            // generated votes.
            try
            {
                if (cas.NextStep != "Finished")
                {
                    cas.Votes = CreateNewVotes(form.FASTAPSystem, form.FromRank, form.ToRank, form.CaseType, form.DepartmentIds);
                }
            }
            catch (Exception e)
            {
                if (e.Message.StartsWith("TAC Vote"))
                {
                    repRes.AddError("Could not calculate Voting Body for TAC Vote. Did you select the correct department(s)?");
                }
                else
                {
                    _logger.Error(e);
                }
            }

            if (repRes.Errors.Any()) return repRes;

            // Runs before the save so that its changes to the case are committed along with it.
            UpdateFutureApptDatesForInternalCases(cas);

            // The save result replaces repRes. cas.Id is read afterwards, once the database has
            // assigned the key.
            repRes = await UpdateDbAsync();
            repRes.NewId = cas.Id;

            repRes.RedirectTo = ProcessCaseRedirectConditions(cas);

            return repRes;
        }

        /// <summary>
        /// Collects field-keyed errors for the create and edit forms. Departments are required only
        /// for new cases (Id 0). External types need a search; internal types need FromRank,
        /// promotions need two different ranks and reappointments two identical ones. Example: an
        /// Internal Promotion from AOPT to AOPT adds errors to both FromRank and ToRank.
        /// </summary>
        private RepoResult ValidateCase(CaseBaseViewModel.Case form)
        {
            var res = new RepoResult();

            if (form.Id == 0 && (!form.DepartmentIds.Any()))
            {
                res.AddError("Form.DepartmentIds", "Please select at least one Department");
            }

            if (IsCaseTypeExternal(form.CaseType))
            {
                // External-specific validation
                if (!form.SearchId.HasValue)
                {
                    res.AddError("Form.SearchId", "A Search is required for External Appointments");
                }
            }
            else
            {
                // Internal-specific validation

                if (string.IsNullOrEmpty(form.FromRank))
                {
                    res.AddError("Form.FromRank", "From Rank is required for Internal Appointments");
                }

                if (form.CaseType == "Internal Promotion" && form.FromRank == form.ToRank)
                {
                    res.AddError("Form.FromRank", "Must be different than To Rank for Promotions.");
                    res.AddError("Form.ToRank", "Must be different than From Rank for Promotions.");
                }
                else if (form.CaseType == "Internal Reappointment" && form.FromRank != form.ToRank)
                {
                    res.AddError("Form.FromRank", "Must be the same as To Rank for Reappointments.");
                    res.AddError("Form.ToRank", "Must be the same as From Rank for Reappointments.");
                }
            }

            return res;
        }

        /// <summary>
        /// Derives the default votes of a new case: one Department vote per unit, a TRAC vote for
        /// lecturer, lector and adjunct target ranks, a TAC vote for other ranks apart from listed
        /// exemptions, and Corporation and JBPO votes when a unit is FAS or SEAS and the rank isn't
        /// in the lecturer list. All votes share one timestamp. Example: an internal promotion to
        /// PROF in one FAS department yields four votes: Department, TAC, Corporation and JBPO.
        /// </summary>
        private List<Vote> CreateNewVotes(string fastapSystem, string fromRank, string toRank, string caseType, List<int> departmentIds)
        {
            var userName = _userService.User?.Identity?.Name;

            // Unit ids with no matching row are skipped and a repeated id matches one unit, so
            // each distinct existing unit gets one Department vote.
            var depts = _db.AcademicUnits.Where(a => departmentIds.Contains(a.Id))?.ToList() ?? new List<AcademicUnit>();

            var votes = new List<Vote>();

            var now = DateTime.Now;

            foreach (var dept in depts)
            {
                // The unit name becomes the VotingBody, the same form PostEditVoteAsync writes
                // when a Department vote is moved to another unit.
                votes.Add(new Vote
                {
                    VotingBodyType = "Department",
                    VotingBody = dept.AcademicUnitName,
                    IsVerdictOnly = (caseType == "External Appointment") && ((new string[] { "AP", "AOPN" }).Contains(toRank)),
                    AcademicUnitId = dept.Id,
                    AcademicUnit = dept,
                    WorkdayReferenceId = dept.WorkdayReferenceId,
                    ModifiedBy = userName,
                    ModifiedOn = now,
                });
            }

            // TRAC takes the place of TAC for these target ranks. The same rank list guards the
            // TAC and Corporation blocks below, so a case gets either TRAC or a TAC vote, never
            // both.
            if ((new string[] { "Lector", "Senior Lector I", "Senior Lector II", "Lecturer", "Senior Lecturer", "Senior Lecturer II", "Associate Professor Adjunct", "Professor Adjunct" }).Contains(toRank))
            {
                votes.Add(new Vote
                {
                    VotingBodyType = "TRAC",
                    VotingBody = "TRAC",
                    ModifiedBy = userName,
                    ModifiedOn = now
                });
            }

            // TAC is skipped for external appointments to AP or AOPN, for FASTAP 2007
            // reappointments to AP, and for fully joint or transfer cases that keep the same AP or
            // AOPN rank.
            if (!(new string[] { "Lector", "Senior Lector I", "Senior Lector II", "Lecturer", "Senior Lecturer", "Senior Lecturer II", "Associate Professor Adjunct", "Professor Adjunct" }).Contains(toRank))
            {
                if (!(caseType == "External Appointment" && (new string[] { "AP", "AOPN" }.Contains(toRank))))
                {

                    if (!(caseType == "Internal Reappointment" && toRank == "AP" && fastapSystem == "FASTAP 2007"))
                    {
                        if (!((caseType == "Internal Fully Joint Appointment" || caseType == "Internal Appointment Transfer") && fromRank == toRank && (new string[] { "AP", "AOPN" }).Contains(toRank)))
                        {

                            // Find TAC based on Dept. Medical School Subtype isn't accurate here.
                            var tacName = depts.FirstOrDefault()?.GetTACCode();

                            // The TAC code comes from the first unit only. When it is blank, the
                            // units are logged and an exception is thrown whose message prefix
                            // PostCreateCaseAsync matches, so no votes are returned.
                            if (string.IsNullOrWhiteSpace(tacName))
                            {
                                _logger.Error($"Create Case: Could not load TAC Name for votes. Depts: {string.Join(';', depts?.Select(x => x.AcademicUnitName))}");
                                throw new Exception("TAC Vote could not find proper TAC Code");
                            }

                            votes.Add(new Vote
                            {
                                VotingBodyType = "TAC",
                                VotingBody = tacName,
                                ModifiedBy = userName,
                                ModifiedOn = now
                            });
                        }
                    }
                }
            }

            // Any FAS or SEAS unit adds a verdict-only Corporation vote. A JBPO vote follows
            // unless the rank is Professor in the Practice, and it is verdict-only for AP and
            // AOPN.
            if (depts.Any(d => d.IsFAS || d.IsSEAS) && !(new string[] { "Lector", "Senior Lector I", "Senior Lector II", "Lecturer", "Senior Lecturer", "Senior Lecturer II", "Associate Professor Adjunct", "Professor Adjunct" }).Contains(toRank))
            {
                votes.Add(new Vote
                {
                    VotingBodyType = "Corporation",
                    VotingBody = "Corporation",
                    IsVerdictOnly = true,
                    ModifiedBy = userName,
                    ModifiedOn = now
                });

                if (toRank != "Professor in the Practice")
                {
                    votes.Add(new Vote
                    {
                        VotingBodyType = "JBPO",
                        VotingBody = "JBPO",
                        IsVerdictOnly = (new string[] { "AP", "AOPN" }).Contains(toRank),
                        ModifiedBy = userName,
                        ModifiedOn = now
                    });
                }
            }

            return votes;
        }

        /// <summary>
        /// Builds the edit form, or returns null when the case doesn't exist. Departments aren't
        /// loaded and FASTAP 2007 is offered. The option lists are combined with the stored values,
        /// and External Appointment is removed from the case type options.
        /// </summary>
        public async Task<CaseViewModel> GetCaseEditAsync(int id)
        {
            var data = await GetCase(id);

            var vm = new CaseViewModel();

            if (data == null) { return null; }

            vm.Form = _mapper.Map<CaseBaseViewModel.Case>(data);

            if (vm.Form.SearchId.HasValue)
            {
                vm.Form.SearchDisplay = data.Milestone.Search.GetSearchString();
            }

            await FillCaseLookupsAsync(vm, false, true);

            vm.FASTAPSystems = vm.FASTAPSystems.UnionCurrentValue(vm.Form.FASTAPSystem);
            vm.FromRanks = vm.FromRanks.UnionCurrentValue(vm.Form.FromRank);
            vm.ToRanks = vm.ToRanks.UnionCurrentValue(vm.Form.ToRank);
            vm.NextSteps = vm.NextSteps.UnionCurrentValue(vm.Form.NextStep);
            vm.CancellationReasons = vm.CancellationReasons.UnionCurrentValue(vm.Form.CancellationReason);

            vm.CaseTypes = vm.CaseTypes.Where(x => x.Value != "External Appointment");

            return vm;
        }

        /// <summary>
        /// Applies an edit form to the stored case. Non-admins may change the main fields only
        /// while the case isn't finished. CaseType and FromRank change only for admins and only
        /// when the form's type isn't External Appointment; future dates, locks, the FASTAP system
        /// and NextStep are admin-only. Notes and the modified stamp change for every user, even on
        /// finished cases.
        /// </summary>
        public async Task<RepoResult> PostEditCaseAsync(CaseBaseViewModel.Case form)
        {
            var userIsAdmin = _userService.User.IsAdmin();

            var res = new RepoResult();

            res = ValidateCase(form);
            if (res.Errors.Any()) return res;

            var dbCas = await GetCase(form.Id);

            var isFinished = dbCas.NextStep == "Finished";

            if ((userIsAdmin || !isFinished))
            {
                if (form.CaseType != "External Appointment")
                {
                    if (userIsAdmin)
                    {
                        dbCas.FromRank = form.FromRank;
                        dbCas.CaseType = form.CaseType;
                    }
                }

                // Votes without a verdict are marked canceled only when a cancellation reason is
                // set for the first time; changing or clearing an existing reason leaves the votes
                // alone.
                if (string.IsNullOrEmpty(dbCas.CancellationReason) && !string.IsNullOrEmpty(form.CancellationReason))
                {
                    foreach (var vot in dbCas.Votes.Where(v => v.Verdict == null)) // have to use dbCas here, otherwise the votes are added 
                    {
                        vot.IsCanceled = true;
                    }
                }

                dbCas.DueDate = form.DueDate;
                dbCas.CancellationReason = form.CancellationReason;
                dbCas.ToRank = form.ToRank;
                dbCas.IsEminenceException = form.IsEminenceException;
                dbCas.IFCaseId = form.IFCaseId;
            }

            if (userIsAdmin)
            {
                dbCas.IsFutureApptStartDateLocked = form.IsFutureApptStartDateLocked;
                dbCas.IsFutureApptEndDateLocked = form.IsFutureApptEndDateLocked;
                dbCas.FutureApptStartDate = form.FutureApptStartDate;
                dbCas.FutureApptEndDate = form.FutureApptEndDate;
            }

            // IsFullReview is saved only when the form's case type is Internal Reappointment.
            if (form.CaseType == "Internal Reappointment")
            {
                dbCas.IsFullReview = form.IsFullReview;
            }

            dbCas.Notes = form.Notes;

            dbCas.ModifiedBy = _userService.User?.Identity?.Name;
            dbCas.ModifiedOn = DateTime.Now;

            if (userIsAdmin)
            {
                dbCas.FASTAPSystem = form.FASTAPSystem;

                // An admin's NextStep change runs the offer status trigger before the save, so
                // milestone changes caused by a cancellation are committed together with the case.
                if (dbCas.NextStep != form.NextStep)
                {
                    dbCas.NextStep = form.NextStep;
                    await TriggerOfferStatusChangeOnCaseCancellation(dbCas);
                }
            }

            // Recomputed on every edit, after the admin-only date fields have been copied.
            UpdateFutureApptDatesForInternalCases(dbCas);

            var retRes = await UpdateDbAsync();

            retRes.RedirectTo = ProcessCaseRedirectConditions(dbCas);
            return retRes;
        }

        /// <summary>
        /// Loads a vote for editing. The voting body options depend on the vote's type, so the form
        /// is mapped before FillVoteLookups runs.
        /// </summary>
        public async Task<VoteViewModel> GetEditVoteAsync(int id)
        {
            var data = await GetVoteAsync(id);

            var vm = new VoteViewModel();
            vm.Form = _mapper.Map<VoteViewModel.Vote>(data);

            await FillVoteLookups(vm);

            vm.VotingBodyTypes = vm.VotingBodyTypes.UnionCurrentValue(vm.Form.VotingBodyType);
            vm.VotingBodies = vm.VotingBodies.UnionCurrentValue(vm.Form.VotingBody);

            return vm;
        }

        /// <summary>
        /// Saves a vote form after validating it. Admins may change the body type, the body and the
        /// cancel flag; date, verdict and tallies change for admins or while the case isn't
        /// finished; participants and notes change in every case. After the save, a changed verdict
        /// recalculates search openings, the case's NextStep and the milestone's offer status.
        /// </summary>
        public async Task<RepoResult> PostEditVoteAsync(VoteViewModel.Vote form)
        {
            var res = await ValidateVote(form);
            if (res.Errors.Any()) return res;

            var userIsAdmin = _userService.User.IsAdmin();

            var vot = await GetVoteAsync(form.Id);

            var isFinished = vot.Case.NextStep == "Finished";
            var isVerdictChanged = false;

            if (userIsAdmin)
            {
                vot.VotingBodyType = form.VotingBodyType;
                vot.IsCanceled = form.IsCanceled;

                // For a Department vote the body is taken from the selected unit, not from free
                // text; Single throws when AcademicUnitId matches no unit.
                if (vot.VotingBodyType == "Department")
                {
                    // Custom entry to Selected Department
                    var dept = _db.AcademicUnits.Single(a => a.Id == form.AcademicUnitId);
                    vot.VotingBody = dept.AcademicUnitName;
                    vot.AcademicUnit = dept;
                }
                else
                {
                    vot.VotingBody = form.VotingBody;
                }
            }


            if (userIsAdmin || !isFinished)
            {
                // Canceling never counts as a verdict change, so none of the follow-up steps run
                // on a cancel.
                isVerdictChanged = !form.IsCanceled && form.Verdict != vot.Verdict;

                vot.VoteDate = form.VoteDate;
                vot.IsTentativeDate = form.IsTentativeDate;
                // A canceled vote loses its verdict, and for votes that carry tallies the counts
                // are cleared as well.
                vot.Verdict = form.IsCanceled ? null : form.Verdict;

                // Verdict-only votes keep whatever tallies they already hold.
                if (!vot.IsVerdictOnly)
                {
                    vot.NumYes = !form.IsCanceled ? form.NumYes : null;
                    vot.NumNo = !form.IsCanceled ? form.NumNo : null;
                    vot.NumAbstain = !form.IsCanceled ? form.NumAbstain : null;
                }
            }

            // Participant rows act by their code: "D" with a positive id deletes that row, "C"
            // with id 0 adds a new one, and any other row is ignored.
            if (form.VoteParticipants.Any())
            {
                // SAVING PARTICIPANTS
                var delIds = form.VoteParticipants.Where(v => v.Action == "D" && v.Id > 0).Select(v => v.Id);
                _db.VoteParticipants.RemoveRange(_db.VoteParticipants.Where(vp => delIds.Contains(vp.Id)));

                foreach (var p in form.VoteParticipants.Where(v => v.Action == "C" && v.Id == 0))
                {
                    vot.VoteParticipants.Add(new VoteParticipant()
                    {
                        VoteId = vot.Id,
                        Type = p.Type,
                        PersonId = p.PersonId,
                        Vote = vot,
                    });
                }
            }

            vot.Notes = form.Notes;

            vot.ModifiedBy = _userService.User?.Identity?.Name;
            vot.ModifiedOn = DateTime.Now;

            // Future appointment dates are recomputed only when the edited vote is a JBPO vote.
            if (vot.VotingBodyType == "JBPO")
            {
                UpdateFutureApptDatesForInternalCases(vot.Case);
            }

            // The vote is saved first; the follow-up steps below read the updated state and save
            // on their own.
            res = await UpdateDbAsync();
            res.RedirectTo = ProcessCaseRedirectConditions(vot.Case);

            if (isVerdictChanged)
            {
                if (vot.Case.Milestone?.Search != null)
                {
                    // Any tracked changes that CalculateSearchOpenings makes are committed by the
                    // save inside UpdateCaseNextStepAsync.
                    CalculateSearchOpenings(vot.Case.Milestone.Search);
                }

                await UpdateCaseNextStepAsync(vot.CaseId);

                await TriggerOfferStatusChangeOnVoteVerdictUpdate(vot);
            }

            return res;
        }

        /// <summary>
        /// Moves an external appointment's milestone out of Case Under Review after a verdict. A
        /// passing TAC vote leads to Pending FSQ when the search has an unanswered approval of the
        /// submission type in the condition, otherwise to Drafting Offer, each only if
        /// CheckAvailableOfferStatus allows it. A failing vote of any body sets the canceled-offer
        /// status. Each change also updates the search status and saves, and a null verdict changes
        /// nothing.
        /// </summary>
        public async Task TriggerOfferStatusChangeOnVoteVerdictUpdate(Vote vot)
        {
            var u = _userService.User.Identity.Name;

            if (vot.Verdict == true && vot.VotingBodyType == "TAC" && vot.Case.CaseType == "External Appointment" && vot.Case.Milestone.OfferStatus == "Case Under Review")
            {
                // The == true comparison turns a missing search or approval list into false, which
                // sends the case to the Drafting Offer branch.
                if (vot.Case.Milestone.Search?.SearchApprovals?.Any(x => x.SubmissionType == "Faculty Search Questionnaire - DO" && !x.ResponseDate.HasValue) == true)
                {
                    // Pass
                    if (CheckAvailableOfferStatus("Pending FSQ", vot.Case.Milestone.Search, vot.Case.Milestone))
                    {
                        vot.Case.Milestone.OfferStatus = "Pending FSQ";
                        vot.Case.Milestone.ModifiedBy = u;
                        vot.Case.Milestone.ModifiedOn = DateTime.Now;
                        await TriggerSearchStatusChangeOnOfferStatusUpdate(vot.Case.Milestone, "Pending FSQ", u);
                        await UpdateDbAsync();
                    }
                }
                else
                {
                    // Pass
                    if (CheckAvailableOfferStatus("Drafting Offer", vot.Case.Milestone.Search, vot.Case.Milestone))
                    {
                        vot.Case.Milestone.OfferStatus = "Drafting Offer";
                        vot.Case.Milestone.ModifiedBy = u;
                        vot.Case.Milestone.ModifiedOn = DateTime.Now;
                        await TriggerSearchStatusChangeOnOfferStatusUpdate(vot.Case.Milestone, "Drafting Offer", u);
                        await UpdateDbAsync();
                    }
                }
            }

            // The pass branch requires Verdict to be true and this branch requires false, so at
            // most one of them applies to a given vote.
            if (vot.Verdict == false && vot.Case.CaseType == "External Appointment" && vot.Case.Milestone.OfferStatus == "Case Under Review")
            {
                // Fail
                vot.Case.Milestone.OfferStatus = "Fensania Canceled Offer";
                vot.Case.Milestone.ModifiedBy = u;
                vot.Case.Milestone.ModifiedOn = DateTime.Now;
                await TriggerSearchStatusChangeOnOfferStatusUpdate(vot.Case.Milestone, "Fensania Canceled Offer", u);
                await UpdateDbAsync();
            }
        }

        /// <summary>
        /// For a finished external appointment, maps the cancellation reason to an offer status. A
        /// candidate withdrawal and the two department reasons each set a status, and any other
        /// reason leaves the milestone unchanged. Nothing is saved here; PostEditCaseAsync saves
        /// afterwards.
        /// </summary>
        public async Task TriggerOfferStatusChangeOnCaseCancellation(Case cas)
        {
            if (cas.NextStep == "Finished" && cas.CaseType == "External Appointment")
            {
                var u = _userService.User.Identity.Name;

                // Finished
                if (cas.CancellationReason == "External candidate withdrew application")
                {
                    // Withdrew Before Formal Offer
                    cas.Milestone.OfferStatus = "Withdrew Before Formal Offer";
                    cas.Milestone.ModifiedBy = u;
                    cas.Milestone.ModifiedOn = DateTime.Now;
                    await TriggerSearchStatusChangeOnOfferStatusUpdate(cas.Milestone, "Withdrew Before Formal Offer", u);
                }
                else if (cas.CancellationReason == "Department canceled review" || cas.CancellationReason == "Department no longer considering applicant")
                {
                    // Fensania Canceled Offer
                    cas.Milestone.OfferStatus = "Fensania Canceled Offer";
                    cas.Milestone.ModifiedBy = u;
                    cas.Milestone.ModifiedOn = DateTime.Now;
                    await TriggerSearchStatusChangeOnOfferStatusUpdate(cas.Milestone, "Fensania Canceled Offer", u);
                }
            }
        }

        /// <summary>
        /// Sets the date and the tentative flag on every listed vote in one save; ids with no
        /// matching vote are ignored. NextStep isn't recomputed, since only dates change.
        /// </summary>
        public async Task<RepoResult> ScheduleVotesAsync(IEnumerable<int> voteIds, DateTime voteDate, bool isTentativeVoteDate)
        {
            var userName = _userService.User?.Identity?.Name;

            var votes = await _db.Votes.Where(v => voteIds.Contains(v.Id)).ToListAsync();

            foreach (var vote in votes)
            {
                vote.VoteDate = voteDate;
                vote.IsTentativeDate = isTentativeVoteDate;
                vote.ModifiedBy = userName;
                vote.ModifiedOn = DateTime.Now;
            }

            return await UpdateDbAsync();
        }

        /// <summary>
        /// Marks each listed vote as passed, saving after each vote and then recomputing that
        /// case's NextStep. The first failed save returns its errors, and votes saved before it
        /// stay recorded. Unlike PostEditVoteAsync, it runs no offer status or search opening
        /// update.
        /// </summary>
        public async Task<RepoResult> RecordVerdictsAsync(IEnumerable<int> voteIds)
        {
            var res = new RepoResult();
            var userName = _userService.User?.Identity?.Name;

            // Ordering by case and then by body sort order passes the lower bodies first, so each
            // NextStep recalculation sees the earlier bodies done.
            var votes = (await _db.Votes.Where(v => voteIds.Contains(v.Id)).ToListAsync()).OrderBy(v => v.CaseId).ThenBy(v => v.VotingBodyTypeSortOrder).ToList();

            foreach (var vote in votes)
            {
                vote.Verdict = true;
                vote.ModifiedBy = userName;
                vote.ModifiedOn = DateTime.Now;

                res = await UpdateDbAsync();
                if (res.Errors.Any()) return res;

                await UpdateCaseNextStepAsync(vote.CaseId);
            }

            return new RepoResult();
        }

        /// <summary>
        /// Checks a vote form. A verdict needs a date, and unless the vote is verdict-only the
        /// tallies are all or nothing. Only when both checks pass are TAC and JBPO dates compared
        /// with the other body's votes on the same case.
        /// </summary>
        private async Task<RepoResult> ValidateVote(VoteViewModel.Vote form)
        {
            var res = new RepoResult();


            if (form.Verdict != null)
            {
                if (form.VoteDate == null)
                {
                    res.AddError("Form.VoteDate", "Vote Date is required when a verdict is recorded.");
                }
            }

            if (!form.IsVerdictOnly)
            {
                var tallyNullCount = 0;
                tallyNullCount += form.NumYes == null ? 1 : 0;
                tallyNullCount += form.NumNo == null ? 1 : 0;
                tallyNullCount += form.NumAbstain == null ? 1 : 0;

                // Counts the missing tallies: 0 or 3 missing is accepted, 1 or 2 is not. Example:
                // yes 5, no 2 and abstain empty give a count of 1 and errors on all three fields.
                if (tallyNullCount > 0 && tallyNullCount < 3)
                {
                    // tallies present, but not all entered!
                    res.AddError("Form.NumYes", "Enter All Tallies");
                    res.AddError("Form.NumNo", "Enter All Tallies");
                    res.AddError("Form.NumAbstain", "Enter All Tallies");
                }

            }

            if (!res.Errors.Any() && new string[] { "JBPO", "TAC" }.Contains(form.VotingBodyType))
            {
                // Validate that if TAC date is set later than JBPO date, give error
                // If JBPO date is set earlier than TAC date, give error
                var votes = await _db.Votes.Where(x => x.CaseId == form.CaseId).ToListAsync();

                // A JBPO date earlier than any confirmed (non-tentative) TAC date fails. A
                // confirmed TAC date later than the date of any JBPO vote, tentative or not, also
                // fails. Both report the same message, and the stored votes include the one being
                // edited.
                if (form.VotingBodyType == "JBPO" && (form.VoteDate.HasValue && votes.Any(x => (x.VotingBodyType == "TAC") && ((x.VoteDate != null && !x.IsTentativeDate) && (x.VoteDate > form.VoteDate)))))
                {
                    res.AddError("Form.VoteDate", "JBPO Vote Date cannot be before confirmed TAC Vote Date.");
                }
                else if (form.VotingBodyType == "TAC" && (form.VoteDate.HasValue && !form.IsTentativeDate && votes.Any(x => (x.VotingBodyType == "JBPO") && ((x.VoteDate != null) && (x.VoteDate < form.VoteDate)))))
                {
                    res.AddError("Form.VoteDate", "JBPO Vote Date cannot be before confirmed TAC Vote Date.");
                }
            }

            return res;
        }

        /// <summary>
        /// Distinct, non-null primary areas sorted by name; the index page builds its division
        /// options from them.
        /// </summary>
        protected async Task<IEnumerable<string>> GetPrimaryAreasAsync()
        {
            return await _db.AcademicUnits.Where(a => a.PrimaryArea != null).Select(a => a.PrimaryArea).Distinct().OrderBy(a => a).ToListAsync();
        }

        /// <summary>
        /// Loads a vote with its participants, the case's milestone search approvals and the
        /// person's appointments, which the edit and offer-status steps read; returns null for an
        /// unknown id.
        /// </summary>
        private async Task<Vote> GetVoteAsync(int id)
        {
            return await _db.Votes
                .Include(v => v.VoteParticipants).ThenInclude(vp => vp.Person)
                .Include(v => v.Case.Milestone.Search.SearchApprovals)
                .Include(v => v.Case.Milestone.Person.Appointments).ThenInclude(pa => pa.AcademicUnit)
                .FirstOrDefaultAsync(v => v.Id == id);
        }

        /// <summary>
        /// Recomputes one case's NextStep from its votes and saves. Any failed verdict other than
        /// ACE finishes the case and cancels pending votes that sort above the highest-ordered vote
        /// with a verdict. Otherwise NextStep comes from the lowest-ordered vote that has no
        /// verdict and isn't canceled.
        /// </summary>
        private async Task UpdateCaseNextStepAsync(int caseId)
        {
            var cas = await _db.Cases.Include(c => c.Votes).SingleAsync(c => c.Id == caseId);
            // If there are any failed non-ACE verdicts, SEND TO Finished
            if (cas.Votes.Any(v => v.Verdict == false && v.VotingBodyType != "ACE"))
            {
                cas.NextStep = "Finished";

                // A failed vote exists in this branch, so at least one vote has a verdict and this
                // lookup finds one. Example: with Department passed and TAC failed, pending votes
                // ordered above TAC are canceled, while pending votes ordered below it stay as
                // they are.
                var highestCompleteVote = cas.Votes.OrderByDescending(v => v.VotingBodyTypeSortOrder).FirstOrDefault(v => v.Verdict.HasValue); // find highest complete vote
                foreach (var vote in cas.Votes.Where(v => !v.Verdict.HasValue && v.VotingBodyTypeSortOrder > highestCompleteVote.VotingBodyTypeSortOrder))
                {
                    vote.IsCanceled = true;
                }
            }
            else
            {
                // A failed ACE vote doesn't finish the case; here it counts only as a vote that
                // has a verdict.
                var nextVote = cas.Votes.OrderBy(v => v.VotingBodyTypeSortOrder).FirstOrDefault(v => !v.Verdict.HasValue && !v.IsCanceled);
                cas.NextStep = nextVote.GetNextStepName();
            }

            await UpdateDbAsync();
        }

        /// <summary>
        /// VotingBodies is built for vm.Form.VotingBodyType, so the form must be mapped before this
        /// call.
        /// </summary>
        private async Task FillVoteLookups(VoteViewModel vm)
        {
            vm.VotingBodyTypes = await GetVotingBodyTypesAsync();
            vm.VotingBodies = await GetVotingBodiesAsync(vm.Form.VotingBodyType);

            vm.VoteParticipantRoles = await GetVoteParticipantRolesAsync();
        }

        /// <summary>
        /// A case type is external when it starts with "External" in any letter case, e.g.
        /// "external appointment"; null counts as internal.
        /// </summary>
        private bool IsCaseTypeExternal(string caseType)
        {
            if (caseType == null) { return false; };

            var reg = new Regex(@"^External", RegexOptions.IgnoreCase);
            return reg.IsMatch(caseType);
        }

        // From Ranks
        private async Task<IEnumerable<SelectListItem>> GetFromRanksAsync()
        {
            // The From and To rank options come from the same GetRanksAsync source.
            return await GetRanksAsync();
        }

        // To Ranks
        private async Task<IEnumerable<SelectListItem>> GetToRanksAsync()
        {
            return await GetRanksAsync();
        }

        private async Task<IEnumerable<SelectListItem>> GetCaseTypesAsync()
        {
            return await GetLookupSelectListItemsAsync(Constants.LookupType.CaseType);
        }

        private async Task<IEnumerable<SelectListItem>> GetCancellationReasonsAsync()
        {
            return await GetLookupSelectListItemsAsync(Constants.LookupType.CancellationReason);
        }

        private async Task<IEnumerable<SelectListItem>> GetVotingBodyTypesAsync()
        {
            return await GetLookupSelectListItemsAsync(Constants.LookupType.VotingBodyType);
        }

        private async Task<IEnumerable<SelectListItem>> GetVoteParticipantRolesAsync()
        {
            return await GetLookupSelectListItemsAsync(Constants.LookupType.VoteParticipantRole);
        }

        /// <summary>
        /// Department bodies come from the department list of values and TAC bodies are four fixed
        /// codes. Any other type offers only itself, e.g. JBPO offers JBPO.
        /// </summary>
        private async Task<IEnumerable<SelectListItem>> GetVotingBodiesAsync(string votingBodyType)
        {
            var items = new List<string>();

            if (votingBodyType == "Department")
            {
                return await GetDepartmentsLOVAsync();
            }
            else if (votingBodyType == "TAC")
            {
                items.Add("HTAC");
                items.Add("PSETAC");
                items.Add("SSTAC");
                items.Add("TACBS");
            }
            else
            {
                items.Add(votingBodyType);
            }

            return items.ToSelectListItems();
        }

        private IEnumerable<SelectListItem> GetFinalStatuses()
        {
            // Text and value differ for the department entry: it shows "Did Not Pass Dept" but
            // filters by "Did Not Pass Department", the value compared with each case's
            // FinalStatus.
            return new List<SelectListItem>() {
                new SelectListItem("Passed", "Passed"),
                new SelectListItem("Did Not Pass TAC", "Did Not Pass TAC"),
                new SelectListItem("Did Not Pass Dept", "Did Not Pass Department"),
                new SelectListItem("Did Not Pass JBPO", "Did Not Pass JBPO"),
                new SelectListItem("Canceled", "Canceled")
            };
        }

        /// <summary>
        /// FASTAP 2007 is offered only on request, as the edit form and the index filter do; 2016,
        /// YSM and N/A are always offered.
        /// </summary>
        private IEnumerable<SelectListItem> GetFASTAPSystems(bool include2007 = false)
        {
            var items = new List<string>();
            if (include2007)
            {
                items.Add("FASTAP 2007");
            }
            items.Add("FASTAP 2016");
            items.Add("YSM");
            items.Add("N/A");

            return items.ToSelectListItems();
        }

        private IEnumerable<SelectListItem> GetNextSteps()
        {
            // Fixed next-step options for the edit form, in vote order and ending with Finished.
            var items = new List<string> {
                "Department Vote",
                "Committee Vote",
                "JBPO Vote",
                "Corporation Vote",
                "Finished",
            };

            return items.ToSelectListItems();
        }

        /// <summary>
        /// Builds the template letters for a case. It fills a LetterTemplateModel with case,
        /// candidate and unit data, then for each letter key (mrl, rre, ril) builds a CC list and
        /// picks a template by FASTAP system, ranks and case type. A key with no template produces
        /// no letter, and the method throws when the case doesn't exist.
        /// </summary>
        public async Task<LetterTemplateViewModel> GetLetterTemplates(int caseId)
        {
            var cas = await GetCase(caseId);

            if(cas == null)
                throw new Exception($"Case with ID {caseId} could not be loaded.");

            // Get acting FASTAP system for Person
            string actingFastapSystem = "N/A";
            // A tenure date before the cutoff in the code gives FASTAP 2007. Otherwise the newest
            // (highest id) AOPT promotion or external appointment case for the same person
            // supplies its system, and without one the value stays N/A. The current case itself
            // can be that match.
            if (cas.Milestone.Person.AcademicTenureDate != null && cas.Milestone.Person.AcademicTenureDate < new DateTime(2017, 7, 1))
            {
                actingFastapSystem = "FASTAP 2007";
            }
            else { 
                Case? previousComp = await _db.Cases
                    .Include(x => x.Milestone.Person)
                        .Where(x => x.Milestone.PersonId == cas.Milestone.PersonId && x.ToRank == "AOPT" && (new string[] {"Internal Promotion", "External Appointment"}).Contains(x.CaseType))
                    .OrderByDescending(x => x.Id)
                    .FirstOrDefaultAsync();
                
                if (previousComp != null)
                    actingFastapSystem = previousComp.FASTAPSystem;
            }

            // The applicant is the record for the milestone's search. It may be null, and the
            // fields read from it fall back below.
            Applicant? applicant = cas.Milestone.Person.Applicants?.FirstOrDefault(x => x.SearchId == cas.Milestone.SearchId);

            // isappt looks for "appointment" in the case type, ignoring case, and tac is the body
            // of the first TAC vote. Gender falls back from the person to the applicant to a fixed
            // value. aus holds one entry per Department vote, with id 0 when the vote has no unit.
            var letterModel = new LetterTemplateModel() {
                // Task Variables
                personid = cas.Milestone.PersonId,
                isappt = cas.CaseType.Contains("appointment", StringComparison.OrdinalIgnoreCase),
                fromrank = cas.FromRank,
                torank = cas.ToRank,
                duedate = cas.DueDate,
                tac = cas.Votes?.FirstOrDefault(x => x.VotingBodyType == "TAC")?.VotingBody,
                isfullreview = cas.IsFullReview,
                casetype = cas.CaseType,
                fastapsystem = cas.FASTAPSystem,
                actingfastapsystem = actingFastapSystem,
                futureapptenddate = cas.FutureApptEndDate,
                // Primary Appointment Variables
                appts = cas.Milestone.Person.Appointments?.Select(x => new LetterTemplateAppointment() {
                    AUName = x.AcademicUnit.AcademicUnitName,
                    ProbationaryEndDate = x.ProbationaryEndDate
                }).ToList(),
                // Candidate Personal Variables
                candidate = new LetterTemplateCandidate() {
                    firstname = cas.Milestone.Person.PrefFirstName,
                    lastname = cas.Milestone.Person.PrefLastName,
                    gender = (cas.Milestone.Person.Gender ?? applicant?.Gender) ?? @"Non-binary",
                    rankatcurrent = applicant?.RankAtBeforeInst,
                    highestdegree = applicant?.HighestDegree,
                    isdr = cas.Milestone.Person.Degrees.Any(x => x.SortOrder == 5) || (applicant?.HighestDegree?.Contains("Ph.D", StringComparison.OrdinalIgnoreCase) ?? false),
                    academictenuredate = cas.Milestone.Person.AcademicTenureDate
                },
                // Academic Unit Variables
                aus = cas.Votes
                    ?.Where(x => x.VotingBodyType == "Department")
                    ?.Select(x => new LetterTemplateAcademicUnit() {
                        id = x.AcademicUnitId ?? 0,
                        type = x.AcademicUnit?.Subtype,
                        name = x.AcademicUnit?.AcademicUnitName
                        // chairname and chairrole are loaded below
                    })
                    ?.ToList() ?? new List<LetterTemplateAcademicUnit>()
            };

            // Letter Templates + Subjects + Recipients + Body
            var vm = new LetterTemplateViewModel() { 
                CaseId = caseId,
                FileName = $"{letterModel.candidate.lastname}_{letterModel.torank}_TemplateLetters.docx"
            };

            // Subject lines keyed by letter type; the same keys drive both the recipient rules and
            // the template choice below.
            var letterSubjects = new Dictionary<string, string>() {
                { "mrl", $"Initiating your review for {letterModel.casetypedesc}" },
                { "rre", $"Request from Fensania University for an evaluation of {letterModel.candidate.firstname} {letterModel.candidate.lastname}" },
                { "ril", $"Instructions and materials for your evaluation of {letterModel.candidate.firstname} {letterModel.candidate.lastname}" }
            };

            // Units of the Department votes, duplicates removed by reference; they feed the CC and
            // instructional routing.
            var deptAUs = cas.Votes
                .Where(x => x.VotingBodyType == "Department")
                .Select(x => x.AcademicUnit)
                .Distinct()
                .ToList();

            // A case is instructional when its FASTAP system is N/A, unless both ranks are
            // Professor in the Practice. Example: N/A from Lecturer to Senior Lecturer is
            // instructional, while N/A with both ranks Professor in the Practice is not.
            bool isInstructional = cas.FASTAPSystem == "N/A" && (cas.FromRank != "Professor in the Practice" || cas.ToRank != "Professor in the Practice");

            foreach (var letterSubject in letterSubjects)
            {
                // Letter Template Recipients (division dean, etc.)
                string templateType = letterSubject.Key;
                var currentLetterCcs = new List<string>();

                // Without Department units no CCs or chair names are gathered, and the letter gets
                // an empty recipient list.
                if (deptAUs.Any())
                {
                    // Prepare Cc for letters
                    if (templateType != "ril") // ril doesn't CC anyone
                    {
                        // Get applicable FAS+SEAS Divisions
                        // Should autoset CCs when PhiT appointment is FAS or SEAS
                        var fasTacCodes = deptAUs
                            .Where(x => !string.IsNullOrEmpty(x.FASDivisionName) && x.IsFAS)
                            .Select(x => x.FASDivisionName)
                            .Distinct()
                            .ToList()
                            .GetTacCodeFromDivision();

                        // Units with a division name are split by IsFAS: FAS units go into the
                        // first code list and all others into this SEAS list.
                        var seasTacCodes = deptAUs
                            .Where(x => !string.IsNullOrEmpty(x.FASDivisionName) && !x.IsFAS)
                            .Select(x => x.FASDivisionName)
                            .Distinct()
                            .ToList()
                            .GetTacCodeFromDivision();

                        // FAS units add the FAS dean's office and, for non-instructional cases,
                        // the current area chairs and divisional deans of the matching committees.
                        if (fasTacCodes?.Any() == true)
                        {
                            // CC FAS Dean's Office
                            currentLetterCcs.Add("fas.dean@university.example");

                            if (!isInstructional)
                            {
                                // FAS Area Chair / Divisional Dean
                                var fasDeanChairs = await _db.CommitteeMembers
                                    .Include(x => x.Committee)
                                    .Include(x => x.Person)
                                    .Where(x => fasTacCodes.Contains(x.Committee.Code))
                                    .Where(x => new String[] { "Acting Area Chair", "Area Chair", "Acting Divisional Dean", "Divisional Dean" }.Contains(x.Role))
                                    .Where(x => x.StartDate <= DateTime.Today && (x.EndDate == null || x.EndDate >= DateTime.Today))
                                    .OrderBy(x => x.Role)
                                    .ThenByDescending(x => x.StartDate)
                                    .ToListAsync();

                                // An acting role hides the regular role in the same committee.
                                // Example: a committee with both an Area Chair and an Acting Area
                                // Chair currently serving copies only the acting member.
                                foreach (var chair in fasDeanChairs)
                                {
                                    if (chair.Role == "Area Chair" && fasDeanChairs.Any(x => x.Role == "Acting Area Chair" && x.CommitteeId == chair.CommitteeId))
                                        continue;
                                    if (chair.Role == "Divisional Dean" && fasDeanChairs.Any(x => x.Role == "Acting Divisional Dean" && x.CommitteeId == chair.CommitteeId))
                                        continue;

                                    // A member with no work email is inserted as a red name
                                    // instead of an address, so the gap shows in the rendered
                                    // letter.
                                    currentLetterCcs.Add(!string.IsNullOrEmpty(chair.Person.PrimaryWorkEmail) ? chair.Person.PrimaryWorkEmail : $"<span style=\"color:#f00;\">{chair.Person.PrefFirstName} {chair.Person.PrefLastName}</span>");
                                }
                            }
                        }

                        // SEAS units add the SEAS office, the deputy deans for non-instructional
                        // cases, and an instructional SEAS address for instructional ones.
                        if (seasTacCodes?.Any() == true)
                        {
                            // CC SEAS Dean's Office
                            currentLetterCcs.Add("seas.facultyaffairs@university.example");

                            if (!isInstructional)
                            {
                                // SEAS Deputy Dean
                                var seasChairJoints = await _db.CommitteeMembers
                                    .Include(x => x.Committee)
                                    .Include(x => x.Person)
                                    .Where(x => seasTacCodes.Contains(x.Committee.Code) && (new String[] { "Deputy Dean" }.Contains(x.Role)))
                                    .Where(x => x.StartDate <= DateTime.Today && (x.EndDate == null || x.EndDate >= DateTime.Today))
                                    .OrderBy(x => x.StartDate)
                                    .ToListAsync();

                                foreach (var chair in seasChairJoints)
                                {
                                    currentLetterCcs.Add(!string.IsNullOrEmpty(chair.Person.PrimaryWorkEmail) ? chair.Person.PrimaryWorkEmail : $"<span style=\"color:#f00;\">{chair.Person.PrefFirstName} {chair.Person.PrefLastName}</span>");
                                }
                            }

                            if (isInstructional)
                            {
                                currentLetterCcs.Add("instructional.seas@university.example");
                            }
                            
                        }

                        // CC Instructional Email
                        if (templateType == "mrl" && isInstructional)
                        {
                            // Only for mrl on instructional cases: ranks containing "Lector"
                            // (case-sensitive) or an English unit go to the languages address,
                            // Humanities units to the humanities one, and all others to two
                            // science addresses.
                            if (cas.ToRank.Contains("Lector") || deptAUs.Any(x => x.AcademicUnitName == "English"))
                            {
                                currentLetterCcs.Add("instructional.languages@university.example");
                            }
                            else if (deptAUs.Any(x => x.FASDivisionName == "Humanities"))
                            {
                                currentLetterCcs.Add("instructional.humanities@university.example");
                            }
                            else
                            {
                                currentLetterCcs.AddRange(new[] { "instructional.sciences1@university.example", "instructional.sciences2@university.example" });
                            }
                        }
                    }
                 
                    // Chair Info
                    foreach (var au in letterModel.aus)
                    {
                        // Every letter reads Acting Chair and Chair; mrl and rre also CC the
                        // assistants and other admin staff.
                        List<string> desiredRoles = new List<string>() { "Acting Chair", "Chair" };

                        if (new string[] { "mrl", "rre" }.Contains(templateType))
                        {
                            desiredRoles.AddRange(new[] { "Chair's Assistant", "Other Admin Staff" });
                        }

                        // Get chair info
                        var chairs = await _db.AcademicUnitRoles
                            .Include(x => x.Person)
                            .Where(x => x.AcademicUnitId == au.id)
                            .Where(x => desiredRoles.Contains(x.Role))
                            .Where(x => (x.StartDate == null || x.StartDate <= DateTime.Today) && (x.EndDate == null || x.EndDate >= DateTime.Today))
                            .OrderBy(x => x.Role)
                            .ThenByDescending(x => x.StartDate)
                            .ToListAsync();

                        // A current Acting Chair removes the Chair rows, so the acting person
                        // becomes the named chair.
                        if (chairs.Any(x => x.Role == "Acting Chair"))
                        {
                            chairs = chairs.Where(x => x.Role != "Chair").ToList();
                        }

                        foreach (var chair in chairs)
                        {
                            if (new string[] { "Acting Chair", "Chair" }.Contains(chair.Role))
                            {
                                // When several chair rows remain, the last one in the query's Role
                                // and start-date order supplies the name and role.
                                au.chairname = chair.Person.PrefFirstName + " " + chair.Person.PrefLastName;
                                au.chairrole = chair.Role;
                            }

                            // The ril letter still fills in chair names but adds no CCs.
                            if (templateType != "ril")
                            {
                                currentLetterCcs.Add(!string.IsNullOrEmpty(chair.Person.PrimaryWorkEmail) ? chair.Person.PrimaryWorkEmail : $"<span style=\"color:#f00;\">{chair.Person.PrefFirstName} {chair.Person.PrefLastName}</span>");
                            }
                        }
                    }
                    // Duplicates across the FAS, SEAS and chair entries are removed, keeping
                    // first-seen order.
                    currentLetterCcs = currentLetterCcs
                        .Distinct()
                        .ToList();
                }

                // Template choice takes the first matching branch. For mrl on any non-external
                // case the first branch decides; other cases fall through the rank and FASTAP
                // branches, and a key left with an empty template yields no letter.
                string template = "", letterLabel = "";
                // Templates
                if (templateType == "mrl" && cas.CaseType != "External Appointment")
                {
                    template = isInstructional
                        ? TemplateCollection.Templates["mrl-inst"]
                        : TemplateCollection.Templates["mrl-fastap"];
                    letterLabel = "Material Request Letter";
                }
                else if (cas.ToRank == "Professor in the Practice")
                {
                    // Prof in the Practice
                    switch (templateType)
                    {
                        case "mrl":
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["refereeevaluator-request-email-professor-practice"];
                            letterLabel = "Referee/Evaluator Request Email - Professor in the Practice";
                            break;
                        case "ril":
                            template = TemplateCollection.Templates["refereeevaluator-instructions-letter-professor-practice"];
                            letterLabel = "Referee/Evaluator Instructions Letter - Professor in the Practice";
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "FASTAP 2007" && cas.ToRank == "AOPN")
                {
                    // FASTAP 2007 - External + Internal
                    switch (templateType)
                    {
                        case "mrl":
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["referee-request-email-aopn-fastap-2007"];
                            letterLabel = "Referee Request Email - AOPN (FASTAP 2007)";
                            break;
                        case "ril":
                            template = TemplateCollection.Templates["referee-instructions-letter-aopn-fastap-2007"];
                            letterLabel = "Referee Instructions Letter - AOPN (FASTAP 2007)";
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "FASTAP 2007" && (cas.ToRank == "AOPT" || (cas.ToRank == "PROF" && cas.FromRank != "AOPT")))
                {
                    // FASTAP 2007 - Tenure Internal
                    switch (templateType)
                    {
                        case "mrl":
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["referee-request-email-tenure-fastap-2007"];
                            letterLabel = "Referee Request Email - Tenure (FASTAP 2007)";
                            break;
                        case "ril":
                            template = TemplateCollection.Templates["referee-instructions-letter-tenure-fastap-2007"];
                            letterLabel = "Referee Instructions Letter - Tenure (FASTAP 2007)";
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "FASTAP 2007" && cas.FromRank == "AOPT")
                {
                    // FASTAP 2007 - AOPT to Prof Internal
                    switch (templateType)
                    {
                        case "mrl":
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["referee-request-email-aopt-prof-fastap-2007"];
                            letterLabel = "Referee Request Email - AOPT to PROF (FASTAP 2007)";
                            break;
                        case "ril":
                            template = TemplateCollection.Templates["referee-instructions-letter-aopt-prof-fastap-2007"];
                            letterLabel = "Referee Instructions Letter - AOPT to PROF (FASTAP 2007)";
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "FASTAP 2016" && cas.CaseType == "Internal Reappointment")
                {
                    // FASTAP 2016 - AP Reappointment Internal
                    switch (templateType)
                    {
                        case "mrl":
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["referee-request-email-ap-reappointment-fastap-2016"];
                            letterLabel = "Referee Request Email - AP Reappointment (FASTAP 2016)";
                            break;
                        case "ril":
                            template = TemplateCollection.Templates["referee-instructions-letter-ap-reappointment-fastap-2016"];
                            letterLabel = "Referee Instructions Letter - AP Reappointment (FASTAP 2016)";
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "FASTAP 2016" && (cas.ToRank == "AOPT" || (cas.ToRank == "PROF" && cas.FromRank != "AOPT")))
                {
                    // FASTAP 2016 - Tenure Internal
                    switch (templateType)
                    {
                        case "mrl":
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["referee-request-email-tenure-fastap-2016"];
                            letterLabel = "Referee Request Email - Tenure (FASTAP 2016)";
                            break;
                        case "ril":
                            template = TemplateCollection.Templates["referee-instructions-letter-tenure-fastap-2016"];
                            letterLabel = "Referee Instructions Letter - Tenure (FASTAP 2016)";
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "FASTAP 2016" && cas.FromRank == "AOPT")
                {
                    // FASTAP 2016 - AOPT to Prof Internal
                    switch (templateType)
                    {
                        case "mrl":
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["referee-request-email-aopt-prof-fastap-2016"];
                            letterLabel = "Referee Request Email - AOPT to PROF (FASTAP 2016)";
                            break;
                        case "ril":
                            template = TemplateCollection.Templates["referee-instructions-letter-aopt-prof-fastap-2016"];
                            letterLabel = "Referee Instructions Letter - AOPT to PROF (FASTAP 2016)";
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "N/A" && cas.ToRank != "Professor in the Practice" && cas.CaseType == "Internal Promotion")
                {
                    // Instructional Promotions (Senior Lector/Senior Lecturer)
                    switch (templateType) {
                        case "mrl":
                            template = TemplateCollection.Templates["materials-request-letter-instructional-promotions"];
                            letterLabel = "Materials Request Letter - Instructional Promotions";
                            break;
                        case "rre":
                            template = TemplateCollection.Templates["referee-request-email-instructional-promotions"];
                            letterLabel = "Referee Request Email - Instructional Promotions";
                            break;
                        case "ril":
                            // For instructional promotions the ril template depends on the target
                            // rank; any other target rank picks no instructions letter.
                            if (cas.ToRank == "Senior Lecturer") { // ---> Senior Lecturer
                                template = TemplateCollection.Templates["referee-instructions-letter-promotion-senior-lecturer"];
                                letterLabel = "Referee Instructions Letter - Promotion to Senior Lecturer";
                                break;
                            }
                            if (cas.ToRank == "Senior Lecturer II") { // ---> Senior Lecturer II
                                template = TemplateCollection.Templates["referee-instructions-letter-promotion-senior-lecturer-ii"];
                                letterLabel = "Referee Instructions Letter - Promotion to Senior Lecturer II";
                                break;
                            }
                            else if (cas.ToRank == "Senior Lector I") { // ---> Senior Lector I
                                template = TemplateCollection.Templates["referee-instructions-letter-promotion-senior-lector-i"];
                                letterLabel = "Referee Instructions Letter - Promotion to Senior Lector I";
                                break;
                            }
                            if (cas.ToRank == "Senior Lector II") { // ---> Senior Lector II
                                template = TemplateCollection.Templates["referee-instructions-letter-promotion-senior-lector-ii"];
                                letterLabel = "Referee Instructions Letter - Promotion to Senior Lector II";
                                break;
                            }
                            else break;
                    }
                }
                else if (cas.FASTAPSystem == "N/A" && !cas.IsFullReview) { // ---> Instructional No Review
                    switch (templateType) {
                        case "rre":
                            break;
                        case "mrl":
                            template = TemplateCollection.Templates["materials-request-letter-instructional-chairs-reappointments"];
                            letterLabel = "Materials Request Letter - Instructional Chair’s Reappointments";
                            break;
                        case "ril":
                            break;
                    }
                }
                else if (cas.FASTAPSystem == "N/A" && cas.IsFullReview && cas.CaseType == "Internal Reappointment") { // ---> Instructional Full Review
                    // Instructional reappointments with a full review likewise get only a material
                    // request letter.
                    switch (templateType) {
                        case "rre":
                            break;
                        case "mrl":
                            template = TemplateCollection.Templates["materials-request-letter-instructional-full-reappointments"];
                            letterLabel = "Materials Request Letter - Instructional Full Reappointments";
                            break;
                        case "ril":
                            break;
                    }
                }
                
                // Do Template Replacements for track/rank changes and add to HTML BODY
                string currentLetterBodyHtml = "";

                // Only keys with a template are compiled and added, and each call compiles its
                // templates anew.
                if (!string.IsNullOrEmpty(template))
                {
                    // Fix for special stylized characters breaking Handlebars templating
                    template = template
                        .Replace("“", "&quot;")
                        .Replace("”", "&quot;")
                        .Replace("‘", "&apos;")
                        .Replace("’", "&apos;");
                    // Compile Handlebars
                    var templateCompiled = Handlebars.Compile(template);
                    // Rendered against the shared model, so the chair names filled in during this
                    // iteration appear in the letter.
                    currentLetterBodyHtml = templateCompiled(letterModel);

                    // Add Parsed Template
                    vm.Letters.Add(new LetterTemplateViewModel.Letter() {
                        LetterType = templateType,
                        LetterLabel = letterLabel,
                        LetterSubject = letterSubject.Value,
                        LetterRecipients = currentLetterCcs,
                        LetterBody = currentLetterBodyHtml
                    });
                }
            }

            return vm;
        }

        /// <summary>
        /// Hack to reupdate next steps when a new column has been added or logic changes
        /// </summary>
        /// <param name="caseId"></param>
        /// <returns></returns>
        public async Task UpdateCaseNextStepsAsync(int? caseId)
        {
            if (caseId.HasValue)
            {
                await UpdateCaseNextStepAsync(caseId.Value);
            }
            else
            {
                // With no id, every case is recalculated, each one with its own save. The ids are
                // read first, as PostgreSQL runs one command at a time on a connection.
                foreach (var cId in _db.Cases.Select(c => c.Id).ToList())
                {
                    await UpdateCaseNextStepAsync(cId);
                }
            }
        }

        // HACK for importing.
        public async Task CreateNewVotesForImport(int? caseId)
        {
            // For each Case, but this does it for all cases without any votes
            var cases = await _db.Cases
            .Include(c => c.Milestone.Person.Appointments).ThenInclude(a => a.AcademicUnit)
            .Include(c => c.Votes).ThenInclude(c => c.AcademicUnit)
            .Where(c => caseId.HasValue && c.Id == caseId.Value || !caseId.HasValue && c.Milestone.InitiationYear == "2019-20")
            .ToListAsync();

            // Loads the given case, or with no id every case whose milestone has the initiation
            // year written in the query; in that filter && binds tighter than ||.
            foreach (var cas in cases)
            {
                // A case that already has votes is skipped; the cases after it are still processed.
                if (cas.Votes.Any()) { continue; }// This case already has votes

                // The case has no department votes yet, so its departments are the person's
                // primary appointments.
                var newDepts = cas.Milestone.Person.GetDepartmentIds()?.ToList() ?? new List<int>();
                // Applies the create rules to the stored system and ranks. A TAC code failure
                // throws out of this method before the save, so no votes from this run are stored.
                var newVotes = CreateNewVotes(cas.FASTAPSystem, cas.FromRank, cas.ToRank, cas.CaseType, departmentIds: newDepts);

                foreach (var vote in newVotes)
                {
                    // Department votes are deduplicated per unit and all other votes per body type
                    // against the case's own list.
                    if (vote.VotingBodyType == "Department")
                    {
                        if (!(cas.Votes.Any(v => v.VotingBodyType == vote.VotingBodyType && v.AcademicUnitId == vote.AcademicUnitId)))
                        {
                            cas.Votes.Add(vote);
                        }
                    }
                    else
                    {
                        if (!(cas.Votes.Any(v => v.VotingBodyType == vote.VotingBodyType)))
                        {
                            cas.Votes.Add(vote);
                        }
                    }
                }
            }

            // One save covers every case processed in the loop.
            await UpdateDbAsync();
        }
	}
}
