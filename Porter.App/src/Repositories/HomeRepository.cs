/*
 * Builds the home-page dashboard model from several database queries: cases with a TAC vote in a
 * window around the current week, offers pending FSQ or being drafted, overdue letters, and search
 * approvals that have waited more than two days. For offers and letters, the homePage value "fas"
 * or "seas" keeps only items with a unit in the matching divisions, and "seas" also narrows cases;
 * any other value applies none of these filters. A separate lookup lists one academic unit's
 * current staff roles, sorted by role order, start date and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using NLog;
using ILogger = NLog.ILogger;
using Porter.App.Services;
using Porter.App.ViewModels.Home;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Models;

namespace Porter.App.Repositories;

public class HomeRepository(PorterDbContext db, IMapper mapper, IUserResolverService userService, ReportsRepository reportsRepository) : Repository(db), IHomeRepository
{
    private readonly IMapper _mapper = mapper;
    private readonly IUserResolverService _userService = userService;
    private readonly ReportsRepository _reportsRepository = reportsRepository;

    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public async Task<HomeViewModel> GetIndexAsync(string homePage)
    {
        HomeViewModel vm = new();

        // Compared against AcademicUnit.FASDivisionName: "fas" keeps items with any unit in one of
        // these four divisions, and "seas" keeps items with any unit in the engineering division.
        var fasDivisions = new[] {"Humanities","Social Science", "Biological Science", "Physical Science" };
        var seasDivision = "School of Engineering & Applied Science";

        List<Case>? currentCases = await GetCurrentCasesAsync();
        // Only "seas" filters cases, by the division of each vote's academic unit; "fas" keeps all
        // current cases.
        if (homePage == "seas")
            currentCases = currentCases?.Where(x => x.Votes.Any(y => y.AcademicUnit?.FASDivisionName == seasDivision)).ToList();

        // Every loaded case has a TAC vote because of the filter in GetCurrentCasesAsync, so First
        // finds one; it orders by the date of the first TAC vote, then by person name. Entries are
        // keyed by case Id, and a null list yields an empty dictionary.
        vm.CurrentCases = currentCases?.OrderBy(x => x.Votes.First(y => y.VotingBodyType == "TAC").VoteDate)
            .ThenBy(x => x.Milestone.Person.GetDisplayName())
            .ToDictionary(x => x.Id, y => GetCaseDisplayString(y)) ?? new();

        List<Milestone>? offers = await GetOffersQuery()
            .Where(x => new[] { "Pending FSQ", "Drafting Offer" }.Contains(x.OfferStatus))
            .ToListAsync();

        foreach (Milestone milestone in offers)
        {
            var aus = milestone.GetAcademicUnitsForCandidatesAndOffers();
            // Items with no academic units are skipped on every page, including pages with no
            // division filter.
            if (aus == null)
                continue;
            if (homePage == "fas" && !aus.Any(y => fasDivisions.Contains(y.FASDivisionName)))
                continue;
            if (homePage == "seas" && !aus.Any(y => seasDivision == y.FASDivisionName))
                continue;

            vm.OffersToDraft.Add(new HomeViewModel.OfferToDraft
            {
                Id = milestone.Id,
                AcademicUnits = aus,
                DivisionDisplay = aus.GetDivisionDisplayString(),
                DepartmentDisplay = aus.GetDepartmentDisplayString(false),
                Rank = milestone.GetRankDisplay(),
                Name = milestone.Person.GetDisplayName(),
                OfferStatus = milestone.OfferStatus!
            });
        }

        List<Letter>? letters = await GetOverdueLettersQuery().ToListAsync();
        foreach (Letter letter in letters)
        {
            var aus = letter.Milestone.GetAcademicUnitsForCandidatesAndOffers();
            if (aus == null)
                continue;
            if (homePage == "fas" && !aus.Any(y => fasDivisions.Contains(y.FASDivisionName)))
                continue;
            if (homePage == "seas" && !aus.Any(y => seasDivision == y.FASDivisionName))
                continue;

            vm.LettersPastResponseDeadline.Add(new HomeViewModel.LetterPastResponseDeadline
            {
                Id = letter.Id,
                AcademicUnits = aus,
                DivisionDisplay = aus.GetDivisionDisplayString(),
                DepartmentDisplay = aus.GetDepartmentDisplayString(false),
                Rank = letter.Milestone.GetRankDisplay(),
                Name = letter.Milestone.Person.GetDisplayName(),
                ResponseDeadline = letter.ResponseDeadline!.Value
            });
        }

        // Keeps approvals that have been submitted but not answered, belong to a search with no
        // end date, and are not of type "Search Request".
        List<SearchApproval>? searchApprovals = await _db.SearchApprovals
            .Include(x => x.Search.SearchesAcademicUnits).ThenInclude(x => x.AcademicUnit)
            .Where(x => x.SubmissionType != "Search Request" && x.SubmissionDate.HasValue && !x.Search.EndDate.HasValue && !x.ResponseDate.HasValue)
            .WhereIf(homePage == "fas", x => x.Search.SearchesAcademicUnits.Any(y => fasDivisions.Contains(y.AcademicUnit.FASDivisionName)))
            .WhereIf(homePage == "seas", x => x.Search.SearchesAcademicUnits.Any(y => seasDivision == y.AcademicUnit.FASDivisionName))
            .ToListAsync();

        // Only approvals submitted before midnight at the start of the day two days ago are
        // listed. For example, at 10:00 on a Thursday the cutoff is Tuesday 00:00, so items
        // submitted Monday or earlier appear. They are ordered by submission date, then division
        // order, then the first unit's name.
        foreach (SearchApproval searchApproval in searchApprovals.Where(x => x.SubmissionDate!.Value < DateTime.Now.AddDays(-2).Date).OrderBy(x => x.SubmissionDate)
            .ThenBy(x => x.Search.GetDivisionSortOrder()).ThenBy(x => x.Search.SearchesAcademicUnits.First().AcademicUnit.DisplayName))
        {
            vm.PendingSearchApprovals.Add(new HomeViewModel.PendingSearchApproval
            {
                SearchId = searchApproval.SearchId,
                ApprovalId = searchApproval.Id,
                SearchString =
                    $"{searchApproval.SubmissionDate.GetDateDisplay()} | " +
                    $"{searchApproval.Search.SearchesAcademicUnits.Select(x => x.AcademicUnit).GetDivisionDisplayString()} | " +
                    $"{searchApproval.Search.SearchesAcademicUnits.Select(x => x.AcademicUnit).GetDepartmentDisplayString(false)} | " +
                    $"{searchApproval.Search.FieldOfSpecialization} | {searchApproval.SubmissionType} | {searchApproval.Search.IFPositionId.GetInterfolioPositionLink()}"
            });
        }

        return vm;
    }

    /// <summary>
    /// Keeps cases with a non-canceled TAC vote inside the range and an empty or null cancellation
    /// reason. Votes and the person's appointments are loaded with their units, because the later
    /// filters and display strings read them.
    /// </summary>
    private async Task<List<Case>?> GetCurrentCasesAsync()
    {
        (DateTime dateStart, DateTime dateEnd) = GetCurrentCaseDateRange();

        return await _db.Cases
            .Include(x => x.Votes).ThenInclude(x => x.AcademicUnit)
            .Include(x => x.Milestone.Person.Appointments).ThenInclude(x => x.AcademicUnit)
            .Where(x => x.Votes.Any(v => v.VotingBodyType == "TAC" && v.VoteDate >= dateStart && v.VoteDate <= dateEnd && v.IsCanceled == false) && string.IsNullOrEmpty(x.CancellationReason))
            .ToListAsync();
    }

    private string GetCaseDisplayString(Case cas)
    {
        // Produces "body | date | departments | rank | name | case link". When no TAC vote exists,
        // the first two fields become "No TAC | No TAC Date".
        Vote? tac = cas.Votes.FirstOrDefault(x => x.VotingBodyType == "TAC");
        string? displayString = tac != null ? $"{tac.VotingBody} | {tac.VoteDate.GetDateDisplay()}" : "No TAC | No TAC Date";

        displayString += $" | {cas.GetDepartmentString()}";
        displayString += $" | {cas.GetRankDisplay(true)}";
        displayString += $" | {cas.Milestone.Person.GetDisplayName()}";
        displayString += $" | {cas.IFCaseId.GetInterfolioCaseLink()}";
        return displayString;
    }

    /// <summary>
    /// Widens a week back and a week forward out to full Sunday-to-Saturday weeks. For example, on
    /// a Wednesday the start moves back to the Sunday 10 days earlier and the end forward to the
    /// Saturday 10 days later. Both ends keep the current time of day.
    /// </summary>
    private KeyValuePair<DateTime, DateTime> GetCurrentCaseDateRange()
    {
        DateTime dateStart = DateTime.Now.AddDays(-7);
        DateTime dateEnd = DateTime.Now.AddDays(7);
        while (dateStart.DayOfWeek != DayOfWeek.Sunday)
            dateStart = dateStart.AddDays(-1);
        while (dateEnd.DayOfWeek != DayOfWeek.Saturday)
            dateEnd = dateEnd.AddDays(1);
        return new(dateStart, dateEnd);
    }

    public async Task<AcademicUnitRoleLookupViewModel> AcademicUnitRoleLookupAsync(int academicUnitId)
    {
        AcademicUnitRoleLookupViewModel vm = new();

        var today = DateTime.Now.GetDateOnly();

        List<AcademicUnitRole>? auRoles = await _db.AcademicUnitRoles
            .Include(x => x.AcademicUnit).Include(x => x.Person)
            .Where(x => x.AcademicUnitId == academicUnitId)
            .Where(x => new[] { "Chair", "Acting Chair", "Lead Administrator", "Operations Manager", "Chair's Assistant", "Other Admin Staff" }.Contains(x.Role))
            .Where(x => x.StartDate <= today && (!x.EndDate.HasValue || x.EndDate.Value > today))
            .ToListAsync();

        vm.AURoles = auRoles.Select(x => new AcademicUnitRoleLookupViewModel.AURole
        {
            Id = x.Id,
            PersonName = x.Person.GetDisplayName(),
            StartDate = x.StartDate,
            Role = x.Role
        }).ToList();

        // Awaited before the sort below, so the sort sees whatever RoleSortOrder values this call
        // assigns.
        await PopulateAURoleSortOrder(vm.AURoles.ToList());

        vm.AURoles = vm.AURoles.OrderBy(x => x.RoleSortOrder).ThenBy(x => x.StartDate).ThenBy(x => x.PersonName);

        return vm;
    }
}
