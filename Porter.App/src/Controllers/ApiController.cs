/*
 * Provides JSON endpoints backed by the injected ApiRepository. These cover short name-matched
 * lists, checks run before a new case is created, adding and removing inclusive search discussion
 * dates, and a logging hook. Each action hands its arguments to the repository and serializes
 * whatever comes back. The only logic of its own is parsing, null handling and catching
 * exceptions. Most actions use conventional routes, while the discussion-date actions declare
 * explicit api/ routes told apart by HTTP verb.
 */
using Porter.App.Repositories;
using Porter.App.ViewModels.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using static Porter.Data.Models.Constants;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Porter.App.ViewModels;
using System;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Wordprocessing;
using Hyperlink = DocumentFormat.OpenXml.Drawing.Hyperlink;
using Porter.Data.Extensions;
using Porter.Data.Models;
using Microsoft.Extensions.Logging;
using DocumentFormat.OpenXml.Bibliography;
using System.Security.Claims;
using Person = Porter.Data.Models.Person;

namespace Porter.App.Controllers
{
    /// <summary>
    /// Applied at class level, so every action here, including writes and deletes, requires
    /// CanReadData. Actions marked IsAdmin or IsDeveloper must satisfy that policy as well as their
    /// own.
    /// </summary>
    [Authorize(Policy = "CanReadData")]
    public class ApiController : Controller
    {
        /// <summary>
        /// The only data access path; the controller never queries anything itself.
        /// </summary>
        private readonly ApiRepository _repo;
        private readonly ILogger _logger;

        public ApiController(ApiRepository repo, ILogger<ApiController> logger)
        {
            _repo = repo;
            _logger = logger;
        }

        [HttpGet]
        public async Task<JsonResult> CalculateFutureApptDates(int caseId, DateTime? dueDate)
        {
            var f = await _repo.CalculateFutureApptDatesAsync(caseId, dueDate);
            // Each date is formatted with GetDateDisplay only when it is present. A missing date
            // serializes as null instead of throwing, for example start null with end set.
            return Json(new { start = f.FutureApptStartDate?.GetDateDisplay(), end = f.FutureApptEndDate?.GetDateDisplay() });
        }

        [HttpGet]
        public async Task<JsonResult> GetAvailableSearchStatusesForApproval(int searchApprovalId, DateTime? submissionDate, DateTime? responseDate)
        {
            // The availability check is left entirely to the repository, and its result is
            // serialized as returned.
            return Json(await _repo.GetAvailableSearchStatusesForApprovalAsync(searchApprovalId, submissionDate, responseDate));
        }


        [HttpGet]
        public async Task<JsonResult> GetAvailableOfferStatuses(int searchId, int personId, int? milestoneId)
        {
            return Json(await _repo.GetAvailableOfferStatuses(searchId, personId, milestoneId));
        }

        [HttpGet]
        public async Task<JsonResult> GetDivision(int academicUnitId)
        {
            var au = await _repo.GetDivision(academicUnitId);
            return Json(au);
        }

        [HttpGet]
        public async Task<JsonResult> GetSearchLite(int id)
        {
            var search = await _repo.GetSearchLite(id);
            return Json(search);
        }

        [HttpGet]
        public async Task<JsonResult> GetDivisions(string academicUnitIds)
        {
            // Null or empty input returns an empty JSON string instead of a list, and the
            // repository is not called.
            if (string.IsNullOrEmpty(academicUnitIds))
                return Json("");

            var ids = new List<int>();
            // Splits a comma-separated list, so 12,34 gives ids 12 and 34. int.Parse accepts
            // surrounding spaces, but an empty piece (as in 12,,34) or a non-number throws
            // FormatException and the request fails.
            foreach (var auId in academicUnitIds.Split(','))
            {
                ids.Add(int.Parse(auId));
            }

            var divisions = await _repo.GetDivisions(ids);
            return Json(divisions);
        }

        #region Tiny Things

        [HttpGet]
        public async Task<JsonResult> TinyAcademicUnits(string names)
        {
            var tiny = await _repo.GetTinyAcademicUnitsAsync(names);
            // ToList makes the repository's sequence enumerate before serialization; each Tiny
            // action below does the same.
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> TinyDashboardOffers(string names)
        {
            var tiny = await _repo.GetTinyDashboardOffersAsync(names);
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> TinyDashboardCases(string names)
        {
            var tiny = await _repo.GetTinyDashboardCasesAsync(names);
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> TinyDashboardRetentions(string names)
        {
            var tiny = await _repo.GetTinyDashboardRetentionsAsync(names);
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> TinyDashboardSearchesByCandidate(string names)
        {
            var tiny = await _repo.GetTinySearchesByCandidateAsync(names);
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> TinyDashboardSearchesByCommitteeMember(string names)
        {
            var tiny = await _repo.GetTinySearchesByCommitteeMemberAsync(names);
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> SmallPerson(int id)
        {
            var tiny = await _repo.GetSmallPersonAsync(id);
            return Json(tiny);
        }

        [HttpGet]
        public async Task<JsonResult> TinyPeople(string names, bool? isCurrentOnly)
        {
            // isCurrentOnly is nullable, so callers may omit it and the repository then receives
            // null.
            var tiny = await _repo.GetTinyPeopleAsync(names, isCurrentOnly);
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> TinySchools(string names, string countryCode)
        {
            var tiny = await _repo.GetTinySchoolsAsync(names, countryCode);
            return Json(tiny.ToList());
        }

        [HttpGet]
        public async Task<JsonResult> TinySearches(string names, bool activeOnly)
        {
            var tiny = await _repo.GetTinySearchesAsync(names, activeOnly);
            // activeOnly is a non-nullable bool, so a request without it binds as false.
            return Json(tiny.ToList());
        }

        /// <summary>
        /// Requires IsAdmin on top of the class-level CanReadData policy.
        /// </summary>
        [HttpPost]
        [Authorize(Policy = "IsAdmin")]
        public async Task<JsonResult> WorkdayCandidateMergeIgnore(int candidatePersonId, int workdayPersonId, string action)
        {
            // Any exception from the repository is logged with the action string and reported only
            // as false, so the client gets no detail.
            var success = true;
            try
            {
                await _repo.WorkdayCandidateMergeIgnore(candidatePersonId, workdayPersonId, action);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Error in WorkdatCandidateMergeIgnore. Action: {action}");
                success = false;
            }
            return Json(success);
        }

        [HttpGet]
        public async Task<JsonResult> SearchesForPerson(int id)
        {
            var tiny = await _repo.GetTinySearchesForPersonAsync(id);
            return Json(tiny.ToList());
        }

        #endregion

        #region For Creating a New Case - Checking Things

        [HttpGet]
        public async Task<JsonResult> CheckExistingNearbyCases(int personId, string caseType, DateTime? dueDate, string toRank)
        {
            var found = await _repo.CheckExistingNearbyCases(personId, caseType, dueDate, toRank);
            return Json(found);
        }

        [HttpPost]
        public async Task<JsonResult> CheckExistingCandidate([FromBody]ExistingCandidateViewModel vm)
        {
            // The posted view model is replaced by the one the repository returns, and that is
            // what gets serialized.
            vm = await _repo.CheckExistingCandidate(vm);
            return Json(vm);
        }

        [HttpPost]
        public async Task<JsonResult> CheckExistingDeparture([FromBody]ExistingDepartureCheckViewModel inVm)
        {
            // Only PersonId is taken from the posted body.
            var vm = await _repo.CheckExistingDeparture(inVm.PersonId);
            return Json(vm);
        }

        #endregion

        #region Inclusive Search Discussion Dates

        /// <summary>
        /// Attribute route: the person id comes from the URL path rather than the query string.
        /// </summary>
        [HttpGet("api/InclusiveSearchDiscussionDates/{personId}")]
        public async Task<JsonResult> GetInclusiveSearchDiscussionDates(int personId)
        {
            var dates = await _repo.GetInclusiveSearchDiscussionDatesAsync(personId);

            return Json(dates);
        }

        /// <summary>
        /// POST and DELETE share this route and the C# name InclusiveSearchDiscussionDates. They
        /// are told apart by HTTP verb, and as overloads by their body types.
        /// </summary>
        [HttpPost("api/InclusiveSearchDiscussionDates")]
        public async Task<JsonResult> InclusiveSearchDiscussionDates([FromBody] InclusiveSearchDiscussionDate2Dto vm)
        {
            var json = new JsonBase { Success = true };
            try
            {
                // The new record's id is returned in Id. On failure, Success becomes false, Id
                // keeps its default, and the error is only logged.
                json.Id = await _repo.AddInclusiveSearchDiscussionDateAsync(vm.PersonId, vm.MyDate);
            }
            catch (Exception e)
            {
                json.Success = false;
                _logger.LogError(e, "Error while adding new Inclusive Search Discussion Date.");
            }

            return Json(json);
        }

        [HttpDelete("api/InclusiveSearchDiscussionDates")]
        public async Task<JsonResult> InclusiveSearchDiscussionDates([FromBody] InclusiveSearchDiscussionDateDto vm)
        {
            var json = new JsonBase { Success = true };
            try
            {
                // The id comes from the JSON body of the DELETE request, not from the URL.
                await _repo.DeleteInclusiveSearchDiscussionDateAsync(vm.Id);
            }
            catch (Exception e)
            {
                json.Success = false;
                _logger.LogError(e, $"Error while deleting Inclusive Search Discussion Date. {vm.Id}");
            }

            return Json(json);
        }

        #endregion

        #region Logging
        [HttpPost]
        public void Log(string level, string message)
        {
            _repo.Log(level, message);
        }

        [HttpPost]
        [Authorize(Policy = "IsDeveloper")]
        public async Task<IActionResult> DeleteLogEntry(LogType logType, int id)
        {
            // The repository's boolean becomes Success, and the id is echoed back so the caller
            // can match the response to the entry.
            var success = await _repo.DeleteLogEntry(logType, id);
            var json = new JsonBase() { Success = success, Id = id };
            return Json(json);
        }

        #endregion

        /// <summary>
        /// Body shape for the DELETE action: only the id of the date to remove.
        /// </summary>
        public class InclusiveSearchDiscussionDateDto
        {
            public int Id { get; set; }
        }

        /// <summary>
        /// Body shape for the POST action. MyDate stays a string here and is handed to the
        /// repository unparsed.
        /// </summary>
        public class InclusiveSearchDiscussionDate2Dto
        {
            public string MyDate { get; set; }
            public int PersonId { get; set; }
        }
    }
}
