using System.Net;
using System.Text.RegularExpressions;
using CryptoLib;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace Porter.Tests;

/// <summary>
/// The web app as Program.cs starts it, with the development settings, on a fresh PostgreSQL
/// database (porter_test, or PORTER_TEST_DB, on 127.0.0.1, as .ci/run and the README start it). Roles and users are
/// seeded through the app's own /Users/CreateRoles and /Users/CreateUsers.
/// </summary>
public class PorterApp : WebApplicationFactory<Program>, IAsyncLifetime
{
    private const string DbServer = "Host=127.0.0.1;Port=5432;Username=porter;Password=porter";
    private static readonly string Database = Environment.GetEnvironmentVariable("PORTER_TEST_DB") ?? "porter_test";

    public PorterApp()
    {
        using (var connection = new NpgsqlConnection(DbServer + ";Database=postgres"))
        {
            connection.Open();
            using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", connection);
            command.ExecuteNonQuery();
        }
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Development");
        builder.UseSetting("ConnectionStrings:PorterConnection", Crypto.Encrypt(DbServer + ";Database=" + Database, "porter-local-development-key"));
    }

    public async Task InitializeAsync()
    {
        var client = CreateClient();
        await client.GetStringAsync("/Users/CreateRoles");
        await client.GetStringAsync("/Users/CreateUsers");
    }

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Signs in through Identity's login page and the CAS stand-in, as a person would.
    /// </summary>
    public async Task<HttpClient> SignInAsync(string userName)
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = true, HandleCookies = true });
        var login = await client.GetStringAsync("/Identity/Account/Login");
        var casPage = await client.PostAsync("/Identity/Account/ExternalLogin?returnUrl=%2FIdentity%2FAccount%2FManage", Form(("provider", "CAS"), ("__RequestVerificationToken", Token(login))));
        var state = Regex.Match(await casPage.Content.ReadAsStringAsync(), "name=\"state\" value=\"([^\"]*)\"").Groups[1].Value;
        var signedIn = await client.PostAsync("/cas/login", Form(("state", WebUtility.HtmlDecode(state)), ("username", userName)));
        Assert.Equal(HttpStatusCode.OK, signedIn.StatusCode);
        return client;
    }

    /// <summary>
    /// Signs in as devuser1, the developer user (an admin), made through the Users screen if missing.
    /// </summary>
    public async Task<HttpClient> DeveloperAsync()
    {
        var admin = await SignInAsync("usr001");
        await admin.PostAsync("/Users/Create", Form(("Username", "devuser1"), ("Email", "dev@university.example"), ("FirstName", "Dev"), ("LastName", "User"), ("DefaultHomepage", "FAS"), ("Role", "Admin")));
        return await SignInAsync("devuser1");
    }

    public static string Token(string html) =>
        Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;

    public static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<PorterApp> { }
