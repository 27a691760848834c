/*
 * Integration tests that drive the Retentions pages over HTTP against the shared app fixture and
 * check what the server renders. Helpers build URL-encoded form bodies, post them, and read the
 * outcome from the final request URI after redirects or from the returned HTML. CreateAsync and
 * MilestoneIdAsync pull the new retention id and its milestone id out of that output, and later
 * steps need both. Tests in the "app" collection share one database, so each test creates its own
 * uniquely named person to keep its rows apart from the others.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

[Collection("app")]
public class RetentionsTests(PorterApp app)
{
    /// <summary>
    /// Builds a create-form body with Id and MilestoneId of zero, a fixed status date and a Medium
    /// priority. Any extra pairs in more are spread onto the end, so callers can add optional
    /// fields without a new overload.
    /// </summary>
    private static FormUrlEncodedContent Retention(int personId, string status, string initiation = "2026-09-01", params (string, string)[] more) =>
        Form([("Form.Id", "0"), ("Form.MilestoneId", "0"), ("Form.PersonId", personId.ToString()), ("Form.PersonName", "someone"), ("Form.Status", status),
              ("Form.StatusDate", "2026-12-01"), ("Form.InitiationDate", initiation), ("Form.Priority", "Medium"), .. more]);

    /// <summary>
    /// Works only when the save succeeds and the client follows the redirect to View. If validation
    /// fails and the form is shown again, the pattern finds no match, Groups[1].Value is empty, and
    /// int.Parse throws a FormatException.
    /// </summary>
    public static async Task<int> CreateAsync(HttpClient writer, int personId, string status, params (string, string)[] more)
    {
        var saved = await writer.PostAsync("/Retentions/Edit", Retention(personId, status, "2026-09-01", more));
        return int.Parse(Regex.Match(saved.RequestMessage!.RequestUri!.ToString(), "/Retentions/View/(\\d+)$").Groups[1].Value);
    }

    /// <summary>
    /// Reads the hidden milestone input from the edit page. The pattern needs name to come before
    /// value in the markup, and a missing match makes int.Parse throw.
    /// </summary>
    private static async Task<int> MilestoneIdAsync(HttpClient writer, int retentionId) =>
        int.Parse(Regex.Match(await writer.GetStringAsync($"/Retentions/Edit/{retentionId}"), "name=\"Form.MilestoneId\" value=\"(\\d+)\"").Groups[1].Value);

    /// <summary>
    /// Builds an edit body for an existing retention. Unlike Retention it leaves out MilestoneId,
    /// PersonName and Priority unless they come in more, so each test sends only the fields it
    /// means to change.
    /// </summary>
    private static FormUrlEncodedContent Edit(int id, int personId, string status, params (string, string)[] more) =>
        Form([("Form.Id", id.ToString()), ("Form.PersonId", personId.ToString()), ("Form.Status", status), ("Form.StatusDate", "2026-12-01"), ("Form.InitiationDate", "2026-09-01"), .. more]);

    [Fact]
    public async Task WriterCreatesARetentionAfterMistakesAndViewsIt()
    {
        var personId = await DepRetData.PersonAsync(app, "Ann", "Retainer");
        var schoolId = DepRetData.OtherSchoolId(app);
        var writer = await app.SignInAsync("usr003");
        Assert.Contains("Create Retention", await writer.GetStringAsync("/Retentions/Edit/0"));

        // This post leaves out PersonId, gives a partial school name without an institution id,
        // and sets an initiation date after the status date, so one redisplay must show all three
        // errors together.
        var mistakes = await writer.PostAsync("/Retentions/Edit", Form(("Form.Id", "0"), ("Form.Status", "Active"), ("Form.StatusDate", "2026-09-01"), ("Form.InitiationDate", "2026-10-01"), ("Form.CompetingInstitutionName", "Oxb")));
        var page = await mistakes.Content.ReadAsStringAsync();
        Assert.Contains("You must select a valid person from the drop-down list.", page);
        Assert.Contains("it must be selected from the list of available schools", page);
        Assert.Contains("Initiation Date must be before or equal to Status Date", page);

        // The second attempt adds both the school name and its id. A name with no matching id is
        // what produced the school error above.
        var saved = await writer.PostAsync("/Retentions/Edit", Retention(personId, "Active", "2026-09-01", ("Form.CompetingInstitutionName", "Oxbridge University (GB)"),
            ("Form.CompetingInstitutionId", schoolId.ToString()), ("Form.ConfidenceDegree", "High"), ("Form.TermsOffered", "A chair.")));
        Assert.Matches("/Retentions/View/\\d+$", saved.RequestMessage!.RequestUri!.ToString());
        page = await saved.Content.ReadAsStringAsync();
        // The person is shown as "Last, First (id | unit code)". The unit code also appears as a
        // div of its own on the view page.
        Assert.Contains("Retainer, Ann (aretainer | DRT)", page);
        Assert.Contains("<div>DRT</div>", page);
        Assert.Contains("Oxbridge University (GB)", page);
        Assert.Contains("A chair.", page);
    }

    [Fact]
    public async Task ASecondRetentionInTheSameYearNeedsASecondSave()
    {
        var personId = await DepRetData.PersonAsync(app, "Two", "Retainer");
        var writer = await app.SignInAsync("usr004");
        // The first retention for this person is created in one step and sets up the duplicate
        // check below.
        await CreateAsync(writer, personId, "Active");

        // The new initiation date falls in the same academic year as the first retention. The save
        // is held back: the page shows a warning and a hidden IsSecondCheck input already set to
        // True.
        var warned = await writer.PostAsync("/Retentions/Edit", Retention(personId, "Active", "2026-10-15"));
        var page = await warned.Content.ReadAsStringAsync();
        Assert.Contains("WARNING: There is an existing retention for this person in the same academic year.", page);
        Assert.Contains("value=\"True\" data-val=\"true\" data-val-required=\"The IsSecondCheck field is required.\" id=\"Form_IsSecondCheck\"", page);

        // Posting again with IsSecondCheck=True confirms the save, so the duplicate warning is
        // overridden on purpose and not bypassed.
        var saved = await writer.PostAsync("/Retentions/Edit", Retention(personId, "Active", "2026-10-15", ("Form.IsSecondCheck", "True")));
        Assert.Matches("/Retentions/View/\\d+$", saved.RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task EditOpenedByMilestoneGoesToTheRetentionAndSaves()
    {
        var personId = await DepRetData.PersonAsync(app, "Mil", "Retainer");
        var writer = await app.SignInAsync("usr005");
        var id = await CreateAsync(writer, personId, "Active");

        // Edit/0 with the id of a milestone that already has a retention redirects to that
        // retention's own edit page, so create does not make a second retention on the milestone.
        var opened = await writer.GetAsync($"/Retentions/Edit/0?milestoneId={await MilestoneIdAsync(writer, id)}");
        Assert.EndsWith($"/Retentions/Edit/{id}", opened.RequestMessage!.RequestUri!.ToString());
        Assert.Contains("Edit Retention", await opened.Content.ReadAsStringAsync());

        // The competing-institution text is sent with spaces around it and is shown as a trimmed
        // div on the view page.
        var saved = await writer.PostAsync("/Retentions/Edit", Edit(id, personId, "Active", ("Form.Priority", "High"), ("Form.Notes", "Counter-offer made."), ("Form.CompetingInstitutionOther", " Startup ")));
        var page = await saved.Content.ReadAsStringAsync();
        Assert.EndsWith($"/Retentions/View/{id}", saved.RequestMessage!.RequestUri!.ToString());
        Assert.Contains("<div>High</div>", page);
        Assert.Contains("Counter-offer made.", page);
        Assert.Contains("<div>Startup</div>", page);
    }

    [Fact]
    public async Task CreateOpenedByAMilestoneWithoutRetentionSavesOnThatMilestone()
    {
        var personId = await DepRetData.PersonAsync(app, "New", "Retainer");
        var writer = await app.SignInAsync("usr005");
        // A departure is saved first, which gives a milestone with no retention. Its id is scraped
        // from the departure's edit page, reached by changing View to Edit in the redirected URL.
        var departure = await writer.PostAsync("/Departures/Edit", Form(("Form.Id", "0"), ("Form.PersonId", personId.ToString()), ("Form.PersonName", "Retainer, New"),
            ("Form.Type", "Resigned"), ("Form.InitiationDate", "2026-09-01"), ("Form.DepartureDate", "2027-06-30")));
        var milestoneId = Regex.Match(await writer.GetStringAsync(departure.RequestMessage!.RequestUri!.ToString().Replace("View", "Edit")), "name=\"Form.MilestoneId\" value=\"(\\d+)\"").Groups[1].Value;

        var page = await writer.GetStringAsync($"/Retentions/Edit/0?milestoneId={milestoneId}");
        Assert.Contains("Create Retention", page);
        // The create form carries the requested milestone id in its hidden field, so the save
        // attaches to that milestone instead of a new one.
        Assert.Contains($"name=\"Form.MilestoneId\" value=\"{milestoneId}\"", page);
        var saved = await writer.PostAsync("/Retentions/Edit", Form(("Form.Id", "0"), ("Form.MilestoneId", milestoneId), ("Form.PersonId", personId.ToString()),
            ("Form.Status", "Active"), ("Form.StatusDate", "2026-12-01"), ("Form.InitiationDate", "2026-09-01")));
        var id = int.Parse(Regex.Match(saved.RequestMessage!.RequestUri!.ToString(), "/Retentions/View/(\\d+)$").Groups[1].Value);
        // The saved retention reports the same milestone id as the one it was opened from.
        Assert.Equal(milestoneId, (await MilestoneIdAsync(writer, id)).ToString());
    }

    [Fact]
    public async Task SavingAsksForALetterOrForTheDepartureOfAnUnsuccessfulRetention()
    {
        var personId = await DepRetData.PersonAsync(app, "Let", "Retainer");
        var writer = await app.SignInAsync("usr006");
        var id = await CreateAsync(writer, personId, "Active");
        var milestoneId = await MilestoneIdAsync(writer, id);

        // A Draft Letter status makes the save redirect to letter creation for the retention's
        // milestone, passed as milId.
        var letter = await writer.PostAsync("/Retentions/Edit", Edit(id, personId, "Draft Letter"));
        Assert.EndsWith($"/Letters/Create?milId={milestoneId}", letter.RequestMessage!.RequestUri!.ToString());

        var unsuccessful = await writer.PostAsync("/Retentions/Edit", Edit(id, personId, "Unsuccessful"));
        // An Unsuccessful status redirects to a new departure on the same milestone with a Warning
        // message. The form comes prefilled with the person and milestone, and the departure date
        // is left empty.
        Assert.Contains($"/Departures/Edit/0?milestoneId={milestoneId}&messageType=Warning", unsuccessful.RequestMessage!.RequestUri!.ToString());
        var page = await unsuccessful.Content.ReadAsStringAsync();
        Assert.Contains("Due to the unsuccessful Retention, please enter a Departure.", page);
        Assert.Contains("value=\"Retainer, Let (lretainer | DRT)\"", page);
        Assert.Contains($"name=\"Form.MilestoneId\" value=\"{milestoneId}\"", page);
        Assert.Contains("name=\"Form.DepartureDate\" value=\"\"", page);

        // Saving this departure fills the milestone, which changes where the next Unsuccessful
        // save goes.
        var departure = await writer.PostAsync("/Departures/Edit", Form(("Form.Id", "0"), ("Form.MilestoneId", milestoneId.ToString()), ("Form.PersonId", personId.ToString()),
            ("Form.PersonName", "Retainer, Let"), ("Form.Type", "Resigned"), ("Form.InitiationDate", "2026-12-01"), ("Form.DepartureDate", "2027-06-30")));
        Assert.Matches("/Departures/View/\\d+$", departure.RequestMessage!.RequestUri!.ToString());

        // With its departure entered, saving the unsuccessful retention goes back to its page.
        var again = await writer.PostAsync("/Retentions/Edit", Edit(id, personId, "Unsuccessful"));
        Assert.EndsWith($"/Retentions/View/{id}", again.RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task ListFiltersAndKeepsTheFiltersInTheSession()
    {
        var writer = await app.SignInAsync("usr003");
        await CreateAsync(writer, await DepRetData.PersonAsync(app, "Sue", "Seeker"), "Active");
        await CreateAsync(writer, await DepRetData.PersonAsync(app, "Tam", "Seeker"), "Successful");
        var reader = await app.SignInAsync("usr008");

        // ReallyExists=true marks the query as a real filter submission. The reading user sees
        // both matches but no edit links.
        var list = await reader.GetStringAsync("/Retentions?Filters.ReallyExists=true&Filters.Name=Seeker");
        Assert.Contains("Seeker, Sue", list);
        Assert.Contains("Seeker, Tam", list);
        Assert.DoesNotContain("/Retentions/Edit/", list);

        // This request's only purpose is to store the Successful status filter in the session. The
        // bare /Retentions visit after it reuses the stored filter, so only Tam is listed.
        await reader.GetStringAsync("/Retentions?Filters.ReallyExists=true&Filters.Name=Seeker&Filters.RetentionStatuses=Successful&Filters.StatusDate=12/01/2026");
        list = await reader.GetStringAsync("/Retentions");
        Assert.Contains("Seeker, Tam", list);
        Assert.DoesNotContain("Seeker, Sue", list);

        // The reading user is redirected to AccessDenied when trying to open the create page.
        var denied = await reader.GetAsync("/Retentions/Edit/0");
        Assert.Contains("AccessDenied", denied.RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task OnlyTheDeveloperDeletesARetentionAndTheMilestoneGoesOnlyWhenEmpty()
    {
        var writer = await app.SignInAsync("usr004");
        var personId = await DepRetData.PersonAsync(app, "Gone", "Retainer");
        // One retention is created with no departure and one whose milestone gets a departure, so
        // the two delete paths can be told apart.
        var alone = await CreateAsync(writer, personId, "Active");
        var withDeparture = await CreateAsync(writer, await DepRetData.PersonAsync(app, "Kept", "Retainer"), "Active");
        var keptMilestone = await MilestoneIdAsync(writer, withDeparture);
        await writer.PostAsync("/Departures/Edit", Form(("Form.Id", "0"), ("Form.MilestoneId", keptMilestone.ToString()), ("Form.PersonId", personId.ToString()),
            ("Form.PersonName", "Retainer, Kept"), ("Form.Type", "Resigned"), ("Form.InitiationDate", "2026-12-01"), ("Form.DepartureDate", "2027-06-30")));

        // The writing user cannot delete and is redirected to AccessDenied.
        var denied = await writer.PostAsync("/Retentions/Delete", Form(("id", alone.ToString())));
        Assert.Contains("AccessDenied", denied.RequestMessage!.RequestUri!.ToString());

        var developer = await app.DeveloperAsync();
        Assert.Contains("id=\"delete-retention\"", await developer.GetStringAsync($"/Retentions/View/{alone}"));
        // The Delete endpoint answers with the literal body "true" when it succeeds.
        foreach (var id in new[] { alone, withDeparture })
            Assert.Equal("true", await (await developer.PostAsync("/Retentions/Delete", Form(("id", id.ToString())))).Content.ReadAsStringAsync());

        // The results are checked straight in the database through a DI scope, which is disposed
        // when the test ends.
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        Assert.False(await db.Retentions.AnyAsync(r => r.Id == alone || r.Id == withDeparture));
        // The milestone that had only a retention is deleted with it, while the milestone holding
        // a departure is kept and still points to that departure.
        Assert.False(await db.Milestones.AnyAsync(m => m.PersonId == personId));
        Assert.NotNull((await db.Milestones.SingleAsync(m => m.Id == keptMilestone)).DepartureId);
    }
}
