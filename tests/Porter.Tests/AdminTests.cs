/*
 * Drives the Admin area of the running app end to end through signed-in HTTP clients from the
 * shared PorterApp fixture, checking pages by matching their HTML and form posts by reading their
 * JSON replies. Rows that no Admin page creates are written straight to PorterDbContext through
 * Add, each in its own DI scope, and read back the same way through Members or a new scope. Each
 * test uses its own NetIds, unit and committee names and far-future dates, so its rows stay apart
 * from those of the other tests in the same database.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Import;
using Porter.Data.Logs;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

/// <summary>
/// The "app" collection makes xUnit run these tests one at a time alongside the other classes in
/// that collection and give them all the one PorterApp instance.
/// </summary>
[Collection("app")]
public class AdminTests(PorterApp app)
{
    // Persons, academic units, committees and searches come from the Workday importer (SQL Server
    // only) or from other areas' pages, import rows and log rows from the importer and NLog: no
    // page of this area makes them, so they are written here.
    private T Add<T>(T entity) where T : class
    {
        // A fresh scope gives a new DbContext, so the entity is saved at once and the context is
        // disposed after; the returned entity carries its generated Id for later form posts.
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        db.Add(entity);
        db.SaveChanges();
        return entity;
    }

    /// <summary>
    /// Every name field is built from the NetId, which is why the pages are searched for "Test,
    /// netId (netId)".
    /// </summary>
    private Person Person(string netId) => Add(new Person { NetId = netId, FirstName = netId, LastName = "Test", PrefFirstName = netId, PrefLastName = "Test", FullLegalName = netId + " Test", IsCurrent = true });
    /// <summary>
    /// Code is the first four characters, e.g. "AuMath" gives "AuMa"; a name shorter than four
    /// characters throws ArgumentOutOfRangeException.
    /// </summary>
    private AcademicUnit Unit(string name) => Add(new AcademicUnit { AcademicUnitName = name, Code = name[..4], Subtype = "Department", FASDivisionName = "Science", IsFAS = true });
    private Committee Committee(string name) => Add(new Committee { Name = name });


    /// <summary>
    /// The body is parsed as JSON whatever the status code, so a reply that is not JSON makes
    /// JsonDocument.Parse throw.
    /// </summary>
    private static async Task<JsonElement> Post(HttpClient client, string url, params (string, string)[] fields)
    {
        var response = await client.PostAsync(url, Form(fields));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Joins every fieldError in reply order with single spaces; an empty errors array gives an
    /// empty string.
    /// </summary>
    private static string Errors(JsonElement json) => string.Join(" ", json.GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("fieldError").GetString()));

    private async Task<int> AuRole(HttpClient client, int id, int personId, int unitId, string role, string start, string end)
    {
        var json = await Post(client, "/Admin/AcademicUnitRole", ("AcademicUnitRoleId", id.ToString()), ("PersonId", personId.ToString()), ("AcademicUnitId", unitId.ToString()), ("Role", role), ("StartDate", start), ("EndDate", end));
        // A reply with no errors yields the saved academicUnitRoleId; otherwise the joined errors
        // are thrown as a plain Exception, which the tests catch with
        // Assert.ThrowsAsync<Exception>. The tests pass 0 as id for a new role and an existing id
        // to change that role.
        return json.GetProperty("errors").GetArrayLength() == 0 ? json.GetProperty("academicUnitRoleId").GetInt32() : throw new Exception(Errors(json));
    }

    /// <summary>
    /// The tests pair FallOfYear with dates from July 1 of that year to June 30 of the next, e.g.
    /// 2096 with 2096-07-01 to 2097-06-30.
    /// </summary>
    private static (string, string)[] Member(int id, int year, int personId, int committeeId, string role, string start, string end) =>
        [("CommitteeMemberId", id.ToString()), ("FallOfYear", year.ToString()), ("PersonId", personId.ToString()), ("CommitteeId", committeeId.ToString()), ("Role", role), ("StartDate", start), ("EndDate", end)];

    /// <summary>
    /// Reads from a new context, ordered by StartDate, so each call sees what the server saved.
    /// </summary>
    private List<CommitteeMember> Members(int committeeId)
    {
        using var scope = app.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<PorterDbContext>().CommitteeMembers.Where(m => m.CommitteeId == committeeId).OrderBy(m => m.StartDate).ToList();
    }

    [Fact]
    public async Task AdminIndexShowsDeveloperToolsOnlyToDevelopers()
    {
        // usr002 gets the index with the signatory link but not the developer-only Logs link,
        // which the developer client does see.
        var admin = await (await app.SignInAsync("usr002")).GetStringAsync("/Admin");
        Assert.Contains("/Admin/SignatoryLookups", admin);
        Assert.DoesNotContain("/Admin/Logs", admin);
        Assert.Contains("/Admin/Logs", await (await app.DeveloperAsync()).GetStringAsync("/Admin"));
        // The client follows the redirect, so the final request URI, not the status code, shows
        // the denial.
        var reader = await (await app.SignInAsync("usr007")).GetAsync("/Admin");
        Assert.Contains("AccessDenied", reader.RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task SignatoriesAreAddedListedAndDeleted()
    {
        var writer = await app.SignInAsync("usr003");
        var ada = Person("sigada");
        var alan = Person("sigalan");

        // A missing person fails validation while a missing Type still saves.
        Assert.Equal("Person is required.", Errors(await Post(writer, "/Admin/SignatoryLookups", ("Form.PersonId", ""), ("Form.Type", "2"))));
        Assert.True((await Post(writer, "/Admin/SignatoryLookups", ("Form.PersonId", ada.Id.ToString()), ("Form.Type", ""))).GetProperty("success").GetBoolean());
        Assert.True((await Post(writer, "/Admin/SignatoryLookups", ("Form.PersonId", alan.Id.ToString()), ("Form.Type", "2"))).GetProperty("success").GetBoolean());

        var page = await writer.GetStringAsync("/Admin/SignatoryLookups");
        Assert.Contains("Test, sigada (sigada)", page);
        // The delete id is the first data-id after the second person's cell; (?s:.*?) lets the
        // lazy match cross line breaks.
        var id = Regex.Match(page, "Test, sigalan \\(sigalan\\)</td>(?s:.*?)data-id=\"(\\d+)\"").Groups[1].Value;
        // This endpoint answers a bare true rather than the JSON object the other posts return.
        Assert.Equal("true", await (await writer.PostAsync("/Admin/DeleteSignatoryLookup", Form(("id", id)))).Content.ReadAsStringAsync());
        Assert.DoesNotContain("sigalan", await writer.GetStringAsync("/Admin/SignatoryLookups"));
    }

    [Fact]
    public async Task AcademicUnitRolesAreSavedListedDeletedAndExtended()
    {
        var writer = await app.SignInAsync("usr004");
        var ada = Person("auada");
        var alan = Person("aualan");
        var math = Unit("AuMath");
        var hist = Unit("AuHistory");

        // Both roles start 2098-07-01; the chair ends 2099-06-30 and the manager's empty end
        // leaves that role open.
        var chair = await AuRole(writer, 0, ada.Id, math.Id, "Chair", "2098-07-01", "2099-06-30");
        var manager = await AuRole(writer, 0, alan.Id, math.Id, "Operations Manager", "2098-07-01", "");
        // AsOfDate 2098-08-01 falls inside both ranges, so both people are listed for the unit.
        var page = await writer.GetStringAsync($"/Admin/AcademicUnitRoles?Filters.ReallyExists=true&Filters.AsOfDate=2098-08-01&Filters.DepartmentIds={math.Id}");
        Assert.Contains("<td>AuMath</td>", page);
        Assert.Contains("Test, auada (auada)", page);
        Assert.Contains("Test, aualan (aualan)", page);

        // Unlike the manager role saved above with an empty end, this Chair role sent with no
        // EndDate is refused as required.
        var missingEnd = await Post(writer, "/Admin/AcademicUnitRole", ("AcademicUnitRoleId", "0"), ("PersonId", ada.Id.ToString()), ("AcademicUnitId", hist.Id.ToString()), ("Role", "Chair"), ("StartDate", "2098-07-01"));
        Assert.Equal("The End Date field is required.", Errors(missingEnd));
        // 2099-01-01 to 2099-12-31 overlaps the chair's 2098-07-01 to 2099-06-30 for the same
        // person, unit and role.
        var overlap = await Assert.ThrowsAsync<Exception>(() => AuRole(writer, 0, ada.Id, math.Id, "Chair", "2099-01-01", "2099-12-31"));
        Assert.Contains("overlapping", overlap.Message);
        // An open-ended role overlaps every later one; a unit that is gone fails to save.
        Assert.Contains("overlapping", (await Assert.ThrowsAsync<Exception>(() => AuRole(writer, 0, alan.Id, math.Id, "Operations Manager", "2099-01-01", ""))).Message);
        Assert.Contains("Database Error", (await Assert.ThrowsAsync<Exception>(() => AuRole(writer, 0, ada.Id, 999999, "Chair", "2098-07-01", "2099-06-30"))).Message);

        // Moving a role to a unit and role the person already holds is refused; otherwise it moves.
        await AuRole(writer, 0, alan.Id, hist.Id, "Chair", "2090-07-01", "2091-06-30");
        // This is refused although the held 2090-07-01 to 2091-06-30 term does not overlap the
        // 2098-99 dates.
        await Assert.ThrowsAsync<Exception>(() => AuRole(writer, manager, alan.Id, hist.Id, "Chair", "2098-07-01", "2099-06-30"));
        // Keeping the Operations Manager role lets the open-ended row move from the math unit to
        // the history unit.
        await AuRole(writer, manager, alan.Id, hist.Id, "Operations Manager", "2098-07-01", "");

        Assert.True((await Post(writer, "/Admin/InitiateNewAcademicYear", ("type", "AURoles"))).GetProperty("success").GetBoolean());
        // The chair's end has moved from 06/30/2099 to 06/30/2100, shown by the listing as of
        // 2099-08-01.
        Assert.Contains("06/30/2100", await writer.GetStringAsync($"/Admin/AcademicUnitRoles?Filters.ReallyExists=true&Filters.AsOfDate=2099-08-01&Filters.DepartmentIds={math.Id}"));
        Assert.Equal("Type was not provided.", Errors(await Post(writer, "/Admin/InitiateNewAcademicYear", ("type", ""))));

        // The first delete succeeds; the second delete of the same id reports the row missing
        // instead of succeeding.
        Assert.True((await Post(writer, "/Admin/DeleteAcademicUnitRole", ("academicUnitRoleId", chair.ToString()))).GetProperty("success").GetBoolean());
        Assert.Equal("Could not find that ID in the database.", Errors(await Post(writer, "/Admin/DeleteAcademicUnitRole", ("academicUnitRoleId", chair.ToString()))));
    }

    [Fact]
    public async Task CommitteeMembersAreSavedListedAndRemovedForAYear()
    {
        var writer = await app.SignInAsync("usr005");
        var ada = Person("cmada");
        var alan = Person("cmalan");
        var committee = Committee("Cm Appointments");
        var c = committee.Id;

        // The chair covers the whole 2096-07-01 to 2097-06-30 year, while the second person starts
        // with the spring half only.
        await Post(writer, "/Admin/CommitteeMember", Member(0, 2096, ada.Id, c, "Chair", "2096-07-01", "2097-06-30"));
        await Post(writer, "/Admin/CommitteeMember", Member(0, 2096, alan.Id, c, "Member", "2097-01-01", "2097-06-30"));
        // A range that ends the day before an existing one starts is absorbed into it.
        var bridged = await Post(writer, "/Admin/CommitteeMember", Member(0, 2096, alan.Id, c, "Member", "2096-07-01", "2096-12-31"));
        // The reply carries the merged row, whose start has moved back from 2097-01-01 to
        // 2096-07-01.
        Assert.Equal("2096-07-01T00:00:00", bridged.GetProperty("startDate").GetString());
        // Both messages arrive in one errors array, end date first, and Errors joins them with a
        // space.
        Assert.Equal("The End Date field is required. The Start Date field is required.", Errors(await Post(writer, "/Admin/CommitteeMember", Member(0, 2096, ada.Id, c, "Chair", "", ""))));
        // 2097-01-01 to 2097-06-30 lies inside the chair's own row for the same committee and
        // role.
        Assert.Contains("similar Committee Member record", Errors(await Post(writer, "/Admin/CommitteeMember", Member(0, 2096, ada.Id, c, "Chair", "2097-01-01", "2097-06-30"))));

        var page = await writer.GetStringAsync($"/Admin/CommitteeMembers?Filters.ReallyExists=true&Filters.ActiveFallOfYear=2096&Filters.CommitteeIds={c}");
        Assert.Contains("Test, cmada (cmada)", page);
        // The merged row spans both halves of 2096-97, so the listing flags it as both fall and
        // spring.
        Assert.Matches("Test, cmalan \\(cmalan\\)\"[^>]*data-is-fall=\"true\" data-is-spring=\"true\"", page);

        // Fall only: the spring of the year is cut off the member's row; next year extends it.
        var alanRow = Members(c).Single(m => m.PersonId == alan.Id);
        await Post(writer, "/Admin/CommitteeMember", Member(alanRow.Id, 2096, alan.Id, c, "Member", "2096-07-01", "2096-12-31"));
        // EndDate has moved from 2097-06-30 to 2096-12-31.
        Assert.Equal(new DateTime(2096, 12, 31), Members(c).Single(m => m.PersonId == alan.Id).EndDate);
        // The error reaches errors in the JSON reply; Post does not throw on it.
        Assert.Contains("Database Error", Errors(await Post(writer, "/Admin/CommitteeMember", Member(alanRow.Id, 2096, alan.Id, 999999, "Member", "2096-07-01", "2096-12-31"))));
        Assert.True((await Post(writer, "/Admin/InitiateNewAcademicYear", ("type", "CommitteeMembers"))).GetProperty("success").GetBoolean());
        // The chair's full-year row is extended by one year, from 2097-06-30 to 2098-06-30.
        Assert.Equal(new DateTime(2098, 6, 30), Members(c).Single(m => m.PersonId == ada.Id).EndDate);

        // Removing a member for 2097-98 keeps 2096-97.
        var adaRow = Members(c).Single(m => m.PersonId == ada.Id);
        Assert.True((await Post(writer, "/Admin/DeleteCommitteeMember", ("committeeMemberId", adaRow.Id.ToString()), ("StartDate", "2097-07-01"), ("EndDate", "2098-06-30"))).GetProperty("success").GetBoolean());
        var left = Members(c).Single(m => m.PersonId == ada.Id);
        Assert.Equal((new DateTime(2096, 7, 1), new DateTime(2097, 6, 30)), (left.StartDate!.Value, left.EndDate!.Value));
        // A missing committeeMemberId is reported by name even though a date is sent.
        Assert.Equal("Committee Member ID was not provided.", Errors(await Post(writer, "/Admin/DeleteCommitteeMember", ("StartDate", "2097-07-01"))));
    }

    [Fact]
    public async Task IntegrityChecksListRepeatedRolesAndMergeAdjacentOnesForDevelopers()
    {
        var writer = await app.SignInAsync("usr006");
        var dev = await app.DeveloperAsync();
        var grace = Person("icgrace");
        var unit = Unit("IcPhysics");
        // Two back-to-back Chair terms, 2080-81 and 2081-82, for one person and unit are saved as
        // separate rows.
        await AuRole(writer, 0, grace.Id, unit.Id, "Chair", "2080-07-01", "2081-06-30");
        await AuRole(writer, 0, grace.Id, unit.Id, "Chair", "2081-07-01", "2082-06-30");
        // The 2084 term starts two years after the last one ends, so it is not adjacent.
        var later = await AuRole(writer, 0, grace.Id, unit.Id, "Chair", "2084-07-01", "2085-06-30");
        // A role widened over a later one keeps its own end when merged.
        await AuRole(writer, 0, grace.Id, unit.Id, "Chair", "2087-07-01", "2088-06-30");
        // Widening the 2084 row to end 2090-06-30 makes it cover the separate 2087-88 row.
        await AuRole(writer, later, grace.Id, unit.Id, "Chair", "2084-07-01", "2090-06-30");

        // Each listed row shows the person id and unit id in neighbouring cells with exactly this
        // newline and indentation, so the split count is a row count and breaks if the markup's
        // spacing changes.
        var cell = $"<td>{grace.Id}</td>\n                <td>{unit.Id}</td>";
        // Four of the five rows are listed.
        Assert.Equal(4, (await dev.GetStringAsync("/Admin/AcademicUnitRolesIntegrityCheck")).Split(cell).Length - 1);
        // Posting id 0 merges the rows: 2080-81 and 2081-82 become 07/01/2080 to 06/30/2082, and
        // the 2087-88 row is absorbed by the widened 2084-2090 row, leaving two.
        var merged = await (await dev.PostAsync("/Admin/AcademicUnitRolesIntegrityCheck", Form(("id", "0")))).Content.ReadAsStringAsync();
        Assert.Equal(2, merged.Split(cell).Length - 1);
        Assert.Contains("07/01/2080</td>\n                <td>06/30/2082", merged);
        Assert.Contains("07/01/2084</td>\n                <td>06/30/2090", merged);

        var committee = Committee("Ic Tenure");
        await Post(writer, "/Admin/CommitteeMember", Member(0, 2080, grace.Id, committee.Id, "Member", "2080-07-01", "2081-06-30"));
        await Post(writer, "/Admin/CommitteeMember", Member(0, 2083, grace.Id, committee.Id, "Member", "2083-07-01", "2084-06-30"));
        // These two rows are written straight to the database, since the CommitteeMember page
        // refuses a range inside an existing one, as the committee test shows.
        Add(new CommitteeMember { PersonId = grace.Id, CommitteeId = committee.Id, Role = "Member", StartDate = new DateTime(2086, 7, 1), EndDate = new DateTime(2090, 6, 30) });
        Add(new CommitteeMember { PersonId = grace.Id, CommitteeId = committee.Id, Role = "Member", StartDate = new DateTime(2087, 7, 1), EndDate = new DateTime(2088, 6, 30) });
        var members = await (await dev.PostAsync("/Admin/CommitteeMembersIntegrityCheck", Form(("id", "0")))).Content.ReadAsStringAsync();
        // Three rows remain: the 2080 and 2083 terms are not adjacent, and the 2087-88 row is
        // absorbed into 2086-2090.
        Assert.Equal(3, members.Split($"<td>{grace.Id}</td>\n                <td>{committee.Id}</td>").Length - 1);
        // Members sorts by StartDate, so Last is the 2086 row, whose 2090-06-30 end survives the
        // merge.
        Assert.Equal(new DateTime(2090, 6, 30), Members(committee.Id).Last().EndDate);

        // A writer who is not a developer is redirected to AccessDenied.
        Assert.Contains("AccessDenied", (await writer.GetAsync("/Admin/CommitteeMembersIntegrityCheck")).RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task LookupsAreAddedEditedListedAndDeleted()
    {
        var admin = await app.SignInAsync("usr001");
        var list = "/Admin/Lookups?Filters.ReallyExists=true&Filters.Type=RetentionPriority";
        // Saving a lookup answers with status 200 and no JSON body is read.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Admin/EditLookup", Form(("Id", "0"), ("Type", "RetentionPriority"), ("Name", "High"), ("SortOrder", "1")))).StatusCode);
        await admin.PostAsync("/Admin/EditLookup", Form(("Id", "0"), ("Type", "RetentionPriority"), ("Name", "Low"), ("SortOrder", "2")));
        // An empty Name with no SortOrder is refused with status 400 and a Database Error message.
        var empty = await admin.PostAsync("/Admin/EditLookup", Form(("Id", "0"), ("Type", "RetentionPriority"), ("Name", "")));
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Contains("Database Error", await empty.Content.ReadAsStringAsync());
        // A non-numeric SortOrder also gives 400, and the listing below shows that no Invalid row
        // was saved.
        var invalid = await admin.PostAsync("/Admin/EditLookup", Form(("Id", "0"), ("Type", "RetentionPriority"), ("Name", "Invalid"), ("SortOrder", "x")));
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);

        var page = await admin.GetStringAsync(list);
        // The Low row's id is read from the hidden Id input that directly precedes its Type and
        // Name inputs.
        var id = Regex.Match(page, "name=\"Id\" value=\"(\\d+)\" /><input type=\"hidden\" name=\"Type\" value=\"RetentionPriority\" /><input name=\"Name\" value=\"Low\"").Groups[1].Value;
        // The same id is renamed from Low to Lowest and given a BitFlag and a Code.
        await admin.PostAsync("/Admin/EditLookup", Form(("Id", id), ("Type", "RetentionPriority"), ("Name", "Lowest"), ("SortOrder", "3"), ("BitFlag", "true"), ("Code", "L")));
        page = await admin.GetStringAsync(list);
        Assert.Contains("value=\"High\"", page);
        Assert.Contains("value=\"Lowest\"", page);
        Assert.DoesNotContain("value=\"Invalid\"", page);
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Admin/DeleteLookup", Form(("id", id)))).StatusCode);
        Assert.DoesNotContain("value=\"Lowest\"", await admin.GetStringAsync(list));

        // The CaseType filter must list no lookup-row at all, so a CaseType lookup added by any
        // other test would fail this check.
        Assert.DoesNotContain("class=\"lookup-row\"", await admin.GetStringAsync("/Admin/Lookups?Filters.ReallyExists=true&Filters.Type=CaseType"));
    }

    [Fact]
    public async Task SearchCommitteeMembersAreValidatedThenImportedOnce()
    {
        var dev = await app.DeveloperAsync();
        var chair = Person("scchair");
        var other = Person("scother");
        var search = Add(new Search { Status = "Open" });
        var batch = new DateTime(2099, 1, 2, 3, 4, 5);
        // Both rows share one CreatedOn batch; the valid row names its people by NetId in
        // parentheses and lists the chair twice.
        Add(new ImportSearch { SearchId = search.Id, FASSearchId = 9001, IsValid = true, SearchCommitteeChair = "Chair Person (scchair)", SearchCommitteeOthers = "Other Person (scother), Chair Person (scchair)", CreatedOn = batch });
        Add(new ImportSearch { SearchId = search.Id, FASSearchId = 9002, IsValid = false, SearchCommitteeChair = "Nobody (zz999)", SearchCommitteeOthers = "no parentheses", CreatedOn = batch });

        var page = await dev.GetStringAsync("/Admin/ValidateSearchCommitteeMembers");
        // The invalid row is reported with the NetId that matched no person.
        Assert.Contains("Failed Other Regex, Could not match NetId: zz999", page);
        // The batch's CreatedOn is offered in round-trip format for the import form.
        Assert.Contains("value=\"2099-01-02T03:04:05.0000000\"", page);

        var import = (params (string, string)[] f) => Post(dev, "/Admin/ImportSearchCommitteeMembers", f);
        // The first run returns four counts joined by "|"; a second run on the same batch returns
        // all zeros, so rows are imported once.
        Assert.Equal("1|0|2|3", (await import(("ReallyDoIt", "Yeah"), ("createdOn", "2099-01-02T03:04:05"))).GetProperty("data").GetString());
        Assert.Equal("0|0|0|0", (await import(("ReallyDoIt", "Yeah"), ("createdOn", "2099-01-02T03:04:05"))).GetProperty("data").GetString());
        // "yes" instead of "Yeah" is refused.
        Assert.Equal("Confirmation parameter not received.  Will not run!", Errors(await import(("ReallyDoIt", "yes"), ("createdOn", "2099-01-02T03:04:05"))));
        Assert.Equal("Created On date parameter not received.  Will not run!", Errors(await import(("ReallyDoIt", "Yeah"))));
    }

    [Fact]
    public async Task MissingSearchApprovalsAreFilledFromTheSubmissionTypes()
    {
        var admin = await app.SignInAsync("usr001");
        var dev = await app.DeveloperAsync();
        // The filled approvals copy each submission type's BitFlag into IsHardstop, as the
        // assertion below shows.
        await admin.PostAsync("/Admin/EditLookup", Form(("Id", "0"), ("Type", "SearchApprovalSubmissionType"), ("Name", "Search Plan"), ("BitFlag", "true")));
        await admin.PostAsync("/Admin/EditLookup", Form(("Id", "0"), ("Type", "SearchApprovalSubmissionType"), ("Name", "Short List"), ("BitFlag", "false")));
        var search = Add(new Search { Status = "Open" });

        Assert.Contains("fill-form", await dev.GetStringAsync("/Admin/FillMissingSearchApprovals"));
        Assert.Equal("Confirmation parameter not received.  Will not run!", Errors(await Post(dev, "/Admin/FillMissingSearchApprovals", ("reallyDoIt", "no"))));
        Assert.Equal("Done", (await Post(dev, "/Admin/FillMissingSearchApprovals", ("reallyDoIt", "yeah"))).GetProperty("data").GetString());
        // The second run must add nothing, since the query below expects exactly one approval per
        // type for the search.
        await Post(dev, "/Admin/FillMissingSearchApprovals", ("reallyDoIt", "yeah"));

        using var scope = app.Services.CreateScope();
        var approvals = scope.ServiceProvider.GetRequiredService<PorterDbContext>().SearchApprovals.Where(a => a.SearchId == search.Id && (a.SubmissionType == "Search Plan" || a.SubmissionType == "Short List")).OrderBy(a => a.SubmissionType).ToList();
        Assert.Equal(["Search Plan:True", "Short List:False"], approvals.Select(a => $"{a.SubmissionType}:{a.IsHardstop}"));
    }

    [Fact]
    public async Task LogsAreListedByTypeAndLevelAndDeleted()
    {
        var dev = await app.DeveloperAsync();
        Assert.Contains("HTTP 500", await (await dev.GetAsync("/Error/Test500")).Content.ReadAsStringAsync());   // logged by the app
        // A row two days old is listed by default and one forty days old is not.
        Add(new AppLog { Timestamp = DateTime.Now.AddDays(-2), Level = "INFO", Message = "admin test start" });
        Add(new AppLog { Timestamp = DateTime.Now.AddDays(-40), Level = "INFO", Message = "admin test old" });
        Add(new ImportLog { Timestamp = DateTime.Now, Level = "INFO", Message = "admin test import" });

        var page = await dev.GetStringAsync("/Admin/Logs");
        Assert.Contains("admin test start", page);
        Assert.DoesNotContain("admin test old", page);
        var errors = await dev.GetStringAsync("/Admin/Logs?Filters.ReallyExists=true&Filters.LogType=AppLog&Filters.Levels=ERROR");
        // The tempered token stops at </tr>, so the match finds the data-id of the very row that
        // mentions the Test500 route.
        var errorId = Regex.Match(errors, "data-id=\"(\\d+)\">(?:(?!</tr>)[\\s\\S])*Route: /Error/Test500").Groups[1].Value;
        Assert.NotEqual("", errorId);
        Assert.DoesNotContain("admin test start", errors);
        Assert.Contains("admin test import", await dev.GetStringAsync("/Admin/Logs?Filters.ReallyExists=true&Filters.LogType=ImportLog"));

        // A reader is redirected to AccessDenied and the entry is not deleted.
        var reader = await (await app.SignInAsync("usr007")).PostAsync("/Api/DeleteLogEntry", Form(("logType", "AppLog"), ("id", errorId)));
        Assert.Contains("AccessDenied", reader.RequestMessage!.RequestUri!.ToString());
        Assert.True((await Post(dev, "/Api/DeleteLogEntry", ("logType", "AppLog"), ("id", errorId))).GetProperty("success").GetBoolean());
        // Deleting the same id again answers success false rather than an error.
        Assert.False((await Post(dev, "/Api/DeleteLogEntry", ("logType", "AppLog"), ("id", errorId))).GetProperty("success").GetBoolean());
        Assert.DoesNotContain($"data-id=\"{errorId}\"", await dev.GetStringAsync("/Admin/Logs"));
    }
}
