/*
 * Builds the view models and spreadsheet data behind the reporting pages: a Workday
 * candidate-merge screen and the stored-procedure merge it posts, a set of data-validation
 * reports, and DataSet extracts of unit roles and committees. Most report methods follow the same
 * steps. They start a Stopwatch and load entities through _db with eager-loaded navigations. They
 * narrow the rows in memory where a test relies on C# methods such as GetActiveLetter,
 * IsActiveSearch or IsActivePrimaryAppointment. They then map rows with AutoMapper, fill the
 * filter select lists, stop the watch and hand view model, watch and row count to FillReportData.
 * The mapper and user service are shared by the methods, and the regex field is used only when
 * posting merges.
 */
using AutoMapper;
using DocumentFormat.OpenXml.EMMA;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Porter.App.Services;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Reports;
using Porter.App.ViewModels.Reports.Validation;
using Porter.App.ViewModels.Reports.Workday;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Models;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Porter.App.Repositories;

/// <summary>
/// Queries go through _db, which is not declared here and so comes from the Repository base class
/// that receives the context in the constructor.
/// </summary>
public class ReportsRepository : Repository
{
    private readonly IMapper _mapper;
    private readonly IUserResolverService _userService;
    private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Describes the merge string posted from the page: bracketed pairs of digits separated by a
    /// colon, repeated. Group 1 records one capture per repetition, so "[12:34][56:78]" yields the
    /// captures "[12:34]" and "[56:78]".
    /// </summary>
    private readonly Regex _rxCandidateMerge = new Regex(@"(\[\d+\:\d+\])*", RegexOptions.Compiled);

    public ReportsRepository(PorterDbContext db, IMapper mapper, IUserResolverService userService, IConfiguration configuration)
        : base(db)
    {
        _mapper = mapper;
        _userService = userService;
    }

    #region Workday Reports

    /// <summary>
    /// Loads every row of WorkDayCandidateMatches in one projected query and only times it. There
    /// are no filters, so the row count passed to FillReportData is the full table size.
    /// </summary>
    public async Task<WorkdayCandidateMergeViewModel> GetWorkdayCandidateMergeAsync()
    {
        var watch = new Stopwatch();
        watch.Start();

        // Each row pairs a candidate person with the Workday person the view matched it to; the
        // pairs marked ignored are listed apart on the page.
        var workday = await _db.WorkDayCandidateMatches
                .Select(m => new WorkdayCandidateMergeViewModel.WorkdayCandidateMatch
                {
                    CanId = m.CandidateId,
                    CanName = m.Candidate.FullLegalName,
                    CanIsInWorkday = m.Candidate.IsInWorkday,
                    CanSearchId = m.Candidate.Applicants.Select(a => (int?)a.SearchId).FirstOrDefault(),
                    CanFASSearchId = m.Candidate.Applicants.Select(a => a.Search.FASSearchId).FirstOrDefault(),
                    CanIFPositionId = m.Candidate.Applicants.Select(a => a.Search.IFPositionId).FirstOrDefault(),
                    WdId = m.WorkdayId,
                    WdName = m.Workday.FullLegalName,
                    WdIsInWorkday = m.Workday.IsInWorkday,
                    WdIFPositionId = m.Workday.WDIFPositionId,
                    IsIgnored = m.Candidate.WorkdayCandidateMergeIgnores.Any(i => i.WorkdayPersonId == m.WorkdayId)
                })
                .ToListAsync();

        var vm = new WorkdayCandidateMergeViewModel
        {
            Matches = workday
        };

        watch.Stop();
            
        FillReportData(vm, watch, vm.Matches.Count);

        return vm;
    }

    /// <summary>
    /// Parses the posted pairs and runs the merge procedure once per candidate/Workday pair,
    /// collecting a message for each pair the procedure reports as failed. A failed pair does not
    /// stop the later ones. An exception does stop the loop, leaving errors from earlier pairs in
    /// the result plus one generic error.
    /// </summary>
    public async Task<RepoResult> PostWorkdayCandidateMergeAsync(WorkdayCandidateMergeViewModel vm)
    {
        var result = new RepoResult();

        string source = vm.CandidatesToMerge;
        if (!_rxCandidateMerge.IsMatch(source))
        {
            result.AddError("String of Candidates to merge is not in the correct format. Please contact a system administrator.");
            return result;
        }
            

        // The signed-in user's name is sent as @userName with every pair in this request.
        string username = _userService.User.Identity.Name;
        // Match starts at the beginning of the string, so only pairs in the leading run of
        // bracketed pairs are collected. For example, "[7:9][3:4]" gives two entries, processed in
        // that order.
        var matches = _rxCandidateMerge.Match(source).Groups[1].Captures.Select(g => g.Value).ToList();
        try
        {
            // With no captured pairs nothing is executed and an empty, error-free result is
            // returned.
            if (matches?.Any() ?? false) 
            {
                // The merge runs on the context's own connection, so it reaches whichever database
                // is configured.
                var database = ((DbContext)_db).Database;
                var connection = database.GetDbConnection();
                {
                    // The connection is opened once before the loop, so every command created from
                    // it below runs on that same open connection.
                    await database.OpenConnectionAsync();
                    int x = 0;
                    while(x < matches.Count())
                    { 
                        Console.WriteLine(matches[x]); 
                        // Stripping the brackets and splitting on the colon turns "[12:34]" into
                        // {"12", "34"}: index 0 is the candidate id and index 1 is the Workday
                        // person id.
                        string[] ids = matches[x].Replace("[", "").Replace("]", "").Split(':');
                        using (var command = connection.CreateCommand()) {

                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.spMergeWorkdayCandidate";
                            // A digit run too large for an int makes int.Parse throw. That lands
                            // in the catch below and ends the loop for all remaining pairs.
                            foreach (var (name, value) in new (string, object)[] { ("@canId", int.Parse(ids[0])), ("@wdId", int.Parse(ids[1])), ("@userName", username) })
                            {
                                var parameter = command.CreateParameter();
                                parameter.ParameterName = name;
                                parameter.Value = value;
                                command.Parameters.Add(parameter);
                            }

                            // Only the first row of the procedure's result is read. Column 0 must
                            // hold a boolean success flag and column 1 a string message, or the
                            // Get calls throw into the catch.
                            var reader = await command.ExecuteReaderAsync();
                            await reader.ReadAsync();

                            bool success = reader.GetBoolean(0);
                            string message = reader.GetString(1);

                            if (!success)
                            {
                                result.AddError($"Merging of Candidate: {ids[0]} into Workday Person: {ids[1]} failed with message: {message}");
                            }
                            // Closing the reader before the next iteration frees the connection
                            // for the next pair's command.
                            reader.Close();
                        }
                        x++;
                    }
                }
            }
        }
        catch(Exception ex)
        {
            // The full exception goes to the log, while the caller only sees the generic text.
            _logger.Error(ex, "Exception while merging Candidates into Workday persons.");
            result.AddError("Exception while merging Candidates into Workday persons.");
        }

        return result;
    }

    #endregion

    #region Validation Reports
    /// <summary>
    /// Lists milestones with an accepted offer and no case. The database query applies only that
    /// base condition and the includes. Every filter after it runs in memory because it goes
    /// through GetActiveLetter. A null filters object or empty filter lists leave the rows
    /// unfiltered.
    /// </summary>
    public async Task<AcceptedOffersWithoutCasesViewModel> GetAcceptedOffersWithoutCasesAsync(AcceptedOffersWithoutCasesViewModel.AcceptedOffersWithoutCasesFilters filters)
    {
        var watch = new Stopwatch();
        watch.Start();

        var rows = await _db.Milestones
            .Include(x => x.Person)
            .Include(x => x.Letters)
            .ThenInclude(x => x.LetterAppointments)
            .ThenInclude(x => x.AcademicUnit)
            .Where(x => x.OfferStatus == "Offer Accepted" && !x.CaseId.HasValue)
            .ToListAsync();

        // When filters is null, the null-conditional makes the expression null and ?? false skips
        // the block. The same pattern guards the Tracks and Ranks blocks below.
        if (!filters?.FasDivisionNames.IsNullOrEmpty() ?? false)
        {
            // A milestone with no active letter, or whose letter has no appointment in a chosen
            // division, drops out because the null result falls back to false.
            rows = rows.Where(x => x.GetActiveLetter()?.LetterAppointments.Any(y => filters.FasDivisionNames.Contains(y.AcademicUnit?.FASDivisionName)) ?? false).ToList();
        }
 
        if (!string.IsNullOrEmpty(filters?.LetterResponseDate))
        {
            // A fresh DateRangeFilter is built from the filter string for every row and matched
            // against the active letter's response date, which may be null.
            rows = rows.Where(x => new DateRangeFilter(filters.LetterResponseDate).Matches(x.GetActiveLetter()?.ResponseDate)).ToList();
        }

        // Only one track is applied. If both Ladder and Instructional are selected, the else-if
        // means only the Ladder test runs.
        if (!filters?.Tracks.IsNullOrEmpty() ?? false)
        {
            if (filters.Tracks.Contains("Ladder"))
            {
                // Ladder keeps milestones whose active letter has at least one appointment ranked
                // Assistant Professor or Associate Professor on Term.
                rows = rows.Where(x => x.GetActiveLetter()?.LetterAppointments.Any(y => new string[] { "Assistant Professor", "Associate Professor on Term" }.Contains(y.Rank)) ?? false).ToList();
            }
            else if (filters.Tracks.Contains("Instructional"))
            {
                // Instructional keeps milestones with at least one appointment of any other rank,
                // so a letter mixing both kinds of rank passes the Instructional test.
                rows = rows.Where(x => x.GetActiveLetter()?.LetterAppointments.Any(y => !new string[] { "Assistant Professor", "Associate Professor on Term" }.Contains(y.Rank)) ?? false).ToList();
            }
        }

        if (!filters?.Ranks.IsNullOrEmpty() ?? false)
        {
            rows = rows.Where(x => x.GetActiveLetter()?.LetterAppointments.Any(y => filters.Ranks.Contains(y.Rank)) ?? false).ToList();
        }

        var vm = new AcceptedOffersWithoutCasesViewModel();
        // The select lists are loaded while the watch is still running, so their queries count
        // toward the reported time.
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.Tracks = new List<SelectListItem>
        {
            new SelectListItem("Ladder", "Ladder"),
            new SelectListItem("Instructional", "Instructional"),
        };
        vm.Ranks = await GetLetterAppointmentRanksAsync();
        vm.ReportRows = _mapper.Map<List<AcceptedOffersWithoutCasesViewModel.ReportRow>>(rows);

        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    /// <summary>
    /// Builds six work queues from the same set of active searches, so one search can appear in
    /// several lists. The division filter is applied in the database and the active test in memory.
    /// Each list gets its own ActionSuffix query string, which the page appends to the row's link.
    /// </summary>
    public async Task<SearchFlowViewModel> GetSearchFlowAsync(List<string> fasDivisionNames)
    {
        // Get data
        var watch = new Stopwatch();
        watch.Start();

        // Only active searches are reported
        var searches = await _db.Searches
            .Include(m => m.SearchesAcademicUnits)
            .ThenInclude(x => x.AcademicUnit)
            .Include(m => m.SearchApprovals)
            .Include(x => x.SearchCommitteeMembers)
            .ThenInclude(x => x.Person.InclusiveSearchDiscussions)
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.SearchesAcademicUnits.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        // IsActiveSearch is a C# method, so it can only run after the searches are loaded.
        searches = searches.Where(x => x.IsActiveSearch()).ToList();
        
        // Make the view model
        var vm = new SearchFlowViewModel();

        // 1. Initial Materials Needed
        vm.ReportRows1 = _mapper.Map<List<SearchFlowViewModel.ReportRow>>(searches.Where(x => 
                x.Status == "Approved" && 
                !x.SearchApprovals.Any(y => y.SubmissionType == "Initial Search Materials" && y.SubmissionDate.HasValue)).ToList().SortSearches(false));
        foreach (var row in vm.ReportRows1)
        {
            // Queue 1 holds approved searches with no Initial Search Materials approval carrying a
            // submission date.
            row.ActionSuffix = "?action=edit-initial-search-materials";
        }

        // 2. Materials Review Needed
        vm.ReportRows2 = _mapper.Map<List<SearchFlowViewModel.ReportRow>>(searches.Where(x =>
                x.SearchApprovals.Any(y => y.SubmissionType == "Initial Search Materials" && y.ResponseDate.HasValue)
                && (x.Status == "Approved" || !x.DateAdvertised.HasValue)).ToList().SortSearches(false));
        foreach (var row in vm.ReportRows2)
        {
            row.ActionSuffix = "?action=edit-search-detail";
        }

        // 3. Diversity Rep Needed
        vm.ReportRows3 = _mapper.Map<List<SearchFlowViewModel.ReportRow>>(
            searches
                .Where(x => !x.IsTargetedAppt)
                .Where(x => x.SearchApprovals.Any(y => y.SubmissionType == "Initial Search Materials" && y.ResponseDate.HasValue) 
                && !x.SearchCommitteeMembers.Any(y => y.Role == "Diversity Rep")).ToList()
                .SortSearches(false));
        foreach (var row in vm.ReportRows3)
        {
            row.ActionSuffix = "?action=add-div-rep";
        }
        
        // 4. Diversity Rep Training Needed
        vm.ReportRows4 = _mapper.Map<List<SearchFlowViewModel.ReportRow>>(searches.Where(x =>
               x.FallOfYear.HasValue
               && x.SearchCommitteeMembers.Any(y => y.Role == "Diversity Rep" && !(y.Person.InclusiveSearchDiscussions?.Any(z => z.Date.IsInFallOfYear(x.FallOfYear.Value)) ?? false))).ToList()
            .SortSearches(true));
        foreach (var row in vm.ReportRows4)
        {
            row.ActionSuffix = "?action=edit-div-rep";
            // Queues 4 to 6 are sorted with SortSearches(true) and flag HasIFOpenDate on their
            // rows, unlike queues 1 to 3.
            row.HasIFOpenDate = true;
        }

        // 5. Chair Training Needed
        vm.ReportRows5 = _mapper.Map<List<SearchFlowViewModel.ReportRow>>(searches.Where(x =>
               x.FallOfYear.HasValue 
               && x.SearchCommitteeMembers.Any(y => y.Role == "Chair" && !(y.Person.InclusiveSearchDiscussions?.Any(z => z.Date.IsInFallOfYear(x.FallOfYear.Value)) ?? false))).ToList()
            .SortSearches(true));
        foreach (var row in vm.ReportRows5)
        {
            row.ActionSuffix = "?action=edit-chair";
            row.HasIFOpenDate = true;
        }

        // 6. Inclusive Search Discussion Needed
        vm.ReportRows6 = _mapper.Map<List<SearchFlowViewModel.ReportRow>>(searches.Where(x =>
               x.SearchApprovals.Any(y => y.SubmissionType == "Initial Search Materials" && y.ResponseDate.HasValue)
               && x.SearchApprovals.Any(y => y.SubmissionType == "Inclusive Search Discussion" && !y.ResponseDate.HasValue)).ToList()
            .SortSearches(true));
        foreach (var row in vm.ReportRows6)
        {
            row.ActionSuffix = "?action=edit-inclusive-search-discussion";
            row.HasIFOpenDate = true;
        }

        // The watch stops before the select-list query here, so that query is not included in the
        // reported time.
        watch.Stop();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        // The count is the sum of all six queues, so a search listed in three queues is counted
        // three times.
        FillReportData(vm, watch, vm.ReportRows1.Count + vm.ReportRows2.Count + vm.ReportRows3.Count + vm.ReportRows4.Count + vm.ReportRows5.Count + vm.ReportRows6.Count);

        return vm;
    }

    /// <summary>
    /// Produces one row per pending approval rather than per search. A search is loaded when it has
    /// at least one submitted, unanswered approval other than a Search Request. Ended searches are
    /// excluded unless includeEndedSearches is true.
    /// </summary>
    public async Task<PendingSearchApprovalsViewModel> GetPendingSearchApprovals(List<string> fasDivisionNames, bool includeEndedSearches)
    {
        var watch = new Stopwatch();
        watch.Start();
        var searches = await _db.Searches
            .Include(m => m.SearchesAcademicUnits)
            .ThenInclude(x => x.AcademicUnit)
            .Include(m => m.SearchApprovals)
            .Where(m => m.SearchApprovals.Any(y => 
                y.SubmissionType != "Search Request" &&
                y.SubmissionDate.HasValue && 
                !y.ResponseDate.HasValue))
            .WhereIf(!includeEndedSearches, x => !x.EndDate.HasValue)
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.SearchesAcademicUnits.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        var vm = new PendingSearchApprovalsViewModel();

        foreach (var search in searches)
        {
            // The loop takes every submitted, unanswered approval of the loaded search, whatever
            // its type. For example, a search with two such approvals yields two rows that share
            // the mapped search fields.
            foreach (var appr in search.SearchApprovals.Where(y => y.SubmissionDate.HasValue && !y.ResponseDate.HasValue))
            {
                var row = _mapper.Map<PendingSearchApprovalsViewModel.ReportRow>(search);
                row.SearchApprovalId = appr.Id;
                row.SearchApprovalType = appr.SubmissionType;
                row.SubmissionDate = appr.SubmissionDate;
                vm.ReportRows.Add(row);
            }
        }

        watch.Stop();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    /// <summary>
    /// Finds milestones with a finished case of one of the three appointment case types whose offer
    /// is still neither accepted nor declined. The milestone must also have no letters, or at least
    /// one letter outside the closed statuses.
    /// </summary>
    public async Task<CaseAndLetterStatusViewModel> GetValidationCaseAndLetterStatusAsync(List<string> fasDivisionNames)
    {
        var watch = new Stopwatch();
        watch.Start();

        List<Milestone> mils = await _db.Milestones
            .Include(m => m.Case)
            .Include(m => m.Letters)
            .Include(m => m.Person.Appointments)
            .ThenInclude(app => app.AcademicUnit)
            .Where(m => string.IsNullOrEmpty(m.OfferStatus) || !(new string[] { "Offer Accepted", "Offer Declined" }.Contains(m.OfferStatus)))
            .Where(m => m.Case.NextStep == "Finished" && 
                            new string[] { "External Appointment", "Internal Fully Joint Appointment", "Internal Appointment Transfer" }.Contains(m.Case.CaseType))
            .Where(m => m.Letters.Count == 0 ||
                                m.Letters.Any(l => !new string[] { "Formally Accepted", "Informally Accepted", "Declined", "Superseded" }.Contains(l.Status)))
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.Person.Appointments.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        // Keeps only people holding an active primary appointment in an FAS unit.
        // IsActivePrimaryAppointment is a C# method and runs after loading.
        mils = mils.Where(m => m.Person.Appointments.Any(app => app.IsActivePrimaryAppointment() && app.AcademicUnit.IsFAS)).ToList();

        var vm = new CaseAndLetterStatusViewModel();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.ReportRows = _mapper.Map<List<CaseAndLetterStatusViewModel.ReportRow>>(mils);
        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    /// <summary>
    /// Lists open letters (not accepted, declined or superseded) that were never modified or were
    /// last modified at least 14 days before now.
    /// </summary>
    public async Task<LetterDateViewModel> GetValidationLetterDateAsync(List<string> fasDivisionNames)
    {
        var watch = new Stopwatch();
        watch.Start();

        List<Letter> lets = await _db.Letters
            .Include(l => l.LetterAppointments)
            .ThenInclude(la => la.AcademicUnit)
            .Include(l => l.Milestone.Person.Appointments)
            .ThenInclude(app => app.AcademicUnit)
            .Where(l => !new string[] { "Informally Accepted", "Formally Accepted", "Declined", "Superseded" }.Contains(l.Status) 
                && (!l.ModifiedOn.HasValue || l.ModifiedOn <= DateTime.Now.AddDays(-14)))
                .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.LetterAppointments.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        var vm = new LetterDateViewModel();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.ReportRows = _mapper.Map<List<LetterDateViewModel.ReportRow>>(lets);

        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    public async Task<OverdueResponsesViewModel> GetValidationOverdueResponsesAsync(List<string> fasDivisionNames)
    {
        var watch = new Stopwatch();
        watch.Start();

        // The overdue test itself lives in GetOverdueLettersQuery; this method only adds the
        // division filter on the letter's appointments and runs it.
        var lets = await GetOverdueLettersQuery()
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.LetterAppointments.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        var vm = new OverdueResponsesViewModel();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.ReportRows = _mapper.Map<List<OverdueResponsesViewModel.ReportRow>>(lets);

        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    /// <summary>
    /// Flags milestones whose retention ended as Unsuccessful but which have no departure recorded.
    /// </summary>
    public async Task<RetentionDepartureCheckViewModel> GetValidationRetentionDepartureCheckAsync(List<string> fasDivisionNames)
    {
        var watch = new Stopwatch();
        watch.Start();

        List<Milestone> rows = await _db.Milestones
            .Include(m => m.Retention)
            .Include(m => m.Departure)
            .Include(l => l.Person.Appointments)
            .ThenInclude(app => app.AcademicUnit)
            .Where(m => m.RetentionId.HasValue && m.Retention.Status == "Unsuccessful" && !m.DepartureId.HasValue)
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.Person.Appointments.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        var vm = new RetentionDepartureCheckViewModel();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.ReportRows = _mapper.Map<List<RetentionDepartureCheckViewModel.ReportRow>>(rows);

        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    /// <summary>
    /// Shows cases with a final status for one fall year, defaulting to the current one, and builds
    /// the year dropdown from the years that have TAC votes. All non-cancelled cases are loaded
    /// once and then filtered in memory for both purposes.
    /// </summary>
    public async Task<CasesAndVotesViewModel> GetValidationCasesAndVotesAsync(int? fallOfYear = default)
    {
        var watch = new Stopwatch();
        watch.Start();

        var currentFallOfYear = DateExtensions.GetFallOfYear(DateTime.Now);

        var vm = new CasesAndVotesViewModel()
        {
            ActiveFallOfYear = fallOfYear ?? currentFallOfYear,
        };

        List<Case> cases = await _db.Cases
            .Include(c => c.Votes)
            .ThenInclude(v => v.AcademicUnit)
            .Include(c => c.Milestone.Person.Appointments)
            .ThenInclude(app => app.AcademicUnit)
            .Where(c => string.IsNullOrEmpty(c.CancellationReason))
            .ToListAsync();

        // Years come only from dated TAC votes on cases that have a final status; duplicates are
        // removed.
        var years = cases.Where(c => !string.IsNullOrEmpty(c.GetFinalStatus()))
            .SelectMany(c => c.Votes)
            .Where(v => v.VotingBodyType == "TAC" && v.VoteDate.HasValue)
            .Select(v => v.VoteDate.Value.GetFallOfYear())
            .Distinct()
            .ToList();

        // The current year is always added, so the dropdown contains the default selection even
        // when no vote falls in it.
        if (!years.Contains(currentFallOfYear))
        {
            years.Add(currentFallOfYear);
        }

        // Newest year first. Each item shows GetAcademicYear's text and posts the fall year as its
        // value.
        vm.AcademicYears.AddRange(years.OrderByDescending(y => y).Select(y => new SelectListItem(y.GetAcademicYear(), y.ToString())));

        cases = cases.Where(c => c.GetAcademicFallOfYear() == vm.ActiveFallOfYear).ToList();

        vm.ReportRows = _mapper.Map<List<CasesAndVotesViewModel.ReportRow>>(cases);
        // Mapped rows without a FinalStatus are dropped after mapping, so only cases with a final
        // status remain.
        vm.ReportRows = vm.ReportRows.Where(r => !string.IsNullOrEmpty(r.FinalStatus)).ToList();
        // Rows are ordered by the first division's sort order, then department, then person name.
        vm.ReportRows = vm.ReportRows.OrderBy(c => c.FirstDivision.GetDivisionSortOrder()).ThenBy(c => c.PersonDepartment).ThenBy(c => c.PersonName).ToList();

        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    /// <summary>
    /// Lists departures dated on or before now whose date differs from the person's termination
    /// date, comparing the date parts only.
    /// </summary>
    public async Task<DepartureComparisonDateViewModel> GetValidationDepartureComparisonDateAsync(List<string> fasDivisionNames)
    {
        var watch = new Stopwatch();
        watch.Start();

        List<Milestone> rows = await _db.Milestones
            .Include(m => m.Departure)
            .Include(l => l.Person.Appointments)
            .ThenInclude(app => app.AcademicUnit)
            .Where(m => m.DepartureId.HasValue && m.Departure.DepartureDate <= DateTime.Now)
            .Where(m => m.Departure.DepartureDate.Date != m.Person.TerminationDate.Value.Date)
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.Person.Appointments.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        var vm = new DepartureComparisonDateViewModel();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.ReportRows = _mapper.Map<List<DepartureComparisonDateViewModel.ReportRow>>(rows);

        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    /// <summary>
    /// Loads every past departure and then, after mapping, keeps only rows whose leaving reason and
    /// departure type disagree.
    /// </summary>
    public async Task<DepartureComparisonReasonViewModel> GetValidationDepartureComparisonReasonAsync(List<string> fasDivisionNames)
    {
        var watch = new Stopwatch();
        watch.Start();

        List<Milestone> rows = await _db.Milestones
            .Include(m => m.Departure)
            .Include(l => l.Person.Appointments)
            .ThenInclude(app => app.AcademicUnit)
            .Where(m => m.DepartureId.HasValue && m.Departure.DepartureDate <= DateTime.Now)
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.Person.Appointments.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        var vm = new DepartureComparisonReasonViewModel();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.ReportRows = _mapper.Map<List<DepartureComparisonReasonViewModel.ReportRow>>(rows);
        // A row is kept when the two values differ, except that Other Employment with Resigned is
        // treated as agreeing. For example, "Retired" against "Resigned" is listed, while "Other
        // Employment" against "Resigned" is not.
        vm.ReportRows = vm.ReportRows.Where(r => r.LeavingReason != r.DepartureType && (r.LeavingReason != "Other Employment" || r.DepartureType != "Resigned")).ToList();


        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    } 
    
    /// <summary>
    /// Flags milestones missing an institution. One case is a milestone with a retention, departure
    /// or declined offer but no after-institution id or free text. The other is a milestone with
    /// any offer status but no before-institution id or free text.
    /// </summary>
    public async Task<MissingInstitutionViewModel> GetValidationMissingInstitutionAsync(List<string> fasDivisionNames)
    {
        var watch = new Stopwatch();
        watch.Start();

        List<Milestone> rows = await _db.Milestones
            .Include(m => m.BeforeInstitution)
            .Include(m => m.AfterInstitution)
            .Include(m => m.Person.Applicants)
            .Include(m => m.Person.Appointments)
            .ThenInclude(app => app.AcademicUnit)
            .Include(m => m.Case.Votes)
            .ThenInclude(v => v.AcademicUnit)
            .Include(m => m.Retention)
            .Include(m => m.Departure)
            .Where(m => ((m.RetentionId.HasValue || m.DepartureId.HasValue || m.OfferStatus == "Offer Declined")
                    && !m.AfterInstitutionId.HasValue && string.IsNullOrEmpty(m.AfterInstitutionOther))
                || (!String.IsNullOrEmpty(m.OfferStatus) && !m.BeforeInstitutionId.HasValue && string.IsNullOrEmpty(m.BeforeInstitutionOther)))
            .Where(m => !m.DepartureId.HasValue || new string[] { "Declined Review", "Did Not Pass Review", "Resigned" }.Contains(m.Departure.Type))
            .WhereIf(!fasDivisionNames.IsNullOrEmpty(), x => x.CaseId.HasValue ? x.Case.Votes.Where(y => y.VotingBodyType == "Department").Any(z => fasDivisionNames.Contains(z.AcademicUnit.FASDivisionName)) :
                                                                                    x.Person.Appointments.Any(y => fasDivisionNames.Contains(y.AcademicUnit.FASDivisionName)))
            .ToListAsync();

        var vm = new MissingInstitutionViewModel();
        vm.FasDivisionNameSelects = await GetFASDivisionSelectsAsync();
        vm.ReportRows = _mapper.Map<List<MissingInstitutionViewModel.ReportRow>>(rows);

        watch.Stop();
        FillReportData(vm, watch, vm.ReportRows.Count);

        return vm;
    }

    #endregion

    #region Data Extracts

    /// <summary>
    /// Default form values: as of now, FAS selected, with FAS and SEAS as the only school choices.
    /// </summary>
    public AURolesContactExportViewModel GetAURolesContactExportIndex()
    {
        return new AURolesContactExportViewModel()
        {
            AsOfDate = DateTime.Now,
            School = "FAS",
            Schools = new List<SelectListItem>() { new SelectListItem("FAS", "FAS"), new SelectListItem("SEAS", "SEAS")}
        };
    }

    /// <summary>
    /// Builds a one-table DataSet of department chairs and staff holding one of five roles on the
    /// as-of date. The role must have started on or before that date and have no end date or end on
    /// or after it. FAS filters on IsFAS and SEAS on a School containing "Engineering"; any other
    /// School value applies neither filter.
    /// </summary>
    public async Task<DataSet> GetAURolesContactExportFileAsync(AURolesContactExportViewModel vm)
    {
        var data = await _db.AcademicUnitRoles
            .Include(aur => aur.AcademicUnit)
            .Include(aur => aur.Person)
            .Where(aur => aur.StartDate <= vm.AsOfDate && (aur.EndDate == null || aur.EndDate >= vm.AsOfDate))
            .Where(aur => new string[] { "Acting Chair", "Chair", "Chair's Assistant", "Lead Administrator", "Operations Manager" }.Contains(aur.Role))
            .WhereIf(vm.School == "FAS", aur => aur.AcademicUnit.IsFAS == true)
            .WhereIf(vm.School == "SEAS", aur => aur.AcademicUnit.School.Contains("Engineering"))
            .ToListAsync();
        // Sorting by role after unit matters to the row-filling loop below, which relies on
        // holders of the same role within a unit being next to each other.
        data = data.OrderBy(aur => aur.AcademicUnit.DivisionSortOrder).ThenBy(aur => aur.AcademicUnit.AcademicUnitName).ThenBy(aur => aur.Role).ThenBy(aur => aur.Person.LastName).ToList();

        DataSet ds = new DataSet();
        DataTable dtAdmins;
        dtAdmins = ds.Tables.Add();

        // The sheet name joins the as-of date in MM-dd-yyyy form with the school's full name. Any
        // School other than FAS is named as the engineering school.
        dtAdmins.TableName = vm.AsOfDate?.ToString("MM-dd-yyyy") + " Department Chairs and Staff - " + (vm.School == "FAS" ? "Faculty of Arts and Sciences" : "School of Engineering & Applied Science");
        // The column order fixes the numeric indexes used in the switch below: 0 to 2 identify the
        // unit, 3 to 5 the assistant and phone, 6 to 7 the Chair, 8 to 10 the Acting Chair, 11 to
        // 12 the Operations Manager and 13 to 14 the Lead Administrator.
        dtAdmins.Columns.Add("Div");
        dtAdmins.Columns.Add("Department/Program/Major");
        dtAdmins.Columns.Add("Abbr.");
        dtAdmins.Columns.Add("Phone");
        dtAdmins.Columns.Add("Chair's Assistant");
        dtAdmins.Columns.Add("Chair's Assistant Email");
        dtAdmins.Columns.Add("Chair");
        dtAdmins.Columns.Add("Chair's Email");
        dtAdmins.Columns.Add("Acting Chair");
        dtAdmins.Columns.Add("Acting Chair's Term");
        dtAdmins.Columns.Add("Acting Chair's Email");
        dtAdmins.Columns.Add("Operations Manager");
        dtAdmins.Columns.Add("Operations Manager's Email");
        dtAdmins.Columns.Add("Lead Administrator");
        dtAdmins.Columns.Add("Lead Administrator's Email");

        // Each unit starts with one row. The first holder of each role fills that row; a second
        // holder of the same role goes on the next row, added if missing. Each role change resets
        // to row 0, so, for example, two Chairs followed by one Operations Manager give row 0 with
        // Chair 1 and the manager, and row 1 with Chair 2.
        foreach (var div in data.Select(i => i.AcademicUnit.FASDivisionName).Distinct())
        {
            foreach (var au in data.Where(i => i.AcademicUnit.FASDivisionName == div).Select(i => i.AcademicUnit).Distinct())
            {
                string prevRole = string.Empty;
                int rowNum = 0;

                List<DataRow> dr = new List<DataRow>();
                dr.Add(dtAdmins.NewRow());
                // Every row of a unit repeats the division, unit name and code, so the same three
                // cells are filled again for each added row.
                dr[rowNum][0] = au.FASDivisionCodeOrName;
                dr[rowNum][1] = au.AcademicUnitName;
                dr[rowNum][2] = au.Code;

                foreach (var acr in data.Where(i => i.AcademicUnit == au))
                {
                    if (acr.Role != prevRole)
                    {
                        rowNum = 0;
                        prevRole = acr.Role;
                    }
                    else
                    {
                        rowNum++;
                        if (rowNum == dr.Count)
                        {
                            dr.Add(dtAdmins.NewRow());
                            dr[rowNum][0] = au.FASDivisionCodeOrName;
                            dr[rowNum][1] = au.AcademicUnitName;
                            dr[rowNum][2] = au.Code;
                        }
                    }

                    switch (acr.Role)
                    {
                        case "Chair's Assistant":
                            // The Phone column takes the Chair's Assistant's HomePhone; other
                            // roles leave it empty.
                            dr[rowNum][3] = acr.Person.HomePhone;
                            dr[rowNum][4] = acr.Person.PrefFirstName + " " + acr.Person.PrefLastName;
                            dr[rowNum][5] = acr.Person.PrimaryWorkEmail;
                            break;
                        case "Chair":
                            dr[rowNum][6] = acr.Person.PrefFirstName + " " + acr.Person.PrefLastName;
                            dr[rowNum][7] = acr.Person.PrimaryWorkEmail;
                            break;
                        case "Acting Chair":
                            dr[rowNum][8] = acr.Person.PrefFirstName + " " + acr.Person.PrefLastName;
                            // The term reads "start - end", or "start - " with nothing after the
                            // dash when the role has no end date.
                            dr[rowNum][9] = acr.StartDate.GetDateDisplay() + " - " + (acr.EndDate.HasValue ? acr.EndDate.GetDateDisplay() ?? "" : "");
                            dr[rowNum][10] = acr.Person.PrimaryWorkEmail;
                            break;
                        case "Operations Manager":
                            dr[rowNum][11] = acr.Person.PrefFirstName + " " + acr.Person.PrefLastName;
                            dr[rowNum][12] = acr.Person.PrimaryWorkEmail;
                            break;
                        case "Lead Administrator":
                            dr[rowNum][13] = acr.Person.PrefFirstName + " " + acr.Person.PrefLastName;
                            dr[rowNum][14] = acr.Person.PrimaryWorkEmail;
                            break;
                    }
                }

                // Rows are added only after all of the unit's roles are placed, so each unit's
                // rows stay together in the table.
                foreach (DataRow drow in dr)
                {
                    dtAdmins.Rows.Add(drow);
                }
            }
        }

        return ds;
    }

    /// <summary>
    /// Produces two sheets for the Social Science division. The first lists Chairs and Acting
    /// Chairs whose role is open or ended on or after the fixed cutoff in the query. The second
    /// lists people holding an active primary Social Science appointment who sit on any committee.
    /// </summary>
    public async Task<DataSet> CurrentExport()
    {
        var data = await _db.AcademicUnitRoles
            .Include(aur => aur.AcademicUnit)
            .Include(aur => aur.Person.Appointments)
            .ThenInclude(x => x.AcademicUnit)
            .Where(aur => aur.AcademicUnit.PrimaryDivision == "Social Science")
            .Where(aur => aur.EndDate == null || aur.EndDate >= new DateTime(2010, 7, 1))
            .Where(aur => new[] { "Acting Chair", "Chair" }.Contains(aur.Role))
            .OrderBy(aur => aur.Person.PrefLastName).ThenBy(aur => aur.Person.PrefFirstName)
            .ToListAsync();

        DataSet ds = new DataSet();
        DataTable chairTable;
        chairTable = ds.Tables.Add();

        chairTable.TableName = "Social Science Chairs";
        chairTable.Columns.Add("Name");
        chairTable.Columns.Add("EID");
        chairTable.Columns.Add("UPI");
        chairTable.Columns.Add("NetID");
        chairTable.Columns.Add("Department");
        chairTable.Columns.Add("Role");
        chairTable.Columns.Add("Dates");

        // One row per distinct person. Their units and roles are joined with "; " and
        // de-duplicated, while each role's date span is listed in start-date order.
        foreach (var person in data.Select(i => i.Person).Distinct())
        {
            var chairRow = chairTable.NewRow();
            chairRow[0] = person.GetMassiveName();
            chairRow[1] = person.EmployeeId;
            chairRow[2] = person.Upi;
            chairRow[3] = person.NetId;
            var roles = data.Where(x => x.PersonId == person.Id).OrderBy(x => x.StartDate).ToList();
            chairRow[4] = string.Join("; ", roles.Select(x => x.AcademicUnit.GetCodeOrName()).Distinct());
            chairRow[5] = string.Join("; ", roles.Select(x => x.Role).Distinct());
            // The date spans are not de-duplicated, so a person who chaired twice shows two spans
            // even if the department and role appear once.
            chairRow[6] = string.Join("; ", roles.Select(x => x.StartDate.GetDateDisplay() + "-" + x.EndDate.GetDateDisplay()));
            chairTable.Rows.Add(chairRow);
        }

        // The query loads anyone with a Social Science appointment of any kind; the in-memory step
        // below keeps only those whose active primary appointment is there.
        var personData = await _db.Persons
            .Include(p => p.Appointments)
            .ThenInclude(x => x.AcademicUnit)
            .Include(x => x.CommitteeMembers)
            .ThenInclude(x => x.Committee)
            .Where(p => p.Appointments.Any(x => x.AcademicUnit.PrimaryDivision == "Social Science"))
            .OrderBy(aur => aur.PrefLastName).ThenBy(aur => aur.PrefFirstName)
            .ToListAsync();

        personData = personData.Where(x => x.Appointments.Any(y => y.IsActivePrimaryAppointment() && y.AcademicUnit.PrimaryDivision == "Social Science")).ToList();


        // The chairTable variable is reused for the second sheet; the first table is already in
        // the DataSet.
        chairTable = ds.Tables.Add();

        chairTable.TableName = "Social Science Committees";
        chairTable.Columns.Add("Name");
        chairTable.Columns.Add("EID");
        chairTable.Columns.Add("UPI");
        chairTable.Columns.Add("NetID");
        chairTable.Columns.Add("Committee");
        chairTable.Columns.Add("Role");
        chairTable.Columns.Add("Dates");

        foreach (var person in personData.Where(x => !x.CommitteeMembers.IsNullOrEmpty()))
        {
            var chairRow = chairTable.NewRow();
            chairRow[0] = person.GetMassiveName();
            chairRow[1] = person.EmployeeId;
            chairRow[2] = person.Upi;
            chairRow[3] = person.NetId;
            var roles = person.CommitteeMembers.OrderBy(x => x.StartDate);
            chairRow[4] = string.Join("; ", roles.Select(x => x.Committee.Name).Distinct());
            chairRow[5] = string.Join("; ", roles.Select(x => x.Role).Distinct());
            // Unlike the chair sheet, committee date spans are de-duplicated here.
            chairRow[6] = string.Join("; ", roles.Select(x => x.StartDate.GetDateDisplay() + "-" + x.EndDate.GetDateDisplay()).Distinct());
            chairTable.Rows.Add(chairRow);
        }

        return ds;

    }

    /// <summary>
    /// Classifies a date span against the end of December of fallOfYear Y. A span that starts on or
    /// before that day and ends after it gives "AY Y-" plus the third and fourth digits of Y+1. One
    /// ending on or before it gives "Fall Y", and one starting after it gives "Spring Y".
    /// Substring(2, 2) expects Y+1 to have at least four digits.
    /// </summary>
    string GetSemesterFromDates(int fallOfYear, DateTime startDate, DateTime endDate)
    {
        DateTime endFallSemester = new DateTime(fallOfYear, 12, 31);
        if (startDate <= endFallSemester && endDate > endFallSemester)
            return $"AY {fallOfYear}-{(fallOfYear + 1).ToString().Substring(2, 2)}";
        if (endDate <= endFallSemester)
            return $"Fall {fallOfYear}";
        if (startDate > endFallSemester)
            return $"Spring {fallOfYear}";
        return "";
    }

    #endregion
}
