/*
 * Reads and writes faculty searches and their related records through the shared database context.
 * Read methods load a search with the related data each screen needs, map it to a view model with
 * AutoMapper, and fill drop-down lists from lookup tables. Write methods validate first and
 * collect errors on a RepoResult or JsonBase. They then change tracked entities, finish by calling
 * UpdateDbAsync, and the JSON endpoints map that result to JsonBase. Creating and editing a search
 * share ValidateSearchDetail and FillSearchLookupsAsync. Most entities written are stamped with
 * the signed-in user's name and the current local time.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Porter.App.Extensions;
using Porter.App.Services;
using Porter.App.ViewModels.Searches;
using Porter.App.ViewModels.Json;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Porter.App.Repositories
{
    /// <summary>
    /// Repository for searches and their milestones, approvals, committee members, links and
    /// inclusive search discussion dates; database access goes through the _db context inherited
    /// from Repository.
    /// </summary>
    public class SearchesRepository : Repository
    {
        /// <summary>
        /// Maps Search, Milestone, Applicant and approval entities to view model rows, and maps
        /// RepoResult to JsonBase for the AJAX endpoints.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the current user, whose Identity.Name fills ModifiedBy and whose admin check
        /// decides whether GetDetailAsync builds lineage options.
        /// </summary>
        private readonly IUserResolverService _userService;
        /// <summary>
        /// Read only in GetDetailAsync, for the InterfolioUrlTemplate setting.
        /// </summary>
        private readonly IConfiguration _configuration;


        public SearchesRepository(IPorterDbContext db, IMapper mapper, IUserResolverService userService, IConfiguration configuration) : base(db)
        {
            _mapper = mapper;
            _userService = userService;
            _configuration = configuration;
        }

        /// <summary>
        /// Returns a list of searches the user can see, along with other information like possible filters.
        /// </summary>
        /// <param name="filters">The ViewModel.SearchFilters that should be used to filter searches</param>
        /// <returns></returns>
        public async Task<SearchIndexViewModel> GetIndexAsync(SearchIndexViewModel.SearchFilters filters)
        {
            var vm = new SearchIndexViewModel();

            // A null filter object is replaced with defaults, so the rest of the method can read
            // its properties without null checks; the defaults are also what gets echoed back in
            // vm.Filters.
            if(filters == null)
            {
                filters = new SearchIndexViewModel.SearchFilters();
            }

            //generate a base query for the operations we want to do
            var baseQuery = _db.Searches
                .Include(x => x.Milestones)
                    .ThenInclude(x => x.Person.Applicants)
                .Include(x => x.SearchesAcademicUnits)
                    .ThenInclude(x => x.AcademicUnit);

            List<Search> searches = new List<Search>();

            // An ID-only lookup is a direct search for one record. When a FAS search id or IF
            // position id is given and every other filter is empty, ShowAll is forced on so the
            // active-search filter below cannot hide the match. Example: FASSearchId = 42 and
            // nothing else returns search 42 even if it is closed.
            if((filters.FASSearchId.HasValue || filters.IFPositionId.HasValue) && filters.Divisions.IsNullOrEmpty()
                && filters.DepartmentIds.IsNullOrEmpty() && filters.Levels.IsNullOrEmpty() && string.IsNullOrEmpty(filters.FieldOfSpecialization)
                && filters.FallOfYears.IsNullOrEmpty() && filters.SearchStatuses.IsNullOrEmpty())
            {
                // This mutates the caller's filter object, and the change is visible in vm.Filters
                // on the returned model.
                filters.ShowAll = true;

                searches = await baseQuery
                .WhereIf(filters.FASSearchId.HasValue, x => x.FASSearchId == filters.FASSearchId)
                .WhereIf(filters.IFPositionId.HasValue, x => x.IFPositionId == filters.IFPositionId)
                .ToListAsync();
            }
            else
            {
                // Each WhereIf adds its condition only when that filter has values, so all
                // supplied filters are combined with AND. The list filters (divisions,
                // departments, levels, years, statuses) each match any one of their selected
                // values.
                searches = await baseQuery
                .WhereIf(filters.FASSearchId.HasValue, x => x.FASSearchId == filters.FASSearchId)
                .WhereIf(filters.IFPositionId.HasValue, x => x.IFPositionId == filters.IFPositionId)
                .WhereIf(filters.Divisions?.Any() == true,
                    x => x.SearchesAcademicUnits.Any(y => filters.Divisions.Contains(y.AcademicUnit.FASDivisionName)))
                .WhereIf(filters.DepartmentIds?.Any() == true,
                    x => x.SearchesAcademicUnits.Any(y => filters.DepartmentIds.Contains(y.AcademicUnitId)))
                .WhereIf(filters.Levels?.Any() == true, x => filters.Levels.Contains(x.Level))
                .WhereIf(!string.IsNullOrEmpty(filters.FieldOfSpecialization),
                    x => x.FieldOfSpecialization.Contains(filters.FieldOfSpecialization))
                .WhereIf(filters.FallOfYears?.Any() == true,
                    x => x.FallOfYear.HasValue && filters.FallOfYears.Contains(x.FallOfYear.Value))
                .WhereIf(filters.SearchStatuses?.Any() == true, x => filters.SearchStatuses.Contains(x.Status))
                .ToListAsync();
            }
            
            //Handle "Show All" less strict since should be greater year and open search or from 7000's
            if (!filters.ShowAll && searches.Any())
            {
                // The active check runs in memory after loading, so it is not part of the database
                // query and applies to every row the query returned.
                searches = searches.Where(x => x.IsActiveSearch()).ToList();
            }

            //filter only milestones that have been used for an offer
            foreach(var row in searches)
            {
                // Only milestones with an offer status are kept on each loaded search before
                // mapping, so the index rows see offer milestones only.
                row.Milestones = row.Milestones.Where(x => !string.IsNullOrEmpty(x.OfferStatus)).ToList();
            }

            //sort results
            searches = searches.SortSearches().ToList();

            //Map the searches onto the view model
            vm.Rows = _mapper.Map<IEnumerable<SearchIndexViewModel.SearchRow>>(searches);

            //Add Level Codes
            var searchLevels = await GetLookupValuesAsync(LookupType.SearchLevel);
            // The level code is looked up by the level's display name. A level with no matching
            // lookup entry shows "?" instead of failing.
            foreach (var row in vm.Rows)
            {
                row.LevelCode = searchLevels.FirstOrDefault(x => x.Name == row.Level)?.Code ?? "?";
            }

            // The drop-down sources are filled on every call, including when no rows matched, so
            // the filter form can always be redrawn.
            vm.Divisions = await GetFASDivisionSelectsAsync();
            vm.Departments = await GetDepartmentsLOVAsync();
            // Level options are ordered by the lookup's SortOrder and then by name, and the name
            // serves as both text and value.
            vm.Levels = searchLevels.OrderBy(x => x.SortOrder).ThenBy(x => x.Name).Select(x => x.Name).ToSelectListItems();
            vm.AcademicYears = await GetAvailableAcademicYearsForSearchesAsync();
            vm.SearchStatuses = await GetLookupSelectListItemsAsync(LookupType.SearchStatus);
            vm.Filters = filters;

            return vm;
        }

        /// <summary>
        /// Returns everything we will need to create a new search
        /// </summary>
        /// <returns></returns>
        public async Task<SearchCreateViewModel> GetCreateAsync()
        {
            // SearchId 0 marks the form as new. FillSearchLookupsAsync uses Form.Id of 0 to add
            // the academic year list and uses SearchId to look up available statuses.
            var vm = new SearchCreateViewModel
            {
                SearchId = 0
            };
            // The fall year defaults from today's date. PostCreateAsync replaces it with the fall
            // year of DateAdvertised when a date is supplied.
            vm.Form.FallOfYear = DateTime.Now.GetFallOfYear();
            // The status must match a value in the status list, or UnionCurrentValue adds it as an
            // extra option.
            vm.Form.SearchStatus = "Pending Approval";
			vm.Form.NumOpenings = 1;
			vm.Form.NumOffersOut = 0;
			vm.Form.NumOpeningsRemain = 1;
			// The id is computed now for display. It is checked for uniqueness again on post, so a
			// search saved in between makes this value fail validation rather than create a
			// duplicate.
			vm.Form.FASSearchId = await GetNewFasSearchIdAsync();

            await FillSearchLookupsAsync(vm);

            return vm;
        }

        /// <summary>
        /// handles posting the search detail create form data
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public async Task<RepoResult> PostCreateAsync(SearchData form)
        {
            // Errors from the id check and from ValidateSearchDetail accumulate on the same
            // result, so the user sees all problems at once.
            var repRes = new RepoResult();

            //validation
            if (form.Id != 0)
            {
                repRes.AddError("Cannot create a new Search with a non-zero id.");
            }
            // ValidateSearchDetail adds an error when Departments is null or has no primary entry.
            // Past the error check below, form.Departments is therefore non-null and safe to
            // project.
            await ValidateSearchDetail(form, repRes);

            if (repRes.Errors.Any())
            {
                return repRes;
            }

            //save new search detail
            var dbSearch = new Search
            {
                FASSearchId = form.FASSearchId,
                FallOfYear = form.DateAdvertised.HasValue ? form.DateAdvertised.Value.GetFallOfYear() : form.FallOfYear,
                DateAdvertised = form.DateAdvertised,
                FieldOfSpecialization = form.FieldOfSpecialization,
                Status = form.SearchStatus,
                Level = form.Level,
                IsJointSearch = form.IsJointSearch,
                IsTargetedAppt = form.IsTargetedAppt,
                IsOverofferingAllowed = form.IsOverofferingAllowed,
                IsWestCampus = form.IsWestCampus,
                NumOpenings = form.NumOpenings,
                Project = form.Project,
                ResourceBase = form.ResourceBase,
                WestCampusInstitute = form.WestCampusInstitute,
                IsSdfNeeded = form.IsSDFNeeded,
                Notes = form.Notes,
                SDFID = form.SDFID,
                EndDate = form.EndDate,
                ModifiedBy = _userService.User.Identity.Name,
                ModifiedOn = DateTime.Now,
                IFPositionId = form.IFPositionId,
                IFOpenDate = form.IFOpenDate,
                IFCloseDate = form.IFCloseDate,
                SearchesAcademicUnits = form.Departments.Select(x => new SearchesAcademicUnits()
                {
                    AcademicUnitId = x.AcademicUnitId,
                    IsPrimary = x.IsPrimary,
                    ModifiedBy = _userService.User.Identity.Name,
                    ModifiedOn = DateTime.Now
                }).ToList()
            };
            // The default approval rows are attached to the new search, so they are inserted in
            // the same save and receive its key through the navigation.
            dbSearch.SearchApprovals = (await GetNewSearchApprovalsAsync())?.ToList();
			_db.Searches.Add(dbSearch);
            // repRes is replaced by the save result, and NewId is read only afterwards because a
            // new entity's generated key is not known before saving.
            repRes = await UpdateDbAsync();
            repRes.NewId = dbSearch.Id;

            return repRes;
        }

        /// <summary>
        /// returns what we need to view details of a search.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<SearchDetailViewModel> GetDetailAsync(int id)
        {
			// The view model carries the requested id even when nothing is found, so the caller
			// receives an empty detail model rather than null.
			var vm = new SearchDetailViewModel
			{
				SearchId = id
			};
            // Offer letters are loaded through each milestone, together with the people's
            // appointments and both directions of search links, so the mapper can build the detail
            // page without further queries.
            var dbSearch = await _db.Searches
                .Include(x => x.SearchesAcademicUnits)
                    .ThenInclude(x => x.AcademicUnit)
                .Include(x => x.RelatedSearches)
                    .ThenInclude(x => x.RelatedSearch.SearchesAcademicUnits)
                        .ThenInclude(x => x.AcademicUnit)
                .Include(x => x.RelatedSearchOf)
                    .ThenInclude(x => x.PrimarySearch.SearchesAcademicUnits)
                        .ThenInclude(x => x.AcademicUnit)
                .Include(x => x.Milestones)
                    .ThenInclude(x => x.Person.Appointments)
                        .ThenInclude(x => x.AcademicUnit)
                .Include(x => x.Milestones)
                    .ThenInclude(x => x.Letters)
                        .ThenInclude(x => x.LetterAppointments)
                            .ThenInclude(x => x.AcademicUnit)
                .FirstOrDefaultAsync(x => x.Id == id);

            if (dbSearch == null)
            {
                return vm;
            }

            // The form is mapped before CalculateSearchOpenings runs, because that method writes
            // the offer and opening counts into vm.Form.
            vm.Form = _mapper.Map<SearchData>(dbSearch);

            this.CalculateSearchOpenings(dbSearch, vm);

            // A search has offers when at least one milestone carries a non-empty offer status,
            // which is the same rule the index uses.
            vm.HasOffers = dbSearch.Milestones.Any(x => !string.IsNullOrEmpty(x.OfferStatus));
            vm.InterfolioTemplateUrl = _configuration.GetValue<string>("InterfolioUrlTemplate");

            vm.SearchApprovalSubmissionTypes = await GetLookupSelectListItemsAsync(LookupType.SearchApprovalSubmissionType);
            vm.SearchLineageDetails = _mapper.Map<IEnumerable<SearchDetailViewModel.SearchLineageEntry>>(dbSearch.LinkedSearches);

            // Lineage options are built only when the user is not an admin; otherwise
            // SearchLineageOptions keeps the view model's default.
            if (!_userService.User.IsAdmin())
            {
                // Candidates for linking are non-targeted searches of the same level that share at
                // least one academic unit with this search. The search itself and searches already
                // linked are excluded.
                vm.SearchLineageOptions = _mapper.Map<IEnumerable<SearchDetailViewModel.SearchLineageEntry>>(
                    _db.Searches
                        .Include(x => x.SearchesAcademicUnits)
                            .ThenInclude(x => x.AcademicUnit)
                    .Where(x => x.IsTargetedAppt == false)
                    .Where(x => x.Level == dbSearch.Level)
                    .Where(x => x.SearchesAcademicUnits.Any(y => dbSearch.SearchesAcademicUnits.Select(z => z.AcademicUnitId).Contains(y.AcademicUnitId)))
                    .Where(x => !dbSearch.LinkedSearches.Select(y => y.Id).Contains(x.Id))
                    .Where(x => x.Id != dbSearch.Id));
            }

            // Passing null makes FillSearchLookupsAsync reload the search by vm.SearchId to build
            // the status list.
            await FillSearchLookupsAsync(vm, null);

            // The approval dialog offers a fixed set of status options, separate from the
            // lookup-driven SearchStatuses list.
            vm.SearchStatusesForApprovals = new string[] { "Conditionally Approved", "Approved", "Rejected", "Postponed" }.ToSelectListItems();

            return vm;
        }

        /// <summary>
        /// Fills the offer and opening counts on a view model from the counts the one-argument
        /// overload computes on the entity.
        /// </summary>
        public void CalculateSearchOpenings(Porter.Data.Models.Search dbSearch, Porter.App.ViewModels.Searches.SearchViewModel vm)
        {
            // A missing search or view model leaves everything unchanged, which lets
            // GetSearchDetailEditAsync pass a search that was not found.
            if (dbSearch == null || vm == null)
            {
                return;
            }

            this.CalculateSearchOpenings(dbSearch);

            // Null counts are shown as 0. Example: a search with no accepted offers gets
            // NumOffersAccepted = 0 rather than an empty field.
            vm.NumOffersAccepted = dbSearch.NumOffersAccepted ?? 0;
            vm.NumOffersDeclined = dbSearch.NumOffersDeclined ?? 0;
            vm.Form.NumOffersOut = dbSearch.NumOffersOut ?? 0;
            vm.Form.NumOpeningsRemain = dbSearch.NumOpeningsRemain ?? 0;

        }

        /// <summary>
        /// handles posting the search detail edit form data
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public async Task<RepoResult> PostSearchDetailEditAsync(SearchData form)
        {
            //fetch the database search off the form
            var repRes = new RepoResult();

            //validation
            await ValidateSearchDetail(form, repRes);

            // Validation runs before the search is loaded, so an invalid form never touches the
            // database row.
            if (repRes.Errors.Any())
            {
                return repRes;
            }

            var dbSearch = await _db.Searches
                .Include(x => x.SearchesAcademicUnits)
                    .ThenInclude(x => x.AcademicUnit)
                .FirstOrDefaultAsync(x => x.Id == form.Id);

            // An id that no longer exists is reported as an error instead of being saved as a new
            // search.
            if(dbSearch == null)
            {
                repRes.AddError("Could not load existing search for save.");
                return repRes;
            }

            //Handle the FallOfYear - only update it if a new non-null DateAdvertised differs from the current one
            if (form.DateAdvertised != null && dbSearch.DateAdvertised != form.DateAdvertised)
            {
                // The fall year is recalculated only when a non-null advertised date changes.
                // Clearing the date keeps the stored fall year, and resubmitting the same date
                // keeps any fall year already stored.
                dbSearch.FallOfYear = form.DateAdvertised.GetFallOfYear();
            }
            dbSearch.FASSearchId = form.FASSearchId;
            dbSearch.IFPositionId = form.IFPositionId;
            dbSearch.IsTargetedAppt = form.IsTargetedAppt;
            dbSearch.IsJointSearch = form.IsJointSearch;
            dbSearch.Level = form.Level;
            dbSearch.Status = form.SearchStatus;
            dbSearch.FieldOfSpecialization = form.FieldOfSpecialization;
            dbSearch.DateAdvertised = form.DateAdvertised;
            dbSearch.IFOpenDate = form.IFOpenDate;
            dbSearch.IFCloseDate = form.IFCloseDate;
            dbSearch.EndDate = form.EndDate;
            dbSearch.IsSdfNeeded = form.IsSDFNeeded;
            dbSearch.SDFID = form.SDFID;
            dbSearch.Project = form.Project;
            dbSearch.ResourceBase = form.ResourceBase;
            dbSearch.IsOverofferingAllowed = form.IsOverofferingAllowed;
            dbSearch.NumOpenings = form.NumOpenings;
            dbSearch.IsWestCampus = form.IsWestCampus;
            dbSearch.WestCampusInstitute = form.WestCampusInstitute;
            dbSearch.Notes = form.Notes;
            dbSearch.ModifiedBy = _userService.User.Identity.Name;
            dbSearch.ModifiedOn = DateTime.Now;
            // The department links are replaced by new entities built from the form rather than
            // updated in place, so the stored set ends up matching form.Departments.
            dbSearch.SearchesAcademicUnits = form.Departments.Select(x => new SearchesAcademicUnits()
            {
                AcademicUnitId = x.AcademicUnitId,
                IsPrimary = x.IsPrimary,
                ModifiedBy = _userService.User.Identity.Name,
                ModifiedOn = DateTime.Now
            }).ToList();

            //all done - save & log and that's it.
            repRes = await UpdateDbAsync();
            // NewId carries the edited search's own id so the caller can redirect to it.
            repRes.NewId = dbSearch.Id;

            return repRes;
        }

        /// <summary>
        /// Adds every applicable error to repoResult without returning early; the caller decides
        /// whether to stop by checking Errors.
        /// </summary>
        public async Task ValidateSearchDetail(SearchData form, RepoResult repoResult)
        {
            //FAS Search Id must be unique
            var fasSearchIdExists = await _db.Searches.AnyAsync(x => x.FASSearchId == form.FASSearchId && x.Id != form.Id);
            // Excluding form.Id lets an edited search keep its own FAS id, while a new search with
            // Id 0 is compared against every stored search.
            if (fasSearchIdExists)
            {
                repoResult.AddError("Form.FasSearchId", "This Fensania Search ID already exists in another search.");
            }

            // A null Departments list and a list with no primary entry both fail this check.
            if (form.Departments?.Any(x => x.IsPrimary) != true)
            {
                repoResult.AddError("Form.Departments", "At least one primary department is required for a search.");
            }

            // A West Campus Institute value requires the West Campus flag, but the flag may be set
            // without an institute.
            if (!string.IsNullOrEmpty(form.WestCampusInstitute) && !form.IsWestCampus)
            {
                repoResult.AddError("Form.IsWestCampus", "Should be Yes when West Campus Institute is defined.");
            }

            //Cannot have the same department specified more than once in the AcademicUnits array
            if (form.Departments != null)
            {
                // Compares the count of entries with the count of distinct unit ids. Example:
                // units 5, 5 and 7 give 3 against 2, so one error is added however many repeats
                // there are.
                if (form.Departments.Count != form.Departments.Select(x => x.AcademicUnitId).Distinct().Count())
                {
                    repoResult.AddError("Duplicate Departments Specified.");
                }
            }

            //Make sure date advertised is specified if selected ** NOTE: This happens when POSTing the detail and running the validation
            if (new string[] { "Accepting Applications", "Reviewing Applications" }.Contains(form.SearchStatus))
            {
                // The advertised date is required only for the two statuses that mean the posting
                // is live.
                if (!form.DateAdvertised.HasValue)
                {
                    repoResult.AddError("Form.DateAdvertised", "Date Advertised is required for the selected Search Status.");
                }
            }

            //Cover end Date when Canceled or Rejected
            if (new string[] { "Rejected", "Canceled", "Superseded" }.Contains(form.SearchStatus))
            {
                // A closing status needs an end date. The check compares status text exactly, so
                // the strings must match the lookup values.
                if (!form.EndDate.HasValue)
                {
                    repoResult.AddError("Form.EndDate", "End Date is required for the selected Search Status.");
                }
            }

            //End Date is cleared with Remaining Openings > 0
            if(form.NumOpeningsRemain > 0)
            {
                // An end date is rejected whenever openings remain, regardless of status.
                if(form.EndDate.HasValue)
                {
                    repoResult.AddError("Form.EndDate", "End Date should be empty while remaining openings exist.");
                }
            }
        }

        /// <summary>
        /// returns what we need to edit search detail
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<SearchViewModel> GetSearchDetailEditAsync(int id)
        {
            // There is no null check here. A missing search maps to whatever AutoMapper returns
            // for null, and CalculateSearchOpenings then does nothing.
            var vm = new SearchViewModel();
            var search = await _db.Searches
                .Include(x => x.SearchesAcademicUnits)
                    .ThenInclude(x => x.AcademicUnit)
                .Include(x => x.Milestones)
                .FirstOrDefaultAsync(x => x.Id == id);

            vm.SearchId = id;
            vm.Form = _mapper.Map<SearchData>(search);

            // Milestones are included in the query above so the openings calculation has the offer
            // data it needs.
            CalculateSearchOpenings(search, vm);

            await FillSearchLookupsAsync(vm, null);

            return vm;
        }

        /// <summary>
        /// returns what we need to edit milestones
        /// </summary>
        /// <param name="searchId"></param>
        /// <returns></returns>
        public async Task<CandidateDetailViewModel> GetCandidateDetailAsync(int searchId)
        {
            // Returns the search id with no candidate rows when the search does not exist.
            var vm = new CandidateDetailViewModel()
            {
                SearchId = searchId
            };

            // Each applicant is loaded with its person's milestones and their cases, which the
            // candidate row mapping reads.
            var search = await _db.Searches

                .Include(a => a.Applicants)
                    .ThenInclude(a => a.Person.Milestones)
                        .ThenInclude(m => m.Case)
                .FirstOrDefaultAsync(x => x.Id == searchId);

            if (search == null)
            {
                return vm;
            }

            vm.CandidateDetails = _mapper.Map<IEnumerable<CandidateDetailRow>>(search.Applicants);

            return vm;
        }

        public async Task<OfferDetailViewModel> GetOfferDetailAsync(int searchId)
        {
            var vm = new OfferDetailViewModel()
            {
                SearchId = searchId
            };

            // Queries milestones directly rather than through the search, keeping only those with
            // an offer status, together with their letters, search, roles and applicant records.
            var milestones = await _db.Milestones
                .Include(x => x.Letters)
                    .ThenInclude(l => l.LetterAppointments)
                        .ThenInclude(la => la.AcademicUnit)
                .Include(x => x.Search)
                .Include(x => x.Person.AcademicUnitRoles)
                    .ThenInclude(x => x.AcademicUnit)
                .Include(x => x.Person.Applicants)
                .Where(x => x.SearchId == searchId && !string.IsNullOrEmpty(x.OfferStatus)).ToListAsync();
                
            // ToListAsync returns an empty list when nothing matches, and that maps to an empty
            // set of offer rows.
            if(milestones == null)
            {
                return vm;
            }

            vm.OfferDetails = _mapper.Map<IEnumerable<OfferDetailRow>>(milestones);

            return vm;
        }

        /// <summary>
        /// Returns a completed view model for support search approvals
        /// </summary>
        /// <param name="searchId"></param>
        /// <returns></returns>
        public async Task<SearchApprovalDetailViewModel> GetSearchApprovalsAsync(int searchId)
        {
            var vm = new SearchApprovalDetailViewModel()
            {
                SearchId = searchId
            };

            // Only the approvals are loaded; IsTargetedAppt is copied separately because the
            // approval view needs it and the rows do not carry it.
            var search = await _db.Searches
                .Include(s => s.SearchApprovals)
                .FirstOrDefaultAsync(x => x.Id == searchId);

            if (search == null)
            {
                return vm;
            }

            vm.IsTargetedAppt = search.IsTargetedAppt;
            vm.ApprovalDetails = _mapper.Map<IEnumerable<SearchApprovalDetailViewModel.SearchApprovalDetailRow>>(search.SearchApprovals);

            return vm;
        }

        /// <summary>
        /// Returns a completed view model for search committee members.
        /// </summary>
        /// <param name="searchId"></param>
        /// <returns></returns>
        public async Task<SearchCommitteeMembersDetailViewModel> GetSearchCommitteeMembersDetailAsync(int searchId)
        {
            var vm = new SearchCommitteeMembersDetailViewModel()
            {
                SearchId = searchId
            };

            // Committee members are loaded with their appointments and inclusive search
            // discussions so each row can show the member's units and discussion dates.
            var search = await _db.Searches
                .Include(s => s.SearchCommitteeMembers)
                    .ThenInclude(m => m.Person.Appointments)
                        .ThenInclude(a => a.AcademicUnit)
                .Include(s => s.SearchCommitteeMembers)
                    .ThenInclude(m => m.Person.InclusiveSearchDiscussions)
                .FirstOrDefaultAsync(x => x.Id == searchId);

            if (search == null)
            {
                return vm;
            }

            vm.SearchCommitteeMemberDetails = _mapper.Map<IEnumerable<SearchCommitteeMembersDetailViewModel.SearchCommitteeMemberDetailRow>>(search.SearchCommitteeMembers);

            return vm;
        }

        /// <summary>
        /// Returns a count of milestones attached to a search - used for display only
        /// </summary>
        public async Task<JsonBase> NumMilestonesInSearch(int searchId)
        {
            var search = await _db.Searches
                .Include(x => x.Milestones)
                .FirstOrDefaultAsync(x => x.Id == searchId);

            // A missing search reports Success false with "0", so the caller can tell a missing
            // search from one with no milestones.
            return new JsonBase()
            {
                Id = searchId,
                Success = search != null,
                Data = search?.Milestones?.Count().ToString() ?? "0"
            };
        }

        public async Task<JsonBase> AddLinkedSearchAsync(int primarySearchId, int relatedSearchId)
        {
            // The link is directional: this search is the primary and the other is related.
            // Removal must use the same order.
            var linkedSearch = new SearchLink { PrimarySearchId = primarySearchId, RelatedSearchId = relatedSearchId };

            // No check is made for an existing identical link, so the result depends on what the
            // save does with a repeated pair.
            _db.SearchLinks.Add(linkedSearch);
            var repRes = await UpdateDbAsync();

            return _mapper.Map<JsonBase>(repRes);
        }

        public async Task<JsonBase> RemoveLinkedSearchAsync(int primarySearchId, int relatedSearchId)
        {
            // Matches only the exact primary and related pair, so a link stored in the opposite
            // direction is not found.
            var searchLink = await _db.SearchLinks
                .FirstOrDefaultAsync(x => x.PrimarySearchId == primarySearchId && x.RelatedSearchId == relatedSearchId);

            if (searchLink != null)
            {
                _db.SearchLinks.Remove(searchLink);
                var result = await UpdateDbAsync();
                return _mapper.Map<JsonBase>(result);
            }

            JsonBase jsonResult = new JsonBase();
            jsonResult.AddError("Could not find that ID in the database.");

            return jsonResult;
        }

        /// <summary>
        /// Returns a JsonResult with new Search Approval ID on success.
        /// </summary>
        public async Task<JsonBase> PostAddSearchApprovalAsync(int searchId, string submissionType)
        {
            var result = new JsonBase();
            // Only an id of 0 is rejected here; a non-zero id that matches no search is left to
            // the save.
            if (searchId == 0)
            {
                result.AddError("Search ID was not provided.");
                return result;
            }

            // Single throws unless exactly one lookup entry has this name, and BitFlag.Value
            // throws if that entry has no flag, so the submission type must be a configured value
            // with its hard-stop flag set.
            var searchApprovalLookup = (await GetLookupValuesAsync(LookupType.SearchApprovalSubmissionType)).Single(x => x.Name == submissionType);;

            // IsAdded true marks an approval added by hand, unlike the defaults created with a new
            // search, which use false.
            var searchApproval = new SearchApproval
            {
                SearchId = searchId,
                SubmissionType = submissionType,
                IsAdded = true,
                IsHardstop = searchApprovalLookup.BitFlag.Value,
                ModifiedBy = _userService.User.Identity.Name,
                ModifiedOn = DateTime.Now
            };

            _db.SearchApprovals.Add(searchApproval);
            var repRes = await UpdateDbAsync();

            return _mapper.Map<JsonBase>(repRes);
        }

        public async Task<JsonBase> PostSearchApprovalAsync(int approvalId, string submissionType, DateTime? submissionDate, DateTime? responseDate, string searchStatus)
        {
            var result = new JsonBase();

            // The date checks are skipped for inclusive search discussions, which may carry future
            // dates. This test uses the submitted type, while the status rules below use the
            // stored approval's type.
            if (submissionType != "Inclusive Search Discussion")
            {
                if (submissionDate.HasValue && submissionDate > DateTime.Now)
                {
                    result.AddError("SubmissionDate", "Department Submission Date cannot be in the future.");
                }
                if (responseDate.HasValue && responseDate > DateTime.Now)
                {
                    result.AddError("ResponseDate", "Completed/Approved Date cannot be in the future.");
                }
                if (submissionDate.HasValue && responseDate.HasValue && submissionDate > responseDate)
                {
                    result.AddError("SubmissionDate", "Department Submission Date cannot be later than Completed/Approved Date.");
                }

                // All three date errors are gathered before returning, so a bad submission date
                // and a bad response date are reported together.
                if (result.Errors.Any())
                {
                    return result;
                }
            }


            if (approvalId == 0)
            {
                result.AddError("ApprovalId", "Approval ID was not provided.");
                return result;
            }

            string userName = _userService.User.Identity.Name;

            var approval = await _db.SearchApprovals
                .Include(x => x.Search.Milestones)
                .FirstOrDefaultAsync(x => x.Id == approvalId);

            if (approval == null)
            {
                result.AddError("Could not load Search Approval from the database.");
                return result;
            }

            //update search status if requested
            var updateStatusApprovals = new string[] { "Search Request", "Interview Approval Form", "Faculty Search Report" };
            // Only these three approval types may change the search status, and an empty
            // searchStatus leaves the status as it is.
            if (updateStatusApprovals.Contains(approval.SubmissionType) && !String.IsNullOrEmpty(searchStatus))
            {
                approval.Search.Status = searchStatus;
            }

            // This runs only when a response date is being recorded for the first time. The check
            // must come before ResponseDate is overwritten below, or the old value would always
            // look set.
            if (approval.SubmissionType == "Faculty Search Questionnaire - DO" && responseDate.HasValue && approval.ResponseDate == null)
            {
                //We just approved the search, so if our milestones have offer status = Pending FSQ then we should change it
                foreach (var milestone in approval.Search.Milestones.Where(x => x.OfferStatus == "Pending FSQ"))
                {
                    // Each offer that was waiting on the questionnaire moves to drafting, and the
                    // status-change hook runs once per milestone before the single save below.
                    milestone.OfferStatus = "Drafting Offer";
                    milestone.ModifiedBy = userName;
                    milestone.ModifiedOn = DateTime.Now;
                    await TriggerSearchStatusChangeOnOfferStatusUpdate(milestone, "Drafting Offer", userName);
                }
            }

            approval.SubmissionDate = submissionDate;
            approval.ResponseDate = responseDate;
            approval.ModifiedOn = DateTime.Now;
            approval.ModifiedBy = userName;

            // The approval, any status change and any milestone updates are saved together in one
            // UpdateDbAsync call.
            var result2 = await UpdateDbAsync();

            return _mapper.Map<JsonBase>(result2);
        }

        public async Task<JsonBase> DeleteSearchApprovalAsync(int searchApprovalId)
        {
            // Missing approvals produce an error result instead of an exception.
            var searchApproval = await _db.SearchApprovals
                .FirstOrDefaultAsync(m => m.Id == searchApprovalId);

            if (searchApproval != null)
            {
                _db.SearchApprovals.Remove(searchApproval);
                var result = await UpdateDbAsync();
                return _mapper.Map<JsonBase>(result);
            }

            JsonBase jsonResult = new JsonBase();
            jsonResult.AddError("Could not find that ID in the database.");

            return jsonResult;
        }

        /// <summary>
        /// Returns the FIRST Inclusive Search Discussion for a Person that is on or after the start of the Fall Semester
        /// of the associated search. Subsequent ISD's are ignored.
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="searchFallOfYear"></param>
        /// <returns></returns>
        public async Task<JsonBase> GetInclusiveSearchDiscussionDateAsync(int personId, int searchFallOfYear)
        {
            var result = new JsonBase();
            // Sorting by date before the in-memory search makes FirstOrDefault return the earliest
            // discussion in the fall year. Example: discussions in March and October of one fall
            // year return the earliest one IsInFallOfYear accepts for that year.
            var inclusiveSearchDiscussions = await _db.InclusiveSearchDiscussions.OrderBy(x => x.Date)
                .Where(x => x.PersonId == personId)
                .ToListAsync();

            var isd = inclusiveSearchDiscussions.FirstOrDefault(x => x.Date.IsInFallOfYear(searchFallOfYear));

            // Success is true even when no discussion matches; in that case Data is null rather
            // than an error.
            result.Success = true;
            // The JSON is built by string concatenation, and the date text comes from
            // DateTime.ToString, so its format follows the server's current culture.
            result.Data = isd != null ? "{\"Date\":\"" + isd.Date.Date.ToString() + "\"}" : null;
            return result;
        }

        /// <summary>
        /// Returns a JsonResult with new Search Committee Member ID on success.
        /// </summary>
        public async Task<JsonBase> PostSearchCommitteeMemberAsync(int searchCommitteeMemberId, int searchId, int personId, string role, DateTime? inclusiveSearchDiscussionDate)
        {
            var result = new JsonBase();

            // All three required-field checks run before returning, so every missing field is
            // reported at once.
            if (searchId == 0)
            {
                result.AddError("SearchId", "Search ID was not provided.");
            }
            if (personId == 0)
            {
                result.AddError("PersonId", "Please select a valid Person from the list.");
            }
            if (string.IsNullOrEmpty(role))
            {
                result.AddError("Role", "Please select a Role.");
            }
            if (result.Errors.Any())
            {
                return result;
            }

            SearchCommitteeMember member;
            // An id of 0 means add. The same person in the same role on the same search is
            // rejected, but the same person in a different role is allowed.
            if (searchCommitteeMemberId == 0)
            {
                member = await _db.SearchCommitteeMembers
                    .Include(x => x.Person)
                    .FirstOrDefaultAsync(m => m.PersonId == personId && m.SearchId == searchId && m.Role == role);

                if (member != null)
                {
                    result.AddError("Search Committee Member already exists.");
                    return result;
                }

                member = new SearchCommitteeMember
                {
                    SearchId = searchId,
                    PersonId = personId,
                    Role = role,
                    ModifiedBy = _userService.User.Identity.Name,
                    ModifiedOn = DateTime.Now
                };
                _db.SearchCommitteeMembers.Add(member);
            }
            else
            {
                // A non-zero id means edit, and every field, including the search and person, is
                // overwritten from the arguments.
                member = await _db.SearchCommitteeMembers
                    .Include(x => x.Person)
                    .FirstOrDefaultAsync(m => m.Id == searchCommitteeMemberId);

                if (member == null)
                {
                    result.AddError("Could not find that ID in the database.");
                    return result;
                }

                member.PersonId = personId;
                member.SearchId = searchId;
                member.Role = role;
                member.ModifiedBy = _userService.User.Identity.Name;
                member.ModifiedOn = DateTime.Now;
            }

            //Insert any dates associated with this person
            if (inclusiveSearchDiscussionDate.HasValue)
            {
                // A discussion date is added only when this person has no record with exactly that
                // date, so reposting the same date does not create a duplicate.
                var isd = await _db.InclusiveSearchDiscussions
                    .FirstOrDefaultAsync(x => x.PersonId == personId && x.Date == inclusiveSearchDiscussionDate);
                if (isd == null)
                {
                    _db.InclusiveSearchDiscussions.Add(new InclusiveSearchDiscussion
                    {
                        PersonId = personId,
                        Date = inclusiveSearchDiscussionDate.Value
                    });
                }
            }

            //save to the database
            var repRes = await UpdateDbAsync();
            // NewId is read after the save so a newly added member reports its generated key.
            repRes.NewId = member.Id;

            return _mapper.Map<JsonBase>(repRes);
        }

        public async Task<JsonBase> DeleteSearchCommitteeMemberAsync(int searchCommitteeMemberId)
        {
            // Missing members produce an error result instead of an exception.
            var member = await _db.SearchCommitteeMembers
                .FirstOrDefaultAsync(m => m.Id == searchCommitteeMemberId);

            if (member != null)
            {
                _db.SearchCommitteeMembers.Remove(member);
                var result = await UpdateDbAsync();
                return _mapper.Map<JsonBase>(result);
            }

            JsonBase jsonResult = new JsonBase();
            jsonResult.AddError("Could not find that ID in the database.");

            return jsonResult;
        }

        /// <summary>
        /// Calculates a new search it (Fensania ID) by taking the greatest ID and adding 1 to it.
        /// We just want any number that is greater then all the existing ones (Currently Budget Predictor Import is
        /// done with 6000's, while internal searches overlaps
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetNewFasSearchIdAsync()
        {
            // Only IDs below 7000 are considered, so imported IDs in a higher range do not push
            // new IDs upward. With no search below 7000 yet, the first ID is 1.
            var maxSearchId = await _db.Searches.Where(x => x.FASSearchId < 7000).MaxAsync(x => x.FASSearchId);

            // MaxAsync over a nullable column gives null when no row qualifies, hence the ?? 0.
            // Example: existing ids 12, 6500 and 7001 give a maximum of 6500 and a new id of 6501.
            return (maxSearchId ?? 0) + 1;
        }

        /// <summary>
        /// Fills out Lookups for the Search Detail edit/create form - pass a Null search if creating/editing a new search.
        /// If Edit is different, then pass the search that you are editing so we can build the correct status LOV.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        private async Task FillSearchLookupsAsync(SearchViewModel vm, Search search = null)
        {
            // The academic year list is only filled for forms with no id or id 0, meaning new
            // searches.
            if ((vm.Form?.Id ?? 0) == 0)
            {
                vm.AcademicYears = this.GetNewAcademicSearchYears();
            }

            // UnionCurrentValue keeps the form's current level selectable even when it is no
            // longer in the lookup.
            vm.Levels = (await GetSearchLevelsAsync()).UnionCurrentValue(vm.Form?.Level);
            vm.Departments = await GetDepartmentsLOVAsync();
            // A supplied search builds statuses directly; otherwise the search is reloaded by
            // vm.SearchId, which for a new form is 0.
            vm.SearchStatuses = search != null
                ? GetAvailableSearchStatuses(search)
                : await GetAvailableSearchStatusesAsync(vm.SearchId);
            // UnionCurrentValue keeps the current status selectable even if it is no longer in the
            // available list.
            vm.SearchStatuses = vm.SearchStatuses.UnionCurrentValue(vm.Form?.SearchStatus);
            vm.WestCampusInstitutes = (await GetLookupSelectListItemsAsync(LookupType.WestCampusInstitute)).UnionCurrentValue(vm.Form?.WestCampusInstitute);
            // Committee roles are filled here so pages that use this method can offer the role
            // list.
            vm.SearchCommitteeRoles = await GetLookupSelectListItemsAsync(LookupType.SearchCommitteeMemberRole);
        }

        private IEnumerable<SelectListItem> GetNewAcademicSearchYears()
        {
            var maxYear = DateTime.Now.GetFallOfYear();
            // Seven years are listed in descending order. Example: with a current fall year Y, the
            // values run from Y+4 down to Y-2, each shown as its academic year text.
            return Enumerable.Range(maxYear - 2, 7).OrderByDescending(x => x).Select(x => new SelectListItem(x.GetAcademicYear(), x.ToString()));
        }

        private async Task<IEnumerable<SelectListItem>> GetSearchStatusesAsync()
        {
            return await GetLookupSelectListItemsAsync(LookupType.SearchStatus);
        }

        public async Task<IEnumerable<SelectListItem>> GetAvailableSearchStatusesAsync(int searchId)
        {
            // Milestones and approvals are included so the synchronous overload gets the related
            // data it may read. An id with no match passes null to it.
            var search = await _db.Searches
                .Include(s => s.Milestones)
                .Include(s => s.SearchApprovals)
                .FirstOrDefaultAsync(s => s.Id == searchId);

            return this.GetAvailableSearchStatuses(search);
        }

        private async Task<IEnumerable<SelectListItem>> GetAvailableAcademicYearsForSearchesAsync()
        {
            // This pulls all FallOfYear values from the searches, then selects Distinct, and turns it into
            // a SelectListItem so that it can appear on the drop-down menu
            var years = await _db.Searches
                .Where(x => x.FallOfYear != null)
                .Select(x => x.FallOfYear)
                .Distinct()
                .OrderByDescending(x => x)
                .ToArrayAsync();

            // The text is the academic year form of each fall year, and the value is the plain
            // year number that the index filter compares against FallOfYear.
            return years.Select(x => new SelectListItem(x.GetAcademicYear(), x.ToString()));
        }


        private async Task<IEnumerable<SelectListItem>> GetSearchLevelsAsync()
        {
            var levelLookupValues = await GetLookupValuesAsync(LookupType.SearchLevel);
            // The level name serves as both text and value, because searches store the level by
            // name. Unlike the index list, these keep the lookup's own order.
            return levelLookupValues.Select(x => new SelectListItem(x.Name, x.Name));
        }

        /// <summary>
        /// Returns the standard initial items we need when creating a new search - PendingApproval, SearchRequest and IFSR
        /// </summary>
        /// <returns></returns>
        private async Task<IEnumerable<SearchApproval>> GetNewSearchApprovalsAsync()
        {
            // MAGIC STRINGS: Hard coded list of search approvals done on new searches
            var searchApprovalLookupValues = await GetLookupValuesAsync(LookupType.SearchApprovalSubmissionType);
            // Only the listed names that exist in the lookup become approvals, so a name missing
            // from the lookup is left out silently. BitFlag.Value throws if a matching entry has
            // no flag.
            return searchApprovalLookupValues.Where(x => (new string[] {
                    "Search Request",
                    "Initial Search Materials",
                    "Inclusive Search Discussion",
                    "Faculty Search Report"
                }.Contains(x.Name)))
                .Select(x => new SearchApproval
                {
                    SubmissionType = x.Name,
                    IsAdded = false,
                    IsHardstop = x.BitFlag.Value,
                    ModifiedBy = _userService.User.Identity.Name,
                    ModifiedOn = DateTime.Now
                });
        }
    }

}
