/*
 * Handles letters and offers through LettersRepository, with reads under CanReadData, writes under
 * CanWriteData and deletes under IsDeveloper. GET actions load a view model and copy referral
 * values (ReferredBy, ReferralId, ReferralUrl) onto it, so the later POST knows where to send the
 * user. POST actions save through the repository and move repository errors into ModelState. On
 * invalid input or errors, they rebuild the view model but keep the posted form. The Offers list
 * keeps its last real filters in session. Saving an offer in an outgoing status that has no
 * letters chains the user into letter creation, which then returns to the offer.
 */
using Microsoft.AspNetCore.Mvc;
using Porter.App.Repositories;
using Porter.Data.Models;
using Porter.Data.Models.UI;
using Porter.App.ViewModels.Letters;
using Porter.App.Extensions;
using Porter.Data;
using Microsoft.AspNetCore.Authorization;
using static Porter.Data.Models.Constants;

namespace Porter.App.Controllers
{
    [Authorize(Policy = "CanReadData")]
    public class LettersController : CrudController
    {
        private readonly LettersRepository _repo;
        private readonly ILogger _logger;

        public LettersController(LettersRepository repo, ILogger<LettersController> logger)
        {
            _repo = repo;
            _logger = logger;
        }

        [HttpGet]
        public async Task<IActionResult> View(int id, string referredBy, int? referralId, string referralUrl)
        {
            var vm = await _repo.GetViewAsync(id);
            // Referral values are only copied when the repository returned a form; otherwise the
            // view gets the model untouched.
            if (vm.Form != null)
            {
                vm.Form.ReferredBy = referredBy;
                vm.Form.ReferralId = referralId;
                vm.Form.ReferralUrl = referralUrl;
            }
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> Create(int milId, string referredBy, int? referralId, string referralUrl)
        {
            //create init 
            var vm = await _repo.GetCreateAsync(milId);
            // milId names the milestone the new letter belongs to. Referral values are stored on
            // the form so they round-trip through the POST and decide its redirect.
            if (vm.Form != null)
            {
                vm.Form.ReferredBy = referredBy;
                vm.Form.ReferralId = referralId;
                vm.Form.ReferralUrl = referralUrl;
            }
            return View("Edit", vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Create(LettersEditViewModel vm)
        {
            if (ModelState.IsValid)
            {
                var result = await _repo.PostCreateAsync(vm.Form);
                if (result.Errors.Any())
                {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else
                {
                    // Redirect order is: retention first, then a referral from an offer back to
                    // that offer, and otherwise the new letter. For example, a milestone with
                    // RetentionId 12 goes to Retentions/View/12 even when ReferredBy is "Offer".
                    // This needs Form.Milestone to be populated.
                    if (vm.Form.Milestone.RetentionId.HasValue)
                        return RedirectToAction("View", "Retentions", new { id = vm.Form.Milestone.RetentionId.Value });
                    else if (vm.Form.ReferredBy == "Offer")
                        return RedirectToAction("Offer", new { id = vm.Form.ReferralId});
                    else
                        return RedirectToAction("View", new { id = result.NewId.Value });
                }
            }
            //failed validation
            var vm2 = await _repo.GetCreateAsync(vm.Form.MilestoneId);
            // This is reached both on invalid ModelState and on repository errors. The rebuilt
            // model supplies the view's supporting data, and the posted form replaces the fresh
            // one so the user's input and referral values survive.
            vm2.Form = vm.Form;
            return View("Edit", vm2);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> Edit(int id, string referredBy, int? referralId, string referralUrl)
        {
            var vm = await _repo.GetEditAsync(id);
            if (vm.Form != null)
            {
                vm.Form.ReferredBy = referredBy;
                vm.Form.ReferralId = referralId;
                vm.Form.ReferralUrl = referralUrl;
            }
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Edit(LettersEditViewModel vm)
        {
            if (ModelState.IsValid)
            {
                var result = await _repo.PostEditAsync(vm.Form);
                if (result.Errors.Any())
                {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else
                {
                    // A RedirectTo returned by the repository overrides every other target. After
                    // that, the order matches Create, but the fallback shows the edited letter's
                    // own Id.
                    if (!string.IsNullOrEmpty(result.RedirectTo))
                        return Redirect(result.RedirectTo);
                    if (vm?.Form?.Milestone?.RetentionId != null && vm.Form.Milestone.RetentionId != null)
                        return RedirectToAction("View", "Retentions", new { id = vm.Form.Milestone.RetentionId.Value });
                    else if (vm.Form.ReferredBy == "Offer")
                        return RedirectToAction("Offer", new { id = vm.Form.ReferralId });
                    else
                        return RedirectToAction("View", new { id = vm.Form.Id });
                }
            }
            //failed validation
            var vm2 = await _repo.GetEditAsync(vm.Form.Id);
            vm2.Form = vm.Form;
            return View(vm2);
        }

        [Authorize(Policy = "IsDeveloper")]
        [HttpPost]
        public async Task<JsonResult> DeleteLetter(int id)
        {
            // Any exception is caught and logged, so the client always receives JSON true or false
            // rather than an error status.
            var success = true;
            try
            {
                await _repo.DeleteLetterAsync(id);
            }
            catch (Exception ex)
            {
                success = false;
                _logger.LogError(ex, $"Letter Deletion failed. id: {id}");
            }
            return Json(success);
        }

        [HttpGet]
        public async Task<IActionResult> Offers(OffersViewModel.OffersFilters filters)
        {
            // When the query did not mark its filters as real, which includes null filters, the
            // last real filters saved in session are used instead. Real filters are saved, so
            // returning to the list with no query restores the previous search.
            if (filters?.ReallyExists != true)
            {
                var sessionFilters = HttpContext.Session.GetObjectFromJson<OffersViewModel.OffersFilters>(CookieKey.OffersIndexFilters.ToString());
                if (sessionFilters != null && sessionFilters.ReallyExists)
                    filters = sessionFilters;
            }
            else
            {
                HttpContext.Session.SetObjectAsJson(CookieKey.OffersIndexFilters.ToString(), filters);
            }

            // Binding errors mark the filters as not real before they reach the repository.
            if (!ModelState.IsValid)
                filters.ReallyExists = false;            

            var vm = await _repo.GetOffersAsync(filters);
            return View(vm);
        }

        [HttpGet]
        public async Task<IActionResult> Offer(int id, string referralUrl, string referredBy)
        {
            var vm = await _repo.GetOfferAsync(id);
            // Unlike letters, offer referral values live on the view model itself, not on its
            // form.
            vm.ReferralUrl = referralUrl;
            vm.ReferredBy = referredBy;
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> CreateOffer(int id)
        {
            //create init 
            var vm = await _repo.GetCreateOfferAsync(id <= 0 ? null : id);
            return View("EditOffer", vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> CreateOffer(OfferViewModel vm)
        {
            if (ModelState.IsValid)
            {
                var result = await _repo.PostCreateOfferAsync(vm.Form);
                if (result.Errors.Any())
                {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else
                {
                    // For example, a new offer saved as "Offer Accepted" with LetterCount 0 opens
                    // letter Create with milId set to the new offer id and referredBy "Offer". The
                    // letter's POST then returns to this offer through ReferralId, unless its
                    // milestone has a retention.
                    if (new[] { "Offer Out", "Offer Accepted", "Offer Declined" }.Contains(vm.Form.OfferStatus) && vm.Form.LetterCount < 1)
                        return RedirectToAction("Create", new { milId = result.NewId, referredBy = "Offer", referralId = result.NewId, referralUrl = "/Letters/Offer/" + result.NewId.ToString()});
                    else
                        return RedirectToAction("Offer", new { id = result.NewId.Value });
                }
            }
            //failed validation
            var vm2 = await _repo.GetCreateOfferAsync(vm.Form.CandidateId);
            // The rebuild uses the posted CandidateId, and the posted form replaces the fresh one.
            vm2.Form = vm.Form;
            return View("EditOffer", vm2);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> EditOffer(int id)
        {
            var vm = await _repo.GetOfferAsync(id);
            // A missing form or an Id of 0 leaves nothing to edit, so the user is sent to
            // CreateOffer with no id.
            if (vm.Form == null || vm.Form.Id == 0)
                return RedirectToAction("CreateOffer");
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> EditOffer(OfferViewModel vm)
        {
            if (ModelState.IsValid)
            {
                var result = await _repo.PostEditOfferAsync(vm.Form);
                if (result.Errors.Any())
                {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else
                {
                    // This is the same outgoing-status rule as CreateOffer, but it uses the
                    // offer's existing Id for the milestone, the referral and the return URL.
                    if (new[] { "Offer Out", "Offer Accepted", "Offer Declined" }.Contains(vm.Form.OfferStatus) && vm.Form.LetterCount <1)
                        return RedirectToAction("Create", new { milId = vm.Form.Id, referredBy = "Offer", referralId = vm.Form.Id, referralUrl = "/Letters/Offer/"+ vm.Form.Id.ToString() });
                    else
                        return RedirectToAction("Offer", new { id = vm.Form.Id });
                }
            }
            //failed validation
            var vm2 = await _repo.GetOfferAsync(vm.Form.Id);
            vm2.Form = vm.Form;
            return View(vm2);
        }

        [Authorize(Policy = "IsDeveloper")]
        [HttpPost]
        public async Task<JsonResult> DeleteOffer(int id)
        {
            // This follows the DeleteLetter pattern: failures are logged and reported as JSON
            // false.
            var success = true;
            try
            {
                await _repo.DeleteOfferAsync(id);
            }
            catch (Exception ex)
            {
                success = false;
                _logger.LogError(ex, $"Departure Deletion failed. id: {id}");
            }
            return Json(success);
        }
        
    }

}
