/*
 * Handles candidates and, for admins, general person records through PersonsRepository. Candidate
 * list filters persist in session under their own key. Success text reaches the list through a
 * "message" query value. Candidate saves return to a local ReferralUrl when one is given, and
 * otherwise go to the list. A new candidate in an outgoing offer status goes straight to Letters
 * Create for its milestone. Person create and edit share one route, where id 0 means new. The
 * result goes to Home Index with a message, which Index forwards to the user's dashboard.
 */
using Porter.App.Repositories;
using Porter.Data.Models.UI;
using Porter.App.ViewModels.Persons;
using Porter.App.Extensions;
using static Porter.Data.Models.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Porter.App.Controllers
{

    [Authorize(Policy = "CanReadData")]
    public class PersonsController : CrudController
    {
        private readonly PersonsRepository _repo;

        public PersonsController(PersonsRepository repo)
        {
            _repo = repo;
        }

        public IActionResult Index()
        {
            return View();
        }

        public async Task<IActionResult> Candidates(CandidatesViewModel.CandidateFilters filters, string message)
        {
            // This uses the same session fallback as the Offers list, but without the ModelState
            // check.
            if (filters?.ReallyExists != true)
            {
                var sessionFilters = HttpContext.Session.GetObjectFromJson<CandidatesViewModel.CandidateFilters>(CookieKey.CandidatesIndexFilters.ToString());
                if (sessionFilters != null && sessionFilters.ReallyExists)
                    filters = sessionFilters;
            }
            else
            {
                HttpContext.Session.SetObjectAsJson(CookieKey.CandidatesIndexFilters.ToString(), filters);
            }

            var vm = await _repo.GetCandidatesAsync(filters);

            // Text arriving here comes from a save redirect and is always shown as Success.
            if (!string.IsNullOrEmpty(message))
                vm.AddMessage(Porter.Data.Models.Constants.MessageType.Success, message);
            return View(vm);
        }

        
        public async Task<IActionResult> Candidate(int id, string referredBy, int? referralId, string referralUrl, string message, MessageType messageType)
        {
            // messageType binds from the query, so the caller chooses how the message is styled.
            var vm = await _repo.GetEditCandidateAsync(id);
            vm.ReferredBy = referredBy;
            vm.ReferralId = referralId;
            vm.ReferralUrl = referralUrl;

            if (!string.IsNullOrEmpty(message))
                vm.AddMessage(messageType, message, null);
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> Candidate(CandidateViewModel vm)
        {
            if (ModelState.IsValid)
            {
                var result = await _repo.PostEditCandidateAsync(vm.Form);
                if (result.Errors.Any())
                {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else
                {
                    // Url.IsLocalUrl accepts only app-relative targets. An external or empty
                    // ReferralUrl falls through to the list with a success message.
                    if (!string.IsNullOrEmpty(vm.ReferralUrl) && Url.IsLocalUrl(vm.ReferralUrl))
                        return Redirect(vm.ReferralUrl);
                    return RedirectToAction("Candidates", new { message = "Candidate has been updated successfully." });
                }
            }
            
            //failed validation
            var vm2 = await _repo.GetEditCandidateAsync(vm.Form.ApplicantId);
            // Referral values live on the view model, not the form, so they are copied explicitly
            // or they would be lost on redisplay.
            vm2.Form = vm.Form;
            vm2.ReferredBy = vm.ReferredBy;
            vm2.ReferralId = vm.ReferralId;
            vm2.ReferralUrl = vm.ReferralUrl;

            return View("Candidate", vm2);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> CreateCandidate(int id, int? searchId, string referredBy, int? referralId, string referralUrl)
        {

            CandidateViewModel vm;
            // searchId takes precedence. Otherwise id is passed on, and the failed-POST path
            // supplies Form.Milestone.Id for it.
            if (searchId.HasValue)
                vm = await _repo.GetCreateCandidateForSearchAsync(searchId.Value);
            else
                vm = await _repo.GetCreateCandidateAsync(id);

            vm.ReferredBy = referredBy;
            vm.ReferralId = referralId;
            vm.ReferralUrl = referralUrl;
            return View("Candidate", vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> CreateCandidate(CandidateViewModel vm)
        {
            if (ModelState.IsValid)
            {
                var result = await _repo.PostCreateCandidateAsync(vm.Form);
                if (result.Errors.Any())
                {
                	AddRepoErrorsToModelState(result.Errors);
                }
                else
                {
                    // The status test runs before the referral check, so an outgoing offer always
                    // continues to letter creation. Without a referredBy, that letter's POST ends
                    // on the letter itself unless its milestone has a retention.
                    if (new[] { "Offer Out", "Offer Accepted", "Offer Declined" }.Contains(vm.Form.OfferStatus))
                        return RedirectToAction("Create", "Letters", new { milId = vm.Form.Milestone.Id, referralUrl = "/Persons/Candidates/" });
                    if (!string.IsNullOrEmpty(vm.ReferralUrl) && Url.IsLocalUrl(vm.ReferralUrl))
                        return Redirect(vm.ReferralUrl);
                    return RedirectToAction("Candidates", new { message = "Candidate has been created successfully." });
                }
            }
            //failed validation
            CandidateViewModel vm2;
            // A SearchId above zero rebuilds from the search. Otherwise the milestone id is used,
            // falling back to 0 when the form or milestone is missing.
            if (vm.Form.SearchId > 0)
                vm2 = await _repo.GetCreateCandidateForSearchAsync(vm.Form.SearchId);
            else
                vm2 = await _repo.GetCreateCandidateAsync(vm?.Form?.Milestone?.Id ?? 0);
            vm2.Form = vm.Form;
            vm2.ReferredBy = vm.ReferredBy;
            vm2.ReferralId = vm.ReferralId;
            vm2.ReferralUrl = vm.ReferralUrl;
            return View("Candidate", vm2);
        }


        [HttpGet]
        [Route("/Persons/")]
        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> Persons(PersonsViewModel.PersonsFilters filters)
        {
            var vm = await _repo.GetPersonsAsync(filters);
            return View(vm);
        }

        [HttpGet]
        [Route("/Persons/Edit/{id}")]
        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> EditPerson(int id)
        {
            // id 0 opens a blank person, and any other id loads that person.
            var vm = id == 0 ? await _repo.GetCreatePersonAsync() : await _repo.GetEditPersonAsync(id);
            return View("Person", vm);
        }

        [HttpPost]
        [Route("/Persons/Edit/{id}")]
        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> EditPerson(PersonViewModel vm)
        {
            if (ModelState.IsValid)
            {
                // The posted Form.Id chooses the branch. Both repository calls take the whole view
                // model, not just the form.
                var result = vm.Form.Id == 0 ? await _repo.PostCreatePerson(vm) : await _repo.PostEditPerson(vm);
                if (result.Errors.Any())
                {
                    AddRepoErrorsToModelState(result.Errors);
                }
                else
                {
                    // Home Index binds these values into a Message and redirects to the user's
                    // dashboard route, where Fas or Seas adds it to the page. The wording depends
                    // on whether Form.Id was 0.
                    return RedirectToAction("Index", "Home", new { messageType = MessageType.Info.ToString(), messageText = "Person has been " + (vm.Form.Id == 0 ? "created" : "updated") + " successfully." });
                }
            }


            //failed validation
            var vm2 = vm.Form.Id == 0 ? await _repo.GetCreatePersonAsync() : await _repo.GetEditPersonAsync(vm.Form.Id);
            // The blank or stored person supplies the view's other data, and the posted form keeps
            // the user's input.
            vm2.Form = vm.Form;
            return View("Person", vm2);
        }


    }
}
