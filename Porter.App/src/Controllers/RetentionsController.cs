/*
 * Handles listing, viewing, creating, editing and deleting retention records. Reading needs
 * CanReadData on the class, while editing and deleting add the CanWriteData and IsDeveloper
 * policies. The index keeps the last real filter set in session so a later visit with no query
 * restores it. A single Edit POST creates or updates depending on whether the form id is zero,
 * then redirects to a letter, a repository-given URL or the record view. Delete reports success as
 * a JSON boolean.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Porter.App.Repositories;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Porter.Data.Models;
using Porter.App.ViewModels.Letters;
using Porter.App.ViewModels.Retentions;
using static Porter.Data.Models.Constants;
using Porter.App.Extensions;

namespace Porter.App.Controllers
{
    [Authorize(Policy = "CanReadData")]
    public class RetentionsController : CrudController
    {
        private readonly RetentionsRepository _repo;
        private readonly ILogger _logger;

        public RetentionsController(RetentionsRepository repo, ILogger<RetentionsController> logger)
        {
            _repo = repo;
            _logger = logger;
        }


        #region Index

        [HttpGet]
        public async Task<IActionResult> Index(RetentionsIndexViewModel.RetentionFilters filters)
        {

            // If there no filters yet loaded
            // Check if they are in the session
            if(filters?.ReallyExists != true)
            {
                // Consulted only when the request brought no usable filters. Stored filters are
                // applied only if they themselves report ReallyExists; otherwise the incoming
                // value, possibly null, goes to the repository.
                var sessionFilters = HttpContext.Session.GetObjectFromJson<RetentionsIndexViewModel.RetentionFilters>(CookieKey.RetentionsIndexFilters.ToString());
                if (sessionFilters?.ReallyExists == true)
                {
                    filters = sessionFilters;
                }
            }
            else
            {
                // Real filters from the request overwrite the stored copy, so the next bare visit
                // reuses them.
                HttpContext.Session.SetObjectAsJson(CookieKey.RetentionsIndexFilters.ToString(), filters);
            }

            var vm = await _repo.GetIndexAsync(filters);
            return View(vm);
        }
        #endregion

        #region View

        [HttpGet]
        public async Task<IActionResult> View(int id)
        {
            var vm = await _repo.GetViewAsync(id);
            return View(vm);
        }
        #endregion


        #region Edit Retention

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> Edit(int id, int? milestoneId)
        {
            var vm = await _repo.GetEditAsync(id, milestoneId);

            // A create request for a milestone that already has a retention goes to that
            // retention's edit page instead of a blank form. For example, Edit(0, 12) where
            // milestone 12 has RetentionId 5 redirects to Edit(5).
            if(id == 0 && milestoneId > 0 && vm.Form?.Milestone?.RetentionId > 0)
            {
                return RedirectToAction(nameof(Edit), new { id = vm.Form.Milestone.RetentionId });
            }

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Edit(RetentionsEditViewModel vm)
        {
            if (ModelState.IsValid)
            {
                RetentionRepoResult createOrEditResult;

                // An id of zero marks a new record.
                if (vm.Form.Id == 0)
                {
                    createOrEditResult = await _repo.PostCreateAsync(vm.Form);
                }
                else
                {
                    createOrEditResult = await _repo.PostEditAsync(vm.Form);
                }

                if (createOrEditResult.Errors.Any())
                {
                    AddRepoErrorsToModelState(createOrEditResult.Errors);
                }
                else
                {
                    // Redirect order: opening a letter for the milestone comes first, then any URL
                    // the repository supplied, and only then the record's view page.
                    if (createOrEditResult.CreateLetter)
                    {
                        return RedirectToAction(nameof(LettersController.Create), "Letters", new { milId = createOrEditResult.MilestoneId });
                    }
                    else if (!string.IsNullOrEmpty(createOrEditResult.RedirectTo))
                    {
                        return Redirect(createOrEditResult.RedirectTo);
                    }
                    return RedirectToAction(nameof(View), new { id = createOrEditResult.NewId.Value });
                }

            }

            // On failure the supporting data is rebuilt, with a missing milestone id sent as 0,
            // and the posted form is put back so the user's input is not lost.
            var editVm = await _repo.GetEditAsync(vm.Form.Id, vm.Form.MilestoneId.HasValue ? vm.Form.MilestoneId.Value : 0);
            editVm.Form = vm.Form;
            return View(editVm);
        }

        #endregion
        
        #region Delete Retention

        [Authorize(Policy = "IsDeveloper")]
        [HttpPost]
        public async Task<JsonResult> Delete(int id)
        {
            var success = true;
            // Exceptions are logged with the id and turned into false, so the caller always gets a
            // JSON boolean rather than an error status.
            try
            {
                await _repo.DeleteRetentionAsync(id);
            }
            catch (Exception ex)
            {
                success = false;
                _logger.LogError(ex, $"Retention Deletion failed. id: {id}");
            }

            return Json(success);
        }
        #endregion
    }
}
