/*
 * Serves the administration pages. Each action checks an authorization policy, hands the work to
 * the injected AdminRepository, and returns either a view built from the repository's view model
 * or a JSON result. Pairs of GET and POST actions with the same name separate reads from writes.
 * The POST forms of the integrity checks call the repository's Post method instead of its Get
 * method. Row-editing actions validate model state first and return the same row with any errors
 * attached. The developer-only bulk operations do nothing until an exact confirmation string
 * arrives.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Porter.App.Repositories;
using Porter.App.ViewModels.Admin;
using Porter.App.ViewModels.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Porter.Data;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Porter.App.Controllers
{
    /// <summary>
    /// Holds no state besides the repository and logger, so each request reaches data only through
    /// them.
    /// </summary>
    public class AdminController : BaseController
    {
        /// <summary>
        /// Every action goes through this repository; the controller does no data access itself.
        /// </summary>
        private readonly AdminRepository _repo;
        private readonly ILogger _logger;

        /// <summary>
        /// Both dependencies come from dependency injection. The logger category is AdminController
        /// even though the field is stored as a plain ILogger.
        /// </summary>
        public AdminController(AdminRepository repo, ILogger<AdminController> logger)
        {
            _repo = repo;
			_logger = logger;
        }

        [Authorize(Policy = "IsAdmin")]
        public IActionResult Index()
        {
            var vm = _repo.GetIndex();
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpGet]
        public async Task<IActionResult> SignatoryLookups()
        {
            var vm = await _repo.GetSignatoryLookupAsync();
            return View(vm);
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> SignatoryLookups(SignatoryLookupViewModel vm)
        {
            // Only PersonId and Type are read from the posted form, and the repository's result is
            // wrapped in a JsonBase for the response.
            var rr = await _repo.AddSignatoryLookupAsync(vm.Form.PersonId, vm.Form.Type);
            return Json(new JsonBase(rr));
        }

        [Authorize(Policy = "CanWriteData")]
        [HttpPost]
        public async Task<IActionResult> DeleteSignatoryLookup(int id)
        {
            // Starts true, so a delete that returns without throwing reports success. Any
            // exception sets it to false and is logged with the id. The client receives only the
            // boolean, not the exception message.
            bool success = true;
            try
            {
                await _repo.DeleteSignatoryLookupAsync(id);
            }
            catch (Exception e)
            {
                success = false;
                _logger.LogError(e, $"Letter Signatory Deletion failed. id: {id}");
            }

            // Returns a bare boolean rather than a JsonBase, unlike the other delete actions in
            // this controller.
            return Json(success);
        }

        [HttpGet]
        [Authorize(Policy = "IsDeveloper")]
        public async Task<IActionResult> AcademicUnitRolesIntegrityCheck()
        {
            var vm = await _repo.GetAURolesDataIntegrityCheck();
            return View(vm);
        }

        [HttpPost]
        [Authorize(Policy = "IsDeveloper")]
        public async Task<IActionResult> AcademicUnitRolesIntegrityCheck(int id)
        {
            // The GET form calls the repository's Get method and this POST form calls its Post
            // method. Both render the view named after the action, so both results share one view.
            var vm = await _repo.PostAURolesDataIntegrityCheck();
            return View(vm);
        }

        [Authorize(Policy = "CanReadData")]
        public async Task<IActionResult> AcademicUnitRoles(AcademicUnitRolesViewModel.AcademicUnitRoleFilters filters)
        {
            var vm = await _repo.GetAcademicUnitRolesAsync(filters);
            return View(vm);
        }

        [HttpPost]
        [Authorize(Policy = "CanWriteData")]
        public async Task<JsonResult> AcademicUnitRole(AcademicUnitRolesViewModel.AcademicUnitRoleRow auRole)
        {
            // Invalid rows never reach the repository. Instead, each model-state error message is
            // added to the row itself, and the same row object is serialized back in both cases.
            if (ModelState.IsValid)
            {
                await _repo.PostAURoleAsync(auRole);
            }
            else
            {
                var errors = ModelState.Values.SelectMany(v => v.Errors);
                foreach (var error in errors)
                {
                    auRole.AddError(error.ErrorMessage);
                }
            }

            return Json(auRole);
        }

        [HttpPost]
        [Authorize(Policy = "CanWriteData")]
        public async Task<JsonResult> DeleteAcademicUnitRole(int academicUnitRoleId)
        {
            // The repository builds the JSON payload itself, and the controller passes it through
            // unchanged.
            var json = await _repo.DeleteAURoleAsync(academicUnitRoleId);
            return Json(json);
        }

        [HttpGet]
        [Authorize(Policy = "IsDeveloper")]
        public async Task<IActionResult> CommitteeMembersIntegrityCheck()
        {
            var vm = await _repo.GetCommitteeMemberDataIntegrityCheck();
            return View(vm);
        }

        [HttpPost]
        [Authorize(Policy = "IsDeveloper")]
        public async Task<IActionResult> CommitteeMembersIntegrityCheck(int id)
        {
            var vm = await _repo.PostCommitteeMemberDataIntegrityCheck();
            return View(vm);
        }

        [Authorize(Policy = "CanReadData")]
        public async Task<IActionResult> CommitteeMembers(CommitteeMembersViewModel.CommitteeMembersFilters filters)
        {
            var vm = await _repo.GetCommitteeMembers(filters);
            return View(vm);
        }

        [HttpPost]
        [Authorize(Policy = "CanWriteData")]
        public async Task<JsonResult> CommitteeMember(CommitteeMembersViewModel.CommitteeMember member)
        {
            // Uses the same validate-then-echo pattern as AcademicUnitRole: the repository is
            // called only when model state is valid.
            if (ModelState.IsValid)
            {
                await _repo.PostCommitteeMemberAsync(member);
            }
            else
            {
                var errors = ModelState.Values.SelectMany(v => v.Errors);
                foreach (var error in errors)
                {
                    member.AddError(error.ErrorMessage);
                }
            }

            return Json(member);
        }

        [HttpPost]
        [Authorize(Policy = "CanWriteData")]
        public async Task<JsonResult> DeleteCommitteeMember(int? committeeMemberId, DateTime? StartDate, DateTime? EndDate)
        {
            // The id is nullable, so a missing value binds as null rather than zero. Without an
            // id, an error JsonBase is returned and nothing is deleted. StartDate and EndDate go
            // to the repository as received, null included.
            if (committeeMemberId.HasValue)
            {
                var json = await _repo.DeleteCommitteeMemberAsync(committeeMemberId.Value, StartDate, EndDate);
                return Json(json);
            }

            var json2 = new JsonBase();
            json2.AddError("Committee Member ID was not provided.");
            return Json(json2);
        }

        [HttpPost]
        [Authorize(Policy = "CanWriteData")]
        public async Task<JsonResult> InitiateNewAcademicYear(string type)
        {
            var returnData = new JsonBase();
            // A null or empty type returns an error without calling the repository. Otherwise the
            // repository's own result is returned and returnData is not used.
            if (!string.IsNullOrEmpty(type))
            {
				var json = await _repo.InitiateNewAcademicYear(type);
	            return Json(json);
            }
            else
            {
                returnData.AddError("Type was not provided.");
            }

            return Json(returnData);
        }

        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> Lookups(LookupValueIndexViewModel.LookupFilters filters)
        {
            var vm = await _repo.GetLookupIndexAsync(filters);
            return View(vm);
        }

        [Authorize(Policy = "IsAdmin")]
        [HttpPost]
        public async Task<IActionResult> EditLookup(LookupValueIndexViewModel.LookupValue vm)
        {
            // The repository call is passed as a lambda to BaseController's JsonRepoResultAsync
            // rather than awaited here, so the response shape comes from that helper.
            return await JsonRepoResultAsync(() => _repo.EditLookupAsync(vm));
        }

        [Authorize(Policy = "IsAdmin")]
        [HttpPost]
        public async Task<IActionResult> DeleteLookup(int id)
        {
            return await JsonRepoResultAsync(() => _repo.DeleteLookupAsync(id));
        }

        [Authorize(Policy = "IsDeveloper")]
        public async Task<IActionResult> ValidateSearchCommitteeMembers()
        {
            var vm = await _repo.GetValidateSearchCommitteeMembersAsync();
            return View(vm);
        }

        [HttpPost]
        [Authorize(Policy = "IsDeveloper")]
        public async Task<JsonBase> ImportSearchCommitteeMembers(string ReallyDoIt, DateTime? createdOn)
        {
            // Success starts true, and each guard below returns early after AddError without
            // touching the repository.
            var jb = new JsonBase { Success = true };

            // The comparison is exact and case-sensitive, so only the literal Yeah passes.
            // FillMissingSearchApprovals expects lowercase yeah instead.
            if (ReallyDoIt != "Yeah")
            {
                jb.AddError("Confirmation parameter not received.  Will not run!");
                return jb;
            }

            // The guards run in this order, so a missing confirmation is the only error reported
            // even when the date is also missing.
            if (!createdOn.HasValue)
            {
                jb.AddError("Created On date parameter not received.  Will not run!");
                return jb;
            }

            try
            {
                // The import's result is returned in Data. Any exception becomes an error message
                // in the response and is not logged.
                jb.Data = await _repo.ImportSearchCommitteeMembersAsync(createdOn.Value);
            }
            catch (Exception ex)
            {
                jb.AddError("An error occurred: " + ex.Message);
            }

            // The JsonBase is returned as a plain object, so MVC serializes it through its output
            // formatter instead of Json().
            return jb;
        }

        [HttpGet]
        [Authorize(Policy = "IsDeveloper")]
        public IActionResult FillMissingSearchApprovals()
        {
            return View();
        }

        [HttpPost]
        [Authorize(Policy = "IsDeveloper")]
        public async Task<JsonBase> FillMissingSearchApprovals(string reallyDoIt)
        {
            var jb = new JsonBase { Success = true };

            // The match is case-sensitive and lowercase, unlike the Yeah check in
            // ImportSearchCommitteeMembers.
            if (reallyDoIt != "yeah")
            {
                jb.AddError("Confirmation parameter not received.  Will not run!");
                return jb;
            }

            try
            {
                await _repo.FillMissingSearchApprovals();
                // Data is set to Done only when the repository call completes without throwing.
                jb.Data = "Done";
            }
            catch (Exception ex)
            {
                jb.AddError("An error occurred: " + ex.Message);
            }

            return jb;
        }

        [Authorize(Policy = "IsDeveloper")]
        public async Task<IActionResult> Logs(LogViewModel.LogFilters filters)
        {
            // Filters are passed straight to the repository, which builds the log view model.
            var vm = await _repo.GetLogsAsync(filters);
            return View(vm);
        }

    }

}
