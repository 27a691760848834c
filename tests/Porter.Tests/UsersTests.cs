/*
 * Drives the user-management site over HTTP through clients from PorterApp, covering sign-in,
 * admin-only seeding and user pages, the create, edit, deactivate and reactivate cycle, emulation,
 * and the error pages. Assertions read rendered HTML or the final request URI, because default
 * clients follow redirects. Within a test, later steps reuse ids and hidden fields scraped from
 * earlier responses, so the step order matters.
 */
using System.Net;
using System.Text.RegularExpressions;
using static Porter.Tests.PorterApp;

namespace Porter.Tests;

/// <summary>
/// xUnit does not run tests in the same collection in parallel with each other.
/// </summary>
[Collection("app")]
public class UsersTests(PorterApp app)
{
    [Fact]
    public async Task SeedingIsRepeatableByAnAdminAndReportsWhatExists()
    {
        // The seeding page reports roles that already exist instead of failing, which is what
        // makes a repeated call acceptable.
        var page = await (await app.SignInAsync("usr001")).GetStringAsync("/Users/CreateRoles");
        Assert.Contains("Role Exists: FAS Dean Writer", page);

        foreach (var seed in new[] { "/Users/CreateRoles", "/Users/CreateUsers" })
        {
            // A client that follows redirects ends on the access-denied page, so the final request
            // URI is checked rather than the status code.
            var refused = await app.CreateClient().GetAsync(seed);
            Assert.Contains("AccessDenied", refused.RequestMessage!.RequestUri!.ToString());
        }
    }

    [Fact]
    public async Task SignInThroughCasShowsTheProfile()
    {
        var client = await app.SignInAsync("usr003");
        var profile = await client.GetStringAsync("/Identity/Account/Manage");
        Assert.Contains("value=\"usr003\"", profile);
        Assert.Contains("usr003@example.edu", profile);
    }

    [Fact]
    public async Task AnonymousUserIsSentToSignIn()
    {
        // Automatic redirects are turned off so that the 302 itself and its Location header can be
        // inspected.
        var client = app.CreateClient(new() { AllowAutoRedirect = false });
        var response = await client.GetAsync("/Users");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Contains("/Identity/Account/Login", response.Headers.Location!.ToString());
    }

    [Fact]
    public async Task OnlyAdminsManageUsers()
    {
        var reader = await app.SignInAsync("usr007");
        var response = await reader.GetAsync("/Users");
        Assert.Contains("AccessDenied", response.RequestMessage!.RequestUri!.ToString());
    }

    [Fact]
    public async Task AdminCreatesEditsDeactivatesAndReactivatesAUser()
    {
        var admin = await app.SignInAsync("usr001");

        // An empty Username brings back the form with a validation message instead of creating a
        // user.
        var missing = await admin.PostAsync("/Users/Create", Form(("Username", ""), ("Email", "x@university.example"), ("DefaultHomepage", "FAS"), ("Role", "FAS Dean Reader")));
        Assert.Contains("The Username field is required.", await missing.Content.ReadAsStringAsync());

        var created = await admin.PostAsync("/Users/Create", Form(("Username", "NewUser1"), ("Email", "new1@university.example"), ("FirstName", "Nia"), ("LastName", "Newman"), ("DefaultHomepage", "SEAS"), ("Role", "FAS Dean Reader")));
        var list = await created.Content.ReadAsStringAsync();
        Assert.Contains("User Created.", list);
        // The username is posted as "NewUser1" but appears in lowercase in the list.
        Assert.Contains("newuser1", list);

        // The tempered pattern stops at the first closing form tag, so the captured id comes from
        // the Deactivate form sitting directly before the Emulate link for newuser1. Without
        // RegexOptions.Singleline the dot does not cross newlines, so that markup must sit on one
        // line.
        var id = Regex.Match(list, "/Users/Deactivate/(\\d+)\"[^>]*>(?:(?!</form>).)*</form>\\s*<a href=\"/Users/Emulate/newuser1\"").Groups[1].Value;
        var edited = await admin.PostAsync("/Users/Edit", Form(("Id", id), ("Username", "NewUser2"), ("Email", "new1@university.example"), ("FirstName", "Nia"), ("LastName", "Newer"), ("DefaultHomepage", "FAS"), ("Role", "FAS Dean Writer")));
        list = await edited.Content.ReadAsStringAsync();
        // The list shows names as "Last, First".
        Assert.Contains("Newer, Nia", list);
        Assert.Contains("FAS Dean Writer", list);

        // Deactivate accepts only POST; a GET returns 405.
        Assert.Equal(HttpStatusCode.MethodNotAllowed, (await admin.GetAsync($"/Users/Deactivate/{id}")).StatusCode);
        // The hidden inputs of that row's form are posted back, as a browser would.
        list = await (await admin.PostAsync($"/Users/Deactivate/{id}", FormFields(list, $"/Users/Deactivate/{id}"))).Content.ReadAsStringAsync();
        Assert.Contains("User Deactivated Successfully.", list);
        Assert.Contains($"/Users/Reactivate/{id}", list);
        list = await (await admin.PostAsync($"/Users/Reactivate/{id}", FormFields(list, $"/Users/Reactivate/{id}"))).Content.ReadAsStringAsync();
        Assert.Contains("User Reactivated Successfully.", list);

        // Renaming to a username that already exists is refused.
        var taken = await admin.PostAsync("/Users/Edit", Form(("Id", id), ("Username", "usr008"), ("Email", "new1@university.example"), ("FirstName", "Nia"), ("LastName", "Newer"), ("DefaultHomepage", "FAS"), ("Role", "FAS Dean Writer")));
        Assert.Contains("is already taken", await taken.Content.ReadAsStringAsync());
        // Signing in as "newuser2" shows that the rename to "NewUser2" was stored in lowercase.
        var renamed = await app.SignInAsync("newuser2");
        Assert.Contains("value=\"newuser2\"", await renamed.GetStringAsync("/Identity/Account/Manage"));
    }

    [Fact]
    public async Task AdminEmulatesAUserAndEndsTheEmulation()
    {
        var admin = await app.SignInAsync("usr002");
        // The client keeps its cookies, so the emulated identity carries over to the next request.
        await admin.GetAsync("/Users/Emulate/usr008");
        Assert.Contains("value=\"usr008\"", await admin.GetStringAsync("/Identity/Account/Manage"));

        var back = await admin.GetAsync("/Users/EndEmulation");
        // Ending emulation redirects to the lowercase users list with an EmulationEnded query.
        Assert.EndsWith("/users?EmulationEnded", back.RequestMessage!.RequestUri!.ToString());
        Assert.Contains("value=\"usr002\"", await admin.GetStringAsync("/Identity/Account/Manage"));
    }

    [Fact]
    public async Task NobodyMayEmulateTheFirstAdmin()
    {
        var admin = await app.SignInAsync("usr002");
        var page = await admin.GetStringAsync("/Users/Emulate/usr001");
        Assert.Contains("usr002 is being naughty!", page);
    }

    [Fact]
    public async Task UnknownPagesShowTheNotFoundErrorPage()
    {
        var client = await app.SignInAsync("usr003");
        var missing = await client.GetAsync("/NoSuchPage");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        Assert.Contains("HTTP 404", await missing.Content.ReadAsStringAsync());

        // GetStringAsync throws on a non-success status, so this also shows that the error page is
        // served with a success code.
        Assert.Contains("HTTP 500", await client.GetStringAsync("/Error/500"));
    }

    /// <summary>
    /// The fields that a browser posts with the page's form for this action: its hidden inputs.
    /// </summary>
    private static FormUrlEncodedContent FormFields(string html, string action) =>
        Form(Regex.Matches(Regex.Match(html, $"<form[^>]*action=\"{action}\"[^>]*>(.*?)</form>").Groups[1].Value, "<input name=\"([^\"]*)\" type=\"hidden\" value=\"([^\"]*)\"")
            .Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToArray());
}
