/*
 * Serves the pages and AJAX partials for a search: editing and saving its details, showing it,
 * managing its attachments and notes, listing archive pages, duplicating or cloning it, issuing a
 * delete token, sending distribution email, and drawing its tenet grid. Most read actions follow
 * the same order: load the search through SearchQueryService, check the caller's PID and role with
 * PermissionService, return Forbid on refusal, then build a view model and return a partial view.
 * Writes go through SearchService, SearchCloneService or EmailDistributionService and answer with
 * an ObjectResult carrying an id or a result. Where a search has no ADP_ID, AdpAccountService
 * fills it from the position number before saving or display.
 */
using System.Data;
using DocumentFormat.OpenXml.Office2013.Excel;
using HtmlToOpenXml;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using Porter.App.Extensions;
using Porter.App.Models;
using Porter.App.Services.Adp;
using Porter.App.Services.Distribution;
using Porter.App.Services.Tenets;
using Porter.App.ViewModels.Searches;
using Porter.App.ViewModels.Tenets;
using Porter.Data.Models;
using Porter.Data.Services;
using Porter.Data.Services.Paging;
using Porter.Data.Services.Search;
using Porter.Data.Services.Security;
using Porter.Data.Services.Tenets;

namespace Porter.App.Controllers
{
    /// <summary>
    /// This controller handles the retrieval and displaying of a `Search`.
    /// A `Search` in Interfolio Faculty360 speak is a \"Faculty Opening.\"
    /// Toggling the status of a search is in the `SearchStatusController.cs`
    /// </summary>
    [Authorize]
    public class SearchesController : BaseController
    {
        private readonly ApplicantTrackingQueryService _applicantTrackingQueryService;
        private readonly SearchService _searchService;
        private readonly SearchQueryService _searchQueryService;
        private readonly SearchAttachmentNoteService _searchAttachmentNoteService;
        
        /// <summary>
        /// Built in the constructor with a fixed purpose chain; FetchDeleteToken uses it to wrap a
        /// fresh GUID.
        /// </summary>
        private readonly IDataProtector _protector;

        private readonly EmailDistributionService _emailDistributionService;
        private readonly IConfiguration _config;
        private readonly TenetService _tenetService;
        private readonly TenetQueryService _tenetQueryService;
        private readonly TenetScoreCardService _tenetScoreCardService;
        private readonly TenetAuditing _tenetAuditing;
        private readonly ReportService _reportService;
        private readonly JobsService _jobsService;
        private readonly TenetChangeLogService _tenetChangeLogService;
        private readonly TenetViewConfigurationService _tenetViewConfigurationService;
        private readonly TenetPrintService _tenetPrintService;
        private readonly HtmlRenderService _htmlRenderService;
        private readonly HandlebarsService _handlebarsService;
        private readonly SearchCloneService _searchCloneService;
        private readonly InterviewService _interviewService;
        private readonly IpAddressService _ipAddressService;
        private readonly PermissionService _permissionService;
        private readonly AdpAccountService _adpAccountService;
        private readonly EmailService _emailService;

        public SearchesController(UserManager<IdentityUser> userManager, 
            ApplicantTrackingQueryService applicantTrackingQueryService, 
            EmailService emailService, 
            SearchService searchService,
            SearchQueryService searchQueryService, 
            SearchAttachmentNoteService searchAttachmentNoteService, 
            IDataProtectionProvider dataProtectionProvider, 
            EmailDistributionService emailDistributionService,
            IConfiguration config,
            TenetService tenetService,
            TenetQueryService tenetQueryService,
            TenetScoreCardService tenetScoreCardService,
            TenetAuditing tenetAuditing,
            ReportService reportService,
            JobsService jobsService,
            TenetChangeLogService tenetChangeLogService,
            TenetViewConfigurationService tenetViewConfigurationService,
            TenetPrintService tenetPrintService,
            HtmlRenderService htmlRenderService,
            HandlebarsService handlebarsService,
            SearchCloneService searchCloneService,
            InterviewService interviewService,
            IpAddressService ipAddressService,
            PermissionService permissionService,
            AdpAccountService adpAccountService,
            HttpContextService httpContextService,
            IConfiguration configuration) : base(userManager, emailService, httpContextService, configuration)
        {
            // Each injected service is stored in its own field; the user manager, email service,
            // HTTP context service and configuration also go to the base controller.
            _applicantTrackingQueryService = applicantTrackingQueryService;
            _emailService = emailService;
            _searchService = searchService;
            _searchQueryService = searchQueryService;
            _searchAttachmentNoteService = searchAttachmentNoteService;
            // The three strings form one ordered purpose chain, so only a protector created with
            // the same chain in the same order can unprotect what this one protects.
            _protector = dataProtectionProvider.CreateProtector(["ConfirmationEmailToken", "ConfirmationUpdateToken", "ConfirmationDeleteToken"]);
            _emailDistributionService = emailDistributionService;
            _config = config;
            _tenetService = tenetService;
            _tenetQueryService = tenetQueryService;
            _tenetScoreCardService = tenetScoreCardService;
            _tenetAuditing = tenetAuditing;
            _reportService = reportService;
            _jobsService = jobsService;
            _tenetChangeLogService = tenetChangeLogService;
            _tenetViewConfigurationService = tenetViewConfigurationService;
            _tenetPrintService = tenetPrintService;
            _htmlRenderService = htmlRenderService;
            _handlebarsService = handlebarsService;
            _searchCloneService = searchCloneService;
            _interviewService = interviewService;
            _ipAddressService = ipAddressService;
            _permissionService = permissionService;
            _adpAccountService = adpAccountService;
        }

        /// <summary>
        /// Gets the search detail view model along with all the other models needed to display this page.
        /// </summary>
        /// <returns></returns>
        private async Task<SearchDetailViewModel> GetSearchDetailViewModelAsync()
        {
            // Fills every reference list the edit form draws its drop-downs from; only the Form
            // and Positions are set later by the caller.
            var searchDetailViewModel = new SearchDetailViewModel();
            searchDetailViewModel.ManagedPositionTypes = await _searchQueryService.GetManagedPositionTypesReferenceTableAsync();
            searchDetailViewModel.AcademicUnits = await _searchQueryService.GetAcademicUnitsReferenceTableAsync();
            searchDetailViewModel.Departments = await _searchQueryService.GetDepartmentsReferenceTableAsync();
            searchDetailViewModel.AYS = await _searchQueryService.GetAYsReferenceTableAsync();
            searchDetailViewModel.EmploymentTypes = await _searchQueryService.GetEmploymentTypesReferenceTableAsync();
            searchDetailViewModel.HiringUnits = await _searchQueryService.GetHireUnitsReferenceTableAsync();
            // The only synchronous lookup here; GetEditForm later searches this list by Text to
            // pick a default hiring role.
            searchDetailViewModel.TenetHiringRoles = _tenetQueryService.GetTenetHiringRoles();
            searchDetailViewModel.HighEducationCodes = await _searchQueryService.GetHighEducationCodesReferenceTableAsync();
            searchDetailViewModel.LdappUnits = await _searchQueryService.GetLdappUnitsReferenceTableAsync();
            searchDetailViewModel.HireCategoryCodes = await _searchQueryService.GetHireCategoryCodesReferenceTableAsync();
            searchDetailViewModel.HiringCodes = await _searchQueryService.GetHiringTypeReferenceTableAsync();
            
            // Added 2023-05-19
            searchDetailViewModel.PositionClassifications = await _searchQueryService.GetPositionClassificationsReferenceTableAsync();
            searchDetailViewModel.PositionFundingSources = await _searchQueryService.GetPositionFundingSourcesReferenceTableAsync();

            // Permissions are resolved for the current User on every call, so the edit view
            // reflects the caller's rights at request time.
            searchDetailViewModel.Authz = await _permissionService.GetUserPermissions(User, HttpContextService);

            return searchDetailViewModel;
        }

        /// <summary>
        /// Gets the search form for editing a search.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<IActionResult> GetEditForm(int? id)
        {
            // The permission check runs before anything else, so a refused caller never learns
            // whether the id exists.
            var role = await GetCurrentUserRoleAsync();
            var pid = HttpContextService.GetPID();
            // A null id is looked up as id 0, so a new form is still checked against whatever that
            // lookup returns.
            if (!_permissionService.IsAllowedToViewSearch(await _searchQueryService.GetByIdAsync(id ?? 0), pid, role))
            {
                return Forbid();
            }

            var searchDetailViewModel = await GetSearchDetailViewModelAsync();
            // A null id means a blank form for a new search; otherwise the stored search is copied
            // into a SearchData.
            if (id == null)
            {
                searchDetailViewModel.Form = new SearchData();
            }
            else
            {
                // The search is fetched again here, and a null result gives 404 only after the
                // permission check has passed.
                Search searchDetailModel = await _searchQueryService.GetByIdAsync((int)id);
                if (searchDetailModel == null)
                {
                    return NotFound();
                }

                searchDetailViewModel.Form = new SearchData(searchDetailModel);

                // For stored searches without a hiring role, either the view is told the role is
                // missing or a default is chosen from the position number.
                if (searchDetailModel.TenetHiringRole == null)
                {
                    // These searches predate Porter, but we have data that is wrong.
                    if (searchDetailModel.PositionNumber == null)
                    {
                        // This edit will make it required.
                        ViewData["TenetHiringRoleMissing"] = true;
                    }
                    else
                    {
                        // The number is compared as text, so a PositionNumber of 701 becomes "701"
                        // and matches the first test.
                        var positionNumberAsString = searchDetailModel.PositionNumber.ToString();
                        // 701 selects the "Tenure-line" entry; Find yields null when no entry
                        // carries that exact text, leaving the role unset.
                        if (positionNumberAsString.Equals("701"))
                        {
                            searchDetailViewModel.Form.TenetHiringRole =
                                searchDetailViewModel.TenetHiringRoles.Find(t => t.Text == "Tenure-line");
                        }

                        // 721 selects the "Administrative" entry; any other number leaves
                        // TenetHiringRole null with no missing-role flag set.
                        if (positionNumberAsString.Equals("721"))
                        {
                            searchDetailViewModel.Form.TenetHiringRole =
                                searchDetailViewModel.TenetHiringRoles.Find(t => t.Text == "Administrative");
                        }
                    }
                }
            }

            // If this is a search created in Interfolio, the AcademicUnit may not be defined.
            
            if (searchDetailViewModel.Form.AcademicUnitId == null && searchDetailViewModel.Form.PositionNumber > 0)
            {
                // Runs only when AcademicUnitId is null and PositionNumber is above zero; a null
                // PositionNumber compares as false and goes to the else branch.
                var positionData = _adpAccountService.GetPosition((int)searchDetailViewModel.Form.PositionNumber);
                searchDetailViewModel.Form.AcademicUnitId = positionData.DepartmentId;
            }
            
            else
            {
                // Whenever the unit lookup is not done, the form gets one placeholder position
                // such as "Search #42" with value "0".
                searchDetailViewModel.Positions.Add(new SelectListItem()
                {
                    Text = $"Search #{searchDetailViewModel.Form.Id}",
                    Value = "0"
                });
            }
            

            // AJAX calls, marked by the X-Requested-With header, get the inner "_SearchDetailEdit"
            // partial; full requests get the "Edit" view.
            var viewPath = Request.Headers["X-Requested-With"] == "XMLHttpRequest" ? "_SearchDetailEdit" : "Edit";

            // "Searches/Edit / _SearchDetailEdit"
            return PartialView(viewPath, searchDetailViewModel);
        }

        /// <summary>
        /// Gets the ViewComponent for the search detail portion of the Edit view.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<IActionResult> EditGetForm(int? id)
        {
            // Same result as GetEditForm for the same id, under a second action name.
            return await GetEditForm(id);
        }

        /// <summary>
        /// Gets the Save Form to potentially create a new Search model.
        /// </summary>
        /// <param name="dataLastUpdated"></param>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.SearchSave)]
        public async Task<IActionResult> GetSaveForm(string? dataLastUpdated, SearchData? form)
        {
            // Handle the form not getting bound for whatever reason
            // The UI prvents the creation of empty forms but the URL is still open.
            // This is a bad request in the business logic sense.
            if (form == null)
            {
                // An unbound form gives 400 before any lookup or save.
                return BadRequest();
            }

            // BasicUser callers skip the concurrency check; every other role gets 409 when
            // HasBeenModified reports that the search changed since dataLastUpdated.
            if (!User.IsInRole(PorterRoutePolicies.Roles.BasicUser) && _tenetService.HasBeenModified(form.Id, dataLastUpdated))
            {
                return Conflict();
            }

            // A missing ADP_ID is taken from the position's Pplan_id, so the saved model always
            // carries it when a position number is present.
            if (form.ADP_ID == null && form.PositionNumber != null)
            {
                var positionData = _adpAccountService.GetPosition((int) form.PositionNumber);
                form.ADP_ID = positionData.Pplan_id;
            }

            // The form is turned into a Search model through the query service before saving.
            Search managedPositionToSave = await form.ToModelAsync(_searchQueryService);

            // The endpoint display name and caller PID go with the save, along with
            // dataLastUpdated.
            await _searchService.SaveSearchAsync(
                managedPositionToSave,
                dataLastUpdated,
                Request.HttpContext.GetEndpoint()?.DisplayName,
                HttpContextService.GetPID());

            // The id is read only after the save call and returned as the response body with
            // status 200.
            return new ObjectResult(managedPositionToSave.Id) { StatusCode = StatusCodes.Status200OK };
        }

        /// <summary>
        /// Carries the same antiforgery and SearchSave attributes as GetSaveForm and returns
        /// whatever GetSaveForm returns.
        /// </summary>
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.SearchSave)]
        public async Task<IActionResult> PutSaveForm(string? dataLastUpdated, SearchData? form)
        {
            // Passes both arguments on unchanged, so the null-form, conflict and ADP_ID rules all
            // apply here too.
            return await GetSaveForm(dataLastUpdated, form);
        }

        /// <summary>
        /// Gets the details of a Search to populate the Detail view. This is also used with `$.Get()`
        /// to populate the `<div id="search-detail">`.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="showUnscoredTenets"></param>
        /// <param name="tab"></param>
        /// <returns></returns>
        [Authorize]
        public async Task<IActionResult> GetDetail(int? id, bool? showUnscoredTenets, string tab)
        {
            // A null id is looked up as 0; the result goes straight to the permission check.
            var search = await _searchQueryService.GetByIdAsync(id ?? 0);

            var pid = HttpContextService.GetPID();
            var role = await GetCurrentUserRoleAsync();
            if (!_permissionService.IsAllowedToViewSearch(search, pid, role))
            {
                return Forbid();
            }

            // ADP_ID is overwritten on every display with the Pplan_id of the search's position.
            search.ADP_ID = (int)_adpAccountService.GetPosition(search.PositionNumber).Pplan_id;

            // The detail view model is built from the search after its ADP_ID has been set.
            var searchDetailViewModel = new SearchDetailViewModel(search);

            // The header, tab, posting id, role and unscored-tenet flag are passed to the partial
            // through ViewData and ViewBag rather than the model.
            ViewData[nameof(SearchDetailViewModel.SearchHeader)] = searchDetailViewModel.SearchHeader;

            ViewData[nameof(SearchDetailViewModel.Tab)] = tab;

            ViewBag.PostingId = searchDetailViewModel.Form.PostingId;

            // The role is looked up again for the view even though it was read above for the
            // permission check.
            ViewBag.UserRole = await GetCurrentUserRoleAsync();

            ViewBag.ShowUnscoredTenets = showUnscoredTenets;

            return PartialView("_SearchDetail", searchDetailViewModel);
        }

        /// <summary>
        /// Reloads the search detail iff the user has confirmed they want to transition to another state.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="showUnscoredTenets"></param>
        /// <returns></returns>
        public async Task<IActionResult> ReloadSearch(int id, bool? showUnscoredTenets)
        {
            // Always reopens on the "search" tab, keeping the caller's unscored-tenet setting.
            return await GetDetail(id, showUnscoredTenets, "search");
        }

        /// <summary>
        /// Shows the all the attachments on a search.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<IActionResult> GetSearchAttachments(int id)
        {
            // Fetch the Search
            var search = await _searchQueryService.GetByIdAsync(id);

            // Check Authz
            var pid = HttpContextService.GetPID();
            // Viewing attachments needs only view permission; saving and deleting them need the
            // confidential check.
            var role = await GetCurrentUserRoleAsync();
            if (!_permissionService.IsAllowedToViewSearch(search, pid, role))
            {
                return Forbid();
            }

            // Get sub-view model
            var model = new SearchAttachmentViewModel(await GetCurrentUserRoleAsync());
            // The attachment model is filled from the search through the query service after the
            // role has been set in its constructor.
            await model.SetAttachmentModel(search, _searchQueryService);

            // Pass the searchid via viewbag
            ViewBag.SearchId = id;

            // The search id goes through ViewBag so the partial can post back against it.
            return PartialView("_SearchAttachments", model);
        }

        /// <summary>
        /// Downloads a given attachment, given its ID.
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        public async Task<IActionResult> DownloadSearchAttachment(int attachmentId)
        {
            // The attachment is loaded with its Search so that the permission check can use the
            // owning search.
            var attachment = await _searchQueryService.GetSearchAttachmentByIdAsSelectionAsync(attachmentId);

            // Check the Search's ViewPolicy
            var pid = HttpContextService.GetPID();
            var role = await GetCurrentUserRoleAsync();
            // Downloads are gated by view permission on the owning search, not by the confidential
            // check.
            if (!_permissionService.IsAllowedToViewSearch(attachment.Search, pid, role))
            {
                return Forbid();
            }
            
            // The stored bytes are returned with the content type and file name saved at upload.
            return File(attachment.FileData, attachment.ContentType, attachment.FileName);
        }

        /// <summary>
        /// Deletes a given attachment, given its ID.
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.UpdatableViewAttachment)]
        public async Task<IActionResult> DeleteSearchAttachment(int attachmentId)
        {
            // Needs both the UpdatableViewAttachment policy and confidential-search permission on
            // the owning search.
            var attachment = await _searchQueryService.GetSearchAttachmentByIdAsSelectionAsync(attachmentId);
            if (!_permissionService.IsAllowedToViewConfidentialSearch(attachment.Search, HttpContextService.GetPID(), await GetCurrentUserRoleAsync()))
            {
                return Forbid();
            }

            // The delete runs only after both checks pass, and the plain text message is returned
            // with status 200.
            await _searchService.DeleteSearchAttachment(attachmentId);
            return new ObjectResult("Successfully deleted.") { StatusCode = StatusCodes.Status200OK };
        }

        /// <summary>
        /// Shows the admin search attachment page.
        /// </summary>
        /// <returns></returns>
        [Authorize(Policy = PorterRoutePolicies.SearchAttachmentAdmin)]
        public async Task<IActionResult> AdminSearchAttachments()
        {
            // Used under the SearchAttachmentAdmin policy to list every search that has an
            // attachment.
            return PartialView("_AdminSearchAttachments", await LoadAdminSearchAttatchments());
        }
        
        private async Task<List<Search>> LoadAdminSearchAttatchments()
        {
            // ToListAsync loads every search first, so the attachment null test runs in memory
            // over the full set.
            return (await _searchQueryService.GetAll().ToListAsync())
                .Where(s => s.SearchAttachment != null).ToList();
        }
        /// <summary>
        /// Shows the admin search attachment page.
        /// </summary>
        /// <returns></returns>
        [Authorize(Policy = PorterRoutePolicies.SearchAttachmentAdmin)]
        public async Task<IActionResult> AdminSearchAttachmentNotes()
        {
            // Same shape as the attachment admin page, filtering on notes instead.
            return PartialView("_AdminSearchAttachmentNotes", await LoadAdminSearchAttatchmentNotes());
        }
        private async Task<List<Search>> LoadAdminSearchAttatchmentNotes()
        {
            // Keeps searches whose SearchAttachmentNotes is not null, tested in memory after
            // loading every search.
            return (await _searchQueryService.GetAll().ToListAsync())
                .Where(s => s.SearchAttachmentNotes != null).ToList();
        }

        /// <summary>
        /// The page number is optional in the route; both data sources receive it as given, null
        /// included.
        /// </summary>
        [Route("Searches/GetFacultyGridSearchArchive/{pageNumber?}")]
        public async Task<IActionResult> GetFacultyGridSearchArchive(int? pageNumber)
        {
            // Starts from the archive rows found by position number, with managed-position rows
            // appended after them.
            List<SearchDetailWithPosition> cit;
            try
            {
                // search for positions in CIT´s DB
                var employees = await GetEmployeeList();
                // Position numbers of the employees from GetEmployeeList choose which archive rows
                // are fetched.
                var positions = employees.Select(e => e.PositionNumber);
                cit = await _searchQueryService.GetSearchArchiveFromPositions(positions, pageNumber);
                var managedPositions = await _searchService.GetSearchDetailsFromPageNumber(pageNumber);
                // Managed-position rows for the same page are appended only when there are any,
                // after the archive rows.
                if (managedPositions.Any())
                    cit.AddRange(managedPositions);
            }
            catch(Exception ex)
            {
                // Any failure in the lookups writes its message to the console and answers 500
                // with an empty body.
                Console.WriteLine($"Exception: {ex.Message}");
                return new ObjectResult(null) { StatusCode = StatusCodes.Status500InternalServerError };
            }
            // build view model
            var model = new SearchArchiveViewModel();
            // The combined rows are shaped for the faculty grid by the query service.
            model.SearchArchiveEntryList = _searchQueryService.BootstrapFacultyGrid(cit);
            model.UserRole = await GetCurrentUserRoleAsync();
            // The "searchResultView" flag tells the shared partial it is showing search results.
            ViewData["searchResultView"] = true;
            return PartialView("_EmployeePositions", model);
        }

        /// <summary>
        /// Fetches the search archive view and populates it with search info.
        /// </summary>
        /// <param name="pageNumber">The page number comes as `undefined` (so in JS page number is actually "undefined",
        /// so when page number is initially fetched, it must be null in order to show all of the search archive.</param>
        /// <returns></returns>
        [Route("Searches/GetSearchArchive/{pageNumber?}")]
        public async Task<IActionResult> GetSearchArchive(int? pageNumber)
        {
            // build view model
            var model = new SearchArchiveViewModel();
            // A null page number fetches the list without a page.
            model.SearchArchiveEntryList = await _searchQueryService.GetSearchArchiveList(pageNumber);
            model.UserRole = await GetCurrentUserRoleAsync();
            ViewBag.SearchResultView = true;

            // Every entry is reloaded by id and checked; the first one the caller may not view
            // turns the whole response into Forbid, and an empty list goes straight to the view.
            foreach (var sae in model.SearchArchiveEntryList)
            {
                var search = await _searchQueryService.GetByIdAsync(sae.Id);
                if (!_permissionService.IsAllowedToViewSearch(search, HttpContextService.GetPID(), model.UserRole))
                {
                    return Forbid();
                }
            }


            return PartialView("_SearchArchive", model);
        }

        /// <summary>
        /// Gets the paging information for the recent searches of the given roles.
        /// </summary>
        /// <param name="roles"></param>
        /// <returns></returns>
        [Route("Searches/PaginationInfo/{roles}")]
        public async Task<IActionResult> GetSearchPaginationInfo(string roles)
        {
            // Roles arrive comma-separated, so "UnitAdmin,BasicUser" becomes two entries.
            var activeRoles = roles.Split(",");
            // Only UnitAdmin or BasicUser callers get counts; every other caller gets an empty
            // SearchPagingInfo.
            if (User.IsInRole(PorterRoutePolicies.Roles.UnitAdmin) || User.IsInRole(PorterRoutePolicies.Roles.BasicUser))
            {
                var pid = HttpContextService.GetPID();
                var source = _searchQueryService.GetRecentSearchesByRole(activeRoles, pid);

                // The count always uses ten records per page with no page number and no default
                // role.
                var searchPagingRequest = new SearchPagingRequest(defaultRole: null, pageNumber: null, recordsPerPage: 10);

                // If the user is unit admin (the maximum privilege * within a unit *), filter search archive by academic unit (stored in role)
                if (User.IsInRole(PorterRoutePolicies.Roles.UnitAdmin))
                    searchPagingRequest.RoleFilter = HttpContextService.GetRoleFilterForUser();

                // A null source gives an empty SearchPagingInfo rather than an error.
                if (source == null)
                    return Json(new SearchPagingInfo());

                // RecordTo is capped at RecordsPerPage, so if EndRecord comes out as 25 with 10
                // per page, RecordTo is 10; TotalRecords comes from the count query.
                return Json(new SearchPagingInfo()
                {
                    CurrentPage = searchPagingRequest.PageNumber,
                    RecordFrom = searchPagingRequest.StartRecord,
                    RecordTo = searchPagingRequest.EndRecord > searchPagingRequest.RecordsPerPage ? searchPagingRequest.RecordsPerPage : searchPagingRequest.EndRecord,
                    TotalRecords = await source.GetCountOfSearch(searchPagingRequest)
                });
            }
            return Json(new SearchPagingInfo());
        }

        /// <summary>
        /// Fetches the Unit Admin Search Archive view and populates it with search info.
        /// </summary>
        /// <returns></returns>
        [Route("Searches/GetUnitAdminSearchArchive")]
        [Authorize(Policy = PorterRoutePolicies.SearchUnitArchive)]
        public async Task<IActionResult> GetUnitAdminSearchArchive()
        {
            // Behind the SearchUnitArchive policy, the archive is limited to the academic unit
            // taken from the caller's role filter.
            var model = new SearchArchiveViewModel();

            // Filter search archive by academic unit (stored in role)
            model.SearchArchiveEntryList =
                await _searchQueryService.GetSearchArchiveList(AcademicUnit: HttpContextService.GetRoleFilterForUser());
            model.UserRole = await GetCurrentUserRoleAsync();

            return PartialView("_SearchArchive", model);
        }

        /// <summary>
        /// Duplicate a given search, by its ID, that is not yet in `ManagedPositions`.
        /// Searches in `ManagedPositions` are duplicated on the front-end in `search.js`.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("Searches/DuplicateSearch/{id}")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.SearchBasic)]
        public async Task<IActionResult> DuplicateSearch(int id)
        {
            // Holds the new record so its id can be used for the audit entry, the milestone copies
            // and the response.
            ManagedPosition? duplicatedSearch;
            try
            {
                // The original search is loaded, then a copy is saved through SearchService.
                var managedPosition = await _searchQueryService.GetByIdAsync(id);
                // Only DBConcurrencyException is caught below; any other failure here, including a
                // null search, leaves the action as an exception.
                duplicatedSearch = await _searchService.SaveDuplicatedSearch(managedPosition);

                // Log Duplicated search.
                _tenetAuditing.LogSearchAuditing(id, await _searchQueryService.GetByIdAsync(id),
                    duplicatedSearch.Id, this.ToString() + ".DuplicateSearch", HttpContextService.GetPID());

                // Offering milestones with no candidate are copied one by one onto the new search.
                var offeringMilestonesWithNoCandidate =
                    _searchQueryService.GetOfferingMilestonesWithNoCandidateByQueryService(id);
                foreach (var offeringMilestone in offeringMilestonesWithNoCandidate)
                {
                    // Each copy points at the new search and keeps the original milestone, date,
                    // creator, updater and timestamps.
                    var newOfferingMilestone = new ManagedPosition_OfferingMilestone
                    {
                        Milestone = offeringMilestone.Milestone, MilestoneDate = offeringMilestone.MilestoneDate,
                        ManagedPositionId = duplicatedSearch.Id, PID_Created = offeringMilestone.PID_Created,
                        DateCreated = offeringMilestone.DateCreated, PID_Updated = offeringMilestone.PID_Updated,
                        DateUpdated = offeringMilestone.DateUpdated
                    };
                    // The copied milestone is handed to SearchService to save under the
                    // duplicate's id.
                    _searchService.SaveManagedPosition_OfferingMilestone(newOfferingMilestone);
                }
            }
            catch (DBConcurrencyException dbcex)
            {
                // A concurrency failure writes its message and inner message to the console and
                // answers 500 with an empty body.
                Console.WriteLine($"Exception: {dbcex.Message}, Inner: {dbcex.InnerException?.Message}");
                return new ObjectResult(null) { StatusCode = StatusCodes.Status500InternalServerError };
            }

            // Redirect to the detailed view.
            return new ObjectResult(duplicatedSearch.Id) {StatusCode = StatusCodes.Status200OK};
        }
        
        /// <summary>
        /// Duplicate a given search, by its ID, that is not yet in `ManagedPositions`.
        /// Searches in `ManagedPositions` are duplicated on the front-end in `search.js`.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("Searches/CloneSearch/{id}")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.SearchBasic)]
        public async Task<IActionResult> CloneSearch(int id)
        {
            // Cloning is left entirely to SearchCloneService, which returns the new search's id.
            int duplicatedSearchId;
            try
            {
                // The clone is done synchronously with the caller's PID; only
                // DBConcurrencyException is caught.
                duplicatedSearchId = _searchCloneService.SaveClonedSearch(id, HttpContextService.GetPID());
            }
            catch (DBConcurrencyException dbcex)
            {
                // Same 500 response as DuplicateSearch when a concurrency failure is raised.
                Console.WriteLine($"Exception: {dbcex.Message}, Inner: {dbcex.InnerException?.Message}");
                return new ObjectResult(null) { StatusCode = StatusCodes.Status500InternalServerError };
            }
            // Redirect to the detailed view.
            return new ObjectResult(duplicatedSearchId) { StatusCode = StatusCodes.Status200OK };
        }


        /// <summary>
        /// Saves a given search attachment.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="id"></param>
        /// <param name="attachmentNote"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Searches/SaveSearchAttachments/{id}")]
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.UpdatableViewAttachment)]
        public async Task<IActionResult> SaveSearchAttachments(IFormFile file, int id, string? attachmentNote)
        {
            // The owning search is loaded first so its permission and hiring role can be used.
            var search = await _searchQueryService.GetByIdAsync(id);

            var pid = HttpContextService.GetPID();
            var role = await GetCurrentUserRoleAsync();
            // Uploading needs confidential-search permission, on top of the
            // UpdatableViewAttachment policy.
            if (!_permissionService.IsAllowedToViewConfidentialSearch(search, pid, role))
            {
                return Forbid();
            }

            // The whole upload is copied into memory and saved as one byte array.
            using var memoryStream = new MemoryStream();
            file.CopyTo(memoryStream);

            // The attachment is saved before the note, so a failing note leaves the attachment in
            // place.
            int attachmentId = await _searchService.SaveSearchAttachment(id, file.FileName, memoryStream.ToArray(), file.ContentType);

            // Only try to save it if one is provided.
            if (!string.IsNullOrWhiteSpace(attachmentNote))
            {
                // The note records the search's hiring role, using an empty string when the role
                // is null, and the caller's role.
                await _searchService.SaveSearchAttachmentNote(search.Id, 
                    HttpContextService.GetPID(), 
                    search.TenetHiringRole ?? string.Empty,
                    role, 
                    attachmentNote);
            }

            // The new attachment id is returned with status 200 whether or not a note was saved.
            return new ObjectResult(attachmentId) { StatusCode = StatusCodes.Status200OK };
        }

        /// <summary>
        /// Saves a given search attachment.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.UpdatableViewAttachment)]
        public async Task<IActionResult> PutSaveSearchAttachments(IFormFile file, int id)
        {
            // Never saves a note, because attachmentNote is passed as null.
            return await SaveSearchAttachments(file, id, attachmentNote: null);
        }

        /// <summary>
        /// Fetches the uncontestable datum on delete.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Route("Searches/FetchDeleteToken")]
        [Authorize(Policy = PorterRoutePolicies.SearchDelete)]
        public async Task<IActionResult> FetchDeleteToken()
        {
            // A fresh GUID is wrapped with the purpose-bound protector, so each call yields a new
            // token.
            var deleteToken = _protector.Protect(Guid.NewGuid().ToString());
            // The protected token is passed into the rendered search detail HTML, and that result
            // is returned with status 200.
            var success = await _htmlRenderService.RenderSearchDetailHtml(deleteToken);
            return new ObjectResult(success) { StatusCode = StatusCodes.Status200OK };
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.SearchDelete)]
        public async Task<IActionResult> PostFetchToken()
        {
            // Same policy and antiforgery rules as FetchDeleteToken, returning its result
            // unchanged.
            return await FetchDeleteToken();
        }

        /// <summary>
        /// Sends a search distribution email.
        /// </summary>
        /// <param name="searchId"></param>
        /// <param name="recipientRoleIds"></param>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Policy = PorterRoutePolicies.SearchEmail)]
        public async Task<IActionResult> SendSearchEmail(int searchId, List<string> recipientRoleIds, string subject, string content)
        {
            // The service result is returned with status 200 whatever its value, so callers must
            // read the body to learn the outcome.
            var success = await _emailDistributionService.SendSearchEmail(searchId, recipientRoleIds, subject, content);
            return new ObjectResult(success) { StatusCode = StatusCodes.Status200OK };
        }

        [Authorize(Policy = PorterRoutePolicies.SearchEmail)]
        public async Task<IActionResult> SearchInbox()
        {
            // Returns the email compose partial with no model, behind the SearchEmail policy.
            return PartialView("_SendSearchEmail");
        }

        /// <summary>
        /// Compiles Tenet View Data for downstream consumption.
        /// </summary>
        /// <param name="searchId"></param>
        /// <param name="showUnscoredTenets"></param>
        /// <param name="userRole"></param>
        /// <param name="tab"></param>
        /// <returns></returns>
        private async Task<(SearchDetailViewModel model, ViewDataDictionary viewData)> CreateTenetViewData(int searchId, bool? showUnscoredTenets, string? userRole, string? tab)
        {
            // The search may be null; the null-conditional reads below let the method still build
            // a model in that case.
            Search search = await _searchQueryService.GetByIdAsync(searchId);
            
            // Set the ADP_ID so the lookup in the view is correct
            if (search?.ADP_ID == null && search?.PositionNumber != null)
            {
                // Fills ADP_ID from the position's Pplan_id only when it is missing and a position
                // number exists.
                var positionData = _adpAccountService.GetPosition((int) search.PositionNumber);
                search.ADP_ID = positionData.Pplan_id;
            }

            // Ensure sort is fresh
            var sort = (AdpRowDto)ViewData[nameof(SearchDetailViewModel.SearchHeader)] ?? new AdpRowDto();
            // The header's ADP_ID follows the search, becoming 0 when the search or its ADP_ID is
            // null.
            sort.ADP_ID = (int)(search?.ADP_ID ?? 0);
            
            
            // The view model is built from the possibly null search after ADP_ID has been set.
            var searchDetailViewModel = new SearchDetailViewModel(search);

            // A new dictionary copies the controller's ViewData and then overrides the header,
            // tab, posting id, role and unscored-tenet entries for this render.
            var viewData = new ViewDataDictionary(ViewData)
            {
                [nameof(SearchDetailViewModel.SearchHeader)] = sort, // Search data from the HTML page
                [nameof(SearchDetailViewModel.Tab)] = tab, // overview, search, criteria
                [nameof(SearchDetailViewModel.PostingId)] = searchDetailViewModel.Form?.PostingId, // state for the view
                [nameof(SearchDetailViewModel.UserRole)] = userRole, // state for the view
                [nameof(SearchDetailViewModel.ShowUnscoredTenets)] = showUnscoredTenets,
            };
            
            
            // The caller gets both parts and may add more entries to the dictionary before
            // rendering.
            return (searchDetailViewModel, viewData);
        }

        [Route("Searches/GetTenetsGrid/{searchId}/{pageNumber?}")]
        public async Task<IActionResult> GetTenetsGrid(int searchId, bool? showUnscoredTenets, string? userRole, string? tab, int? pageNumber)
        {
            // The userRole argument is always replaced by the caller's current role, so a value
            // sent in the request has no effect.
            userRole = await GetCurrentUserRoleAsync();
            // Returns Forbid before any view data is built when the caller may not view the
            // search.
            if (!_permissionService.IsAllowedToViewSearch(await _searchQueryService.GetByIdAsync(searchId), HttpContextService.GetPID(), userRole))
            {
                return Forbid();
            }

            // The search is loaded again inside CreateTenetViewData after the permission check.
            var (model, viewData) = await CreateTenetViewData(searchId, showUnscoredTenets, userRole, tab);
            // The optional page number is added to the dictionary after it is built, so the grid
            // partial can read it.
            viewData[nameof(SearchDetailViewModel.PageNumber)] = pageNumber;
            return PartialView("_TenetGrid", model, viewData);
        }
    }
}
