/*
 * Configures and starts the web app. Services are registered on the builder first. Build then
 * freezes them, and only after that are the log writer hook and the PostgreSQL schema set up from
 * the built provider. Both EF contexts share one decrypted connection string and one provider
 * choice. Identity and CAS handle sign-in, and authorization turns away anonymous users by
 * default. The middleware order below Build decides what each request passes through.
 */
using CasAuthentication;
using CryptoLib;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using NLog.Web;
using Porter.App;
using Porter.App.Data;
using Porter.App.Extensions;
using Porter.App.Helpers;
using Porter.App.Models.Security;
using Porter.App.Repositories;
using Porter.App.Services;
using Porter.Data;
using Porter.Data.Services;

// Local DateTimes are written to timestamp columns as they are, as on SQL Server.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.Host.UseNLog();

// The connection string is kept encrypted in the settings; CKey decrypts it.
var connectionString = Crypto.Decrypt(builder.Configuration.GetConnectionString("PorterConnection"), builder.Configuration["CKey"]);
// Only the exact, case-sensitive value PostgreSQL selects Npgsql; a missing or differently spelled
// setting falls back to SQL Server.
var usePostgreSql = builder.Configuration["DatabaseProvider"] == "PostgreSQL";
// Both contexts use this, so application data and identity data always go to the same database
// with the same options.
void UseDatabase(DbContextOptionsBuilder options)
{
    // JIT off: on a new database without statistics, PostgreSQL costs the wide include queries
    // (search detail) so high that compiling them outlasts the command timeout.
    if (usePostgreSql)
        options.UseNpgsql(new Npgsql.NpgsqlConnectionStringBuilder(connectionString) { Options = "-c jit=off" }.ConnectionString);
    else
        options.UseSqlServer(connectionString);
}
builder.Services.AddDbContext<PorterDbContext>(UseDatabase);
// Resolves to the same scoped PorterDbContext instance, so code taking the interface shares a
// request's change tracker with code taking the class.
builder.Services.AddScoped<IPorterDbContext>(sp => sp.GetRequiredService<PorterDbContext>());
builder.Services.AddDbContext<ApplicationDbContext>(UseDatabase);

builder.Services.AddIdentity<ApplicationUser, ApplicationRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddDefaultTokenProviders()
    .AddDefaultUI();
builder.Services.AddAuthentication().AddCAS();
builder.Services.AddCasAttributesToApplicationCookie();
builder.Services.AddAuthorization(options =>
{
    // Endpoints without their own authorization rule require a signed-in user; AllowAnonymous, as
    // on the login redirect, opts out.
    options.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
    options.AddPolicy(AppPolicy.CanReadData, p => p.RequireAssertion(c => c.User.CanRead("Base Data")));
    options.AddPolicy(AppPolicy.CanWriteData, p => p.RequireAssertion(c => c.User.CanWrite("Base Data")));
    // Uses the same Base Data read check as CanReadData.
    options.AddPolicy(AppPolicy.CanReadValidationReports, p => p.RequireAssertion(c => c.User.CanRead("Base Data")));
    options.AddPolicy(AppPolicy.IsAdmin, p => p.RequireRole("Admin"));
    options.AddPolicy(AppPolicy.IsDeveloper, p => p.RequireAssertion(c => c.User.IsDeveloper()));
});

// Session state lives in this per-process memory cache, so it is lost on restart and not shared
// between instances.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddHttpContextAccessor();
builder.Services.AddAutoMapper(cfg => { }, typeof(MappingProfile));
builder.Services.AddScoped<IUserResolverService, UserResolverService>();
builder.Services.AddScoped<HttpContextService>();
builder.Services.AddScoped<AdminRepository>();
builder.Services.AddScoped<ApiRepository>();
builder.Services.AddScoped<CasesRepository>();
builder.Services.AddScoped<DeparturesRepository>();
builder.Services.AddScoped<ErrorsRepository>();
builder.Services.AddScoped<IHomeRepository, HomeRepository>();
builder.Services.AddScoped<LettersRepository>();
builder.Services.AddScoped<PersonsRepository>();
builder.Services.AddScoped<ReportsRepository>();
builder.Services.AddScoped<RetentionsRepository>();
builder.Services.AddScoped<SearchesRepository>();
builder.Services.AddScoped<UsersRepository>();
// The view models predate nullable reference types: only [Required] makes a field required.
builder.Services.AddControllersWithViews(o => o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.AddRazorPages();

HandlebarsHelpers.RegisterHandlebarsHelpers();

var app = builder.Build();
// Set only after Build, because the service provider exists from here on.
AppLogWriter.Services = app.Services;

if (usePostgreSql)
{
    // Disposing the scope releases both contexts. This runs before Run, so the schema is in place
    // before any request.
    using var scope = app.Services.CreateScope();
    PostgreSqlSchema.Create(scope.ServiceProvider.GetRequiredService<PorterDbContext>(), scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
}

app.UseExceptionHandler("/Error/500");
app.UseStatusCodePagesWithReExecute("/Error/{0}");
app.UseStaticFiles();
// jQuery, Bootstrap and Font Awesome come from npm (see the README).
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});
app.UseRouting();
app.UseSession();
// Authentication must come before authorization, or policies would see an anonymous user.
app.UseAuthentication();
app.UseAuthorization();

app.MapGet("/Account/Login", () => Results.Redirect("/Identity/Account/Login")).AllowAnonymous();
// Mapped before the default route, so Searches/5 reaches Detail with id 5; the int constraint
// leaves other Searches paths to the default route.
app.MapControllerRoute("searchDetail", "Searches/{id:int}", new { controller = "Searches", action = "Detail" });
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.MapRazorPages();

app.Run();

public partial class Program { }
