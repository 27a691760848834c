/*
 * Serves the departure pages: a filtered list whose filters are kept in session, a view page, one
 * edit page that both creates and updates, and a JSON delete. Each action goes through the
 * injected DeparturesRepository. A null view model becomes the 404 NotFound view through the
 * CrudController View overrides.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Porter.App.Repositories;
using Porter.App.ViewModels.Departures;
using static Porter.Data.Models.Constants;
using Porter.App.Extensions;

namespace Porter.App.Controllers
{
    [Authorize(Policy = "CanReadData")]
    public class DeparturesController : CrudController
    {
        private readonly DeparturesRepository _repo;
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        public DeparturesController(DeparturesRepository repo, Microsoft.Extensions.Logging.ILogger<DeparturesController> logger)
        {
            _repo = repo;
            _logger = logger;
        }

        [HttpGet]
        public async Task<IActionResult> Index(DeparturesIndexViewModel.DepartureFilters filters)
        {
            // Same session-filter handling as the case list, stored under its own session key.
            if(filters?.ReallyExists != true)
            {
                var cookieFilters = HttpContext.Session.GetObjectFromJson<DeparturesIndexViewModel.DepartureFilters>(CookieKey.DeparturesIndexFilters.ToString());
                if(cookieFilters != null && cookieFilters.ReallyExists)
                    filters = cookieFilters;
            }
            else
                HttpContext.Session.SetObjectAsJson(CookieKey.DeparturesIndexFilters.ToString(), filters);

            var vm = await _repo.GetIndexAsync(filters);

            return View(vm);
        }

        [HttpGet]
        public async Task<IActionResult> View(int id)
        {
            // Ids below 1 go back to the list. This also catches the create redirect below when
            // the repository returned no NewId, since that redirect sends id 0.
            if(id < 1)
                return RedirectToAction("Index");
            var vm = await _repo.GetViewAsync(id);

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> Edit(int id, int? milestoneId, string messageType, string message, string redirectReason)
        {
            var vm = await _repo.GetEditAsync(id, milestoneId, redirectReason);

            // AddMessageToViewModel parses messageType case-insensitively and falls back to
            // Warning when the text is not a MessageType name.
            if(!String.IsNullOrEmpty(message))
                AddMessageToViewModel(vm, messageType, message);

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Edit(DeparturesEditViewModel vm)
        {
            if(ModelState.IsValid)
            {
                // A form Id of 0 marks a new departure, so a single page handles both creating and
                // editing.
                if(vm.Form.Id == 0)
                {
                    var result = await _repo.PostCreateAsync(vm.Form);
                    if(result.Errors.Any())
                        AddRepoErrorsToModelState(result.Errors);
                    else
                        return RedirectToAction("View", new { id = result.NewId.HasValue ? result.NewId.Value : 0 });
                }
                else
                {
                    var result = await _repo.PostEditAsync(vm.Form);
                    if(result.Errors.Any())
                        AddRepoErrorsToModelState(result.Errors);
                    else
                        return RedirectToAction("View", new { id = vm.Form.Id });
                }
            }

            // While rebuilding after a failure, a missing MilestoneId is passed as 0 and
            // redirectReason as null; the posted Form is then restored over the fresh model.
            var repoVm = await _repo.GetEditAsync(vm.Form.Id, vm.Form.MilestoneId.HasValue ? vm.Form.MilestoneId.Value : 0, null);
            repoVm.Form = vm.Form;
            vm = repoVm;

            return View(vm);
        }

        [Authorize(Policy = "IsDeveloper")]
        [HttpPost]
        public async Task<JsonResult> Delete(int id)
        {
            // Returns true or false as JSON rather than an error status; a failure is logged
            // together with the departure id.
            var success = true;
            try
            {
                await _repo.DeleteDepartureAsync(id);
            }
            catch(Exception ex)
            {
                success = false;
                _logger.LogError(ex, $"Departure Deletion failed. id: {id}");
            }
            
            return Json(success);
        }
    }
}
