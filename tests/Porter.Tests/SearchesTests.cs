/*
 * Integration tests for the Searches pages and their JSON endpoints, run against the shared app
 * fixture with a single signed-in user. WriterAsync seeds the lookup values, two academic units
 * and two people directly in the database, but only once per test run, and it stores their ids in
 * static fields. SearchForm builds the search form body, and CreateAsync posts it and reads the
 * new id from the redirected path. The JSON endpoints answer with objects holding success, errors
 * (each with a fieldError), data and id. PostJsonAsync and Errors read those objects, so the tests
 * can compare exact error lists in order.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

[Collection("app")]
public class SearchesTests(PorterApp app)
{
    /// <summary>
    /// xUnit creates a new class instance for every test, so these ids are static in order to
    /// outlive a single test. A value of 0 in _chemistry means nothing has been seeded yet.
    /// </summary>
    private static int _chemistry, _history, _ada, _alan;

    /// <summary>
    /// The search lookups, and the academic units and faculty the importer brings from Workday:
    /// no page of the app enters them.
    /// </summary>
    private async Task<HttpClient> WriterAsync()
    {
        // The scope and its DbContext are disposed when the method returns, after sign-in. The
        // sign-in itself does not use this context.
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        if (_chemistry == 0)
        {
            // Checks the database before adding, so a lookup row that already exists is not
            // inserted again. Rows added within the same call count only after SaveChangesAsync.
            void Add(string type, string name, string code = "", bool? flag = null)
            {
                if (!db.LookupValues.Any(x => x.Type == type && x.Name == name))
                    db.LookupValues.Add(new LookupValue { Type = type, Name = name, Code = code, BitFlag = flag });
            }
            Add("SearchLevel", "Assistant Professor", "AP");
            Add("SearchLevel", "Tenured Professor", "TP");
            foreach (var status in new[] { "Pending Approval", "Approved", "Accepting Applications", "Canceled" })
                Add("SearchStatus", status);
            foreach (var type in new[] { "Search Request", "Initial Search Materials", "Inclusive Search Discussion", "Faculty Search Report", "Interview Approval Form" })
                Add("SearchApprovalSubmissionType", type, flag: type != "Interview Approval Form");
            Add("SearchCommitteeMemberRole", "Chair");
            Add("SearchCommitteeMemberRole", "Member");
            AcademicUnit Unit(string name, string code, string division) => new() { AcademicUnitName = name, Code = code, Subtype = "Department", FASDivisionName = division, IsFAS = true };
            var chemistry = Unit("Chemistry", "CHEM", "Science");
            var history = Unit("History", "HIST", "Arts and Humanities");
            var ada = new Person { FirstName = "Ada", LastName = "Lovelace", PrefFirstName = "Ada", PrefLastName = "Lovelace", FullLegalName = "Ada Lovelace", NetId = "alove", IsCurrent = true };
            var alan = new Person { FirstName = "Alan", LastName = "Turing", PrefFirstName = "Alan", PrefLastName = "Turing", FullLegalName = "Alan Turing", NetId = "aturi", IsCurrent = true };
            db.AddRange(chemistry, history, ada, alan);
            // SaveChangesAsync assigns the generated ids, and only then are they copied into the
            // statics.
            await db.SaveChangesAsync();
            (_chemistry, _history, _ada, _alan) = (chemistry.Id, history.Id, ada.Id, alan.Id);
        }
        return await app.SignInAsync("usr003");
    }

    /// <summary>
    /// Reads the FAS search id that the create page fills in ahead of time. The pattern allows
    /// other attributes between id and value, and a missing match makes int.Parse throw.
    /// </summary>
    private static async Task<int> NewFasSearchIdAsync(HttpClient client) =>
        int.Parse(Regex.Match(await client.GetStringAsync("/Searches/Create"), "id=\"Form_FASSearchId\"[^>]*value=\"(\\d+)\"").Groups[1].Value);

    /// <summary>
    /// Departments are posted with explicit Index entries so the binder accepts the indexed list,
    /// and only the first one is marked primary. A key in more replaces the base field with that
    /// key. For example, ("Form.SearchStatus", "Canceled") drops Pending Approval and appends
    /// Canceled. A null value removes the field and adds nothing in its place.
    /// </summary>
    private static FormUrlEncodedContent SearchForm(int id, int fasSearchId, string field, int[] departments, params (string Key, string Value)[] more)
    {
        var fields = new List<(string, string)> { ("Form.Id", id.ToString()), ("Form.FASSearchId", fasSearchId.ToString()), ("Form.FallOfYear", "2026"),
            ("Form.FieldOfSpecialization", field), ("Form.SearchStatus", "Pending Approval"), ("Form.Level", "Assistant Professor"), ("Form.NumOpenings", "1"), ("Form.NumOpeningsRemain", "1") };
        for (var i = 0; i < departments.Length; i++)
        {
            fields.Add(("Form.Departments.Index", i.ToString()));
            fields.Add(($"Form.Departments[{i}].AcademicUnitId", departments[i].ToString()));
            if (i == 0) fields.Add(($"Form.Departments[{i}].IsPrimary", "true"));
        }
        var keys = more.Select(m => m.Key).ToHashSet();
        // A null value leaves the field out.
        return Form(fields.Where(f => !keys.Contains(f.Item1)).Concat(more.Where(m => m.Value != null)).ToArray());
    }

    /// <summary>Creates a search through the create page and returns its id.</summary>
    private static async Task<int> CreateAsync(HttpClient client, string field, int[] departments, params (string Key, string Value)[] more)
    {
        var response = await client.PostAsync("/Searches/Create", SearchForm(0, await NewFasSearchIdAsync(client), field, departments, more));
        // Depends on the redirect to /Searches/{id} after a successful create. A failed create has
        // no match, and int.Parse throws.
        return int.Parse(Regex.Match(response.RequestMessage!.RequestUri!.AbsolutePath, "^/Searches/(\\d+)$").Groups[1].Value);
    }

    /// <summary>
    /// Called with no fields, this posts an empty form, which the missing-id checks depend on.
    /// </summary>
    private static async Task<JsonElement> PostJsonAsync(HttpClient client, string url, params (string Key, string Value)[] fields) =>
        await (await client.PostAsync(url, Form(fields))).Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>
    /// Throws if the response has no errors property, so it is used only on responses that always
    /// include that array.
    /// </summary>
    private static string[] Errors(JsonElement json) => json.GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("fieldError").GetString()!).ToArray();

    [Fact]
    public async Task CreateListFilterAndOpenSearches()
    {
        var client = await WriterAsync();
        var missing = await client.PostAsync("/Searches/Create", SearchForm(0, await NewFasSearchIdAsync(client), "", [_chemistry]));
        Assert.Contains("The Field of Specialization field is required.", await missing.Content.ReadAsStringAsync());

        var organic = await CreateAsync(client, "Organic Chemistry", [_chemistry]);
        // Medieval History has History as its primary department and Chemistry as a second one.
        // The list joins their divisions with "; ", which the filter assertion relies on.
        var medieval = await CreateAsync(client, "Medieval History", [_history, _chemistry]);
        var detail = await client.GetStringAsync($"/Searches/{medieval}");
        Assert.Contains("Medieval History", detail);
        Assert.Contains("History (HIST)", detail);

        // Filtering by the History department shows Medieval History and hides Organic Chemistry.
        var filtered = await client.GetStringAsync($"/Searches?ReallyExists=true&DepartmentIds={_history}");
        Assert.Contains($"href=\"/Searches/{medieval}\"", filtered);
        Assert.DoesNotContain($"href=\"/Searches/{organic}\"", filtered);
        Assert.Contains("Arts and Humanities; Science", filtered);
        // The filters are kept in the session for the next unfiltered visit.
        Assert.DoesNotContain($"href=\"/Searches/{organic}\"", await client.GetStringAsync("/Searches"));
        // ReallyExists=true with no other filters replaces the stored department filter, so
        // Organic Chemistry shows again.
        Assert.Contains($"href=\"/Searches/{organic}\"", await client.GetStringAsync("/Searches?ReallyExists=true"));
    }

    [Fact]
    public async Task InlineEditSavesOrShowsTheFormAgain()
    {
        var client = await WriterAsync();
        var id = await CreateAsync(client, "Topology", [_chemistry]);
        var edit = await client.GetStringAsync($"/Searches/SearchDetailEdit/{id}");
        Assert.Contains("id=\"department-table\"", edit);
        // The FAS id is taken from the edit page so that the saves below keep the search's own id
        // instead of taking a fresh one.
        var fasSearchId = int.Parse(Regex.Match(edit, "id=\"Form_FASSearchId\"[^>]*value=\"(\\d+)\"").Groups[1].Value);

        // An end date while one opening remains is rejected. The response is the edit-form partial
        // again, not the view partial.
        var bad = await client.PostAsync("/Searches/SearchDetailEdit", SearchForm(id, fasSearchId, "Topology", [_chemistry], ("Form.EndDate", "2026-12-01")));
        var badHtml = await bad.Content.ReadAsStringAsync();
        Assert.Contains("search-detail-edit-form", badHtml);
        Assert.Contains("End Date should be empty while remaining openings exist.", badHtml);

        // Saving with only History replaces the department list, so Chemistry no longer shows in
        // the view partial.
        var saved = await client.PostAsync("/Searches/SearchDetailEdit", SearchForm(id, fasSearchId, "Algebraic Topology", [_history], ("Form.Notes", "Shortlist in March")));
        var view = await saved.Content.ReadAsStringAsync();
        Assert.Contains("search-detail-view", view);
        Assert.Contains("Algebraic Topology", view);
        Assert.Contains("History (HIST)", view);
        Assert.DoesNotContain("Chemistry (CHEM)", view);

        // Id 999999 is taken to be absent, so the save reports that the search could not be
        // loaded.
        var gone = await client.PostAsync("/Searches/SearchDetailEdit", SearchForm(999999, await NewFasSearchIdAsync(client), "Topology", [_chemistry]));
        Assert.Contains("Could not load existing search for save.", await gone.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CandidatesAndOffersTabsListTheSearch()
    {
        var client = await WriterAsync();
        var id = await CreateAsync(client, "Genetics", [_chemistry]);
        // A new search has no candidates and no offers, and each tab shows its empty-list text.
        Assert.Contains("No candidates.", await client.GetStringAsync($"/Searches/CandidateDetail?searchId={id}"));
        Assert.Contains("No offers.", await client.GetStringAsync($"/Searches/OfferDetail?searchId={id}"));
    }

    [Fact]
    public async Task LinkedSearchesAreAddedAndRemoved()
    {
        var client = await WriterAsync();
        var first = await CreateAsync(client, "Optics", [_chemistry]);
        var second = await CreateAsync(client, "Photonics", [_chemistry]);
        // The second search is offered as an option on the first search's page, so it can be
        // linked from there.
        Assert.Contains($"<option value=\"{second}\">", await client.GetStringAsync($"/Searches/{first}"));

        // An empty errors array means the link was added.
        Assert.True(Errors(await PostJsonAsync(client, "/Searches/AddLinkedSearch", ("primarySearchId", first.ToString()), ("relatedSearchId", second.ToString()))).Length == 0);
        // The link shows from both searches, but is stored from the primary one.
        Assert.Contains($"data-id=\"{first}\"", await client.GetStringAsync($"/Searches/{second}"));
        // Removing the link from the other side fails, because the lookup uses the primary search
        // id it was stored under.
        Assert.Equal(["Could not find that ID in the database."], Errors(await PostJsonAsync(client, "/Searches/RemoveLinkedSearch", ("primarySearchId", second.ToString()), ("relatedSearchId", first.ToString()))));
        Assert.True((await PostJsonAsync(client, "/Searches/RemoveLinkedSearch", ("primarySearchId", first.ToString()), ("relatedSearchId", second.ToString()))).GetProperty("success").GetBoolean());

        // The milestone count comes back as a string in data. An unknown id returns success false
        // instead of a count.
        var count = await client.GetFromJsonAsync<JsonElement>($"/Searches/NumMilestonesInSearch/{first}");
        Assert.Equal("0", count.GetProperty("data").GetString());
        Assert.False((await client.GetFromJsonAsync<JsonElement>("/Searches/NumMilestonesInSearch/999999")).GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task ApprovalsAreAddedPostedAndDeleted()
    {
        var client = await WriterAsync();
        var id = await CreateAsync(client, "Robotics", [_chemistry]);
        var approvals = await client.GetStringAsync($"/Searches/SearchApprovalsDetail/{id}");
        // A new search starts with its four default approvals.
        Assert.Equal(4, Regex.Matches(approvals, "data-approval-id=").Count);
        // The approval id is read from the data attributes of the Search Request row.
        var request = Regex.Match(approvals, "data-approval-id=\"(\\d+)\" data-submission-type=\"Search Request\"").Groups[1].Value;

        Assert.True((await PostJsonAsync(client, "/Searches/AddSearchApproval", ("searchId", id.ToString()), ("submissionType", "Interview Approval Form"))).GetProperty("success").GetBoolean());
        var added = Regex.Match(await client.GetStringAsync($"/Searches/SearchApprovalsDetail/{id}"), "data-approval-id=\"(\\d+)\" data-submission-type=\"Interview Approval Form\"").Groups[1].Value;

        // Asks which search statuses the approval allows for these dates before posting Approved.
        // After the post, the search's status display shows Approved.
        var statuses = await client.GetStringAsync($"/Api/GetAvailableSearchStatusesForApproval?searchApprovalId={request}&submissionDate=2026-11-01&responseDate=2026-11-15");
        Assert.Contains("\"Approved\"", statuses);
        Assert.True((await PostJsonAsync(client, "/Searches/PostSearchApproval", ("approvalId", request), ("submissionType", "Search Request"), ("submissionDate", "2026-11-01"), ("responseDate", "2026-11-15"), ("searchStatus", "Approved"))).GetProperty("success").GetBoolean());
        Assert.Contains("id=\"SearchStatusDisplay\">Approved<", await client.GetStringAsync($"/Searches/SearchDetailView/{id}"));

        // The approval deleted is the one added by hand. Deleting with no id, and then deleting
        // the same id again, each give a different single error.
        Assert.True((await PostJsonAsync(client, "/Searches/DeleteSearchApproval", ("id", added))).GetProperty("success").GetBoolean());
        Assert.Equal(["Search Approval ID was not provided."], Errors(await PostJsonAsync(client, "/Searches/DeleteSearchApproval")));
        Assert.Equal(["Could not find that ID in the database."], Errors(await PostJsonAsync(client, "/Searches/DeleteSearchApproval", ("id", added))));
    }

    [Fact]
    public async Task CommitteeMembersAndDiscussionDates()
    {
        var client = await WriterAsync();
        var id = await CreateAsync(client, "Cryptography", [_history]);
        // The discussion date is stored for the person through the API, not on a committee member.
        // It is found again by person and fall year, and comes back formatted month/day/year.
        var date = await client.PostAsJsonAsync("/api/InclusiveSearchDiscussionDates", new { PersonId = _ada, MyDate = "2026-10-05" });
        Assert.True((await date.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("success").GetBoolean());
        var found = await client.GetFromJsonAsync<JsonElement>($"/Searches/GetInclusiveSearchDiscussionDate?personId={_ada}&searchFallOfYear=2026");
        Assert.Contains("10/05/2026", found.GetProperty("data").GetString());
        // Leaving out searchFallOfYear gives the parameter error instead of an empty result.
        Assert.Equal(["Parameters are incorrect."], Errors(await client.GetFromJsonAsync<JsonElement>($"/Searches/GetInclusiveSearchDiscussionDate?personId={_ada}")));

        // Person 0 and a missing role are reported together, person first.
        Assert.Equal(["Please select a valid Person from the list.", "Please select a Role."], Errors(await PostJsonAsync(client, "/Searches/PostSearchCommitteeMember", ("searchId", id.ToString()), ("personId", "0"))));
        Assert.True((await PostJsonAsync(client, "/Searches/PostSearchCommitteeMember", ("searchId", id.ToString()), ("personId", _ada.ToString()), ("role", "Chair"))).GetProperty("success").GetBoolean());
        // This member is posted with its own discussion date, and the returned id is kept for the
        // delete further down.
        var turing = await PostJsonAsync(client, "/Searches/PostSearchCommitteeMember", ("searchId", id.ToString()), ("personId", _alan.ToString()), ("role", "Member"), ("inclusiveSearchDiscussionDate", "2026-09-20"));
        // The same person added to the same search again is rejected as a duplicate.
        Assert.Equal(["Search Committee Member already exists."], Errors(await PostJsonAsync(client, "/Searches/PostSearchCommitteeMember", ("searchId", id.ToString()), ("personId", _alan.ToString()), ("role", "Member"))));
        // A searchCommitteeMemberId that does not exist turns the post into an update that fails
        // with the not-found error.
        Assert.Equal(["Could not find that ID in the database."], Errors(await PostJsonAsync(client, "/Searches/PostSearchCommitteeMember", ("searchCommitteeMemberId", "999999"), ("searchId", id.ToString()), ("personId", _alan.ToString()), ("role", "Chair"))));

        var members = await client.GetStringAsync($"/Searches/SearchCommitteeMembersDetail/{id}");
        // The chair's date comes from the date stored through the API, and the member's date from
        // the one posted with the member.
        Assert.Matches("Ada Lovelace</td>\\s*<td>Chair</td>\\s*<td>10/05/2026</td>", members);
        Assert.Matches("Alan Turing</td>\\s*<td>Member</td>\\s*<td>09/20/2026</td>", members);

        Assert.True((await PostJsonAsync(client, "/Searches/DeleteSearchCommitteeMember", ("id", turing.GetProperty("id").GetInt32().ToString()))).GetProperty("success").GetBoolean());
        Assert.DoesNotContain("Alan Turing", await client.GetStringAsync($"/Searches/SearchCommitteeMembersDetail/{id}"));
        // Deleting the committee member leaves the discussion date created with it. The API still
        // returns that date, and it has to be deleted separately with a JSON body on a DELETE
        // request.
        var dates = await client.GetFromJsonAsync<JsonElement>($"/api/InclusiveSearchDiscussionDates/{_alan}");
        var delete = new HttpRequestMessage(HttpMethod.Delete, "/api/InclusiveSearchDiscussionDates") { Content = JsonContent.Create(new { Id = dates[0].GetProperty("id").GetInt32() }) };
        await client.SendAsync(delete);
        Assert.Equal(0, (await client.GetFromJsonAsync<JsonElement>($"/api/InclusiveSearchDiscussionDates/{_alan}")).GetArrayLength());
    }

    [Fact]
    public async Task SearchRulesAreCheckedTogether()
    {
        var client = await WriterAsync();
        // This id is read before Ecology is created, and Ecology is then saved with the same id,
        // as the duplicate-id message below shows.
        var taken = await NewFasSearchIdAsync(client);
        await CreateAsync(client, "Ecology", [_chemistry]);
        // One post breaks five rules: a reused FAS id, no primary department, a West Campus
        // Institute with no matching flag, the same department twice, and Canceled with no end
        // date. All five messages must appear in the single response.
        var response = await client.PostAsync("/Searches/Create", SearchForm(0, taken, "Botany", [_chemistry, _chemistry],
            ("Form.Departments[0].IsPrimary", null!), ("Form.WestCampusInstitute", "Quantum Institute"), ("Form.SearchStatus", "Canceled"), ("Form.NumOpeningsRemain", "0")));
        var html = await response.Content.ReadAsStringAsync();
        Assert.Contains("This Fensania Search ID already exists in another search.", html);
        Assert.Contains("At least one primary department is required for a search.", html);
        Assert.Contains("Should be Yes when West Campus Institute is defined.", html);
        Assert.Contains("Duplicate Departments Specified.", html);
        Assert.Contains("End Date is required for the selected Search Status.", html);

        // taken + 1 avoids the duplicate-id error, so the only rule left to fail is the missing
        // Date Advertised for Accepting Applications.
        var accepting = await client.PostAsync("/Searches/Create", SearchForm(0, taken + 1, "Botany", [_chemistry], ("Form.SearchStatus", "Accepting Applications")));
        Assert.Contains("Date Advertised is required for the selected Search Status.", await accepting.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EndedSearchesShowOnlyWithShowAllOrTheirId()
    {
        var client = await WriterAsync();
        var fasSearchId = await NewFasSearchIdAsync(client);
        // A Canceled search with a past end date and no openings left is hidden from the default
        // list, which shows only active searches.
        var ended = await CreateAsync(client, "Paleontology", [_history], ("Form.SearchStatus", "Canceled"), ("Form.EndDate", "2020-01-15"), ("Form.NumOpeningsRemain", "0"));
        Assert.DoesNotContain($"href=\"/Searches/{ended}\"", await client.GetStringAsync("/Searches?ReallyExists=true"));
        Assert.Contains($"href=\"/Searches/{ended}\"", await client.GetStringAsync("/Searches?ReallyExists=true&ShowAll=true"));
        // Filtering by its FAS id alone shows the ended search anyway.
        Assert.Contains($"href=\"/Searches/{ended}\"", await client.GetStringAsync($"/Searches?ReallyExists=true&FASSearchId={fasSearchId}"));
        // With another filter beside the id, the active-only default applies again.
        Assert.DoesNotContain($"href=\"/Searches/{ended}\"", await client.GetStringAsync($"/Searches?ReallyExists=true&FASSearchId={fasSearchId}&Levels=Assistant%20Professor"));
    }

    [Fact]
    public async Task ApprovalDatesAreChecked()
    {
        var client = await WriterAsync();
        var id = await CreateAsync(client, "Acoustics", [_chemistry]);
        var approvals = await client.GetStringAsync($"/Searches/SearchApprovalsDetail/{id}");
        string Approval(string type) => Regex.Match(approvals, $"data-approval-id=\"(\\d+)\" data-submission-type=\"{type}\"").Groups[1].Value;
        // The date is computed from today, so it is always in the future no matter when the test
        // runs.
        var future = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd");

        // Both dates in the future give two errors, submission date first.
        Assert.Equal(["Department Submission Date cannot be in the future.", "Completed/Approved Date cannot be in the future."],
            Errors(await PostJsonAsync(client, "/Searches/PostSearchApproval", ("approvalId", Approval("Search Request")), ("submissionType", "Search Request"), ("submissionDate", future), ("responseDate", future))));
        // A submission date after the response date gives the single ordering error.
        Assert.Equal(["Department Submission Date cannot be later than Completed/Approved Date."],
            Errors(await PostJsonAsync(client, "/Searches/PostSearchApproval", ("approvalId", Approval("Search Request")), ("submissionType", "Search Request"), ("submissionDate", "2026-11-15"), ("responseDate", "2026-11-01"))));
        // Without approvalId, the post fails before any date is checked.
        Assert.Equal(["Approval ID was not provided."], Errors(await PostJsonAsync(client, "/Searches/PostSearchApproval", ("submissionType", "Search Request"))));
        // The inclusive search discussion may be dated ahead.
        Assert.True((await PostJsonAsync(client, "/Searches/PostSearchApproval", ("approvalId", Approval("Inclusive Search Discussion")), ("submissionType", "Inclusive Search Discussion"), ("submissionDate", future))).GetProperty("success").GetBoolean());
        // Only some submission types change the search status.
        Assert.True((await PostJsonAsync(client, "/Searches/PostSearchApproval", ("approvalId", Approval("Initial Search Materials")), ("submissionType", "Initial Search Materials"), ("responseDate", "2026-11-01"), ("searchStatus", "Approved"))).GetProperty("success").GetBoolean());
        // Approved posted on Initial Search Materials is accepted, but the search stays Pending
        // Approval.
        Assert.Contains("id=\"SearchStatusDisplay\">Pending Approval<", await client.GetStringAsync($"/Searches/SearchDetailView/{id}"));
    }
}
