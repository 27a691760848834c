/*
 * Integration tests that drive the Cases and Api pages of the running app through signed-in HTTP
 * clients, posting form bodies and then reading the database directly to check what was saved.
 * Shared reference data (lookup values and three academic units) is written once per process by
 * SeedAsync under a semaphore. AddPersonAsync always calls SeedAsync first, so the static unit ids
 * are set before any case names a department. Each test makes its own persons and cases through
 * CreateCaseAsync, which reads the new id from the redirect URL. Votes and Case then open a fresh
 * scope for every read, so they see committed rows rather than a tracked context.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Porter.Data;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

/// <summary>
/// The xUnit collection shares one PorterApp fixture, and therefore one database, across every test
/// class in it, so the seeded rows and ids are visible to all of them.
/// </summary>
[Collection("app")]
public class CasesTests(PorterApp app)
{
    /// <summary>
    /// This is a binary semaphore rather than a lock statement because the seeding code awaits
    /// inside its critical section. It is static so that it spans every instance of this class,
    /// since xUnit builds a new instance per test.
    /// </summary>
    private static readonly SemaphoreSlim SeedLock = new(1, 1);
    /// <summary>
    /// SeedAsync reads a zero chemistryId as not yet seeded. If seeding throws before the
    /// assignment, the ids stay zero and the next caller tries again.
    /// </summary>
    private static int chemistryId, historyId, noAreaId;

    /// <summary>
    /// Academic units, lookups and faculty persons come from the Workday import and the Admin
    /// lookups; no page of this area makes them, so they are written here.
    /// </summary>
    private async Task SeedAsync()
    {
        // The wait comes before the zero check so that two concurrent callers cannot both pass it
        // and insert the units twice.
        await SeedLock.WaitAsync();
        try
        {
            if (chemistryId != 0) return;
            // The context is resolved from its own scope, and disposing the scope at the end of
            // the block releases it.
            using var scope = app.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
            // These are the type and name pairs that the tests post or expect back. For example,
            // the cancellation reason is posted by the last test, and the voting body types appear
            // in the asserted vote lists.
            var lookups = new Dictionary<string, string[]>
            {
                ["CaseType"] = ["Internal Promotion", "Internal Reappointment", "External Appointment"],
                ["LetterAppointmentRank"] = ["AP", "AOPT", "PROF", "Lecturer", "Senior Lecturer"],
                ["CancellationReason"] = ["Department canceled review"],
                ["VotingBodyType"] = ["Department", "TAC", "JBPO", "Corporation", "TRAC"],
                ["VoteParticipantRole"] = ["Lead Reader", "Presenter"],
            };
            // A value is added only when no row with that type and name exists yet. The check is
            // an Any query against the database for each name, so lookups already present are not
            // duplicated.
            foreach (var (type, names) in lookups)
                foreach (var name in names.Where(n => !db.LookupValues.Any(l => l.Type == type && l.Name == n)))
                    db.LookupValues.Add(new LookupValue { Type = type, Name = name });
            // Only the area "Humanities" is copied into FASDivisionName, and every other area,
            // null included, becomes "Physical Science". So Chemistry gets "Physical Science" and
            // History gets "Humanities".
            AcademicUnit Unit(string name, string area) => new() { AcademicUnitName = name, Subtype = "Department", PrimaryArea = area, FASDivisionName = area == "Humanities" ? area : "Physical Science", IsFAS = true, ModifiedBy = "test", ModifiedOn = DateTime.Now };
            // The third unit has a null PrimaryArea, with null! only silencing the nullable
            // warning. NewCasesGetTheVotesTheirRankAndDepartmentsCall posts it to reach the TAC
            // voting body error.
            var units = new[] { Unit("Chemistry", "Physical Science & Engineering"), Unit("History", "Humanities"), Unit("Nowhere Studies", null!) };
            // Unlike the lookups, the units are not checked for existence; the chemistryId guard
            // above is what keeps them from repeating.
            db.AcademicUnits.AddRange(units);
            // SaveChangesAsync fills in the generated keys, which the next line copies into the
            // statics in the same order as the array.
            await db.SaveChangesAsync();
            (chemistryId, historyId, noAreaId) = (units[0].Id, units[1].Id, units[2].Id);
        }
        finally { SeedLock.Release(); }
    }

    /// <summary>
    /// Creates a current person and returns its key. SeedAsync runs first because an appointment
    /// built here uses chemistryId.
    /// </summary>
    private async Task<int> AddPersonAsync(string first, string last, bool inChemistry = false)
    {
        await SeedAsync();
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PorterDbContext>();
        var person = new Person { FirstName = first, LastName = last, PrefFirstName = first, PrefLastName = last, FullLegalName = $"{first} {last}", Gender = "Female", IsCurrent = true, ModifiedBy = "test", ModifiedOn = DateTime.Now };
        // The optional current primary Chemistry appointment is what lets the import test expect
        // department votes taken from the person rather than from a posted form.
        if (inChemistry)
            person.Appointments = [new Appointment { AcademicUnitId = chemistryId, IsCurrent = true, ApptType = "Primary", ApptStartDate = new DateTime(2020, 7, 1), AcademicRank = "AP", TrackType = "Tenure Track", TrackTypeCategory = "Ladder" }];
        db.Persons.Add(person);
        await db.SaveChangesAsync();
        return person.Id;
    }

    /// <summary>
    /// The query must materialise its result inside the callback, because the context is disposed
    /// as soon as this method returns. A returned IQueryable would fail when enumerated later.
    /// </summary>
    private T Read<T>(Func<PorterDbContext, T> query)
    {
        using var scope = app.Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<PorterDbContext>());
    }

    /// <summary>
    /// The first ToList loads the rows, so the OrderBy on VotingBodyTypeSortOrder runs in memory.
    /// Tests then index by position, expecting the department vote at 0, TAC at 1 and JBPO at 2.
    /// </summary>
    private List<Vote> Votes(int caseId) => Read(db => db.Votes.AsNoTracking().Where(v => v.CaseId == caseId).ToList().OrderBy(v => v.VotingBodyTypeSortOrder).ToList());
    /// <summary>
    /// Single throws if the case is missing, so a wrong id fails the calling test right here.
    /// </summary>
    private Case Case(int caseId) => Read(db => db.Cases.AsNoTracking().Single(c => c.Id == caseId));

    /// <summary>
    /// A null from rank is posted as an empty field, which the rank checks use. Each department id
    /// becomes a repeated Form.DepartmentIds pair, so passing none posts no department at all. The
    /// due date is fixed at 2027-03-15.
    /// </summary>
    private static FormUrlEncodedContent CaseForm(int personId, string caseType, string? from, string to, string nextStep = "Department Vote", params int[] departments) =>
        Form([("Form.PersonId", personId.ToString()), ("Form.CaseType", caseType), ("Form.FASTAPSystem", "FASTAP 2016"), ("Form.FromRank", from ?? ""), ("Form.ToRank", to),
              ("Form.NextStep", nextStep), ("Form.DueDate", "2027-03-15"), ("Form.IsFullReview", "true"), .. departments.Select(d => ("Form.DepartmentIds", d.ToString()))]);

    /// <summary>Creates a case through the second create step and returns its id.</summary>
    private async Task<int> CreateCaseAsync(HttpClient client, int personId, string from, string to, string caseType = "Internal Promotion", string nextStep = "Department Vote", int? department = null)
    {
        // When no department is given, the case goes to Chemistry.
        var response = await client.PostAsync("/Cases/Create", CaseForm(personId, caseType, from, to, nextStep, department ?? chemistryId));
        // The client follows redirects, so RequestUri is the final URL. If the page re-renders
        // instead of redirecting to /Cases/View/{id}, the group value is empty and int.Parse
        // throws, failing the test.
        return int.Parse(Regex.Match(response.RequestMessage!.RequestUri!.ToString(), @"/Cases/View/(\d+)").Groups[1].Value);
    }

    [Fact]
    public async Task CaseIsCreatedInTwoStepsThenViewedEditedAndListed()
    {
        var personId = await AddPersonAsync("Ada", "Quill");
        var writer = await app.SignInAsync("usr003");
        // A second person's case exists so that the name filter further down has a row it must
        // leave out.
        await CreateCaseAsync(writer, await AddPersonAsync("Bea", "Other"), "AP", "AOPT");

        Assert.Contains("Create Case", await writer.GetStringAsync("/Cases/CreateInit"));
        // Step one of creation with a blank case type must come back with the required-field
        // message.
        var missing = await writer.PostAsync("/Cases/CreateInit", Form(("Form.PersonId", personId.ToString()), ("Form.PersonName", "Quill, Ada"), ("Form.CaseType", "")));
        Assert.Contains("The CaseType field is required.", await missing.Content.ReadAsStringAsync());
        var step2 = await writer.PostAsync("/Cases/CreateInit", Form(("Form.PersonId", personId.ToString()), ("Form.PersonName", "Quill, Ada"), ("Form.CaseType", "Internal Promotion")));
        // A valid step one redirects to step two with the person id in the path and the case type
        // in the query.
        Assert.Contains($"/Cases/Create/{personId}?caseType=Internal", step2.RequestMessage!.RequestUri!.ToString());
        Assert.Contains("Create Case: Quill, Ada", await step2.Content.ReadAsStringAsync());

        // The form posts no department, so the create is refused.
        var noDepartment = await writer.PostAsync("/Cases/Create", CaseForm(personId, "Internal Promotion", "AP", "AOPT"));
        Assert.Contains("Please select at least one Department", await noDepartment.Content.ReadAsStringAsync());

        var id = await CreateCaseAsync(writer, personId, "AP", "AOPT");
        var view = await writer.GetStringAsync($"/Cases/View/{id}");
        Assert.Contains("Case: Quill, Ada", view);
        // A Chemistry promotion from AP to AOPT yields four votes in sort order: the department,
        // PSETAC as TAC, JBPO and Corporation.
        Assert.Equal(["Chemistry", "PSETAC", "JBPO", "Corporation"], Votes(id).Select(v => v.VotingBody));

        var edit = await writer.GetStringAsync($"/Cases/Edit/{id}");
        Assert.Contains("Edit Case: Quill, Ada", edit);
        // Edit posts unprefixed field names, unlike the "Form."-prefixed names that create uses.
        var saved = await writer.PostAsync("/Cases/Edit", Form(("Id", id.ToString()), ("PersonId", personId.ToString()), ("CaseType", "Internal Promotion"), ("FASTAPSystem", "FASTAP 2016"),
            ("FromRank", "AP"), ("ToRank", "AOPT"), ("NextStep", "Department Vote"), ("DueDate", "2027-04-01"), ("Notes", "Moved to April")));
        Assert.Contains("Moved to April", await saved.Content.ReadAsStringAsync());
        Assert.Equal(new DateTime(2027, 4, 1), Case(id).DueDate);

        // The name of the first hidden input whose value is "true" is read from the list page
        // instead of being written out, and is then sent the same way the filter form sends it.
        var reallyExists = Regex.Match(await writer.GetStringAsync("/Cases"), "<input type=\"hidden\" name=\"([^\"]+)\" value=\"true\"").Groups[1].Value;   // as the filter form sends it
        var list = await writer.GetStringAsync($"/Cases?{reallyExists}=true&Filters.Name=Quill");
        Assert.Contains($"/Cases/View/{id}", list);
        Assert.DoesNotContain("Other, Bea", list);
        // A request with no query string still lists the case, because the list page restores the
        // filters saved by the previous request.
        Assert.Contains("Quill, Ada", await writer.GetStringAsync("/Cases"));   // the saved filters come back
        // GetStringAsync throws on a non-success status, so this proves an unknown id renders a
        // success response whose body carries the 404 text.
        Assert.Contains("HTTP 404", await writer.GetStringAsync("/Cases/View/999999"));
    }

    [Fact]
    public async Task SelectedVotesAreScheduledThenGivenVerdictsInBulk()
    {
        var writer = await app.SignInAsync("usr004");
        var first = await CreateCaseAsync(writer, await AddPersonAsync("Cy", "Bulk"), "AP", "AOPT");
        var second = await CreateCaseAsync(writer, await AddPersonAsync("Di", "Bulk"), "AP", "AOPT", department: historyId);
        // Index 0 is each case's department vote, because Votes sorts by body type order.
        var deptVotes = new[] { Votes(first)[0].Id, Votes(second)[0].Id };
        var voteIds = deptVotes.Select(v => ("VoteIds", v.ToString()));

        // Both ids are sent as repeated VoteIds fields, and the date is marked tentative.
        var scheduled = await writer.PostAsync("/Cases/ScheduleVotes", Form([.. voteIds, ("VoteDate", "2026-11-02"), ("TentativeVoteDate", "true")]));
        Assert.Contains("Votes have been scheduled successfully.", await scheduled.Content.ReadAsStringAsync());
        // Each scheduled id is looked up in the combined vote list of both cases.
        Assert.All(deptVotes, id => Assert.Contains(Votes(first).Concat(Votes(second)), v => v.Id == id && v.VoteDate == new DateTime(2026, 11, 2) && v.IsTentativeDate));

        // Posting only the ids records the verdicts, and each case's next step moves on from the
        // department vote.
        var recorded = await writer.PostAsync("/Cases/RecordVerdicts", Form([.. voteIds]));
        Assert.Contains("Verdicts for Votes have been recorded successfully.", await recorded.Content.ReadAsStringAsync());
        Assert.Equal("Committee Vote", Case(first).NextStep);
        Assert.Equal("Committee Vote", Case(second).NextStep);
        // An empty verdict post still answers 200.
        Assert.Equal(HttpStatusCode.OK, (await writer.PostAsync("/Cases/RecordVerdicts", Form())).StatusCode);
    }

    [Fact]
    public async Task VoteIsReadThenRecordedWithItsParticipants()
    {
        var writer = await app.SignInAsync("usr005");
        var presenter = await AddPersonAsync("Eve", "Presenter");
        var caseId = await CreateCaseAsync(writer, await AddPersonAsync("Fay", "Voter"), "AP", "AOPT");
        var voteId = Votes(caseId)[0].Id;

        // This user may open the vote page, but posting to it redirects to AccessDenied.
        var reader = await app.SignInAsync("usr007");
        Assert.Contains("Chemistry Vote: Voter, Fay", await reader.GetStringAsync($"/Cases/Vote/{voteId}"));
        Assert.Contains("AccessDenied", (await reader.PostAsync("/Cases/Vote", Form(("Id", voteId.ToString())))).RequestMessage!.RequestUri!.ToString());

        (string, string)[] vote = [("Id", voteId.ToString()), ("CaseId", caseId.ToString()), ("VotingBodyType", "Department"), ("VotingBody", "Chemistry"), ("Verdict", "true"), ("ReferralUrl", $"/Cases/View/{caseId}")];
        // A verdict posted without a vote date is refused.
        Assert.Contains("Vote Date is required when a verdict is recorded.", await (await writer.PostAsync("/Cases/Vote", Form(vote))).Content.ReadAsStringAsync());
        // A single tally given alone is refused until all tallies are entered.
        Assert.Contains("Enter All Tallies", await (await writer.PostAsync("/Cases/Vote", Form([.. vote, ("VoteDate", "2026-10-01"), ("NumYes", "5")]))).Content.ReadAsStringAsync());

        // The participant row has Id 0 and names an existing person as Presenter.
        var saved = await writer.PostAsync("/Cases/Vote", Form([.. vote, ("VoteDate", "2026-10-01"), ("NumYes", "5"), ("NumNo", "1"), ("NumAbstain", "0"), ("Notes", "Unanimous less one"),
            ("VoteParticipants[0].Id", "0"), ("VoteParticipants[0].PersonId", presenter.ToString()), ("VoteParticipants[0].Type", "Presenter"), ("VoteParticipants[0].Action", "C")]));
        // After a save, the client lands on the posted ReferralUrl.
        Assert.EndsWith($"/Cases/View/{caseId}", saved.RequestMessage!.RequestUri!.ToString());
        var page = await saved.Content.ReadAsStringAsync();
        Assert.Contains("P:</strong></span> Eve Presenter", page);
        Assert.Contains("Unanimous less one", page);
        Assert.Equal("Committee Vote", Case(caseId).NextStep);
    }

    [Fact]
    public async Task LetterTemplatesComeAsJsonAndAsAWordFile()
    {
        var writer = await app.SignInAsync("usr006");
        var caseId = await CreateCaseAsync(writer, await AddPersonAsync("Gil", "Letters"), "AP", "AOPT");

        // The JSON root holds a "letters" array, and each entry has a label, recipients and a
        // body.
        using var json = JsonDocument.Parse(await writer.GetStringAsync($"/Cases/GetLetterTemplates?caseId={caseId}"));
        var letters = json.RootElement.GetProperty("letters").EnumerateArray().ToList();
        Assert.Equal(["Material Request Letter", "Referee Request Email - Tenure (FASTAP 2016)", "Referee Instructions Letter - Tenure (FASTAP 2016)"], letters.Select(l => l.GetProperty("letterLabel").GetString()));
        Assert.Contains("fas.dean@university.example", letters[0].GetProperty("letterRecipients").EnumerateArray().Select(r => r.GetString()));
        Assert.Contains("promotion from Assistant Professor to Associate Professor with Tenure in the Department of Chemistry", letters[0].GetProperty("letterBody").GetString());

        var file = await writer.GetAsync($"/Cases/GetLetterTemplateDocument?caseId={caseId}");
        // The download's file name carries the case's to rank, AOPT.
        Assert.Equal("Letters_AOPT_TemplateLetters.docx", file.Content.Headers.ContentDisposition!.FileName);
        // The docx is opened read-only from the response bytes, and the paragraph texts are joined
        // with line breaks for matching.
        using var doc = WordprocessingDocument.Open(new MemoryStream(await file.Content.ReadAsByteArrayAsync()), false);
        var text = string.Join("\n", doc.MainDocumentPart!.Document!.Body!.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText));
        Assert.Contains("Referee Instructions Letter - Tenure (FASTAP 2016)", text);
        Assert.Contains("Subject: Request from Fensania University for an evaluation of Gil Letters", text);
        Assert.Contains("Dear Professor Gil Letters,", text);
        Assert.Contains("stand among the foremost leaders in the world", text);

        // GetAsync does not throw on failure, so a missing case can be checked for a 500 status
        // and an error message.
        var missing = await writer.GetAsync("/Cases/GetLetterTemplates?caseId=999999");
        Assert.Equal(HttpStatusCode.InternalServerError, missing.StatusCode);
        Assert.Contains("There was an error in generating the letters.", await missing.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AdminMaintenanceRebuildsNextStepsAndImportVotes()
    {
        var admin = await app.SignInAsync("usr001");
        var personId = await AddPersonAsync("Hal", "Maint");
        var promotion = await CreateCaseAsync(admin, personId, "AP", "AOPT");
        // A case created with the next step Finished gets no votes.
        var finished = await CreateCaseAsync(admin, personId, "Lecturer", "Senior Lecturer", nextStep: "Finished");
        Assert.Empty(Votes(finished));

        // Edit sets the next step straight to JBPO Vote, skipping the recorded-vote path.
        await admin.PostAsync("/Cases/Edit", Form(("Id", promotion.ToString()), ("PersonId", personId.ToString()), ("CaseType", "Internal Promotion"), ("FASTAPSystem", "FASTAP 2016"),
            ("FromRank", "AP"), ("ToRank", "AOPT"), ("NextStep", "JBPO Vote"), ("DueDate", "2027-03-15")));
        Assert.Equal("JBPO Vote", Case(promotion).NextStep);
        // With no verdicts recorded, recomputing the next step sets it back to Department Vote.
        await admin.GetAsync($"/Cases/UpdateCaseNextSteps?caseId={promotion}");
        Assert.Equal("Department Vote", Case(promotion).NextStep);

        // Given a case id, the import step builds votes for that case alone. For this Lecturer to
        // Senior Lecturer case that is only a TRAC vote.
        await admin.GetAsync($"/Cases/CreateNewVotesForImport?caseId={finished}");
        Assert.Equal(["TRAC"], Votes(finished).Select(v => v.VotingBody));

        var writer = await app.SignInAsync("usr003");
        // A non-admin user is redirected to AccessDenied.
        Assert.Contains("AccessDenied", (await writer.GetAsync($"/Cases/UpdateCaseNextSteps?caseId={promotion}")).RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task ImportVotesGoPastCasesThatHaveVotesAndTakeThePersonsDepartments()
    {
        var admin = await app.SignInAsync("usr001");
        var personId = await AddPersonAsync("Ida", "Import", inChemistry: true);
        var voted = await CreateCaseAsync(admin, personId, "AP", "AOPT");
        var bare = await CreateCaseAsync(admin, personId, "AOPT", "PROF", nextStep: "Finished");
        // ExecuteUpdate runs as one bulk SQL update and returns the row count, so it fits Read. It
        // puts both cases' milestones in the same initiation year.
        Read(db => db.Milestones.Where(m => m.CaseId == voted || m.CaseId == bare).ExecuteUpdate(s => s.SetProperty(m => m.InitiationYear, "2019-20")));

        // With no case id, the import runs over all cases. The voted case is expected to be passed
        // over, while the bare one takes the department from the person's Chemistry appointment.
        await admin.GetAsync("/Cases/CreateNewVotesForImport");
        Assert.Equal(["Chemistry", "PSETAC", "JBPO", "Corporation"], Votes(bare).Select(v => v.VotingBody));
    }

    [Fact]
    public async Task ApiFindsNearbyCasesAndFutureAppointmentDates()
    {
        var writer = await app.SignInAsync("usr003");
        var personId = await AddPersonAsync("Ivy", "Nearby");
        var promotion = await CreateCaseAsync(writer, personId, "AP", "AOPT");
        var lecturer = await CreateCaseAsync(writer, personId, "Lecturer", "Senior Lecturer");

        // A due date near the existing promotion returns that case's id. A date far off returns
        // "0", and a missing date returns "-1".
        Assert.Equal(promotion.ToString(), await writer.GetStringAsync($"/Api/CheckExistingNearbyCases?personId={personId}&caseType=Internal%20Promotion&dueDate=2028-09-01&toRank=AOPT"));
        Assert.Equal("0", await writer.GetStringAsync($"/Api/CheckExistingNearbyCases?personId={personId}&caseType=Internal%20Promotion&dueDate=2030-03-15&toRank=AOPT"));
        Assert.Equal("-1", await writer.GetStringAsync($"/Api/CheckExistingNearbyCases?personId={personId}&caseType=Internal%20Promotion&toRank=AOPT"));

        // The response holds the start and end dates computed from the given due date.
        Assert.Equal("{\"start\":\"07/01/2028\",\"end\":\"06/30/2033\"}", await writer.GetStringAsync($"/Api/CalculateFutureApptDates?caseId={lecturer}&dueDate=2027-09-01"));
        // The stored start date is unchanged by the preview request.
        Assert.Equal(new DateTime(2027, 7, 1), Case(lecturer).FutureApptStartDate);   // the preview saves nothing
    }

    [Fact]
    public async Task NewCasesGetTheVotesTheirRankAndDepartmentsCall()
    {
        var writer = await app.SignInAsync("usr004");
        var personId = await AddPersonAsync("Jo", "Rules");

        var lecturer = await CreateCaseAsync(writer, personId, "Lecturer", "Senior Lecturer");
        // A lecturer case gets a department vote and a TRAC vote, with no TAC, JBPO or Corporation
        // votes.
        Assert.Equal(["Department", "TRAC"], Votes(lecturer).Select(v => v.VotingBodyType));

        var twoDepartments = await writer.PostAsync("/Cases/Create", CaseForm(personId, "Internal Promotion", "AOPT", "PROF", "Department Vote", historyId, chemistryId));
        var id = int.Parse(Regex.Match(twoDepartments.RequestMessage!.RequestUri!.ToString(), @"/Cases/View/(\d+)").Groups[1].Value);
        // Two departments give two department votes, followed by a single TAC, JBPO and
        // Corporation vote.
        Assert.Equal(["Department", "Department", "TAC", "JBPO", "Corporation"], Votes(id).Select(v => v.VotingBodyType));
        // The TAC body comes from a department's area, either HTAC or PSETAC.
        Assert.Contains(Votes(id), v => v.VotingBody == "HTAC" || v.VotingBody == "PSETAC");

        // The department without a primary area leaves the TAC body unknown, so creation is
        // refused.
        var noTac = await writer.PostAsync("/Cases/Create", CaseForm(personId, "Internal Promotion", "AP", "AOPT", "Department Vote", noAreaId));
        Assert.Contains("Could not calculate Voting Body for TAC Vote", await noTac.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CaseRanksAndSearchAreCheckedByCaseType()
    {
        var writer = await app.SignInAsync("usr005");
        var personId = await AddPersonAsync("Kit", "Checks");
        // Posts a Chemistry case for the same person and returns the rendered page, so that each
        // call can assert one validation message.
        async Task<string> Post(string type, string? from, string to) => await (await writer.PostAsync("/Cases/Create", CaseForm(personId, type, from, to, "Department Vote", chemistryId))).Content.ReadAsStringAsync();

        Assert.Contains("Must be different than To Rank for Promotions.", await Post("Internal Promotion", "AOPT", "AOPT"));
        Assert.Contains("Must be the same as To Rank for Reappointments.", await Post("Internal Reappointment", "AP", "AOPT"));
        Assert.Contains("From Rank is required for Internal Appointments", await Post("Internal Promotion", null, "AOPT"));
        Assert.Contains("A Search is required for External Appointments", await Post("External Appointment", null, "AOPT"));
        // At step one, an External Appointment without a chosen search is refused.
        var init = await writer.PostAsync("/Cases/CreateInit", Form(("Form.PersonId", personId.ToString()), ("Form.PersonName", "Checks, Kit"), ("Form.CaseType", "External Appointment")));
        Assert.Contains("Please select a search from the list.", await init.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task FailedVotesAndCancellationsEndTheCaseAndAskForADeparture()
    {
        var writer = await app.SignInAsync("usr006");
        var personId = await AddPersonAsync("Lu", "Ends");
        var failed = await CreateCaseAsync(writer, personId, "AP", "AOPT");
        var votes = Votes(failed);

        (string, string)[] jbpo = [("Id", votes[2].Id.ToString()), ("CaseId", failed.ToString()), ("VotingBodyType", "JBPO"), ("VotingBody", "JBPO"), ("IsVerdictOnly", "true")];
        // The TAC vote date is set without the tentative flag, so it counts as confirmed:
        // 2026-12-01.
        await writer.PostAsync("/Cases/Vote", Form([("Id", votes[1].Id.ToString()), ("CaseId", failed.ToString()), ("VotingBodyType", "TAC"), ("VotingBody", "PSETAC"), ("VoteDate", "2026-12-01")]));
        // A JBPO date of 2026-11-01 falls a month before the confirmed TAC date, so it is refused.
        Assert.Contains("JBPO Vote Date cannot be before confirmed TAC Vote Date.", await (await writer.PostAsync("/Cases/Vote", Form([.. jbpo, ("VoteDate", "2026-11-01")]))).Content.ReadAsStringAsync());

        // A negative department verdict ends the case.
        var no = await writer.PostAsync("/Cases/Vote", Form([("Id", votes[0].Id.ToString()), ("CaseId", failed.ToString()), ("VotingBodyType", "Department"), ("VotingBody", "Chemistry"), ("VoteDate", "2026-10-01"), ("Verdict", "false")]));
        // The case then redirects to a new departure form, its next step is set to Finished, and
        // every later vote is canceled.
        Assert.Contains("/Departures/Edit/0", no.RequestMessage!.RequestUri!.ToString());
        Assert.Equal("Finished", Case(failed).NextStep);
        Assert.All(Votes(failed).Skip(1), v => Assert.True(v.IsCanceled));

        var canceled = await CreateCaseAsync(writer, personId, "AOPT", "PROF");
        // Saving a cancellation reason through edit redirects with the cancelled-case reason and
        // cancels every vote of that case.
        var edit = await writer.PostAsync("/Cases/Edit", Form(("Id", canceled.ToString()), ("PersonId", personId.ToString()), ("CaseType", "Internal Promotion"), ("FASTAPSystem", "FASTAP 2016"),
            ("FromRank", "AOPT"), ("ToRank", "PROF"), ("NextStep", "Department Vote"), ("DueDate", "2027-03-15"), ("CancellationReason", "Department canceled review")));
        Assert.Contains("redirectReason=CancelledCase", edit.RequestMessage!.RequestUri!.ToString());
        Assert.All(Votes(canceled), v => Assert.True(v.IsCanceled));
    }
}
