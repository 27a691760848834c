/*
 * Integration tests that drive the running app over HTTP to check the divisional dashboards and
 * their quick-lookup endpoints. Each test seeds its own data, either through the DashPersonsData,
 * DepRetData and RetentionsTests helpers or directly through a scoped PorterDbContext. It then
 * reads pages as signed-in users and asserts on the returned HTML or JSON, or on the final URL
 * after redirects. All tests share one app and database through the "app" collection, so rows from
 * other tests stay visible. For that reason the assertions look for distinctive surnames, search
 * numbers and codes rather than counting rows.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

/// <summary>
/// xUnit gives every class in the "app" collection the same PorterApp fixture and does not run
/// tests in one collection in parallel.
/// </summary>
[Collection("app")]
public class DashboardTests(PorterApp app)
{
    /// <summary>
    /// Division of the first search below; the SEAS page is expected to show that search's
    /// approval, while the Humanities search shows on the FAS page.
    /// </summary>
    private const string Seas = "School of Engineering & Applied Science";

    [Fact]
    public async Task HomeSendsEachUserToTheirDashboardWithTheMessage()
    {
        // The admin client sets the homepages of two other users before those users make their own
        // requests, so a plain GET of / can land each of them on a different path.
        var admin = await app.SignInAsync("usr001");
        await DashPersonsData.SetHomepageAsync(admin, "usr005", "SEAS", "FAS Dean Writer");
        await DashPersonsData.SetHomepageAsync(admin, "usr006", "FAS", "FAS Dean Writer");

        // The message query parameters must survive the redirect from / to /seas, because the
        // assertions below look for the text on the final page.
        var seas = await (await app.SignInAsync("usr005")).GetAsync("/?messageType=Success&messageText=Saved%20it");
        var page = await seas.Content.ReadAsStringAsync();
        // RequestMessage is the last request the client sent, so after redirects its URI is the
        // page that was finally served.
        Assert.Equal("/seas", seas.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("SEAS Dashboard", page);
        // The pattern lets other attributes and whitespace sit between the alert-success class and
        // the text "Saved it".
        Assert.Matches("alert-success[^>]*>\\s*Saved it", page);

        // With no message parameters, no alert markup may be rendered, so the page must not
        // contain "alert-" anywhere.
        var fas = await (await app.SignInAsync("usr006")).GetAsync("/");
        Assert.Equal("/fas", fas.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.DoesNotContain("alert-", await fas.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EachDashboardListsTheOffersAndLateApprovalsOfItsDivisions()
    {
        // Local factory for approvals dated daysAgo days before today; for example,
        // Approval("Search Request", 10) is dated ten days back.
        SearchApproval Approval(string type, int daysAgo) => new() { SubmissionType = type, SubmissionDate = DateTime.Today.AddDays(-daysAgo) };
        // Search 4201 has three approvals, but the assertions below expect only its Faculty Search
        // Report on the SEAS page, even though the Search Request is just as old.
        var seasSearch = await DashPersonsData.AddSearchAsync(app, 4201, "DDSA", Seas, Approval("Faculty Search Report", 10), Approval("Search Request", 10), Approval("Interview Approval Form", 0));
        var fasSearch = await DashPersonsData.AddSearchAsync(app, 4202, "DDSB", "Humanities", Approval("Faculty Search Report", 5));
        var writer = await app.SignInAsync("usr003");
        // One candidate for each dashboard, plus "Outoffer" with status Offer Out on the FAS
        // search, which neither dashboard may list.
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", seasSearch, "Sam", "Seasoffer", "Drafting Offer");
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", fasSearch, "Fay", "Fasoffer", "Pending FSQ");
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", fasSearch, "Otis", "Outoffer", "Offer Out");

        var seas = await writer.GetStringAsync("/seas");
        Assert.Contains("Sam Seasoffer", seas);
        Assert.DoesNotContain("Fasoffer", seas);
        // Approvals show on the dashboards as "Field <search number> | <submission type>".
        Assert.Contains("Field 4201 | Faculty Search Report", seas);
        Assert.DoesNotContain("Field 4201 | Search Request", seas);
        Assert.DoesNotContain("Field 4201 | Interview Approval Form", seas);
        Assert.DoesNotContain("Field 4202", seas);

        var fas = await writer.GetStringAsync("/fas");
        Assert.Contains("Fay Fasoffer", fas);
        Assert.DoesNotContain("Seasoffer", fas);
        Assert.DoesNotContain("Outoffer", fas);
        Assert.Contains("Field 4202 | Faculty Search Report", fas);
        Assert.DoesNotContain("Field 4201", fas);

        // The quick lookups match any one word of the typed text.
        var offers = await writer.GetStringAsync("/Api/TinyDashboardOffers?names=Seasoffer%20Outoffer");
        // Rows read "Last, First | unit code | status". Unlike the dashboard, this lookup returns
        // the Offer Out candidate. Fasoffer is absent because neither word of the query matches
        // it.
        Assert.Contains("Seasoffer, Sam | DDSA | Drafting Offer", offers);
        Assert.Contains("Outoffer, Otis", offers);
        Assert.DoesNotContain("Fasoffer", offers);
        var candidates = await writer.GetStringAsync("/Api/TinyDashboardSearchesByCandidate?names=Fasoffer");
        // The regex takes the first "id" in the JSON reply, and the candidate page for that id
        // must show the same person, so the lookup's id is shown to point at the right record.
        var candidateId = Regex.Match(candidates, "\"id\":(\\d+)").Groups[1].Value;
        Assert.Contains("value=\"Fasoffer, Fay\"", await writer.GetStringAsync($"/Persons/Candidate/{candidateId}"));
    }

    [Fact]
    public async Task AcademicUnitRoleLookupListsCurrentRolesInRoleOrder()
    {
        // A search under unit DDSC gives the candidates a unit; that unit's id is then fetched for
        // the role form.
        var searchId = await DashPersonsData.AddSearchAsync(app, 4203, "DDSC", "Humanities");
        var unitId = await DashPersonsData.UnitIdAsync(app, "DDSC");
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
            // The shared database may already hold these lookup values, so they are added only
            // when none of the type exist. SaveChangesAsync writes nothing when nothing was added.
            if (!db.LookupValues.Any(x => x.Type == "AcademicUnitRole"))
                db.LookupValues.AddRange(new LookupValue { Type = "AcademicUnitRole", Name = "Chair", SortOrder = 1 }, new LookupValue { Type = "AcademicUnitRole", Name = "Lead Administrator", SortOrder = 5 });
            await db.SaveChangesAsync();
        }
        var admin = await app.SignInAsync("usr001");
        // All three share the surname Roleholder, so one TinyPeople query finds every one of them.
        foreach (var name in new[] { "Rolf", "Rita", "Ruth" })
            await DashPersonsData.PostCandidateAsync(admin, "/Persons/CreateCandidate", searchId, name, "Roleholder", "Shortlisted");
        var people = await admin.GetStringAsync("/Api/TinyPeople?names=Roleholder");
        // Picks the id that the JSON places just before "name":"Roleholder, <first>"; it returns
        // an empty string when no such pair is found.
        string Id(string first) => Regex.Match(people, $"\"id\":(\\d+),\"name\":\"Roleholder, {first}").Groups[1].Value;

        // The admin endpoint saves the role; its reply is the Admin area's.
        async Task AddRole(string first, string role, string start, string end) =>
            await admin.PostAsync("/Admin/AcademicUnitRole", Form(("AcademicUnitRoleId", "0"), ("AcademicUnitId", unitId.ToString()), ("PersonId", Id(first)), ("Role", role), ("StartDate", start), ("EndDate", end)));
        // Rolf's role has no end date, Rita's Chair term runs from a year ago to two years ahead,
        // and Ruth's Chair term ended in 2015, so only Ruth is out of date.
        await AddRole("Rolf", "Lead Administrator", "2020-07-01", "");
        await AddRole("Rita", "Chair", DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd"), DateTime.Today.AddYears(2).ToString("yyyy-MM-dd"));
        await AddRole("Ruth", "Chair", "2010-07-01", "2015-06-30");

        var partial = await admin.GetStringAsync($"/Home/AcademicUnitRoleLookup/{unitId}");
        // The expected order, Chair then Lead Administrator, matches their SortOrder values of 1
        // and 5, and Ruth's expired role must not appear.
        Assert.Matches("Chair</td>\\s*<td>Rita Roleholder[\\s\\S]*Lead Administrator</td>\\s*<td>Rolf Roleholder", partial);
        Assert.DoesNotContain("Ruth", partial);
    }

    [Fact]
    public async Task RetentionLookupListsAPersonWithoutAppointments()
    {
        // DepRetData.PersonAsync gives the person one current appointment. The retention is
        // created while that appointment exists, and only afterwards are all of the person's
        // appointments deleted directly in the database.
        var personId = await DepRetData.PersonAsync(app, "Nora", "Unappointed");
        var writer = await app.SignInAsync("usr003");
        await RetentionsTests.CreateAsync(writer, personId, "Active");
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
            db.Appointments.RemoveRange(db.Appointments.Where(a => a.PersonId == personId));
            await db.SaveChangesAsync();
        }

        // The retention lookup must still find the person by surname after the appointments are
        // gone.
        Assert.Contains("Unappointed, Nora", await writer.GetStringAsync("/Api/TinyDashboardRetentions?names=Unappointed"));
    }
}
