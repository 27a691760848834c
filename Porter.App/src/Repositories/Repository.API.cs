/*
 * Serves the app's API with lookups and small writes over the database context inherited from
 * Repository as _db. Most list methods load a whole table with related rows into memory, build a
 * display string for each row in C#, keep rows containing any of the given space-separated words,
 * and sort by that string. The Check methods look for existing records that match a person or a
 * name and report what they find in a view model. Two methods change loaded entities and pass them
 * to inherited helpers without calling SaveingChangesAsync themselves; the other writes save at
 * once.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using NLog;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Json;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Models;

namespace Porter.App.Repositories;

/// <summary>
/// The primary constructor hands the context to the base Repository, which supplies _db and the
/// helper methods used below.
/// </summary>
public class ApiRepository(PorterDbContext db) : Repository(db)
{
    /// <summary>
    /// One static logger, shared by every instance, that Log writes through.
    /// </summary>
    private static NLog.ILogger _log = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Adds or deletes a WorkdayCandidateMergeIgnores row for the candidate and Workday person
    /// pair. The action must be exactly "ignore" or "unignore", compared case-sensitively; any
    /// other value does nothing.
    /// </summary>
    public async Task WorkdayCandidateMergeIgnore(int candidatePersonId, int workdayPersonId, string action)
    {
        if (action == "ignore")
        {
            _db.WorkdayCandidateMergeIgnores.Add(new()
            {
                CandidatePersonId = candidatePersonId,
                WorkdayPersonId = workdayPersonId
            });

            await _db.SaveChangesAsync();
        }
        else if (action == "unignore")
        {
            // Only the first matching row is removed; when none exists nothing is saved.
            var ignore = await _db.WorkdayCandidateMergeIgnores.FirstOrDefaultAsync(x => x.CandidatePersonId == candidatePersonId && x.WorkdayPersonId == workdayPersonId);

            if (ignore != null)
            {
                _db.WorkdayCandidateMergeIgnores.Remove(ignore);

                await _db.SaveChangesAsync();
            }
        }
    }

    /// <summary>
    /// Loads the case through GetCase, sets the given due date on it and lets
    /// UpdateFutureApptDatesForInternalCases recompute the future appointment dates from that date.
    /// This method does not call SaveChangesAsync; the returned case carries the recomputed values.
    /// </summary>
    public async Task<Case> CalculateFutureApptDatesAsync(int caseId, DateTime? dueDate)
    {
        var result = await GetCase(caseId);

        result.DueDate = dueDate;

        UpdateFutureApptDatesForInternalCases(result);

        return result;
    }

    /// <summary>
    /// Returns an id and display-string pair for each case. The display string is built in C# after
    /// loading, so the whole Cases table is read and the filtering happens in memory.
    /// </summary>
    public async Task<IEnumerable<TinyCase>> GetTinyDashboardCasesAsync(string names)
    {
        var data = await _db.Cases
            .Include(x => x.Milestone.Person)
            .Include(x => x.Votes)
            .ThenInclude(x => x.AcademicUnit)
            .ToListAsync();

        var result = data
            .Select(x => new TinyCase(x.Id, x.GetDisplayStringForCase()));

        var nameList = new List<string>();

        if (!String.IsNullOrWhiteSpace(names))
        {
            // Empty words from repeated or edge spaces are dropped, since an empty word is
            // contained in every name.
            nameList = names.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        // A name is kept if it contains any one of the words, ignoring case; with no words
        // everything is kept. For example, "ann lee" keeps both "Smith, Ann" and "Lee, Bob".
        return result
            .Where(s => !nameList.Any() || nameList.Any(x => s.Name.Contains(x, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(s => s.Name)
            .ToList();
    }

    public async Task<IEnumerable<TinyOffer>> GetTinyDashboardOffersAsync(string names)
    {
        // Only offers with a non-empty OfferStatus are listed; GetOffersQuery supplies the base
        // query.
        var data = await GetOffersQuery()
            .Where(x => !String.IsNullOrEmpty(x.OfferStatus))
            .ToListAsync();

        var result = data
            .Select(x => new TinyOffer(x.Id, x.GetDisplayStringForOffer()));

        var nameList = new List<string>();

        if (!String.IsNullOrWhiteSpace(names))
        {
            nameList = names.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        // Uses the same any-word, case-insensitive filter as the case list, sorted A to Z by
        // display string.
        return result
            .Where(s => !nameList.Any() || nameList.Any(x => s.Name.Contains(x, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(s => s.Name)
            .ToList();
    }

    /// <summary>
    /// Loads each retention with its milestone's appointments and letters, then builds and filters
    /// display strings in memory, as the case list does.
    /// </summary>
    public async Task<IEnumerable<TinyRetention>> GetTinyDashboardRetentionsAsync(string names)
    {
        var data = await _db.Retentions
            .Include(x => x.Milestone.Person.Appointments)
            .ThenInclude(x => x.AcademicUnit)
            .Include(x => x.Milestone.Letters)
            .ThenInclude(x => x.LetterAppointments)
            .ThenInclude(x => x.AcademicUnit)
            .ToListAsync();

        var result = data
            .Select(x => new TinyRetention(x.Id, x.GetDisplayStringForRetention()));

        var nameList = new List<string>();

        if (!String.IsNullOrWhiteSpace(names))
        {
            nameList = names.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        return result
            .Where(s => !nameList.Any() || nameList.Any(x => s.Name.Contains(x, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(s => s.Name)
            .ToList();
    }

    /// <summary>
    /// Finds the search that owns the approval and applies the given submission and response dates
    /// to that approval in memory. GetAvailableSearchStatuses then works out the statuses from
    /// those dates. No dates are saved here. If no search owns the approval, null is passed on.
    /// </summary>
    public async Task<IEnumerable<SelectListItem>> GetAvailableSearchStatusesForApprovalAsync(int searchApprovalId, DateTime? submissionDate, DateTime? responseDate)
    {
        var search = await _db.Searches
            .Include(s => s.SearchApprovals)
            .Include(s => s.Milestones)
            .ThenInclude(s => s.Letters)
            .FirstOrDefaultAsync(s => s.SearchApprovals.Any(sa => sa.Id == searchApprovalId));

        if (search is not null)
        {
            // The ! holds because the search was selected for containing this approval.
            var approval = search.SearchApprovals.FirstOrDefault(x => x.Id == searchApprovalId)!;

            approval.SubmissionDate = submissionDate;
            approval.ResponseDate = responseDate;
        }

        return GetAvailableSearchStatuses(search);
    }

    /// <summary>
    /// With activeOnly false every search is listed. With activeOnly true, only searches where
    /// IsActiveSearch holds or whose FASSearchId is 9999 remain.
    /// </summary>
    public async Task<IEnumerable<TinySearch>> GetTinySearchesAsync(string names, bool activeOnly)
    {
        var data = await _db.Searches
            .Include(p => p.SearchesAcademicUnits)
            .ThenInclude(a => a.AcademicUnit)
            .ToListAsync();

        var result = data
            .Where(x => (!activeOnly || x.IsActiveSearch() || (x.FASSearchId == 9999)))
            .Select(x => new TinySearch(x.Id, x.GetSearchString()));

        var nameList = new List<string>();

        if (!String.IsNullOrWhiteSpace(names))
        {
            nameList = names.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        // Search lists sort Z to A by their search string, unlike the dashboard lists.
        return result
            .Where(s => !nameList.Any() || nameList.Any(x => s.Name.Contains(x, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(s => s.Name)
            .ToList();
    }

    /// <summary>
    /// Builds one entry per applicant, labelled with GetSearchByCandidateString; each entry's id is
    /// the applicant's Id.
    /// </summary>
    public async Task<IEnumerable<TinySearch>> GetTinySearchesByCandidateAsync(string names)
    {
        var data = await _db.Applicants
            .Include(p => p.Search.SearchesAcademicUnits)
            .ThenInclude(a => a.AcademicUnit)
            .Include(x => x.Person.Milestones)
            .ThenInclude(x => x.Letters)
            .ToListAsync();

        var result = data
            .Select(x => new TinySearch(x.Id, x.GetSearchByCandidateString()));

        var nameList = new List<string>();

        if (!String.IsNullOrWhiteSpace(names))
        {
            nameList = names.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        return result
            .Where(s => !nameList.Any() || nameList.Any(x => s.Name.Contains(x, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(s => s.Name)
            .ToList();
    }

    /// <summary>
    /// Builds one entry per committee member, so a search with three members can appear three
    /// times. Each entry has its own label, and every entry uses the SearchId as its id.
    /// </summary>
    public async Task<IEnumerable<TinySearch>> GetTinySearchesByCommitteeMemberAsync(string names)
    {
        var data = await _db.SearchCommitteeMembers
            .Include(p => p.Search.SearchesAcademicUnits)
            .ThenInclude(a => a.AcademicUnit)
            .Include(x => x.Person)
            .ToListAsync();

        var result = data
            .Select(x => new TinySearch(x.SearchId, x.GetSearchByCommitteeMemberString()));

        var nameList = new List<string>();

        if (!String.IsNullOrWhiteSpace(names))
        {
            nameList = names.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        return result
            .Where(s => !nameList.Any() || nameList.Any(x => s.Name.Contains(x, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(s => s.Name)
            .ToList();
    }

    /// <summary>
    /// Lists the searches linked to a person: any search holding one of their milestones, plus
    /// searches with FASSearchId 8888 or 9999 in which they are an applicant. This filter runs in
    /// the query, and there is no name filter.
    /// </summary>
    public async Task<IEnumerable<TinySearch>> GetTinySearchesForPersonAsync(int personId)
    {
        var data = await _db.Searches
            .Include(x => x.Applicants)
            .Include(x => x.Milestones)
            .Include(p => p.SearchesAcademicUnits)
            .ThenInclude(a => a.AcademicUnit)
            .Where(x =>
                x.Milestones.Any(y => y.PersonId == personId) ||
                (
                    (x.FASSearchId == 8888 || x.FASSearchId == 9999) && // unknown or mass
                    x.Applicants.Any(y => y.PersonId == personId)))
            .ToListAsync();

        var result = data
            .Select(x => new TinySearch(x.Id, x.GetSearchString()));

        return result
            .OrderByDescending(s => s.Name)
            .ToList();
    }

    /// <summary>
    /// Returns the unit's PrimaryArea, or an empty string when the unit is missing or its area is
    /// null.
    /// </summary>
    public async Task<string> GetDivision(int academicUnitId)
    {
        var a = await _db.AcademicUnits.FirstOrDefaultAsync(a => a.Id == academicUnitId);

        return a?.PrimaryArea ?? "";
    }

    /// <summary>
    /// Joins the distinct, non-empty PrimaryArea values of the given units with "; ", in sorted
    /// order. For example, areas Sciences, Arts and Arts give "Arts; Sciences". Unknown ids are
    /// skipped, and when no unit remains the result is "".
    /// </summary>
    public async Task<string> GetDivisions(List<int> academicUnitIds)
    {
        var units = await _db.AcademicUnits
            .Where(a => academicUnitIds.Contains(a.Id) && !string.IsNullOrEmpty(a.PrimaryArea))
            .OrderBy(a => a.PrimaryArea)
            .ToListAsync();

        if (units.IsNullOrEmpty())
        {
            return "";
        }

        return string.Join("; ", units.Select(a => a.PrimaryArea).Distinct());
    }

    /// <summary>
    /// Looks for a case of the same type and target rank for the person, with a due date close to
    /// the given one. Returns -1 when an input is missing (id 0, an empty string or no date), 0
    /// when no check applies or no case matches, and otherwise the id of the matching case.
    /// </summary>
    public async Task<int> CheckExistingNearbyCases(int personId, string caseType, DateTime? dueDate, string toRank)
    {
        if (personId == 0 || string.IsNullOrEmpty(caseType) || string.IsNullOrEmpty(toRank) || dueDate == null)
        {
            return -1;
        }

        if (caseType == "External Appointment")
        {
            return 0;
        }

        var cases = await _db.Cases
            .Include(x => x.Milestone.Person)
            .Where(x =>
                x.Milestone.PersonId == personId &&
                x.CaseType == caseType &&
                x.ToRank == toRank &&
                x.DueDate.HasValue)
            .ToListAsync();

        // The first case whose due date lies within 2 years of dueDate, as IsWithinXYearsOf judges
        // it, decides the result. There is no OrderBy, so with several close cases it is the first
        // one the database returns.
        var currentCase = cases.FirstOrDefault(x => ((DateTime)dueDate).IsWithinXYearsOf(2, x.DueDate.Value));

        return currentCase?.Id ?? 0;
    }

    /// <summary>
    /// Returns a new empty model for a null vm. Otherwise it resets IsFound to false, fills
    /// ExistingPersons with the people whose names match and with their applications, and returns
    /// the same vm.
    /// </summary>
    public async Task<ExistingCandidateViewModel> CheckExistingCandidate(ExistingCandidateViewModel vm)
    {
        if (vm is null)
        {
            return new();
        }

        vm.IsFound = false;

        // The first name may match FirstName or PrefFirstName, and the last name LastName or
        // PrefLastName, each independently and ignoring case. So a person with legal first name
        // Ann and preferred last name Lee matches a search for "Ann Lee".
        var persons = await _db.Persons
            .Include(p => p.Applicants)
            .ThenInclude(a => a.Search)
            .Include(p => p.Milestones)
            .Where(p => (p.FirstName.ToLower() == vm.FirstName.ToLower() || p.PrefFirstName.ToLower() == vm.FirstName.ToLower())
                && (p.LastName.ToLower() == vm.LastName.ToLower() || p.PrefLastName.ToLower() == vm.LastName.ToLower()))
            .ToListAsync();

        // People with applications come first, then people flagged IsInWorkday; a descending sort
        // on bool puts true before false.
        var data = persons.OrderByDescending(p => p.Applicants?.Any()).ThenByDescending(p => p.IsInWorkday).ToList();
        if (data.Any())
        {
            vm.IsFound = true;

            var personList = new List<ExistingCandidateViewModel.ExistingPerson>();

            foreach (var dbPerson in data)
            {
                var person = new ExistingCandidateViewModel.ExistingPerson
                {
                    PersonId = dbPerson.Id,
                    PersonName = dbPerson.GetSortName(),
                    NetID = dbPerson.NetId,
                    BusinessTitle = dbPerson.BusinessTitle
                };

                if (dbPerson.Applicants?.Any() ?? false)
                {
                    var candidateList = new List<ExistingCandidateViewModel.ExistingCandidate>();

                    foreach (var app in dbPerson.Applicants)
                    {
                        // OfferId and OfferStatus come from the person's first milestone on the
                        // same search, and stay null when there is no such milestone.
                        candidateList.Add(new()
                        {
                            CandidateId = app.Id,
                            CandidateName = app.GetSortName(),
                            SearchId = app.SearchId,
                            FasSearchId = app.Search?.FASSearchId,
                            OfferId = dbPerson.Milestones.FirstOrDefault(x => x.SearchId == app.SearchId)?.Id,
                            OfferStatus = dbPerson.Milestones.FirstOrDefault(x => x.SearchId == app.SearchId)?.OfferStatus
                        });
                    }

                    person.ExistingCandidates = candidateList;
                }

                personList.Add(person);
            }

            vm.ExistingPersons = personList;
        }

        return vm;
    }

    /// <summary>
    /// Reports a person's existing departure, open case, open retention or qualifying milestone,
    /// checking them in a fixed order and filling the matching ids on the model.
    /// </summary>
    public async Task<ExistingDepartureCheckViewModel?> CheckExistingDeparture(int personId)
    {
        var vm = new ExistingDepartureCheckViewModel { PersonId = personId };

        // Id 0 returns a model with only PersonId set.
        if (personId == 0)
        {
            return vm;
        }

        // Milestones are sorted by newest InitiationYear first, so each FirstOrDefault below picks
        // the most recent matching milestone.
        var milestones = await _db.Milestones
            .Include(x => x.Departure)
            .Include(x => x.Retention)
            .Include(x => x.Case.Votes)
            .Where(x => x.PersonId == personId)
            .OrderByDescending(x => x.InitiationYear)
            .ToListAsync();

        var existingDepartureId = milestones
                .FirstOrDefault(x => x.DepartureId != null)?.DepartureId;

        if (existingDepartureId != null)
        {
            vm.IsFound = true;
            vm.DepartureId = existingDepartureId;
        }

        // A case counts as open while its NextStep is anything other than "Finished".
        var existingCaseId = milestones
            .Where(x => x.CaseId != null)?
            .FirstOrDefault(x => x.Case.NextStep != "Finished")?.CaseId;

        if (existingCaseId != null)
        {
            vm.IsFound = true;
            vm.CaseId = existingCaseId;
        }

        // A retention counts as open while its Status is neither "Successful" nor "Unsuccessful".
        var existingRetentionId = milestones
            .Where(x => x.RetentionId != null)?
            .FirstOrDefault(x => !new[] { "Successful", "Unsuccessful" }.Contains(x.Retention.Status))?.RetentionId;

        if (existingRetentionId != null)
        {
            vm.IsFound = true;
            vm.RetentionId = existingRetentionId;
        }

        // An open case or retention ends the check. The milestone checks below run only when
        // neither exists, even when a departure was found.
        if (vm.CaseId != null || vm.RetentionId != null)
        {
            return vm;
        }

        // Only unsuccessful retentions that are not yet linked to a departure qualify.
        var existingUnApprovedRetentionMileStoneId = milestones.FirstOrDefault(x => x.RetentionId != null && x.DepartureId == null && x.Retention.Status == "Unsuccessful")?.Id;

        if (existingUnApprovedRetentionMileStoneId != null)
        {
            vm.IsFound = true;
            vm.MilestoneId = existingUnApprovedRetentionMileStoneId;
            vm.MilestoneType = "Retention";

            return vm;
        }


        // A finished case with no departure qualifies only when ProcessCaseRedirectConditions
        // returns a non-empty string for it. For example, a person with no open items and one
        // unsuccessful retention milestone gets MilestoneType "Retention", and this step never
        // runs.
        var existingCaseMilestoneId = milestones
            .FirstOrDefault(x =>
                x.CaseId != null && x.DepartureId == null && x.Case.NextStep == "Finished" &&
                !String.IsNullOrEmpty(ProcessCaseRedirectConditions(x.Case)))?.Id;

        if (existingCaseMilestoneId != null)
        {
            vm.IsFound = true;
            vm.MilestoneId = existingCaseMilestoneId;
            vm.MilestoneType = "Case";
        }

        return vm;
    }

    /// <summary>
    /// Writes the message at the NLog level whose name matches level, ignoring case; for example,
    /// "warn" selects Warn. An unknown name makes First throw, and the catch then logs the failure
    /// and the message at Error, so that exception does not reach the caller.
    /// </summary>
    public void Log(string level, string message)
    {
        try
        {
            _log.Log(NLog.LogLevel.AllLoggingLevels.First(l => l.Name.Equals(level, StringComparison.OrdinalIgnoreCase)), message);
        }
        catch (Exception logException)
        {
            _log.Error(logException, $"An error occurred when trying to log this in the API. Type: {level} Message: {message} Exception: {logException.Message}");
        }

    }

    /// <summary>
    /// Deletes one AppLog or ImportLog row by id, and returns false without saving when the row is
    /// not found.
    /// </summary>
    public async Task<bool> DeleteLogEntry(Constants.LogType logType, int id)
    {
        switch (logType)
        {
            case Constants.LogType.AppLog:
                var actionLog = await _db.AppLogs.FirstOrDefaultAsync(l => l.Id == id);
                if (actionLog == null)
                {
                    return false;
                }

                _db.AppLogs.Remove(actionLog);
                break;
            case Constants.LogType.ImportLog:
                var importLog = await _db.ImportLogs.FirstOrDefaultAsync(l => l.Id == id);
                if (importLog == null)
                {
                    return false;
                }

                _db.ImportLogs.Remove(importLog);
                break;
        }

        await _db.SaveChangesAsync();

        return true;
    }

    /// <summary>
    /// Returns the person's discussion dates as a list, which is empty when there are none.
    /// </summary>
    public async Task<List<InclusiveSearchDiscussion>> GetInclusiveSearchDiscussionDatesAsync(int personId)
    {
        var data = await _db.InclusiveSearchDiscussions.Where(x => x.PersonId == personId).ToListAsync();

        return data.Any() ? data.ToList() : [];
    }

    /// <summary>
    /// DateTime.Parse reads the text using the current culture and throws FormatException on text
    /// it cannot parse. The new row's Id is filled in by SaveChangesAsync and then returned.
    /// </summary>
    public async Task<int> AddInclusiveSearchDiscussionDateAsync(int personId, string date)
    {
        var dbDate = new InclusiveSearchDiscussion
        {
            PersonId = personId,
            Date = DateTime.Parse(date)
        };

        _db.InclusiveSearchDiscussions.Add(dbDate);

        await _db.SaveChangesAsync();

        return dbDate.Id;
    }

    /// <summary>
    /// An unknown id is ignored and nothing is saved.
    /// </summary>
    public async Task DeleteInclusiveSearchDiscussionDateAsync(int id)
    {
        var dbDate = await _db.InclusiveSearchDiscussions.FirstOrDefaultAsync(x => x.Id == id);

        if (dbDate == null)
        {
            return;
        }

        _db.InclusiveSearchDiscussions.Remove(dbDate);

        await _db.SaveChangesAsync();
    }
}
