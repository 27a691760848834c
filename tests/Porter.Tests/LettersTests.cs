/*
 * Integration tests for offers, which are milestones tying a person to a search, and for the
 * letters under them. They cover creation, editing, listing, deletion, validation rules,
 * supersession and the offer-status API. PersonAndSearchAsync seeds the shared lookups, a unit and
 * a signatory once, then makes a fresh person and search on each call. CreateOfferAsync and
 * CreateLetterAsync post forms and read the new id from the redirect path, while LetterForm, Appt
 * and Fund build the field names the letter pages bind, including indexed child rows that carry an
 * action code. DbAsync reads saved state through a fresh context for each check.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

/// <summary>
/// Letters and offers. Lookups, people, searches and units have no page in this area, so they are
/// put in through the DbContext; offers and letters go through the app's own pages.
/// </summary>
[Collection("app")]
public class LettersTests(PorterApp app)
{
    /// <summary>
    /// These fields are static because xUnit creates a new instance of the class for every test, so
    /// the seeding runs only once. unitId and signatoryId keep the seeded ids, which appointment
    /// rows and signatory fields use throughout.
    /// </summary>
    private static bool lookupsAdded;
    private static int unitId, signatoryId;

    /// <summary>
    /// The level defaults to "Open (Ladder)"; the offer-status API test passes "Tenured" to get a
    /// search that allows different statuses.
    /// </summary>
    private async Task<(int PersonId, int SearchId)> PersonAndSearchAsync(string level = "Open (Ladder)")
    {
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        if (!lookupsAdded)
        {
            var lookups = new Dictionary<string, string[]>
            {
                ["LetterStatus"] = ["Draft Letter", "Term Sheet Sent", "Letter Sent", "Informally Accepted", "Formally Accepted", "Declined", "Superseded"],
                ["OfferStatus"] = ["Shortlisted", "Case Under Review", "Drafting Offer", "Offer Out", "Offer Accepted", "Offer Declined"],
                ["LetterAppointmentRank"] = ["Assistant Professor", "Professor"],
                ["LetterAppointmentType"] = ["Primary", "Fully Joint"],
                ["LetterFundingType"] = ["Salary", "Research Funds"],
            };
            // Each name's SortOrder is its index in the array; for example, "Draft Letter" gets 0
            // and "Superseded" gets 6.
            foreach (var (type, names) in lookups)
                db.Set<LookupValue>().AddRange(names.Select((n, i) => new LookupValue { Type = type, Name = n, SortOrder = i }));
            var unit = new AcademicUnit { AcademicUnitName = "Letters Chemistry", Code = "LCHM", Subtype = "Department", FASDivisionName = "Science", IsFAS = true };
            var signatory = new Person { FirstName = "Sig", LastName = "Natory", PrefFirstName = "Sig", PrefLastName = "Natory", FullLegalName = "Natory, Sig", IsCurrent = true };
            // The signatory is saved only through the stakeholder lookup row, with its Type as
            // given. The create page is then expected to list that person as "Natory, Sig".
            db.AddRange(unit, new LetterStakeholderLookup { Person = signatory, Type = "2" });
            await db.SaveChangesAsync();
            (unitId, signatoryId, lookupsAdded) = (unit.Id, signatory.Id, true);
        }
        // Six hex characters of a new GUID make the net id, the surname and the field unique to
        // each call, so one test's assertions cannot match another test's rows.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var person = new Person { NetId = "p" + tag, FirstName = "Pat", LastName = "Offer" + tag, PrefFirstName = "Pat", PrefLastName = "Offer" + tag, FullLegalName = $"Offer{tag}, Pat", IsCurrent = true };
        // FASSearchId is drawn from 1000 to 99998, because Random.Next excludes its upper bound.
        // Each search starts with one Faculty Search Report dated today.
        var search = new Search { FASSearchId = Random.Shared.Next(1000, 99999), FieldOfSpecialization = "Field " + tag, Status = "Interviewing", Level = level, NumOpenings = 2 };
        search.SearchApprovals = [new SearchApproval { SubmissionType = "Faculty Search Report", SubmissionDate = DateTime.Today }];
        db.AddRange(person, search);
        await db.SaveChangesAsync();
        return (person.Id, search.Id);
    }

    /// <summary>
    /// Posts the offer form and parses the milestone id from the final path
    /// /Letters/Offer/&lt;id&gt;. A status that redirects elsewhere leaves the match empty and
    /// makes int.Parse throw, so the Offer Out case below posts directly and reads the id from the
    /// database instead.
    /// </summary>
    private static async Task<int> CreateOfferAsync(HttpClient client, int personId, int searchId, string status = "Drafting Offer")
    {
        var response = await client.PostAsync("/Letters/CreateOffer", Form(("Form.PersonId", $"{personId}"), ("Form.SearchId", $"{searchId}"), ("Form.OfferStatus", status)));
        return int.Parse(Regex.Match(response.RequestMessage!.RequestUri!.AbsolutePath, @"/Letters/Offer/(\d+)").Groups[1].Value);
    }

    /// <summary>
    /// Fields for a letter: Id 0 means create and an existing id means edit. RetentionId is sent
    /// empty, with type Ladder Offer, a start date of 2027-07-01 and an FTE of 100. Extra pairs,
    /// such as rows from Appt and Fund, are appended after these.
    /// </summary>
    private static List<(string, string)> LetterForm(int milId, int id = 0, string status = "Draft Letter", string letterDate = "2026-11-02", params (string, string)[] more) =>
        [("Form.Id", $"{id}"), ("Form.MilestoneId", $"{milId}"), ("Form.Milestone.RetentionId", ""), ("Form.LetterType", "Ladder Offer"),
         ("Form.Status", status), ("Form.LetterDate", letterDate), ("Form.StartDate", "2027-07-01"), ("Form.FTE", "100"), .. more];

    /// <summary>
    /// Fields for one appointment row at index i. The Index entry lets ASP.NET Core bind indices
    /// that are not consecutive or do not start at 0, which is why Appt(3, …) works below. In these
    /// tests C adds a row, U changes the row with the given Id, and D marks a row that must not be
    /// kept.
    /// </summary>
    private static (string, string)[] Appt(int i, int id, string action, int unit, string rank, string type) =>
        [("Form.LetterAppointments.Index", $"{i}"), ($"Form.LetterAppointments[{i}].Id", $"{id}"), ($"Form.LetterAppointments[{i}].Action", action),
         ($"Form.LetterAppointments[{i}].AcademicUnitId", $"{unit}"), ($"Form.LetterAppointments[{i}].Rank", rank), ($"Form.LetterAppointments[{i}].ApptType", type)];

    /// <summary>
    /// Builds a funding row the same way as Appt, with Type and Amount in place of the unit, rank
    /// and appointment type.
    /// </summary>
    private static (string, string)[] Fund(int i, int id, string action, string type, string amount) =>
        [("Form.LetterFunding.Index", $"{i}"), ($"Form.LetterFunding[{i}].Id", $"{id}"), ($"Form.LetterFunding[{i}].Action", action),
         ($"Form.LetterFunding[{i}].Type", type), ($"Form.LetterFunding[{i}].Amount", amount)];

    /// <summary>
    /// Parses the letter id from /Letters/View/&lt;id&gt;. It suits only posts that return to the
    /// view page, not those with ReferredBy Offer, which go back to the offer.
    /// </summary>
    private static async Task<int> CreateLetterAsync(HttpClient client, List<(string, string)> form)
    {
        var response = await client.PostAsync("/Letters/Create", Form([.. form]));
        return int.Parse(Regex.Match(response.RequestMessage!.RequestUri!.AbsolutePath, @"/Letters/View/(\d+)").Groups[1].Value);
    }

    /// <summary>
    /// Runs the query in a new scope, so each check uses a fresh context that reads what the app
    /// committed rather than entities cached by an earlier read.
    /// </summary>
    private async Task<T> DbAsync<T>(Func<PorterDbContext, Task<T>> read)
    {
        using var scope = app.Services.CreateScope();
        return await read(scope.ServiceProvider.GetRequiredService<PorterDbContext>());
    }

    [Fact]
    public async Task WriterCreatesAnOfferAndIsToldWhenTheStatusIsMissing()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var writer = await app.SignInAsync("usr003");
        Assert.Contains("Create Offer", await writer.GetStringAsync("/Letters/CreateOffer"));

        // An empty OfferStatus must be refused with the required-field message.
        var missing = await writer.PostAsync("/Letters/CreateOffer", Form(("Form.PersonId", $"{personId}"), ("Form.SearchId", $"{searchId}"), ("Form.OfferStatus", "")));
        Assert.Contains("The Offer Status field is required.", await missing.Content.ReadAsStringAsync());

        var milId = await CreateOfferAsync(writer, personId, searchId);
        var mil = await DbAsync(db => db.Milestones.SingleAsync(m => m.Id == milId));
        // The milestone stores the status, the search and the signed-in user id as ModifiedBy, and
        // the search's status is then expected to follow the offer's status.
        Assert.Equal(("Drafting Offer", searchId, "usr003"), (mil.OfferStatus, mil.SearchId, mil.ModifiedBy));
        Assert.Equal("Drafting Offer", await DbAsync(db => db.Searches.Where(s => s.Id == searchId).Select(s => s.Status).SingleAsync()));

        var (otherPerson, otherSearch) = await PersonAndSearchAsync();
        // Offer Out sends the user straight to letter creation with milId in the query, so the
        // milestone id is looked up in the database instead of parsed from the path.
        var offerOut = await writer.PostAsync("/Letters/CreateOffer", Form(("Form.PersonId", $"{otherPerson}"), ("Form.SearchId", $"{otherSearch}"), ("Form.OfferStatus", "Offer Out")));
        var outId = await DbAsync(db => db.Milestones.Where(m => m.PersonId == otherPerson).Select(m => m.Id).SingleAsync());
        Assert.Contains($"milId={outId}", offerOut.RequestMessage!.RequestUri!.Query);
        Assert.Contains("Create Letter", await offerOut.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task OfferPageShowsThePersonTheSearchAndTheLetters()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        // Adds a draft letter with one Salary row of 91000, so the reader's offer page can be
        // checked for the letter's status and amount.
        await admin.PostAsync("/Letters/Create", Form([.. LetterForm(milId, more: [.. Fund(0, 0, "C", "Salary", "91000")])]));

        var page = await (await app.SignInAsync("usr007")).GetStringAsync($"/Letters/Offer/{milId}");
        Assert.Contains("Pat", page);
        Assert.Contains($"/Searches/{searchId}", page);
        Assert.Contains("Draft Letter", page);
        Assert.Contains("91000", page);
    }

    [Fact]
    public async Task WriterEditsAnOfferAndAnOfferOutWithoutLetterGoesOnToLetterCreation()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var writer = await app.SignInAsync("usr003");
        var milId = await CreateOfferAsync(writer, personId, searchId);
        Assert.Contains("Edit Offer", await writer.GetStringAsync($"/Letters/EditOffer/{milId}"));

        // With LetterCount 0 and Offer Out, the edit goes on to Create Letter. The
        // after-institution is stored trimmed as "Other U", and the search status follows the
        // offer to Offer Out.
        var edited = await writer.PostAsync("/Letters/EditOffer", Form(("Form.Id", $"{milId}"), ("Form.PersonId", $"{personId}"), ("Form.SearchId", $"{searchId}"),
            ("Form.OfferStatus", "Offer Out"), ("Form.LetterCount", "0"), ("Form.AfterInstitutionOther", " Other U ")));
        Assert.Contains($"milId={milId}", edited.RequestMessage!.RequestUri!.Query);
        Assert.Contains("Create Letter", await edited.Content.ReadAsStringAsync());
        var mil = await DbAsync(db => db.Milestones.Include(m => m.Search).SingleAsync(m => m.Id == milId));
        Assert.Equal(("Offer Out", "Other U", "Offer Out"), (mil.OfferStatus, mil.AfterInstitutionOther, mil.Search.Status));
    }

    [Fact]
    public async Task OnlyADeveloperDeletesAnOfferAndItsLetters()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        await admin.PostAsync("/Letters/Create", Form([.. LetterForm(milId)]));
        // Called only so that the developer user exists; its client is discarded, and the test
        // signs in as devuser1 below.
        await app.DeveloperAsync();

        var denied = await (await app.SignInAsync("usr003")).PostAsync("/Letters/DeleteOffer", Form(("id", $"{milId}")));
        Assert.Contains("AccessDenied", denied.RequestMessage!.RequestUri!.ToString());
        var developer = await app.SignInAsync("devuser1");
        Assert.Contains("delete-offer", await developer.GetStringAsync($"/Letters/Offer/{milId}"));
        // Deleting the offer answers "true", and the checks below confirm that its milestone and
        // its letters are both gone.
        Assert.Equal("true", await (await developer.PostAsync("/Letters/DeleteOffer", Form(("id", $"{milId}")))).Content.ReadAsStringAsync());
        Assert.False(await DbAsync(db => db.Milestones.AnyAsync(m => m.Id == milId)));
        Assert.False(await DbAsync(db => db.Letters.AnyAsync(l => l.MilestoneId == milId)));
    }

    [Fact]
    public async Task OffersListFiltersAndKeepsTheFiltersInTheSession()
    {
        var (p1, s1) = await PersonAndSearchAsync();
        var (p2, s2) = await PersonAndSearchAsync();
        var writer = await app.SignInAsync("usr004");
        var drafting = await CreateOfferAsync(writer, p1, s1);
        var review = await CreateOfferAsync(writer, p2, s2, "Case Under Review");
        // Only the drafting offer gets a letter, dated 2026-10-15 with an Assistant Professor
        // appointment in the seeded unit, so the letter filters below can single it out.
        await writer.PostAsync("/Letters/Create", Form([.. LetterForm(drafting, letterDate: "2026-10-15", more: [.. Appt(0, 0, "C", unitId, "Assistant Professor", "Primary")])]));

        var all = await writer.GetStringAsync("/Letters/Offers");
        Assert.Contains($"/Letters/Offer/{drafting}\"", all);
        Assert.Contains($"/Letters/Offer/{review}\"", all);
        // Filtering by Case Under Review is stored in the session, so the plain GET that follows
        // still leaves out the drafting offer.
        var byStatus = await writer.GetStringAsync("/Letters/Offers?ReallyExists=true&OfferStatuses=Case+Under+Review");
        Assert.Contains($"/Letters/Offer/{review}\"", byStatus);
        Assert.DoesNotContain($"/Letters/Offer/{drafting}\"", byStatus);
        Assert.DoesNotContain($"/Letters/Offer/{drafting}\"", await writer.GetStringAsync("/Letters/Offers"));

        // Rank, department, the seeded unit's division Science, and a range that covers 10/15/2026
        // together match only the drafting offer's letter. This range uses " - " as its separator.
        var byLetter = await writer.GetStringAsync($"/Letters/Offers?ReallyExists=true&Ranks=Assistant+Professor&DepartmentIds={unitId}&Divisions=Science&LetterDate=10/01/2026+-+10/31/2026");
        Assert.Contains($"/Letters/Offer/{drafting}\"", byLetter);
        Assert.DoesNotContain($"/Letters/Offer/{review}\"", byLetter);
        // A bad letter date range yields the message, and since no other filter is given, the
        // review offer is listed again.
        var bad = await writer.GetStringAsync("/Letters/Offers?ReallyExists=true&LetterDate=someday");
        Assert.Contains("Enter a valid date range", bad);
        Assert.Contains($"/Letters/Offer/{review}\"", bad);
    }

    [Fact]
    public async Task CreatingALetterFromTheOfferSavesItsRowsAndReturnsToTheOffer()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        // Opening the create page with referral parameters shows the seeded signatory as a choice.
        var page = await admin.GetStringAsync($"/Letters/Create?milId={milId}&referredBy=Offer&referralId={milId}&referralUrl=/Letters/Offer/{milId}");
        Assert.Contains("Natory, Sig", page);

        // An empty LetterDate must be refused with the required-field message.
        var missing = await admin.PostAsync("/Letters/Create", Form([.. LetterForm(milId, letterDate: "")]));
        Assert.Contains("The LetterDate field is required.", await missing.Content.ReadAsStringAsync());
        // With ReferredBy Offer, saving returns to the offer page. The appointment at index 3 and
        // the funding row at index 4 bind through their Index entries.
        var saved = await admin.PostAsync("/Letters/Create", Form([.. LetterForm(milId, more: [("Form.ReferredBy", "Offer"), ("Form.ReferralId", $"{milId}"), ("Form.LetterSignatories", $"{signatoryId}"),
            .. Appt(3, 0, "C", unitId, "Assistant Professor", "Primary"), .. Fund(4, 0, "C", "Salary", "100000")])]));
        Assert.EndsWith($"/Letters/Offer/{milId}", saved.RequestMessage!.RequestUri!.AbsolutePath);

        var let = await DbAsync(db => db.Letters.Include(l => l.LetterStakeholders).Include(l => l.LetterFunding).Include(l => l.LetterAppointments).Include(l => l.Milestone).SingleAsync(l => l.MilestoneId == milId));
        // The saved letter has one signatory, one funding row of 100000 and one Primary
        // appointment, and the milestone status stays Drafting Offer.
        Assert.Equal(("Draft Letter", signatoryId, 100000m, "Primary", "Drafting Offer"),
            (let.Status, let.LetterStakeholders.Single().PersonId, let.LetterFunding.Single().Amount!.Value, let.LetterAppointments.Single().ApptType, let.Milestone.OfferStatus));
    }

    [Fact]
    public async Task ALetterReferredByAnotherPageOpensItsViewAfterSaving()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        // With a referral other than Offer, both create and edit end on the letter's own view
        // page.
        var referral = new[] { ("Form.ReferredBy", "Search"), ("Form.ReferralUrl", $"/Searches/{searchId}") };

        var created = await admin.PostAsync("/Letters/Create", Form([.. LetterForm(milId, more: referral)]));
        var letId = await DbAsync(db => db.Letters.Where(l => l.MilestoneId == milId).Select(l => l.Id).SingleAsync());
        Assert.Equal($"/Letters/View/{letId}", created.RequestMessage!.RequestUri!.AbsolutePath);
        var edited = await admin.PostAsync("/Letters/Edit", Form([.. LetterForm(milId, letId, more: referral)]));
        Assert.Equal($"/Letters/View/{letId}", edited.RequestMessage!.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task RowsMarkedForDeletionOnTheCreateFormAreNotSaved()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        // Rows marked D on the create form are dropped: of two appointment rows and two funding
        // rows, only the C rows, Fully Joint and Research Funds, are saved.
        var letId = await CreateLetterAsync(admin, LetterForm(milId, more: [.. Appt(0, 0, "D", unitId, "Assistant Professor", "Primary"), .. Appt(1, 0, "C", unitId, "Assistant Professor", "Fully Joint"),
            .. Fund(2, 0, "D", "Salary", "80000"), .. Fund(3, 0, "C", "Research Funds", "5000")]));

        var let = await DbAsync(db => db.Letters.Include(l => l.LetterFunding).Include(l => l.LetterAppointments).SingleAsync(l => l.Id == letId));
        Assert.Equal(("Fully Joint", "Research Funds"), (let.LetterAppointments.Single().ApptType, let.LetterFunding.Single().Type));
    }

    [Fact]
    public async Task ReaderViewsALetterWithItsStakeholdersAppointmentsAndFunding()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        var letId = await CreateLetterAsync(admin, LetterForm(milId, more: [("Form.LetterSignatories", $"{signatoryId}"), ("Form.Notes", "Lab on floor 3"),
            .. Appt(0, 0, "C", unitId, "Assistant Professor", "Primary"), .. Fund(1, 0, "C", "Research Funds", "25000")]));

        // The reader sees the notes, signatory, unit name, funding type and amount, and the
        // LetterForm date 2026-11-02 shown as 11/02/2026, but no Edit Letter control.
        var page = await (await app.SignInAsync("usr007")).GetStringAsync($"/Letters/View/{letId}");
        foreach (var text in new[] { "Lab on floor 3", "Natory, Sig", "Letters Chemistry", "Research Funds", "25000", "11/02/2026" })
            Assert.Contains(text, page);
        Assert.DoesNotContain("Edit Letter", page);
    }

    [Fact]
    public async Task WriterEditsALetterAddingUpdatingAndDeletingItsRows()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        var letId = await CreateLetterAsync(admin, LetterForm(milId, more: [("Form.LetterSignatories", $"{signatoryId}"),
            .. Appt(0, 0, "C", unitId, "Assistant Professor", "Primary"), .. Fund(1, 0, "C", "Salary", "90000"), .. Fund(2, 0, "C", "Research Funds", "5000")]));
        var before = await DbAsync(db => db.Letters.Include(l => l.LetterFunding).Include(l => l.LetterAppointments).SingleAsync(l => l.Id == letId));
        // The ids of the saved rows are needed so the edit below can address them with U and D.
        var (salary, research, appt) = (before.LetterFunding.Single(f => f.Type == "Salary").Id, before.LetterFunding.Single(f => f.Type == "Research Funds").Id, before.LetterAppointments.Single().Id);
        Assert.Contains("Edit Letter", await admin.GetStringAsync($"/Letters/Edit/{letId}"));

        // This edit sends no LetterSignatories, so the stakeholder is removed and the count drops
        // to 0. The appointment becomes Fully Joint, the salary goes from 90000 to 95000, the 5000
        // research row is deleted and a new 7000 row is added.
        var edited = await admin.PostAsync("/Letters/Edit", Form([.. LetterForm(milId, letId, "Letter Sent", more: [
            .. Appt(0, appt, "U", unitId, "Assistant Professor", "Fully Joint"), .. Fund(1, salary, "U", "Salary", "95000"), .. Fund(2, research, "D", "Research Funds", "5000"), .. Fund(3, 0, "C", "Research Funds", "7000")])]));
        Assert.EndsWith($"/Letters/View/{letId}", edited.RequestMessage!.RequestUri!.AbsolutePath);

        var let = await DbAsync(db => db.Letters.Include(l => l.LetterFunding).Include(l => l.LetterAppointments).Include(l => l.LetterStakeholders).Include(l => l.Milestone.Search).SingleAsync(l => l.Id == letId));
        Assert.Equal(("Letter Sent", "Fully Joint", 0), (let.Status, let.LetterAppointments.Single().ApptType, let.LetterStakeholders.Count));
        Assert.Equal(new[] { ("Research Funds", 7000m), ("Salary", 95000m) }, let.LetterFunding.OrderBy(f => f.Type).Select(f => (f.Type, f.Amount!.Value)));
        // Moving the letter to Letter Sent is expected to carry both the offer and its search to
        // Offer Out.
        Assert.Equal(("Offer Out", "Offer Out"), (let.Milestone.OfferStatus, let.Milestone.Search.Status));
    }

    [Fact]
    public async Task OnlyADeveloperDeletesALetter()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        var letId = await CreateLetterAsync(admin, LetterForm(milId, more: [.. Fund(0, 0, "C", "Salary", "1")]));
        await app.DeveloperAsync();

        // A writer's delete post is redirected to AccessDenied, while the developer sees a
        // delete-letter control and gets "true" back.
        var denied = await (await app.SignInAsync("usr003")).PostAsync("/Letters/DeleteLetter", Form(("id", $"{letId}")));
        Assert.Contains("AccessDenied", denied.RequestMessage!.RequestUri!.ToString());
        var developer = await app.SignInAsync("devuser1");
        Assert.Contains("delete-letter", await developer.GetStringAsync($"/Letters/View/{letId}"));
        Assert.Equal("true", await (await developer.PostAsync("/Letters/DeleteLetter", Form(("id", $"{letId}")))).Content.ReadAsStringAsync());
        Assert.False(await DbAsync(db => db.Letters.AnyAsync(l => l.Id == letId)));
    }

    [Fact]
    public async Task LetterRulesRejectBadDatesAndAppointmentMixes()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        // Posts a create form with the given status, date and extra fields, and returns the page
        // body for message checks.
        async Task<string> Post(string status, string letterDate, params (string, string)[] more) =>
            await (await admin.PostAsync("/Letters/Create", Form([.. LetterForm(milId, status: status, letterDate: letterDate, more: more)]))).Content.ReadAsStringAsync();

        // Formally Accepted needs a Response Date. Declined with a response a day before the
        // letter date is refused, and Letter Sent must not carry a response date.
        Assert.Contains("Response Date is required.", await Post("Formally Accepted", "2026-11-02"));
        Assert.Contains("Response Date cannot precede Letter Date.", await Post("Declined", "2026-11-02", ("Form.ResponseDate", "2026-11-01")));
        Assert.Contains("Please clear Response Date or update Letter Status.", await Post("Letter Sent", "2026-11-02", ("Form.ResponseDate", "2026-11-03")));
        // Two Primary appointments, or a Primary mixed with a Fully Joint, are refused, and so is
        // a Professor rank on this offer, which raises the TAC message.
        Assert.Contains("Only one Primary appointment is allowed per letter.", await Post("Draft Letter", "2026-11-02", [.. Appt(0, 0, "C", unitId, "Assistant Professor", "Primary"), .. Appt(1, 0, "C", unitId, "Assistant Professor", "Primary")]));
        Assert.Contains("Primary and Fully Joint appointments cannot be mixed.", await Post("Draft Letter", "2026-11-02", [.. Appt(0, 0, "C", unitId, "Assistant Professor", "Primary"), .. Appt(1, 0, "C", unitId, "Assistant Professor", "Fully Joint")]));
        Assert.Contains("completed TAC case with the correct rank", await Post("Draft Letter", "2026-11-02", [.. Appt(0, 0, "C", unitId, "Professor", "Primary")]));
        // None of the refused posts may have saved a letter for the milestone.
        Assert.False(await DbAsync(db => db.Letters.AnyAsync(l => l.MilestoneId == milId)));
    }

    [Fact]
    public async Task ANewLetterStartsFromTheActiveOneAndSupersedesEarlierLetters()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        var first = await CreateLetterAsync(admin, LetterForm(milId, letterDate: "2026-11-02", more: [.. Fund(0, 0, "C", "Salary", "80000")]));

        // The create page for a milestone that already has a letter is prefilled from it, showing
        // the 80000 amount with two decimals.
        var page = await admin.GetStringAsync($"/Letters/Create?milId={milId}");
        Assert.Contains("pre-populated with values from the existing active Letter", page);
        Assert.Contains("value=\"80000.00\"", page);
        // A letter dated 2026-10-01, earlier than the first, leaves the first as Draft Letter. The
        // one dated 2026-11-20, later than both, then marks both earlier letters Superseded.
        var later = await CreateLetterAsync(admin, LetterForm(milId, letterDate: "2026-10-01"));
        Assert.Equal("Draft Letter", await DbAsync(db => db.Letters.Where(l => l.Id == first).Select(l => l.Status).SingleAsync()));
        await CreateLetterAsync(admin, LetterForm(milId, letterDate: "2026-11-20"));
        Assert.Equal(2, await DbAsync(db => db.Letters.CountAsync(l => (l.Id == first || l.Id == later) && l.Status == "Superseded")));
    }

    [Fact]
    public async Task FundingIsSavedOnlyForUsersWhoWriteSalaryData()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var writer = await app.SignInAsync("usr005");
        var milId = await CreateOfferAsync(writer, personId, searchId);
        // For this user the create page has no funding rows section, and funding that is posted
        // anyway is not stored.
        Assert.DoesNotContain("fund-rows", await writer.GetStringAsync($"/Letters/Create?milId={milId}"));
        var letId = await CreateLetterAsync(writer, LetterForm(milId, more: [.. Fund(0, 0, "C", "Salary", "70000")]));
        Assert.False(await DbAsync(db => db.LetterFunding.AnyAsync(f => f.LetterId == letId)));
    }

    [Fact]
    public async Task DecliningALadderOfferWithoutAnAfterInstitutionAsksForOne()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var admin = await app.SignInAsync("usr001");
        var milId = await CreateOfferAsync(admin, personId, searchId);
        // The letter is sent first, so the edit below can decline it with a response date a week
        // after the letter date.
        var letId = await CreateLetterAsync(admin, LetterForm(milId, status: "Letter Sent"));

        var declined = await admin.PostAsync("/Letters/Edit", Form([.. LetterForm(milId, letId, "Declined", more: [("Form.ResponseDate", "2026-11-09")])]));
        // Declining redirects to the offer's edit page, which the test name links to the missing
        // after-institution, and the offer status becomes Offer Declined.
        Assert.Equal($"/Letters/EditOffer/{milId}", declined.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Equal("Offer Declined", await DbAsync(db => db.Milestones.Where(m => m.Id == milId).Select(m => m.OfferStatus).SingleAsync()));
    }

    [Fact]
    public async Task ApiGivesTheOfferStatusesASearchAllows()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        // Same seeding as the first search, except the level is Tenured, which the assertion below
        // expects to exclude Drafting Offer.
        var (otherId, tenuredSearch) = await PersonAndSearchAsync("Tenured");
        var writer = await app.SignInAsync("usr003");
        var json = await writer.GetStringAsync($"/Api/GetAvailableOfferStatuses?searchId={searchId}&personId={personId}");
        foreach (var status in new[] { "Shortlisted", "Case Under Review", "Drafting Offer" })
            Assert.Contains($"\"value\":\"{status}\"", json);
        Assert.DoesNotContain("Drafting Offer", await writer.GetStringAsync($"/Api/GetAvailableOfferStatuses?searchId={tenuredSearch}&personId={otherId}"));

        // Once the person has a Shortlisted offer on the search, Shortlisted is no longer offered
        // for that pair.
        await CreateOfferAsync(writer, personId, searchId, "Shortlisted");
        Assert.DoesNotContain("Shortlisted", await writer.GetStringAsync($"/Api/GetAvailableOfferStatuses?searchId={searchId}&personId={personId}"));
        // Ids of 0 match no search, and the reply is an empty JSON array.
        Assert.Equal("[]", await writer.GetStringAsync("/Api/GetAvailableOfferStatuses?searchId=0&personId=0"));
    }

    [Fact]
    public async Task ApiOffersWithdrawalAndCancelForAnOfferOnTheSearch()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var writer = await app.SignInAsync("usr003");
        var milId = await CreateOfferAsync(writer, personId, searchId);
        // Passing the milestone id of an existing offer makes the API include the withdrawal and
        // cancellation statuses.
        var json = await writer.GetStringAsync($"/Api/GetAvailableOfferStatuses?searchId={searchId}&personId={personId}&milestoneId={milId}");
        Assert.Contains("\"value\":\"Withdrew Before Formal Offer\"", json);
        Assert.Contains("\"value\":\"Fensania Canceled Offer\"", json);
    }

    [Fact]
    public async Task ADeclinedOfferIsNotCountedAsOneOfMultipleOffers()
    {
        var (personId, searchId) = await PersonAndSearchAsync();
        var (otherId, _) = await PersonAndSearchAsync();
        var writer = await app.SignInAsync("usr003");
        // Both offers are on the same search for different people; the second search from
        // PersonAndSearchAsync is not used.
        var declined = await CreateOfferAsync(writer, otherId, searchId);
        var milId = await CreateOfferAsync(writer, personId, searchId);
        Task Edit(int id, int person, string status) => writer.PostAsync("/Letters/EditOffer", Form(("Form.Id", $"{id}"), ("Form.PersonId", $"{person}"),
            ("Form.SearchId", $"{searchId}"), ("Form.OfferStatus", status), ("Form.LetterCount", "1")));
        await Edit(declined, otherId, "Offer Declined");
        await Edit(milId, personId, "Offer Out");
        // After the other offer is declined, putting this one to Offer Out leaves the search at
        // Offer Out, so the declined offer is not counted as a second offer.
        Assert.Equal("Offer Out", await DbAsync(db => db.Searches.Where(s => s.Id == searchId).Select(s => s.Status).SingleAsync()));
    }
}
