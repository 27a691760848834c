/*
 * Integration tests for creating, editing, listing, deleting and checking departures, posting form
 * fields named Form.* the way the Departures pages bind them. DepRetData writes each person
 * directly with one current appointment in the DRT unit. CreateAsync posts a departure and
 * recovers the new id from the View URL that the post redirects to. Because all tests share one
 * database, list tests filter on surnames that only their own data uses. Rule tests post to the
 * same Edit endpoint and check the validation text in the returned page.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

[Collection("app")]
public class DeparturesTests(PorterApp app)
{
    /// <summary>
    /// Builds a full create-form body with Id 0 and a placeholder PersonName. The extra pairs are
    /// spread after these defaults, so a test adds only the fields its rule needs. Form is
    /// PorterApp's helper, imported with using static.
    /// </summary>
    private static FormUrlEncodedContent Departure(int personId, string type, string initiation, string departure, params (string, string)[] more) =>
        Form([("Form.Id", "0"), ("Form.PersonId", personId.ToString()), ("Form.PersonName", "someone"), ("Form.Type", type),
              ("Form.InitiationDate", initiation), ("Form.DepartureDate", departure), .. more]);

    [Fact]
    public async Task WriterCreatesADepartureAfterAMistakeAndViewsIt()
    {
        var personId = await DepRetData.PersonAsync(app, "Ada", "Departer");
        var writer = await app.SignInAsync("usr003");
        // A GET of Edit/0 renders the form in create mode.
        Assert.Contains("Create Departure", await writer.GetStringAsync("/Departures/Edit/0"));

        // This post has no Form.PersonId, so it must come back with the drop-down message instead
        // of being saved.
        var missing = await writer.PostAsync("/Departures/Edit", Form(("Form.Id", "0"), ("Form.Type", "Resigned"), ("Form.InitiationDate", "2026-09-01"), ("Form.DepartureDate", "2027-06-30")));
        Assert.Contains("You must select a valid person from the drop-down list", await missing.Content.ReadAsStringAsync());

        // A successful save redirects to /Departures/View/<id>. The after-institution is the
        // second school that OtherSchoolId finds or creates.
        var saved = await writer.PostAsync("/Departures/Edit", Departure(personId, "Resigned", "2026-09-01", "2027-06-30",
            ("Form.AfterInstitutionId", DepRetData.OtherSchoolId(app).ToString()), ("Form.NextPlacementRating", "1"), ("Form.Notes", "Left for Oxbridge.")));
        Assert.Matches("/Departures/View/\\d+$", saved.RequestMessage!.RequestUri!.ToString());
        var page = await saved.Content.ReadAsStringAsync();
        // The person shows as "Last, First (net id | unit code)". Here the net id "adeparter" is
        // PersonAsync's first initial plus surname, in lower case.
        Assert.Contains("Departer, Ada (adeparter | DRT)", page);
        Assert.Contains("Oxbridge University (GB)", page);
        Assert.Contains("Left for Oxbridge.", page);
    }

    [Fact]
    public async Task WriterEditsADeparture()
    {
        // The departure is created through CreateAsync's own client, and a different user then
        // opens it for editing.
        var id = await CreateAsync(await DepRetData.PersonAsync(app, "Eli", "Departer"), "Resigned", "2026-09-01", "2027-06-30");
        var writer = await app.SignInAsync("usr004");
        var form = await writer.GetStringAsync($"/Departures/Edit/{id}");
        // The edit form prefills the person field with the same "Last, First (net id | unit)"
        // text.
        Assert.Contains("value=\"Departer, Eli (edeparter | DRT)\"", form);

        // This edit posts only PersonName, not PersonId, yet the save is expected to keep the
        // existing person. The spaces around " Industry " are expected to be trimmed on display.
        var saved = await writer.PostAsync("/Departures/Edit", Form(("Form.Id", id.ToString()), ("Form.PersonName", "Departer, Eli"), ("Form.Type", "Retired"),
            ("Form.InitiationDate", "2026-09-01"), ("Form.DepartureDate", "2027-08-31"), ("Form.AfterInstitutionOther", " Industry "), ("Form.Notes", "Retiring.")));
        var page = await saved.Content.ReadAsStringAsync();
        Assert.EndsWith($"/Departures/View/{id}", saved.RequestMessage!.RequestUri!.ToString());
        Assert.Contains("Retired", page);
        // Dates are shown on the view page as MM/dd/yyyy.
        Assert.Contains("08/31/2027", page);
        Assert.Contains("<div>Industry</div>", page);
    }

    [Fact]
    public async Task ListFiltersAndKeepsTheFiltersInTheSession()
    {
        // Two Listers with different types and dates, so the type and date filters below can tell
        // them apart.
        await CreateAsync(await DepRetData.PersonAsync(app, "Lia", "Lister"), "Resigned", "2026-09-01", "2027-06-30");
        await CreateAsync(await DepRetData.PersonAsync(app, "Neo", "Lister"), "Retired", "2026-10-01", "2027-05-31");
        var reader = await app.SignInAsync("usr007");

        // ReallyExists=true marks the query as a submitted filter. The reader's list must contain
        // no Edit links.
        var list = await reader.GetStringAsync("/Departures?Filters.ReallyExists=true&Filters.Name=Lister");
        Assert.Contains("Lister, Lia", list);
        Assert.Contains("Lister, Neo", list);
        Assert.DoesNotContain("/Departures/Edit/", list);

        // The filters from this request are kept in the session, so the later plain GET shows only
        // Neo: he is Retired with a departure date of 05/31/2027, inside May 2027, while Lia
        // resigned with a date of 06/30/2027.
        await reader.GetStringAsync("/Departures?Filters.ReallyExists=true&Filters.Name=Lister&Filters.DepartureTypes=Retired&Filters.DepartureDate=05/01/2027-05/31/2027");
        list = await reader.GetStringAsync("/Departures");
        Assert.Contains("Lister, Neo", list);
        Assert.DoesNotContain("Lister, Lia", list);

        // An unparsable initiation range yields the message, and Lia is still listed because this
        // query no longer filters by type or departure date.
        list = await reader.GetStringAsync("/Departures?Filters.ReallyExists=true&Filters.InitiationDate=nonsense");
        Assert.Contains("Enter a valid date range", list);
        Assert.Contains("Lister, Lia", list);

        // Accents in the typed name match the same accents in the stored name.
        await CreateAsync(await DepRetData.PersonAsync(app, "Zoë", "Lister"), "Resigned", "2026-09-01", "2027-06-30");
        // The name is sent URL-encoded as UTF-8, and the page HTML-encodes ë as &#xEB;.
        Assert.Contains("Lister, Zo&#xEB;", await reader.GetStringAsync("/Departures?Filters.ReallyExists=true&Filters.Name=Zo%C3%AB"));
    }

    [Fact]
    public async Task OnlyTheDeveloperDeletesADepartureAndItsEmptyMilestone()
    {
        var id = await CreateAsync(await DepRetData.PersonAsync(app, "Del", "Departer"), "Resigned", "2026-09-01", "2027-06-30");
        var writer = await app.SignInAsync("usr003");
        // A writer's delete post is turned away by a redirect whose final URL contains
        // AccessDenied.
        var denied = await writer.PostAsync("/Departures/Delete", Form(("id", id.ToString())));
        Assert.Contains("AccessDenied", denied.RequestMessage!.RequestUri!.ToString());

        var developer = await app.DeveloperAsync();
        // Only the developer's list shows the delete-departure control, and the delete post
        // answers with the plain body "true".
        Assert.Contains("delete-departure", await developer.GetStringAsync("/Departures?Filters.ReallyExists=true&Filters.Name=Del"));
        var deleted = await developer.PostAsync("/Departures/Delete", Form(("id", id.ToString())));
        Assert.Equal("true", await deleted.Content.ReadAsStringAsync());

        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        Assert.False(await db.Departures.AnyAsync(d => d.Id == id));
        // Checks the database directly that no milestone remains, either linked to the departure
        // id or belonging to Del Departer by name.
        Assert.False(await db.Milestones.AnyAsync(m => m.DepartureId == id || m.Person.LastName == "Departer" && m.Person.FirstName == "Del"));
    }

    [Fact]
    public async Task CreateRulesPhasedStartDateSameAcademicYearAndDeceased()
    {
        var writer = await app.SignInAsync("usr005");
        var personId = await DepRetData.PersonAsync(app, "Rue", "Ruler");

        // Retired-Phased without PhasedRetirementStartDate must be refused with the rule's
        // message.
        var phased = await writer.PostAsync("/Departures/Edit", Departure(personId, "Retired-Phased", "2026-09-01", "2027-06-30"));
        Assert.Contains("Required for Retired-Phased.", await phased.Content.ReadAsStringAsync());
        var id = await CreateAsync(personId, "Retired-Phased", "2026-09-01", "2027-06-30", ("Form.PhasedRetirementStartDate", "2026-07-01"));

        // Editing keeps the phased rule, and a type that is not phased drops the start date.
        var edit = await writer.PostAsync("/Departures/Edit", Form(("Form.Id", id.ToString()), ("Form.PersonName", "Ruler"), ("Form.Type", "Retired-Phased"), ("Form.InitiationDate", "2026-09-01"), ("Form.DepartureDate", "2027-06-30")));
        Assert.Contains("Required for Retired-Phased.", await edit.Content.ReadAsStringAsync());
        // The type changes to Retired while the start date is still posted, and the stored start
        // date must then be null.
        await writer.PostAsync("/Departures/Edit", Form(("Form.Id", id.ToString()), ("Form.PersonName", "Ruler"), ("Form.Type", "Retired"), ("Form.InitiationDate", "2026-09-01"), ("Form.DepartureDate", "2027-06-30"), ("Form.PhasedRetirementStartDate", "2026-07-01")));
        using (var scope = app.Services.CreateScope())
            Assert.Null((await scope.ServiceProvider.GetRequiredService<PorterDbContext>().Departures.SingleAsync(d => d.Id == id)).PhasedRetirementStartDate);

        // The person already has a departure running from 2026-09-01 to 2027-06-30, so a Resigned
        // one initiated 2027-05-01 is refused as falling in the same academic year.
        var sameYear = await writer.PostAsync("/Departures/Edit", Departure(personId, "Resigned", "2027-05-01", "2027-06-30"));
        Assert.Contains("existing departure for this person in the same academic year", await sameYear.Content.ReadAsStringAsync());
        // A Deceased departure on 2027-09-01 is accepted as belonging to a later year. After it,
        // any further departure for the person is refused with the deceased message.
        var nextYear = await writer.PostAsync("/Departures/Edit", Departure(personId, "Deceased", "2027-09-01", "2027-09-01"));
        Assert.Matches("/Departures/View/\\d+$", nextYear.RequestMessage!.RequestUri!.ToString());
        var afterDeceased = await writer.PostAsync("/Departures/Edit", Departure(personId, "Resigned", "2029-09-01", "2030-06-30"));
        Assert.Contains("listed as deceased in an existing departure", await afterDeceased.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CheckExistingDepartureFindsDeparturesAndRetentions()
    {
        var writer = await app.SignInAsync("usr003");
        // Posts the JSON body {"personId":n} to the check endpoint and returns the raw reply for
        // substring checks.
        async Task<string> Check(int personId) =>
            await (await writer.PostAsync("/Api/CheckExistingDeparture", new StringContent($"{{\"personId\":{personId}}}", System.Text.Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync();

        var nobody = await DepRetData.PersonAsync(app, "Nob", "Checker");
        // A person with neither a departure nor a retention gets "isFound":false.
        Assert.Contains("\"isFound\":false", await Check(nobody));

        var departed = await DepRetData.PersonAsync(app, "Dep", "Checker");
        var departureId = await CreateAsync(departed, "Resigned", "2026-09-01", "2027-06-30");
        // A person with a departure gets that departure's id in the reply.
        Assert.Contains($"\"departureId\":{departureId}", await Check(departed));

        var retained = await DepRetData.PersonAsync(app, "Ret", "Checker");
        var retentionId = await RetentionsTests.CreateAsync(writer, retained, "Active");
        // A person with only a retention gets that retention's id instead.
        Assert.Contains($"\"retentionId\":{retentionId}", await Check(retained));

        // An unsuccessful retention with no departure offers its milestone for the departure.
        await writer.PostAsync("/Retentions/Edit", Form(("Form.Id", retentionId.ToString()), ("Form.PersonId", retained.ToString()), ("Form.Status", "Unsuccessful"), ("Form.StatusDate", "2026-12-01"), ("Form.InitiationDate", "2026-09-01")));
        // Once the retention is Unsuccessful, retentionId comes back null and the reply reports a
        // milestone of type Retention.
        var found = await Check(retained);
        Assert.Contains("\"retentionId\":null", found);
        Assert.Contains("\"milestoneType\":\"Retention\"", found);
    }

    /// <summary>
    /// Always posts through the usr006 client, whatever client the caller holds, and parses the id
    /// from the final URL. If validation keeps the post on the form, the match is empty and
    /// int.Parse throws, which fails the calling test.
    /// </summary>
    private async Task<int> CreateAsync(int personId, string type, string initiation, string departure, params (string, string)[] more)
    {
        var writer = await app.SignInAsync("usr006");
        var saved = await writer.PostAsync("/Departures/Edit", Departure(personId, type, initiation, departure, more));
        return int.Parse(Regex.Match(saved.RequestMessage!.RequestUri!.ToString(), "/Departures/View/(\\d+)$").Groups[1].Value);
    }
}

/// <summary>
/// People and schools come from Workday, and no page makes them: they are written through the
/// app's DbContext. The developer is made through the Users page, as an admin the way AdminTests makes it (whichever test runs first makes it).
/// </summary>
internal static class DepRetData
{
    /// <summary>
    /// Writes a person straight to the database and returns the generated id. Names are not checked
    /// for uniqueness, so every call adds a new person; two calls with the same initial and surname
    /// get the same net id.
    /// </summary>
    public static async Task<int> PersonAsync(PorterApp app, string first, string last)
    {
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        // Every new milestone names the home school (Constants.FensaniaSchoolId) as its before-institution.
        if (!await db.Schools.AnyAsync(s => s.Id == Constants.FensaniaSchoolId))
            db.Schools.Add(new School { SchoolName = "Fensania University", SchoolWorkdayId = "SCHOOL-1-1", CountryCode = "US" });
        // The DRT unit is reused when present. Otherwise the new unit is saved through the
        // appointment's navigation property, so later calls find it by code.
        var unit = await db.AcademicUnits.FirstOrDefaultAsync(u => u.Code == "DRT")
            ?? new AcademicUnit { AcademicUnitName = "Departures Studies", Code = "DRT", Subtype = "Department", FASDivisionName = "Humanities", PrimaryArea = "HUM", IsFAS = true };
        var person = new Person
        {
            FirstName = first, LastName = last, PrefFirstName = first, PrefLastName = last, FullLegalName = $"{first} {last}",
            NetId = (first[0] + last).ToLower(), IsCurrent = true,
            Appointments = [new Appointment { AcademicUnit = unit, IsCurrent = true, ApptStartDate = new DateTime(2010, 7, 1), ApptType = "Primary", AcademicRank = "Professor", TrackType = "Tenured", TrackTypeCategory = "Ladder" }]
        };
        db.Persons.Add(person);
        await db.SaveChangesAsync();
        return person.Id;
    }

    /// <summary>
    /// Synchronous find-or-create of the second school, so it can be called inline inside a form
    /// tuple. Once that school exists, every call returns the same id.
    /// </summary>
    public static int OtherSchoolId(PorterApp app)
    {
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        var school = db.Schools.FirstOrDefault(s => s.SchoolName == "Oxbridge University");
        if (school == null)
        {
            school = new School { SchoolName = "Oxbridge University", SchoolWorkdayId = "SCHOOL-1-2", CountryCode = "GB" };
            db.Schools.Add(school);
            db.SaveChanges();
        }
        return school.Id;
    }

}
