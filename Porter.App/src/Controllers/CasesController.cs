/*
 * Serves the case pages: a filtered list, viewing, two-step creation, editing, voting, batch
 * verdict and scheduling actions, and letter templates as JSON or as a generated Word file. The
 * list's filters are kept in session. Each action loads or saves through the injected
 * CasesRepository and renders through the CrudController View overrides, so a null view model
 * becomes the NotFound view with status 404. Posted forms share one pattern: check ModelState,
 * call the repository, and copy any repository errors into ModelState. On any failure they reload
 * lookup data from the repository while keeping the user's posted Form. Reading needs the
 * CanReadData policy, and changes add CanWriteData or the Admin role.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Porter.App.Extensions;
using Porter.App.Repositories;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Cases;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlToOpenXml;
using NLog;
using ILogger = NLog.ILogger;

namespace Porter.App.Controllers
{
    /// <summary>
    /// Applies to every action in the class; actions that also carry a CanWriteData policy or Admin
    /// role must pass both checks.
    /// </summary>
    [Authorize(Policy = "CanReadData")]
    public class CasesController : CrudController
    {
        /// <summary>
        /// NLog logger for this class; only GetLetterTemplates writes to it, when generating
        /// letters fails.
        /// </summary>
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly CasesRepository _repo;

        public CasesController(CasesRepository repo)
        {
            _repo = repo;
        }
        /// <summary>
        /// Admin-only maintenance action; it awaits the repository update and then returns to the
        /// home page without reporting any result.
        /// </summary>
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> UpdateCaseNextSteps(int? caseId)
        {
            await _repo.UpdateCaseNextStepsAsync(caseId);
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// Same shape as UpdateCaseNextSteps: one admin-only repository call, then a redirect home.
        /// </summary>
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> CreateNewVotesForImport(int? caseId)
        {
            await _repo.CreateNewVotesForImport(caseId);
            return RedirectToAction("Index", "Home");
        }

        [HttpGet]
        public async Task<IActionResult> Index(CaseIndexViewModel.CaseFilters filters, string message, MessageType messageType)
        {
            // Filters count as supplied only when ReallyExists is true; otherwise the filters last
            // saved in session are reused, so returning to the list keeps the previous search.
            // Supplied filters overwrite the saved copy.
            if(filters?.ReallyExists != true)
            {
                var cookieFilters = HttpContext.Session.GetObjectFromJson<CaseIndexViewModel.CaseFilters>(CookieKey.CaseIndexFilters.ToString());
                if(cookieFilters != null && cookieFilters.ReallyExists)
                    filters = cookieFilters;
            }
            else
                HttpContext.Session.SetObjectAsJson(CookieKey.CaseIndexFilters.ToString(), filters);

            var vm = await _repo.GetIndexAsync(filters);
            // message and messageType arrive as query values from redirects such as those sent by
            // RecordVerdicts and ScheduleVotes.
            if(!message.IsNullOrEmpty())
                vm.AddMessage(messageType, message);

            return View(vm);
        }

        public async Task<IActionResult> View(int id)
        {
            var vm = await _repo.GetCaseViewAsync(id);
            // A missing case goes through the error route, which shows the 404 message, instead of
            // rendering an empty view.
            if(vm == null)
                return Redirect($"/Error/404");

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        public async Task<IActionResult> CreateInit()
        {
            var vm = await _repo.GetCreateCaseTinyAsync();

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> CreateInit(CaseTinyViewModel vm)
        {
            if(ModelState.IsValid)
            {
                // An External Appointment case needs a search chosen as well as a person, and this
                // check runs only after attribute validation passes. On success the choices move
                // to Create as route values, and searchId is sent only for External Appointment.
                if(vm.Form.PersonId.HasValue && vm.Form.CaseType == "External Appointment" && !vm.Form.SearchId.HasValue)
                    ModelState.AddModelError($"Form.SearchId", $"Please select a search from the list.");
                else
                    return RedirectToAction("Create", new { id = vm.Form.PersonId.Value, caseType = vm.Form.CaseType, searchId = vm.Form.CaseType == "External Appointment" ? vm.Form.SearchId : null });
            }

            // Reaching here means validation failed: the lookup data is rebuilt and the posted
            // Form is put back, so the user's choices stay on screen.
            var repoVm = await _repo.GetCreateCaseTinyAsync();

            repoVm.Form = vm.Form;
            vm = repoVm;

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> Create(int id, string caseType, int? searchId, int? milestoneId)
        {
            var vm = await _repo.GetCreateCaseAsync(id, caseType, searchId, milestoneId);
            // When a case starts from a milestone, an empty ToRank means no rank could be derived.
            // The error is attached to that field while the form still renders for correction.
            if(milestoneId.HasValue && vm.Form.ToRank.IsNullOrEmpty())
                ModelState.AddModelError($"Form.ToRank", $"Unable to determine rank because of a mismatch between the appointments on the letter.");

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Create(CaseViewModel vm)
        {
            if(ModelState.IsValid)
            {
                var result = await _repo.PostCreateCaseAsync(vm.Form);
                if(result.Errors.Any())
                    AddRepoErrorsToModelState(result.Errors);
                else
                {
                    // A RedirectTo from the repository takes precedence over the default of
                    // showing the new case by its NewId.
                    if(!String.IsNullOrEmpty(result.RedirectTo))
                        return Redirect(result.RedirectTo);
                    return RedirectToAction("View", new { id = result.NewId });
                }
            }

            // The rebuilt model is loaded without a milestone, and the posted Form then replaces
            // its form, so the user's entries survive the redisplay.
            var repoVm = await _repo.GetCreateCaseAsync(vm.Form.PersonId.Value, vm.Form.CaseType, vm.Form.SearchId, null);
            repoVm.Form = vm.Form;
            vm = repoVm;

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        public async Task<IActionResult> Edit(int id)
        {
            var vm = await _repo.GetCaseEditAsync(id);
            if(vm == null)
                return Redirect($"/Error/404");

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Edit(CaseBaseViewModel.Case form)
        {
            if(ModelState.IsValid)
            {
                var result = await _repo.PostEditCaseAsync(form);
                if(result.Errors.Any())
                    AddRepoErrorsToModelState(result.Errors);
                else
                {
                    if(!String.IsNullOrEmpty(result.RedirectTo))
                        return Redirect(result.RedirectTo);
                    return RedirectToAction("View", new { id = form.Id });
                }
            }

            // Reloads the edit model for the same case so its lookup data is fresh, then restores
            // what the user posted.
            var vm = await _repo.GetCaseEditAsync(form.Id);
            vm.Form = form;

            return View(vm);
        }

        public async Task<IActionResult> Vote(int id, string referredBy = null, int? referralId = null, string referralUrl = null)
        {
            var vm = await _repo.GetEditVoteAsync(id);
            // Referral values from the query string are copied into the form so they come back
            // with the POST and decide where the user lands afterwards.
            vm.Form.ReferredBy = referredBy;
            vm.Form.ReferralId = referralId;
            vm.Form.ReferralUrl = referralUrl;
            
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Vote(VoteViewModel.Vote form)
        {
            if(ModelState.IsValid)
            {
                var result = await _repo.PostEditVoteAsync(form);
                if(result.Errors.Any())
                    AddRepoErrorsToModelState(result.Errors);
                else
                {
                    if(!String.IsNullOrEmpty(result.RedirectTo))
                        return Redirect(result.RedirectTo);
                    // Redirects are chosen in this order: the repository's RedirectTo, then
                    // ReferralUrl only if Url.IsLocalUrl accepts it, then the case list.
                    if(!String.IsNullOrEmpty(form.ReferralUrl) && Url.IsLocalUrl(form.ReferralUrl))
                        return Redirect(form.ReferralUrl);
                    return RedirectToAction("Index");
                }
            }

            var vm = await _repo.GetEditVoteAsync(form.Id);
            vm.Form = form;

            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> RecordVerdicts(IEnumerable<int> VoteIds)
        {
            // A null or empty selection skips the repository and still redirects with the success
            // message. A repository error replaces it with an error message shown on the list.
            if(VoteIds != null && VoteIds.Count() > 0)
            {
                var result = await _repo.RecordVerdictsAsync(VoteIds);
                if(result.Errors.Any())
                    return RedirectToAction("Index", new { message = $"Errors occurred while attempting to record verdicts. Please contact an administrator.", messageType = MessageType.Error });
            }

            return RedirectToAction("Index", new { message = $"Verdicts for Votes have been recorded successfully.", messageType = MessageType.Success });
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> ScheduleVotes(IEnumerable<int> VoteIds, DateTime VoteDate, bool TentativeVoteDate)
        {
            if(VoteIds != null && VoteIds.Count() > 0)
            {
                // The same VoteDate and TentativeVoteDate are applied to every selected vote in a
                // single repository call.
                var result = await _repo.ScheduleVotesAsync(VoteIds, VoteDate, TentativeVoteDate);
                if(result.Errors.Any())
                    return RedirectToAction("Index", new { message = $"Errors occurred while attempting to schedule votes. Please contact an administrator.", messageType = MessageType.Error });
            }

            return RedirectToAction("Index", new { message = $"Votes have been scheduled successfully.", messageType = MessageType.Success });
        }

        [HttpGet]
        public async Task<JsonResult> GetLetterTemplates(int caseId)
        {
            try
            {
                var vm = await _repo.GetLetterTemplates(caseId);
                return Json(vm);
            }
            catch(Exception ex)
            {
                // On failure the client still receives the usual JSON shape, a single letter whose
                // body is an error paragraph, but with status 500.
                _logger.Error(ex, $"Exception while generating Letter Template.");
                Response.StatusCode = 500;
                return Json(new LetterTemplateViewModel() {
                    Letters = new List<LetterTemplateViewModel.Letter>() {
                        new LetterTemplateViewModel.Letter() {
                            LetterBody = $"<p>There was an error in generating the letters.</p>"
                        }
                    }
                });
            }
        }

        [HttpGet]
        public async Task<IActionResult> GetLetterTemplateDocument(int caseId)
        {
            var vm = await _repo.GetLetterTemplates(caseId);

            //Prepend Style to make displayed values inline on the same line
            var letterHtml = $"<style type=\"text/css\">span {{ display: inline; }}</style>";

            // Each letter becomes one div containing an optional h4 label and a CC line with
            // recipients joined by "; ". For example, recipients A and B give "CC: A; B". An
            // optional subject line follows, then the body HTML as stored.
            foreach(var letter in vm.Letters)
            {
                letterHtml += $"<div>";
                if(letter.LetterLabel != null)
                    letterHtml += $"<h4>{letter.LetterLabel}</h4>";
                if(letter.LetterRecipients?.Any() == true)
                    letterHtml += $"<p><strong>CC:</strong> {String.Join("; ", letter.LetterRecipients)}</p>";
                if(letter.LetterSubject != null)
                    letterHtml += $"<p><strong>Subject:</strong> {letter.LetterSubject}</p>";
                letterHtml += letter.LetterBody;
                letterHtml += $"</div>";
            }
    
            //Build Document
            using(MemoryStream generatedDocument = new MemoryStream())
            {
                // A newly created package has no main part, so one is added holding an empty
                // Document and Body for the converter to fill.
                using(var package = WordprocessingDocument.Create(generatedDocument, WordprocessingDocumentType.Document))
                {
                    var mainPart = package.MainDocumentPart;
                    if(mainPart == null)
                    {
                        mainPart = package.AddMainDocumentPart();
                        new Document(new Body()).Save(mainPart);
                    }
                    var converter = new HtmlConverter(mainPart);
                    // HtmlConverter writes the parsed HTML into the main part's body; the document
                    // is then saved so the change reaches the package.
                    await converter.ParseBody(letterHtml);
                    mainPart.Document.Save();
                }
                // The inner using has already closed the package, which writes its contents into
                // the stream, so ToArray here returns the complete file. The download name comes
                // from the repository model.
                return File(generatedDocument.ToArray(), "application/vnd.openxmlformats-officedocument.wordprocessingml.document", vm.FileName);
            }
        }
    }
}
