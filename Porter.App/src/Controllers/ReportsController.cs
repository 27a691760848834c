/*
 * Serves the application's report pages and spreadsheet downloads, each behind an authorization
 * policy. Most actions pass filter values from the bound view model to ReportsRepository, take
 * back a new view model and render a view in the Workday or Validation folder. The Workday merge
 * POST sends the form to the repository, copies any repository errors into ModelState and then
 * reloads the page data so the table shows what was stored. The export actions ask the repository
 * for a data set, turn it into an in-memory xlsx stream with ExcelExport and return the bytes as a
 * file.
 */
using AutoMapper;
using DocumentFormat.OpenXml;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Porter.App.Extensions;
using Porter.App.Repositories;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Reports;
using Porter.App.ViewModels.Reports.Validation;
using Porter.App.ViewModels.Reports.Workday;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using Porter.Reports;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Porter.App.Controllers
{
    public class ReportsController : CrudController
    {
        /// <summary>
        /// The only dependency. Every action except the two static index pages reads from or writes
        /// through it.
        /// </summary>
        private readonly ReportsRepository _repo;
        public ReportsController(ReportsRepository repo) => _repo = repo;

        public IActionResult Index()
        {
            // Renders the default view with an empty placeholder model, so the view needs no data.
            return View(new object());
        }

        #region Workday
        [Authorize("IsAdmin")]
        public async Task<IActionResult> WorkdayCandidateMerge()
        {
            var vm = await _repo.GetWorkdayCandidateMergeAsync();

            return View("Workday/WorkdayCandidateMerge", vm);
        }


        [Authorize("IsAdmin")]
        [HttpPost]
        public async Task<IActionResult> WorkdayCandidateMerge(WorkdayCandidateMergeViewModel vm)
        {
            // Starts as an empty result so the error check below has an object to inspect even
            // when validation fails and the repository is never called.
            var result = new RepoResult();
            if(ModelState.IsValid)
            {
                result = await _repo.PostWorkdayCandidateMergeAsync(vm);

                if (result.Errors.Any())
                {
                    // Repository errors become model state errors so the view can show them next
                    // to the reloaded table.
                    AddRepoErrorsToModelState(result.Errors);
                }
            }

            // Reloaded whether or not the merge ran, so the table reflects stored data rather than
            // the posted form, whose values are dropped.
            vm = await _repo.GetWorkdayCandidateMergeAsync();

            // Picks one of three outcomes. Repository errors give the partial-merge notice, a
            // valid form with no errors gives the success notice, and an invalid form that never
            // reached the repository adds no message and leaves only the validation errors.
            if (result.Errors.Any())
            {
                vm.AddMessage(MessageType.Success, "Despite the errors listed below, some Candidates may have been successfully merged. The table below has been updated to reflect this.");
            } else if (ModelState.IsValid)
            {
                vm.AddMessage(MessageType.Success, "Candidates successfully merged into Workday People.");
            }

            return View("Workday/WorkdayCandidateMerge", vm);
        }
        #endregion

        #region Validation
        [Authorize("CanReadValidationReports")]
        public IActionResult Validation()
        {
            return View("Validation/Index", new object());
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/AcceptedOffersWithoutCases")]
        public async Task<IActionResult> AcceptedOffersWithoutCases(AcceptedOffersWithoutCasesViewModel vm)
        {
            // The null-conditional lets a missing bound model pass null filters. The repository
            // builds a fresh view model that replaces the bound one.
            vm = await _repo.GetAcceptedOffersWithoutCasesAsync(vm?.Filters);

            return View("Validation/AcceptedOffersWithoutCases", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/SearchFlow")]
        public async Task<IActionResult> SearchFlow(SearchFlowViewModel vm)
        {
            // Only the division names from the request are kept; the rest of the page model comes
            // from the repository.
            vm = await _repo.GetSearchFlowAsync(vm?.FasDivisionNames);

            return View("Validation/SearchFlow", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/PendingSearchApprovals")]
        public async Task<IActionResult> PendingSearchApprovals(PendingSearchApprovalsViewModel vm)
        {
            // Both the selected divisions and the ended-search flag from the request are passed
            // through.
            vm = await _repo.GetPendingSearchApprovals(vm?.FasDivisionNames, vm.IncludeEndedSearches);
            
            return View("Validation/PendingSearchApprovals", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/CaseAndLetterStatus")]
        public async Task<IActionResult> ValidationCaseAndLetterStatus(CaseAndLetterStatusViewModel vm)
        {
            vm = await _repo.GetValidationCaseAndLetterStatusAsync(vm?.FasDivisionNames);

            return View("Validation/CaseAndLetterStatus", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/LetterDate")]
        public async Task<IActionResult> ValidationLetterDate(LetterDateViewModel vm)
        {
            vm = await _repo.GetValidationLetterDateAsync(vm?.FasDivisionNames);

            return View("Validation/LetterDate", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/OverdueResponses")]
        public async Task<IActionResult> ValidationOverdueResponses(OverdueResponsesViewModel vm)
        {
            vm = await _repo.GetValidationOverdueResponsesAsync(vm?.FasDivisionNames);

            return View("Validation/OverdueResponses", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/RetentionDepartureCheck")]
        public async Task<IActionResult> ValidationRetentionDepartureCheck(RetentionDepartureCheckViewModel vm)
        {
            vm = await _repo.GetValidationRetentionDepartureCheckAsync(vm?.FasDivisionNames);
            
            return View("Validation/RetentionDepartureCheck", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/CasesAndVotes")]
        public async Task<IActionResult> ValidationCasesAndVotes()
        {
            // The GET overload calls the repository with no year argument, so the repository
            // chooses the year shown.
            var vm = await _repo.GetValidationCasesAndVotesAsync();

            return View("Validation/CasesAndVotes", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/CasesAndVotes")]
        [HttpPost]
        public async Task<IActionResult> ValidationCasesAndVotes(CasesAndVotesViewModel inVm)
        {
            // The POST overload passes the year chosen on the form and renders into the same view
            // as the GET.
            CasesAndVotesViewModel vm = await _repo.GetValidationCasesAndVotesAsync(inVm.ActiveFallOfYear);

            return View("Validation/CasesAndVotes", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/DepartureComparisonDate")]
        public async Task<IActionResult> ValidationDepartureComparisonDate(DepartureComparisonDateViewModel vm)
        {
            vm = await _repo.GetValidationDepartureComparisonDateAsync(vm?.FasDivisionNames);
            return View("Validation/DepartureComparisonDate", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/DepartureComparisonReason")]
        public async Task<IActionResult> ValidationDepartureComparisonReason(DepartureComparisonReasonViewModel vm)
        {
            vm = await _repo.GetValidationDepartureComparisonReasonAsync(vm?.FasDivisionNames);
            return View("Validation/DepartureComparisonReason", vm);
        }

        [Authorize("CanReadValidationReports")]
        [Route("Reports/Validation/MissingInstitution")]
        public async Task<IActionResult> ValidationMissingInstitution(MissingInstitutionViewModel vm)
        {
            vm = await _repo.GetValidationMissingInstitutionAsync(vm?.FasDivisionNames);
            return View("Validation/MissingInstitution", vm);
        }
        #endregion

        #region Custom Reports

        [Authorize("CanReadData")]
        public IActionResult AURolesContactExport()
        {
            // Synchronous, unlike the other actions. The repository call alone builds the page
            // model.
            return View(_repo.GetAURolesContactExportIndex());
        }

        [Authorize("CanReadData")]
        [HttpPost]
        public async Task<IActionResult> AURolesContactExportFile(AURolesContactExportViewModel vm)
        {
            // The as-of date is formatted yyyy-MM-dd. A null date yields null, which the
            // concatenation treats as empty, giving "AU Roles Contact Information Export .xlsx".
            string filename = "AU Roles Contact Information Export " + vm.AsOfDate?.ToString("yyyy-MM-dd") + ".xlsx";

            var ds = await _repo.GetAURolesContactExportFileAsync(vm);
            // The stream is copied into a byte array before the using block disposes it, so the
            // returned file result holds no reference to the stream.
            using (var fileContent = ExcelExport.ExportDataSetAsExcel(ds))
            {
                var content = fileContent.ToArray();

                return File(content, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", filename);
            }
        }
        #endregion


        [Authorize("IsDeveloper")]
        [HttpGet]
        public async Task<IActionResult> CurrentExport()
        {
            // Uses the server's local clock and MM-dd-yyyy order, unlike the yyyy-MM-dd used by
            // the other export.
            string filename = $"CurrentExport_{DateTime.Now:MM-dd-yyyy}.xlsx";

            var ds = await _repo.CurrentExport();

            using (var fileContent = ExcelExport.ExportDataSetAsExcel(ds))
            {
                var content = fileContent.ToArray();

                return File(content, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", filename);
            }
        }

    }
}
