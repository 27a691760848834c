/*
 * An MVC controller for search records: each action hands its inputs to SearchesRepository and
 * returns a full view, a partial view or JSON. Form posts check ModelState, call the repository,
 * and on failure redisplay the form with the posted values and the repository's errors. JSON posts
 * return a JsonBase that holds either the repository's result or the ModelState error messages.
 * The index stores its last real filters in session, so a later request without filters reuses
 * them.
 */
using Porter.App.Extensions;
using Porter.App.Repositories;
using Porter.App.ViewModels.Json;
using Porter.App.ViewModels.Searches;
using static Porter.Data.Models.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Porter.App.Controllers {

    /// <summary>
    /// Every action needs the read policy. Actions that also carry the write policy must pass both,
    /// because ASP.NET Core requires all stacked Authorize policies.
    /// </summary>
    [Authorize(Policy = AppPolicy.CanReadData)]
    public class SearchesController : CrudController {

        /// <summary>
        /// All data work goes through this repository; the actions only turn its results into
        /// responses.
        /// </summary>
        private SearchesRepository _repo;


        #region CONSTRUCTOR


        public SearchesController(SearchesRepository repo) {
            _repo = repo;
        }


        #endregion


        #region INDEX METHODS


        public async Task<IActionResult> Index(SearchIndexViewModel.SearchFilters filters) {
            // Try to get filters cookie, which will only have a value if this view has been filtered at some point
            if (filters?.ReallyExists != true) {
                // Bound filters that are null or report ReallyExists as not true are replaced by
                // the session copy, but only when that copy itself reports ReallyExists true.
                // Otherwise the empty binding goes to the repository unchanged.
                var sessionFilters = HttpContext.Session.GetObjectFromJson<SearchIndexViewModel.SearchFilters>(CookieKey.SearchIndexFilters.ToString());
                if (sessionFilters?.ReallyExists == true) {
                    filters = sessionFilters;
                }
            }

            // Otherwise set it (because the session cookie won't exist on the first hit, either)
            else {
                // Filters that do exist overwrite the session entry, so the most recent filtered
                // request is what later unfiltered visits reuse.
                HttpContext.Session.SetObjectAsJson(CookieKey.SearchIndexFilters.ToString(), filters);
            }

            // Run the filters
            var model = await _repo.GetIndexAsync(filters);
            return View(model);
        }


        #endregion


        #region CREATE METHODS


        /// <summary>
        /// Builds a blank create model from the repository.
        /// </summary>
        [HttpGet]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<IActionResult> Create() {
            var model = await _repo.GetCreateAsync();
            return View(model);
        }


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<IActionResult> Create(SearchData form) {
            // Both an invalid ModelState and repository errors fall through to the rebuild below.
            // Only a clean save redirects to the new record's Detail page, using the NewId from
            // the result.
            if (ModelState.IsValid) {
                var result = await _repo.PostCreateAsync(form);
                if (result.Errors.Any()) {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else {
                    return RedirectToAction(nameof(Detail), new { id = result.NewId });
                }
            }

            // The model is rebuilt from the repository, and then its Form is replaced with the
            // posted values so the user's input survives the redisplay.
            var model = await _repo.GetCreateAsync();
            model.Form = form;
            return View(model);
        }


        #endregion


        #region DETAILS PAGE METHODS


        [HttpGet]
        public async Task<IActionResult> Detail(int id, string referredBy = null, int? referralId = null, string referralUrl = null) {
            var model = await _repo.GetDetailAsync(id);
            // A null Form marks an id with no record. It is answered with the NotFound view, not
            // an HTTP 404 result.
            if (model.Form == null) {
                return View("NotFound");
            }

            // Referral data is used to return user to the previous page after saving edits
            model.ReferredBy = referredBy;
            model.ReferralId = referralId;
            model.ReferralUrl = referralUrl;

            return View(model);
        }


        /// <summary>
        /// Loads the same model as the edit partial but renders the read-only partial, so the two
        /// can swap in place on the detail page.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> SearchDetailView(int id) {
            var model = await _repo.GetSearchDetailEditAsync(id);
            return PartialView("~/Views/Searches/_SearchDetailView.cshtml", model);
        }


        [HttpGet]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<IActionResult> SearchDetailEdit(int id) {
            var model = await _repo.GetSearchDetailEditAsync(id);
            return PartialView("~/Views/Searches/_SearchDetailEdit.cshtml", model);
        }


        /// <summary>
        /// On success this redirects to SearchDetailView with form.Id, so the caller ends up with
        /// the read-only partial. On failure it returns the edit partial with the posted values.
        /// </summary>
        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<IActionResult> SearchDetailEdit(SearchData form) {
            if (ModelState.IsValid) {
                var result = await _repo.PostSearchDetailEditAsync(form);
                if (result.Errors.Any()) {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else {
                    return RedirectToAction(nameof(SearchDetailView), new { id = form.Id });
                }
            }

            var model = await _repo.GetSearchDetailEditAsync(form.Id);
            model.Form = form;
            return PartialView("~/Views/Searches/_SearchDetailEdit.cshtml", model);
        }


        /// <summary>
        /// Candidate and offer partials are keyed by the search id, not by their own record id.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> CandidateDetail(int searchId) {
            var model = await _repo.GetCandidateDetailAsync(searchId);
            return PartialView("~/Views/Searches/_CandidateDetail.cshtml", model);
        }


        [HttpGet]
        public async Task<IActionResult> OfferDetail(int searchId) {
            var model = await _repo.GetOfferDetailAsync(searchId);
            return PartialView("~/Views/Searches/_OfferDetail.cshtml", model);
        }


        [HttpGet]
        public async Task<IActionResult> SearchApprovalsDetail(int id) {
            var model = await _repo.GetSearchApprovalsAsync(id);
            return PartialView("~/Views/Searches/_SearchApprovalsDetail.cshtml", model);
        }


        [HttpGet]
        public async Task<IActionResult> SearchCommitteeMembersDetail(int id) {
            var model = await _repo.GetSearchCommitteeMembersDetailAsync(id);
            return PartialView("~/Views/Searches/_SearchCommitteeMembersDetail.cshtml", model);
        }


        #endregion


        #region LINKED SEARCHES METHODS



        /// <summary>
        /// The repository's value is serialized directly, not wrapped in JsonBase. The read policy
        /// here repeats the class-level one.
        /// </summary>
        [HttpGet]
        [Authorize(Policy = AppPolicy.CanReadData)]
        public async Task<JsonResult> NumMilestonesInSearch(int id) {
            var model = await _repo.NumMilestonesInSearch(id);
            return new JsonResult(model);
        }


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> AddLinkedSearch(int primarySearchId, int relatedSearchId) {
            // ModelState fails here only when a bound value cannot be converted, for example
            // primarySearchId=abc. A missing id binds as 0 without an error and still reaches the
            // repository.
            var model = new JsonBase();
            if (ModelState.IsValid) {
                model = await _repo.AddLinkedSearchAsync(primarySearchId, relatedSearchId);
            }
            else {
                // Messages from every ModelState entry are flattened into the one JsonBase, so the
                // client sees all conversion failures together.
                var errors = ModelState.Values.SelectMany(v => v.Errors);
                foreach (var error in errors) {
                    model.AddError(error.ErrorMessage);
                }
            }

            return new JsonResult(model);
        }


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> RemoveLinkedSearch(int primarySearchId, int relatedSearchId) {
            // Unlike adding a link, removal skips the ModelState check and always calls the
            // repository.
            var model = await _repo.RemoveLinkedSearchAsync(primarySearchId, relatedSearchId);
            return new JsonResult(model);
        }


        #endregion


        #region SEARCH APPROVALS METHODS


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> AddSearchApproval(int searchId, string submissionType) {
            // The repository result replaces the default JsonBase only when binding succeeded;
            // otherwise the default carries the binding errors.
            var model = new JsonBase();
            if (ModelState.IsValid) {
                model = await _repo.PostAddSearchApprovalAsync(searchId, submissionType);
            }
            else {
                var errors = ModelState.Values.SelectMany(v => v.Errors);
                foreach (var error in errors) {
                    model.AddError(error.ErrorMessage);
                }
            }

            return new JsonResult(model);
        }


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> PostSearchApproval(
            int approvalId, 
            string submissionType, 
            DateTime? submissionDate, 
            DateTime? responseDate, 
            string searchStatus
        ) {
            var model = new JsonBase();
            if (ModelState.IsValid) {
                // The nullable dates bind as null when absent, and the repository receives them
                // that way.
                model = await _repo.PostSearchApprovalAsync(approvalId, submissionType, submissionDate, responseDate, searchStatus);
            }
            else {
                var errors = ModelState.Values.SelectMany(v => v.Errors);
                foreach (var error in errors) {
                    model.AddError(error.ErrorMessage);
                }
            }

            return new JsonResult(model);
        }


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> DeleteSearchApproval(int id) {
            // An id of 0 or below, which includes a missing id bound as 0, never reaches the
            // repository and gets an error message instead.
            if (id > 0) {
                var model = await _repo.DeleteSearchApprovalAsync(id);
                return new JsonResult(model);
            }

            var result = new JsonBase();
            result.AddError("Search Approval ID was not provided.");
            return new JsonResult(result);
        }


        #endregion


        #region SEARCH COMMITTEE MEMBERS METHODS


        [HttpGet]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> GetInclusiveSearchDiscussionDate(int personId, int searchFallOfYear) {
            // Both values must be plausible before the lookup runs. For example, searchFallOfYear
            // 1900 is rejected and 1901 is accepted; personId 0 is rejected.
            if (personId > 0 && searchFallOfYear > 1900) {
                var model = await _repo.GetInclusiveSearchDiscussionDateAsync(personId, searchFallOfYear);
                return new JsonResult(model);
            }

            var result = new JsonBase();
            result.AddError("Parameters are incorrect.");
            return new JsonResult(result);
        }


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> PostSearchCommitteeMember(
                int searchCommitteeMemberId,
                int searchId,
                int personId,
                string role,
                DateTime? inclusiveSearchDiscussionDate) {
            var model = new JsonBase();
            if (ModelState.IsValid) {
                // All five values are passed through unchanged; the repository decides how to use
                // searchCommitteeMemberId.
                model = await _repo.PostSearchCommitteeMemberAsync(searchCommitteeMemberId, searchId, personId, role, inclusiveSearchDiscussionDate);
            }
            else {
                var errors = ModelState.Values.SelectMany(v => v.Errors);
                foreach (var error in errors) {
                    model.AddError(error.ErrorMessage);
                }
            }

            return new JsonResult(model);
        }


        [HttpPost]
        [Authorize(Policy = AppPolicy.CanWriteData)]
        public async Task<JsonResult> DeleteSearchCommitteeMember(int id) {
            // Same guard as for approvals: only positive ids are sent to the repository for
            // deletion.
            if (id > 0) {
                var model = await _repo.DeleteSearchCommitteeMemberAsync(id);
                return new JsonResult(model);
            }

            var result = new JsonBase();
            result.AddError("Search Committee Member ID was not provided.");
            return new JsonResult(result);
        }


        #endregion

    }
}
