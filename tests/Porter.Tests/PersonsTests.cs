/*
 * Integration tests drive the Persons pages and the small JSON lookup endpoints through signed-in
 * HTTP clients of the shared app, and check the returned HTML, the JSON and, where a rule is about
 * stored data, the database. DashPersonsData seeds what has no page here: searches with a primary
 * academic unit, optional approvals and the OfferStatus lookup. It writes these straight through a
 * scoped PorterDbContext and also posts candidate forms for the tests. Within a test, ids are
 * pulled out of earlier responses with regular expressions and fed into later requests, so the
 * steps must run in the order written. Each test uses its own FAS search id and unit code, so rows
 * left by other tests in the shared collection do not match its filters.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

/// <summary>
/// Searches, units, schools and lookups have no page in this area: they are written through the
/// DbContext. Everything else goes through the app.
/// </summary>
public static class DashPersonsData
{
    /// <summary>
    /// Each call creates a new unit and a new search, so the unit code must not repeat across tests
    /// or UnitIdAsync becomes ambiguous. The unit is named code + " Studies" and has primary area
    /// code + "A" (for example "DPLE" gives "DPLEA"). It is linked as the search's primary unit,
    /// and any approvals passed in are attached. The returned id is the one the database assigned
    /// on save.
    /// </summary>
    public static async Task<int> AddSearchAsync(PorterApp app, int fasSearchId, string unitCode, string division, params SearchApproval[] approvals)
    {
        // PorterDbContext is resolved from a scope of its own, so this helper's tracked entities
        // never leak into the app's requests or other helpers; the scope is disposed on return.
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        var unit = new AcademicUnit { AcademicUnitName = unitCode + " Studies", Code = unitCode, Subtype = "Department", PrimaryArea = unitCode + "A", FASDivisionName = division, IsFAS = true };
        var search = new Search { FASSearchId = fasSearchId, FieldOfSpecialization = "Field " + fasSearchId, Status = "Interviewing", Level = "Tenured", NumOpenings = 1 };
        search.SearchesAcademicUnits.Add(new SearchesAcademicUnits { AcademicUnit = unit, IsPrimary = true });
        foreach (var approval in approvals)
            search.SearchApprovals.Add(approval);
        db.Searches.Add(search);
        // The OfferStatus lookup is seeded only when no row of that type exists, so repeated calls
        // in one run do not add duplicates; SortOrder follows the array order, 0 to 2.
        if (!db.LookupValues.Any(x => x.Type == "OfferStatus"))
            db.LookupValues.AddRange(new[] { "Case Under Review", "Drafting Offer", "Offer Out" }.Select((x, i) => new LookupValue { Type = "OfferStatus", Name = x, SortOrder = i }));
        await db.SaveChangesAsync();
        // search.Id is read after SaveChangesAsync because the key is filled in only once the
        // insert has run.
        return search.Id;
    }

    /// <summary>
    /// First throws when no unit has that code; because AddSearchAsync makes a unit per call, each
    /// test passes a code used by only one search.
    /// </summary>
    public static async Task<int> UnitIdAsync(PorterApp app, string unitCode)
    {
        using var scope = app.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<PorterDbContext>().AcademicUnits.First(x => x.Code == unitCode).Id;
    }

    /// <summary>
    /// Posts the candidate form with the fields a person fills in; returns the response after
    /// redirects.
    /// </summary>
    public static Task<HttpResponseMessage> PostCandidateAsync(HttpClient client, string action, int searchId, string first, string last, string offerStatus, params (string, string)[] more) =>
        client.PostAsync(action, Form(new[] { ("Form.SearchId", searchId.ToString()), ("Form.Source", "M"), ("Form.FirstName", first), ("Form.LastName", last),
            ("Form.FullLegalName", $"{last}, {first}"), ("Form.OfferStatus", offerStatus) }.Concat(more).ToArray()));

    /// <summary>
    /// The user's id is read from the rendered /Users list rather than the database. The edit form
    /// is then posted with the e-mail rebuilt from the username: "usr00" becomes "user", so
    /// "usr002" yields a "user2" mailbox. If the username is not listed, the match is empty and the
    /// id posted is an empty string.
    /// </summary>
    public static async Task SetHomepageAsync(HttpClient admin, string user, string homepage, string role)
    {
        var list = await admin.GetStringAsync("/Users");
        // The lazy [\s\S]*? crosses line breaks and stops at the first edit link after the cell
        // holding the username, which ties the match to that user's row.
        var id = Regex.Match(list, $"<td>{user}</td>[\\s\\S]*?/Users/Edit/(\\d+)").Groups[1].Value;
        await admin.PostAsync("/Users/Edit", Form(("Id", id), ("Username", user), ("Email", user.Replace("usr00", "user") + "@university.example"), ("DefaultHomepage", homepage), ("Role", role)));
    }
}

/// <summary>
/// The "app" collection gives every test class in it the same PorterApp fixture and database, and
/// xUnit runs the tests of one collection one at a time.
/// </summary>
[Collection("app")]
public class PersonsTests(PorterApp app)
{
    /// <summary>
    /// After one filtered GET, a bare GET of the list still shows the typed name and still leaves
    /// out the Drafting Offer candidate, so the earlier filter set is reapplied without a query
    /// string.
    /// </summary>
    [Fact]
    public async Task CandidateListFiltersAreKeptInTheSession()
    {
        var searchId = await DashPersonsData.AddSearchAsync(app, 4101, "DPLA", "Humanities");
        var writer = await app.SignInAsync("usr003");
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", searchId, "Ulla", "Filterling", "Shortlisted");
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", searchId, "Vera", "Filterling", "Drafting Offer");

        // The lowercase "filterling" matches the capitalised last name, so name filtering ignores
        // case; only the Shortlisted candidate passes the status filter.
        var page = await writer.GetStringAsync("/Persons/Candidates?ReallyExists=true&Name=filterling&OfferStatuses=Shortlisted");
        Assert.Contains("Filterling, Ulla", page);
        Assert.DoesNotContain("Filterling, Vera", page);

        page = await writer.GetStringAsync("/Persons/Candidates");
        // The name box is rendered with the remembered lowercase value, which shows that the
        // filter, and not just its result, was kept.
        Assert.Contains("value=\"filterling\"", page);
        Assert.DoesNotContain("Filterling, Vera", page);

        // Both candidates belong to search 4101, whose unit is in Humanities, so they pass this
        // filter; the same search id with Physical Science matches nothing.
        page = await writer.GetStringAsync("/Persons/Candidates?ReallyExists=true&FASSearchId=4101&Divisions=Humanities");
        Assert.Contains("Filterling, Ulla", page);
        Assert.Contains("Filterling, Vera", page);
        Assert.DoesNotContain("Filterling", await writer.GetStringAsync("/Persons/Candidates?ReallyExists=true&FASSearchId=4101&Divisions=Physical%20Science"));
    }

    [Fact]
    public async Task WriterCreatesCandidatesAndAnOfferLeadsOnToTheLetter()
    {
        var searchId = await DashPersonsData.AddSearchAsync(app, 4102, "DPLB", "Humanities");
        var writer = await app.SignInAsync("usr004");

        // PostCandidateAsync follows the redirect, so a failed post returns the form again with
        // its validation messages in the body.
        var missing = await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", searchId, "", "Nameless", "Shortlisted");
        Assert.Contains("The FirstName field is required.", await missing.Content.ReadAsStringAsync());
        // Built by hand because the helper always sends FullLegalName as "Last, First"; a name
        // without that comma form is refused.
        var badName = await writer.PostAsync("/Persons/CreateCandidate", Form(("Form.SearchId", searchId.ToString()), ("Form.Source", "M"), ("Form.FirstName", "Otto"), ("Form.LastName", "Comma"), ("Form.FullLegalName", "Otto Comma"), ("Form.OfferStatus", "Shortlisted")));
        Assert.Contains("Full Legal Name must be in the format", await badName.Content.ReadAsStringAsync());

        // The extra ReferralUrl field sends the browser back to the candidate list after saving,
        // and the new "Last, First" name is listed there.
        var created = await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", searchId, "Wanda", "Creator", "Shortlisted", ("ReferralUrl", "/Persons/Candidates"));
        Assert.EndsWith("/Persons/Candidates", created.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Creator, Wanda", await created.Content.ReadAsStringAsync());

        // An Offer Out status sends the writer on to the letter form instead of a list, passing
        // the new milestone id as the milId query value.
        var offer = await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", searchId, "Xavier", "Offered", "Offer Out");
        var milestoneId = Regex.Match(offer.RequestMessage!.RequestUri!.Query, "milId=(\\d+)").Groups[1].Value;
        Assert.Equal("/Letters/Create", offer.RequestMessage.RequestUri.AbsolutePath);
        Assert.NotEqual("", milestoneId);
        // Every hidden Form.X or Form.Milestone.X input is collected with its HTML-decoded value.
        // The pattern expects type before name and name before value inside the tag, so a change
        // to the attribute order in the view would make it find nothing.
        var hidden = Regex.Matches(await offer.Content.ReadAsStringAsync(), "<input type=\"hidden\"[^>]* name=\"(Form\\.(?:Milestone\\.)?[A-Za-z]+)\" value=\"([^\"]*)\"").Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)));
        // The hidden pairs are spread into the form and joined by the fields a person would fill
        // in on the letter page.
        var letter = await writer.PostAsync("/Letters/Create", Form([.. hidden, ("Form.Status", "Draft Letter"), ("Form.LetterDate", "2026-11-02"), ("Form.StartDate", "2027-07-01")]));
        // A saved letter redirects to its view page, whose path ends in the numeric letter id.
        Assert.Matches(@"^/Letters/View/\d+$", letter.RequestMessage!.RequestUri!.AbsolutePath);

        // From the offer's milestone the form starts with its person, and the candidate joins that person.
        var fromMilestone = await writer.GetStringAsync($"/Persons/CreateCandidate/{milestoneId}");
        // Opened with the milestone id, the candidate form is filled in with the legal name of
        // that milestone's person.
        Assert.Contains("value=\"Offered, Xavier\"", fromMilestone);
        // Posting Form.Milestone.Id ties the candidate to the existing person, so TinyPeople still
        // finds exactly one person named Offered rather than a second one.
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", searchId, "Xavier", "Offered", "Offer Out", ("Form.Milestone.Id", milestoneId));
        var people = await writer.GetStringAsync("/Api/TinyPeople?names=Offered");
        Assert.Single(Regex.Matches(people, "\"id\""));

        // The usr007 account can open no candidate form; the request ends on a URL containing
        // AccessDenied.
        var reader = await app.SignInAsync("usr007");
        Assert.Contains("AccessDenied", (await reader.GetAsync("/Persons/CreateCandidate")).RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task EditingACandidateReturnsToTheReferringPageAndMovesTheSearchStatus()
    {
        var searchId = await DashPersonsData.AddSearchAsync(app, 4103, "DPLC", "Humanities");
        var writer = await app.SignInAsync("usr005");
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/CreateCandidate", searchId, "Yuri", "Editwell", "Shortlisted");
        var list = await writer.GetStringAsync("/Persons/Candidates?ReallyExists=true&Name=Editwell");
        // The candidate's edit link carries a referralUrl query, and that query is what tells it
        // apart from other links in the list.
        var candidateId = Regex.Match(list, "/Persons/Candidate/(\\d+)\\?referralUrl").Groups[1].Value;

        // The referral URL is percent-encoded so that its own ? and = stay inside the one
        // referralUrl parameter.
        var form = await writer.GetStringAsync($"/Persons/Candidate/{candidateId}?referralUrl=%2FPersons%2FCandidates%3FReallyExists%3Dtrue");
        Assert.Contains("value=\"Editwell, Yuri\"", form);
        // The person id travels as a hidden field and has to be posted back so that the edit
        // updates the same person.
        var personId = Regex.Match(form, "name=\"Form.PersonId\" value=\"(\\d+)\"").Groups[1].Value;

        // Posting to /Persons/Candidate with the applicant and person ids edits rather than
        // creates; the ReferralUrl returns to the list with its query string kept exactly.
        var saved = await DashPersonsData.PostCandidateAsync(writer, "/Persons/Candidate", searchId, "Yuri", "Editwell", "Case Under Review",
            ("Form.ApplicantId", candidateId), ("Form.PersonId", personId), ("Form.Phone", "555-0199"), ("ReferralUrl", "/Persons/Candidates?ReallyExists=true"));
        Assert.Equal("?ReallyExists=true", saved.RequestMessage!.RequestUri!.Query);
        Assert.Contains("Case Under Review", await saved.Content.ReadAsStringAsync());

        // A single offer on a search gives the search its status.
        using var scope = app.Services.CreateScope();
        // Read in a fresh scope, the stored search status is the candidate's new offer status.
        Assert.Equal("Case Under Review", scope.ServiceProvider.GetRequiredService<PorterDbContext>().Searches.First(x => x.Id == searchId).Status);
        Assert.Contains("value=\"555-0199\"", await writer.GetStringAsync($"/Persons/Candidate/{candidateId}"));

        // Moved to another search, the candidate's offer status goes to a milestone of that search.
        var otherSearchId = await DashPersonsData.AddSearchAsync(app, 4107, "DPLG", "Humanities");
        // The milestone id is taken from the edit form so that the next post moves this milestone
        // and does not start a new one for the person.
        var milestoneId = Regex.Match(await writer.GetStringAsync($"/Persons/Candidate/{candidateId}"), "name=\"Form.Milestone.Id\" value=\"(\\d+)\"").Groups[1].Value;
        // The same candidate and person are posted with the other search's id and a new status.
        await DashPersonsData.PostCandidateAsync(writer, "/Persons/Candidate", otherSearchId, "Yuri", "Editwell", "Drafting Offer",
            ("Form.ApplicantId", candidateId), ("Form.PersonId", personId), ("Form.Milestone.Id", milestoneId));
        // AsNoTracking reads the milestones as they are stored now, not as instances this scope's
        // context may already hold; ordering by search id makes the first search's row come first.
        var milestones = scope.ServiceProvider.GetRequiredService<PorterDbContext>().Milestones.AsNoTracking().Where(m => m.PersonId == int.Parse(personId)).OrderBy(m => m.SearchId).ToList();
        // After the move the person has two milestones: the first search keeps Case Under Review
        // and the new search has Drafting Offer.
        Assert.Equal(new[] { (searchId, "Case Under Review"), (otherSearchId, "Drafting Offer") }, milestones.Select(m => (m.SearchId!.Value, m.OfferStatus)));
    }

    [Fact]
    public async Task ACandidateOnAnExistingPersonOnlyFillsItsBlankContactDetails()
    {
        var searchId = await DashPersonsData.AddSearchAsync(app, 4104, "DPLD", "Humanities");
        var admin = await app.SignInAsync("usr001");
        // Id 0 on /Persons/Edit creates a new person, here one with a work e-mail already set.
        await admin.PostAsync("/Persons/Edit/0", Form(("Form.Id", "0"), ("Form.FirstName", "Zelda"), ("Form.LastName", "Existing"), ("Form.PrefFirstName", "Zelda"),
            ("Form.PrefLastName", "Existing"), ("Form.FullLegalName", "Existing, Zelda"), ("Form.PrimaryWorkEmail", "zelda@university.example"), ("Form.IsCurrent", "true")));
        // The person id is read from TinyPeople's JSON so that the candidate can be attached to
        // this exact person.
        var personId = Regex.Match(await admin.GetStringAsync("/Api/TinyPeople?names=Existing"), "\"id\":(\\d+)").Groups[1].Value;

        // The candidate form sends an empty e-mail and a new phone for the existing person. The
        // stored e-mail is kept and the phone lands in HomePhone, because only blank details are
        // filled.
        await DashPersonsData.PostCandidateAsync(admin, "/Persons/CreateCandidate", searchId, "Zelda", "Existing", "Shortlisted",
            ("Form.PersonId", personId), ("Form.Email", ""), ("Form.Phone", "555-0123"));
        var person = await admin.GetFromJsonAsync<Person>($"/Api/SmallPerson?id={personId}");
        Assert.Equal("zelda@university.example", person!.PrimaryWorkEmail);
        Assert.Equal("555-0123", person.HomePhone);

        // Names are matched regardless of case ("ZELDA", "existing"), and the match reports the
        // FAS id of the candidate's search.
        var check = await (await admin.PostAsJsonAsync("/Api/CheckExistingCandidate", new { firstName = "ZELDA", lastName = "existing" })).Content.ReadAsStringAsync();
        Assert.Contains("\"isFound\":true", check);
        Assert.Contains("\"fasSearchId\":4104", check);
        Assert.Contains("\"isFound\":false", await (await admin.PostAsJsonAsync("/Api/CheckExistingCandidate", new { firstName = "Nobody", lastName = "Existing" })).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AdminFindsCreatesAndEditsPersons()
    {
        var admin = await app.SignInAsync("usr002");
        // Setting the admin's homepage to FAS decides where a successful create redirects, which
        // the /fas check below depends on.
        await DashPersonsData.SetHomepageAsync(admin, "usr002", "FAS", "Admin");
        // With no filters, the person index shows only the search prompt.
        Assert.Contains("Enter a name, UPI or NetID", await admin.GetStringAsync("/Persons/"));

        (string, string)[] Person(string id, string upi, string netId, string prefLast) => new[] { ("Form.Id", id), ("Form.Upi", upi), ("Form.NetId", netId), ("Form.FirstName", "Quinn"),
            ("Form.LastName", "Personne"), ("Form.PrefFirstName", "Quinn"), ("Form.PrefLastName", prefLast), ("Form.FullLegalName", "Personne, Quinn"), ("Form.IsCurrent", "true") };
        // Person(...) changes only id, UPI, NetID and preferred last name; a blank preferred last
        // name fails validation.
        var missing = await admin.PostAsync("/Persons/Edit/0", Form(Person("0", "987001", "qp1", "")));
        Assert.Contains("The PrefLastName field is required.", await missing.Content.ReadAsStringAsync());
        // A successful create redirects to the FAS homepage and shows a success message.
        var created = await admin.PostAsync("/Persons/Edit/0", Form(Person("0", "987001", "qp1", "Personne")));
        Assert.EndsWith("/fas", created.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Person has been created successfully.", await created.Content.ReadAsStringAsync());
        // Reusing a UPI on create is refused, and the message names the person who already holds
        // it.
        var duplicate = await admin.PostAsync("/Persons/Edit/0", Form(Person("0", "987001", "qp2", "Personne")));
        Assert.Contains("UPI already exists for Personne, Quinn", await duplicate.Content.ReadAsStringAsync());

        var list = await admin.GetStringAsync("/Persons/?ReallyExists=true&UPI=987001");
        // [1-9]\d* skips the /Persons/Edit/0 "create" link so that only a real person's edit link
        // is matched.
        var id = Regex.Match(list, "/Persons/Edit/([1-9]\\d*)\"").Groups[1].Value;
        Assert.Contains("Personne, Quinn", list);
        // Editing with the same UPI the person already has is allowed; only the preferred last
        // name changes.
        var edited = await admin.PostAsync($"/Persons/Edit/{id}", Form(Person(id, "987001", "qp1", "Personnage")));
        Assert.Contains("Person has been updated successfully.", await edited.Content.ReadAsStringAsync());
        Assert.Contains("value=\"Personnage\"", await admin.GetStringAsync($"/Persons/Edit/{id}"));
        // PersonName search ignores case and finds the person under the new preferred last name.
        Assert.Contains("Personnage, Quinn", await admin.GetStringAsync("/Persons/?PersonName=quinn"));
        // A second person with its own UPI is created so that its edit can try to take the first
        // person's UPI.
        await admin.PostAsync("/Persons/Edit/0", Form(Person("0", "987002", "qp2", "Personne")));
        var otherId = Regex.Match(await admin.GetStringAsync("/Persons/?ReallyExists=true&UPI=987002"), "/Persons/Edit/([1-9]\\d*)\"").Groups[1].Value;
        var taken = await admin.PostAsync($"/Persons/Edit/{otherId}", Form(Person(otherId, "987001", "qp2", "Personne")));
        // On edit, the UPI clash appears on the page as a Database Error message.
        Assert.Contains("Database Error: ", await taken.Content.ReadAsStringAsync());

        // The usr003 writer cannot open the person index and is sent to AccessDenied.
        var writer = await app.SignInAsync("usr003");
        Assert.Contains("AccessDenied", (await writer.GetAsync("/Persons/")).RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task FormLookupsFindSchoolsUnitsAndDivisions()
    {
        // Two searches make two units in different divisions for the division lookups below.
        await DashPersonsData.AddSearchAsync(app, 4105, "DPLE", "Humanities");
        await DashPersonsData.AddSearchAsync(app, 4106, "DPLF", "Physical Science");
        // The block disposes the seeding context before any request reads the schools.
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
            db.Schools.AddRange(new School { SchoolName = "Dashwood College of Arts", SchoolWorkdayId = "SCHOOL-1-77", CountryCode = "US" },
                new School { SchoolName = "Dashwood College", SchoolWorkdayId = "SCHOOL-1-78", CountryCode = "US" },
                new School { SchoolName = "Dashwood College Old", SchoolWorkdayId = "SCHOOL-3-79", CountryCode = "US" });
            await db.SaveChangesAsync();
        }
        // The lookups are read as usr008, whose role here is only reading.
        var reader = await app.SignInAsync("usr008");

        // An exact name comes first; schools with a SCHOOL-3- Workday id are left out.
        var schools = await reader.GetStringAsync("/Api/TinySchools?names=Dashwood%20College&countryCode=US");
        // Both names contain the query, and the exact match sorts ahead of the longer one.
        Assert.True(schools.IndexOf("\"name\":\"Dashwood College\"") < schools.IndexOf("\"name\":\"Dashwood College of Arts\""));
        Assert.DoesNotContain("Old", schools);
        // Units are shown as "name (code)".
        Assert.Contains("DPLE Studies (DPLE)", await reader.GetStringAsync("/Api/TinyAcademicUnits?names=DPLE"));

        // Ids are looked up by code because AddSearchAsync returns only the search id.
        var e = await DashPersonsData.UnitIdAsync(app, "DPLE");
        var f = await DashPersonsData.UnitIdAsync(app, "DPLF");
        // GetDivision returns the unit's primary area as a JSON string.
        Assert.Equal("\"DPLEA\"", await reader.GetStringAsync($"/Api/GetDivision?academicUnitId={e}"));
        // The ids are passed DPLF first, yet DPLEA comes first, so the joined "; " result does not
        // follow the argument order.
        Assert.Equal("\"DPLEA; DPLFA\"", await reader.GetStringAsync($"/Api/GetDivisions?academicUnitIds={f},{e}"));
    }
}
