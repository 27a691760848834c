/*
 * Integration tests for the Reports area. A fixed set of people, units, searches, letters, cases,
 * votes, roles and Workday matches is seeded once, and users of different roles then check links,
 * rendered rows, exported Excel workbooks read with ClosedXML, and database state after a merge.
 * Every test awaits SeedAsync first. A static task means the seed runs once for the whole class
 * even though xUnit builds a new instance per test. Each seeded person is built to show up in
 * particular validation reports and stay out of others, which is what the theory's listed and
 * not-listed pairs rely on.
 */
using System.Net;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

/// <summary>
/// Reports: the index pages, the validation reports, the two Excel exports and the Workday candidate
/// merge. The records the reports read (Workday persons and appointments, searches, offers, letters,
/// cases, retentions, departures, unit roles) are written through the DbContext once: Workday data
/// comes from the importer, and the pages that enter the rest belong to other areas.
/// </summary>
[Collection("app")]
public class ReportsTests(PorterApp app)
{
    /// <summary>
    /// Static so that every test instance shares one seeding run. A seed that fails stays cached as
    /// a faulted task, so every later test rethrows the same error.
    /// </summary>
    private static Task<Seeded>? _seeded;
    /// <summary>
    /// Holds only the generated ids that the merge test needs to build its button selectors and
    /// merge pairs.
    /// </summary>
    private record Seeded(int EveId, int EveWd1, int EveWd2, int GusId, int GusWd);

    /// <summary>
    /// The first caller starts seeding and later callers await the same task instead of inserting
    /// the data again.
    /// </summary>
    private Task<Seeded> SeedAsync() => _seeded ??= SeedOnceAsync();

    private async Task<Seeded> SeedOnceAsync()
    {
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        // Letter, approval and vote dates are set relative to now, so overdue and recent checks
        // give the same result on any run day.
        var now = DateTime.Now;
        // FullLegalName is "First Last" and the work e-mail is built from the lowercase first
        // name, so each seeded person gets a distinct e-mail unless the code clears it.
        Person P(string first, string last, bool inWorkday) => new() { FirstName = first, LastName = last, PrefFirstName = first, PrefLastName = last, FullLegalName = first + " " + last, IsInWorkday = inWorkday, PrimaryWorkEmail = first.ToLower() + "@example.edu" };
        var econ = new AcademicUnit { AcademicUnitName = "Rpt Economics", Code = "RECON", FASDivisionName = "Social Science", PrimaryDivision = "Social Science", PrimaryArea = "Social Science", IsFAS = true, School = "Arts and Sciences" };
        var phys = new AcademicUnit { AcademicUnitName = "Rpt Physics", Code = "RPHYS", FASDivisionName = "Science", PrimaryDivision = "Science", PrimaryArea = "Science", IsFAS = true, School = "Arts and Sciences" };
        // A current primary appointment in the given unit, starting well before any report date
        // used here.
        Appointment Appt(AcademicUnit au) => new() { AcademicUnit = au, ApptType = "Primary", IsCurrent = true, ApptStartDate = new DateTime(2015, 7, 1) };

        // ada has a termination date and reason that differ from her departure milestone, so the
        // departure comparison reports list her by the Workday values.
        var ada = P("Ada", "Lovelace", true);
        ada.Upi = 111; ada.TerminationDate = new DateTime(2025, 6, 30); ada.LeavingReason = "Retired";
        ada.Appointments.Add(Appt(econ));
        ada.Milestones.Add(new() { InitiationYear = "2024-25", Departure = new() { Type = "Resigned", DepartureDate = new DateTime(2025, 6, 15), InitiationDate = new DateTime(2025, 1, 1) } });
        // bo's only milestone is an unsuccessful retention, which RetentionDepartureCheck lists.
        var bo = P("Bo", "Chen", true);
        bo.Appointments.Add(Appt(phys));
        bo.Milestones.Add(new() { InitiationYear = "2024-25", Retention = new() { Status = "Unsuccessful", InitiationDate = new DateTime(2024, 9, 1), StatusDate = new DateTime(2024, 12, 1) } });
        // cy has an accepted offer letter but no case on the milestone, so
        // AcceptedOffersWithoutCases lists cy.
        var cy = P("Cy", "Diaz", true);
        var accepted = new Letter { Status = "Formally Accepted", ResponseDate = new DateTime(2024, 8, 1), StartDate = new DateTime(2024, 7, 1) };
        accepted.LetterAppointments.Add(new() { AcademicUnit = phys, Rank = "Assistant Professor", ApptType = "Primary" });
        cy.Milestones.Add(new() { InitiationYear = "2024-25", OfferStatus = "Offer Accepted", Letters = { accepted } });
        var di = P("Di", "Evans", true);
        di.Appointments.Add(Appt(econ));
        // The draft letter is dated 40 days back with a deadline 5 days ago, so it counts as
        // overdue whenever the test runs.
        var draft = new Letter { Status = "Draft", LetterType = "Offer", LetterDate = now.AddDays(-40), ResponseDeadline = now.AddDays(-5) };
        draft.LetterAppointments.Add(new() { AcademicUnit = econ, Rank = "Professor", ApptType = "Primary" });
        var cas = new Case { CaseType = "External Appointment", NextStep = "Finished", FromRank = "AP", ToRank = "PROF" };
        // The department vote names RECON and is dated within the last days, which the
        // CasesAndVotes page shows as "Department RECON:".
        cas.Votes.Add(new() { VotingBodyType = "Department", AcademicUnit = econ, VoteDate = now.AddDays(-2), Verdict = true, NumYes = 9, NumNo = 1 });
        cas.Votes.Add(new() { VotingBodyType = "TAC", VoteDate = now.AddDays(-1), Verdict = true });
        di.Milestones.Add(new() { InitiationYear = "2024-25", Case = cas, Letters = { draft } });

        // Economics gets two chairs, one with a far end date and one open-ended, and two
        // operations managers; the contact export pairs them into two rows.
        econ.AcademicUnitRoles.Add(new() { Person = ada, Role = "Chair", StartDate = new DateTime(2020, 7, 1), EndDate = new DateTime(2030, 6, 30) });
        econ.AcademicUnitRoles.Add(new() { Person = bo, Role = "Chair", StartDate = new DateTime(2021, 7, 1) });
        econ.AcademicUnitRoles.Add(new() { Person = cy, Role = "Operations Manager", StartDate = new DateTime(2021, 7, 1) });
        econ.AcademicUnitRoles.Add(new() { Person = di, Role = "Operations Manager", StartDate = new DateTime(2022, 7, 1) });
        ada.CommitteeMembers.Add(new() { Committee = new() { Name = "Rpt Planning" }, Role = "Member", StartDate = new DateTime(2023, 7, 1) });

        // s1 has no approvals and no Workday person with its position id; it is the search eve
        // applied to.
        var s1 = new Search { Status = "Approved", FASSearchId = 501, IFPositionId = 6001, Level = "Tenure Track", FieldOfSpecialization = "Labor" };
        s1.SearchesAcademicUnits.Add(new() { AcademicUnit = econ, IsPrimary = true });
        var s2 = new Search { Status = "Accepting Applications", FASSearchId = 502, IFPositionId = 7777, Level = "Tenured", FieldOfSpecialization = "Optics" };
        s2.SearchesAcademicUnits.Add(new() { AcademicUnit = phys, IsPrimary = true });
        // The initial materials of s2 are submitted without a response, so s2 appears among
        // pending approvals, while s1 does not.
        s2.SearchApprovals.Add(new() { SubmissionType = "Initial Search Materials", SubmissionDate = now.AddDays(-3) });
        // 503 waits for its inclusive search discussion (Search Flow section 6).
        var s3 = new Search { Status = "Approved", FASSearchId = 503, Level = "Tenure Track", FieldOfSpecialization = "Trade" };
        s3.SearchesAcademicUnits.Add(new() { AcademicUnit = econ, IsPrimary = true });
        // s3's initial materials have been answered and its inclusive discussion has no dates yet.
        s3.SearchApprovals.Add(new() { SubmissionType = "Initial Search Materials", SubmissionDate = now.AddDays(-9), ResponseDate = now.AddDays(-8) });
        s3.SearchApprovals.Add(new() { SubmissionType = "Inclusive Search Discussion" });

        // Eve is a candidate matching two Workday persons by name; Gus matches by the position id.
        var eve = P("Eve", "Fox", false);
        // eve is a non-Workday candidate on s1, waiting to be matched to a Workday record.
        eve.Applicants.Add(new() { Search = s1, FirstName = "Eve", LastName = "Fox", FullLegalName = "Eve Fox" });
        // The two Workday records share eve's name, one in upper case, so the name match ignores
        // case; 4242 matches no seeded search.
        var eveWd1 = P("Eve", "Fox", true); eveWd1.WDIFPositionId = 4242;
        var eveWd2 = P("EVE", "FOX", true);
        eveWd1.PrimaryWorkEmail = eveWd2.PrimaryWorkEmail = null;   // work e-mails are unique
        var gus = P("Gus", "Hale", false);
        gus.Applicants.Add(new() { Search = s2, FirstName = "Gus", LastName = "Hale", FullLegalName = "Gus Hale" });
        // gusWd differs in first name, so it can match gus only through position id 7777, the
        // IFPositionId of the search gus applied to.
        var gusWd = P("Gustav", "Hale", true); gusWd.WDIFPositionId = 7777;

        db.Persons.AddRange(ada, bo, cy, di, eve, eveWd1, eveWd2, gus, gusWd);
        db.Searches.AddRange(s1, s2, s3);
        // The model's strings are required columns; what a test does not set is stored empty.
        db.ChangeTracker.DetectChanges();
        // Only non-nullable string properties that are still null are set to empty; nullable ones,
        // such as the cleared Workday e-mails, stay null.
        foreach (var p in db.ChangeTracker.Entries().SelectMany(e => e.Properties))
            if (p.Metadata.ClrType == typeof(string) && p.CurrentValue == null && !p.Metadata.IsNullable)
                p.CurrentValue = "";
        await db.SaveChangesAsync();
        // Ids exist only after the save, so the record is built last.
        return new Seeded(eve.Id, eveWd1.Id, eveWd2.Id, gus.Id, gusWd.Id);
    }

    /// <summary>
    /// The admin's index links to the merge tool and the validation reports but not to the
    /// developer export.
    /// </summary>
    [Fact]
    public async Task IndexesListTheReportsEachUserMayOpen()
    {
        var admin = await app.SignInAsync("usr001");
        var index = await admin.GetStringAsync("/Reports");
        Assert.Contains("/Reports/WorkdayCandidateMerge", index);
        Assert.Contains("/Reports/Validation\"", index);
        Assert.DoesNotContain("/Reports/CurrentExport", index);
        Assert.Contains("/Reports/Validation/MissingInstitution", await admin.GetStringAsync("/Reports/Validation"));

        // A reader sees no merge link, and opening the merge page directly ends on AccessDenied.
        var reader = await app.SignInAsync("usr007");
        Assert.DoesNotContain("WorkdayCandidateMerge", await reader.GetStringAsync("/Reports"));
        var merge = await reader.GetAsync("/Reports/WorkdayCandidateMerge");
        Assert.Contains("AccessDenied", merge.RequestMessage!.RequestUri!.ToString());
    }

    /// <summary>
    /// Each row gives a report path, optionally with a query, text that must appear, and text that
    /// must not. For example, filtering the accepted-offer report to Instructional tracks leaves no
    /// rows, so cy's name is gone and "No records found" is shown.
    /// </summary>
    [Theory]
    [InlineData("AcceptedOffersWithoutCases", "Cy Diaz", "Ada Lovelace")]
    [InlineData("AcceptedOffersWithoutCases?Filters.ReallyExists=true&Filters.Tracks=Instructional&Filters.LetterResponseDate=", "No records found", "Cy Diaz")]
    [InlineData("SearchFlow", ">501<", ">502<")]
    [InlineData("PendingSearchApprovals", "Initial Search Materials", ">501<")]
    [InlineData("CaseAndLetterStatus", "<td>AP</td>\n                <td>PROF</td>", "Cy Diaz")]
    [InlineData("LetterDate", "Di Evans", "Cy Diaz")]
    [InlineData("OverdueResponses", "Di Evans", "Cy Diaz")]
    [InlineData("RetentionDepartureCheck", "Bo Chen", "Ada Lovelace")]
    [InlineData("CasesAndVotes", "Di Evans", "Ada Lovelace")]
    [InlineData("DepartureComparisonDate", "06/30/2025", "Bo Chen")]
    [InlineData("DepartureComparisonReason", "Retired", "Bo Chen")]
    [InlineData("MissingInstitution?FasDivisionNames=Science", "Bo Chen", "Ada Lovelace")]
    public async Task ValidationReportListsItsRows(string report, string listed, string notListed)
    {
        await SeedAsync();
        var reader = await app.SignInAsync("usr008");
        // The row's report string, query included, is appended to the validation base path.
        var page = await reader.GetStringAsync("/Reports/Validation/" + report);
        Assert.Contains(listed, page);
        Assert.DoesNotContain(notListed, page);
    }

    [Fact]
    public async Task SearchFlowCountsTheRowsOfEverySection()
    {
        // Seeded data must exist before the counts are compared.
        await SeedAsync();
        var page = await (await app.SignInAsync("usr008")).GetStringAsync("/Reports/Validation/SearchFlow");
        // Splitting at the section 6 heading and taking the text after it shows that 503 appears
        // after that heading, since its inclusive discussion is still pending.
        Assert.Contains(">503<", page.Split("6. Inclusive Search Discussion Needed")[1]);
        // The total on the page must equal the number of search detail links, so every listed row
        // is counted once.
        Assert.Contains($"&middot; {Regex.Matches(page, "/Searches/Detail/").Count} row(s)", page);
    }

    [Fact]
    public async Task CasesAndVotesShowsThePostedYear()
    {
        // The default year shows Di's vote under the department heading.
        await SeedAsync();
        var reader = await app.SignInAsync("usr008");
        var page = await reader.GetStringAsync("/Reports/Validation/CasesAndVotes");
        Assert.Contains("Department RECON:", page);
        // Posting another year needs the antiforgery token from the page just read; a year with no
        // votes gives an empty report.
        var other = await reader.PostAsync("/Reports/Validation/CasesAndVotes", Form(("ActiveFallOfYear", "2001"), ("__RequestVerificationToken", Token(page))));
        var html = await other.Content.ReadAsStringAsync();
        Assert.DoesNotContain("Di Evans", html);
        Assert.Contains("No records found", html);
    }

    [Fact]
    public async Task AURolesContactExportGivesOneRowPerRepeatedRole()
    {
        await SeedAsync();
        var reader = await app.SignInAsync("usr007");
        var page = await reader.GetStringAsync("/Reports/AURolesContactExport");
        Assert.Contains("name=\"AsOfDate\"", page);
        // The export takes an as-of date and a school; the date also appears in the download's
        // file name.
        var file = await reader.PostAsync("/Reports/AURolesContactExportFile", Form(("AsOfDate", "2024-01-15"), ("School", "FAS"), ("__RequestVerificationToken", Token(page))));
        Assert.Equal("AU Roles Contact Information Export 2024-01-15.xlsx", file.Content.Headers.ContentDisposition!.FileName!.Trim('"'));
        // The stream is read back as a workbook so that cell values can be checked.
        using var book = new XLWorkbook(await file.Content.ReadAsStreamAsync());
        // Cells 1 to 15 of each used row become a string array, so the indexes below are
        // zero-based columns.
        var rows = book.Worksheet(1).RowsUsed().Select(r => r.Cells(1, 15).Select(c => c.GetString()).ToArray()).ToList();
        Assert.Equal(book.Worksheet(1).Tables.Single().RowCount(), rows.Count);   // no blank rows
        // The first used row is the header row, whose seventh column is "Chair".
        Assert.Equal("Chair", rows[0][6]);
        var econ = rows.Where(r => r[1] == "Rpt Economics").ToList();
        // Two chairs and two operations managers, each sorted by last name, share two rows.
        Assert.Equal(2, econ.Count);
        // The first Economics row pairs the chair and the operations manager who sort first by
        // last name; the second row carries the other chair's e-mail.
        Assert.Equal(("Bo Chen", "Cy Diaz", "ada@example.edu"), (econ[0][6], econ[0][11], econ[1][7]));
        Assert.Equal("Di Evans", econ[1][11]);
    }

    [Fact]
    public async Task CurrentExportIsForTheDeveloper()
    {
        await SeedAsync();
        var admin = await app.SignInAsync("usr001");
        // After DeveloperAsync, the admin is still refused the export and only the devuser1
        // account reaches it.
        await app.DeveloperAsync();
        Assert.Contains("AccessDenied", (await admin.GetAsync("/Reports/CurrentExport")).RequestMessage!.RequestUri!.ToString());

        var dev = await app.SignInAsync("devuser1");
        Assert.Contains("/Reports/CurrentExport", await dev.GetStringAsync("/Reports"));
        var file = await dev.GetAsync("/Reports/CurrentExport");
        using var book = new XLWorkbook(await file.Content.ReadAsStreamAsync());
        // Each chair row is reduced to name, unit code and role joined by "|"; row 0 is the
        // header.
        var chairs = book.Worksheet("Social Science Chairs").RowsUsed().Select(r => r.Cell(1).GetString() + "|" + r.Cell(5).GetString() + "|" + r.Cell(6).GetString()).ToList();
        // Roles ending on or after 7/1/2010 are read, and the open-ended chair is still serving.
        Assert.Equal(3, chairs.Count);
        // The open-ended chair is listed, and sorts before the chair with an end date by last
        // name.
        Assert.Matches("^Chen, Bo.*\\|RECON\\|Chair$", chairs[1]);
        Assert.Matches("^Lovelace, Ada.*\\|RECON\\|Chair$", chairs[2]);
        var committees = book.Worksheet("Social Science Committees").RowsUsed().Select(r => r.Cell(1).GetString() + "|" + r.Cell(5).GetString()).ToList();
        // A header plus the single committee membership seeded.
        Assert.Equal(2, committees.Count);
        Assert.Matches("^Lovelace, Ada.*\\|Rpt Planning$", committees[1]);
    }

    [Fact]
    public async Task WorkdayCandidatesAreIgnoredAndMerged()
    {
        var s = await SeedAsync();
        var admin = await app.SignInAsync("usr001");
        var page = await admin.GetStringAsync("/Reports/WorkdayCandidateMerge");
        // Both same-name Workday records are offered for eve, and gus is offered by position id;
        // each pair has its own Select button.
        Assert.Contains($"data-can-id=\"{s.EveId}\" data-wd-id=\"{s.EveWd1}\">Select</button>", page);
        Assert.Contains($"data-can-id=\"{s.EveId}\" data-wd-id=\"{s.EveWd2}\">Select</button>", page);
        Assert.Contains($"data-can-id=\"{s.GusId}\" data-wd-id=\"{s.GusWd}\">Select</button>", page);

        // Ignore, un-ignore and ignore again, as the page's buttons do.
        foreach (var action in new[] { "ignore", "unignore", "ignore" })
        {
            // Each ignore or unignore call answers with the literal text "true".
            var ignored = await admin.PostAsync("/api/WorkdayCandidateMergeIgnore", Form(("candidatePersonId", s.EveId.ToString()), ("workdayPersonId", s.EveWd2.ToString()), ("action", action)));
            Assert.Equal("true", await ignored.Content.ReadAsStringAsync());
        }
        // A reader posting the same unignore call is sent to AccessDenied, so the pair stays
        // ignored.
        var reader = await (await app.SignInAsync("usr007")).PostAsync("/api/WorkdayCandidateMergeIgnore", Form(("candidatePersonId", s.EveId.ToString()), ("workdayPersonId", s.EveWd2.ToString()), ("action", "unignore")));
        Assert.Contains("AccessDenied", reader.RequestMessage!.RequestUri!.ToString());
        page = await admin.GetStringAsync("/Reports/WorkdayCandidateMerge");
        // After the last ignore, the pair shows an Un-Ignore button instead of Select.
        Assert.Contains($"data-can-id=\"{s.EveId}\" data-wd-id=\"{s.EveWd2}\">Un-Ignore</button>", page);

        // An empty merge list fails validation and merges nothing.
        var empty = await admin.PostAsync("/Reports/WorkdayCandidateMerge", Form(("CandidatesToMerge", ""), ("__RequestVerificationToken", Token(page))));
        var emptyHtml = await empty.Content.ReadAsStringAsync();
        Assert.Contains("The CandidatesToMerge field is required.", emptyHtml);
        Assert.DoesNotContain("successfully merged", emptyHtml);

        // Gus is merged; the second pair names a candidate that does not exist and fails alone.
        var merged = await admin.PostAsync("/Reports/WorkdayCandidateMerge", Form(("CandidatesToMerge", $"[{s.GusId}:{s.GusWd}][999999:{s.EveWd1}]"), ("__RequestVerificationToken", Token(page))));
        // The page is HTML-decoded first so that the message text can be matched as plain text.
        var html = WebUtility.HtmlDecode(await merged.Content.ReadAsStringAsync());
        Assert.Contains("Merging of Candidate: 999999 into Workday Person: " + s.EveWd1 + " failed with message: Candidate person 999999 not found.", html);
        Assert.Contains("some Candidates may have been successfully merged", html);
        // The merged candidate disappears from the page, while eve, who was not merged, is still
        // listed.
        Assert.DoesNotContain($"data-can-id=\"{s.GusId}\"", html);
        Assert.Contains($"data-can-id=\"{s.EveId}\"", html);

        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        // The merged candidate person is deleted, and the application now points to the Workday
        // person.
        Assert.False(await db.Persons.AnyAsync(p => p.Id == s.GusId));
        Assert.Equal(s.GusWd, (await db.Applicants.SingleAsync(a => a.FullLegalName == "Gus Hale")).PersonId);
    }
}
