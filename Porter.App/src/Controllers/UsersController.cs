/*
 * Serves the admin screens for managing users, plus setup endpoints that seed roles and users.
 * Create, Edit, Deactivate and Reactivate hand the work to UsersRepository. When the repository
 * reports errors or model state is invalid, they rebuild the view model, copy the errors into
 * ModelState and redisplay the page. On success they redirect to Index with a message and message
 * type. Emulation signs an admin in as another user and keeps the admin's name in session under
 * RealUserName, so EndEmulation can sign them back in.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Porter.App.Models.Security;
using Porter.App.Repositories;
using Porter.App.ViewModels.Users;
using System.Security.Claims;

namespace Porter.App.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user unless it is marked AllowAnonymous; most actions also
    /// require the IsAdmin policy.
    /// </summary>
    [Authorize]
    public class UsersController : CrudController
    {
        #region Declarations and Constructor

        /// <summary>
        /// Builds the view models and performs the user create, update, deactivate, reactivate and
        /// lookup calls that the admin actions rely on.
        /// </summary>
        private readonly UsersRepository _users;
        /// <summary>
        /// Used only by the emulation actions, which swap the signed-in identity without a
        /// password.
        /// </summary>
        private readonly SignInManager<ApplicationUser> _signInManager;
        /// <summary>
        /// Used directly only by the CreateUsers seeder; the other actions go through the
        /// repository.
        /// </summary>
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly RoleManager<ApplicationRole> _roleManager;
        private readonly ILogger _logger;
        /// <summary>
        /// Read only for the SeedAdminPassword setting when seeding.
        /// </summary>
        private readonly IConfiguration _configuration;

        public UsersController(
            UsersRepository usersRepository,
            UserManager<ApplicationUser> userManager,
            SignInManager<ApplicationUser> signInManager,
            RoleManager<ApplicationRole> roleManager,
            ILogger<UsersController> logger,
            IConfiguration configuration
        )
        {
            _users = usersRepository;
            _userManager = userManager;
            _signInManager = signInManager;
            _roleManager = roleManager;
            _logger = logger;
            _configuration = configuration;
        }

        #endregion

        #region Index

        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> Index(string message, Porter.Data.Models.Constants.MessageType messageType)
        {
            _logger.LogInformation("Manage Users Page Accessed by " + User.Identity.Name + ".");

            UserIndexViewModel model = await _users.GetIndexAsync();
            // The message and type arrive in the query string built by IndexRedirect, so the page
            // shows a banner after a successful action and none on a direct visit.
            if (!string.IsNullOrEmpty(message))
            {
                model.AddMessage(messageType, message);
            }
            return View(model);
        }

        #endregion

        #region Create / Edit

        [Authorize(Policy = "IsAdmin")]

        public async Task<IActionResult> Create()
        {
            UserEditViewModel model = await _users.GetCreateAsync();
            return View("Edit", model);
        }

        [HttpPost]
        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> Create(UserEditViewModel.Data form)
        {
            // Starts with an empty result, so the error check below has a result to read even when
            // model state is invalid and the repository is never called.
            RepoResult result = new RepoResult();

            if (ModelState.IsValid)
            {
                result = await _users.CreateAsync(form);
            }

            // The page is re-rendered rather than redirected, because a redirect would drop the
            // ModelState errors and the values the user typed.
            if (result.Errors.Any() || !ModelState.IsValid)
            {
                //If there's an issue, initialize the ViewModel first
                UserEditViewModel model = await _users.GetCreateAsync();

                //Then add any Form information posted back from the user.
                model.Form = form;

                //Then add repository errors to the model state
                AddRepoErrorsToModelState(result.Errors);

                return View("Edit", model);
            }
            else
            {
                _logger.LogInformation($"New User '{form.Username}' created by {User.Identity.Name}.");
                return IndexRedirect("User Created.", Porter.Data.Models.Constants.MessageType.Success);
            }
        }

        [Authorize(Policy = "IsAdmin")]

        public async Task<IActionResult> Edit(int id)
        {
            // Loads the existing user for the id; the same Edit view serves Create, which gets its
            // model from GetCreateAsync instead.
            UserEditViewModel model = await _users.GetUpdateAsync(id);
            return View(model);
        }

        [HttpPost]
        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> Edit(UserEditViewModel.Data form)
        {
            RepoResult result = new RepoResult();

            // Same flow as Create, but on failure the model is rebuilt for the posted form's Id so
            // the page stays on the user being edited.
            if (ModelState.IsValid)
            {
                result = await _users.UpdateAsync(form);
            }

            if (result.Errors.Any() || !ModelState.IsValid)
            {
                //If there's an issue, initialize the ViewModel first
                UserEditViewModel model = await _users.GetUpdateAsync(form.Id);

                //Then add any Form information posted back from the user.
                model.Form = form;

                //Then add repository errors to the model state
                AddRepoErrorsToModelState(result.Errors);

                return View(model);
            }

            return IndexRedirect("User Updated.", Porter.Data.Models.Constants.MessageType.Success);
        }

        #endregion

        #region Emulation

        [Authorize(Policy = "IsAdmin")]
        public async Task<IActionResult> Emulate(string id) //Id is the Username
        {
            // Emulating usr001 is refused and logged as an error; usr001 is also the one seeded
            // account that CreateUsers gives a password.
            if (id == "usr001")
            {
                var message = User.Identity.Name + " is being naughty!";
                _logger.LogError(message);
                return IndexRedirect(message, Porter.Data.Models.Constants.MessageType.Error);
            }

            _logger.LogWarning(User.Identity.Name + " is emulating " + id + ".");
            // The real user's name must be saved before SignInAsync, because after it User belongs
            // to the emulated account and EndEmulation needs this name to switch back.
            HttpContext.Session.SetString("RealUserName", User.Identity.Name);

            var userAccount = await _users.GetUserAsync(id);
            if (userAccount == null)
            {
                // Removed again when the target does not exist, so a failed attempt leaves no
                // emulation marker in session.
                HttpContext.Session.Remove("RealUserName");
                return IndexRedirect("User " + id + " not found.", Porter.Data.Models.Constants.MessageType.Error);
            }

            // A non-persistent sign-in replaces the admin's identity for the current browser
            // session only.
            await _signInManager.SignInAsync(userAccount, isPersistent: false);
            return Redirect("/?EmulationStarted");
        }

        /// <summary>
        /// Marked AllowAnonymous so it can be reached whichever account is signed in; its outcome
        /// depends only on the RealUserName value in session.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> EndEmulation()
        {
            // The null-conditional covers a missing session; a null or empty name falls through to
            // the login redirect.
            string? realUser = HttpContext.Session?.GetString("RealUserName");
            if (!string.IsNullOrEmpty(realUser))
            {
                _logger.LogWarning($"Ending User Emulation. {realUser} was emulating {User?.Identity?.Name}.");
                var userAccount = await _users.GetUserAsync(realUser);
                if (userAccount != null)
                {
                    // Signs back in as the stored user, then clears the session so the
                    // RealUserName marker cannot trigger another switch.
                    await _signInManager.SignInAsync(userAccount, isPersistent: false);
                    HttpContext.Session.Clear();
                    return Redirect("/users?EmulationEnded");
                }
            }

            // Reached when no name was stored or the stored user no longer exists.
            _logger.LogWarning("Ending User Emulation, but Session seems to be missing.");
            HttpContext.Session.Clear();
            return Redirect("/Account/Login");
        }

        #endregion

        #region Deactivate / Reactivate

        /// <summary>
        /// Posted from the index page with an antiforgery token; on error the Index view is
        /// rendered directly, so the repository errors reach it through ModelState.
        /// </summary>
        [Authorize(Policy = "IsAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Deactivate(int id)
        {
            RepoResult result = await _users.DeactivateAsync(id);

            if (result.Errors.Any())
            {
                //If there's an issue, initialize the ViewModel first
                UserIndexViewModel model = await _users.GetIndexAsync();

                //Then add repository errors to the model state
                AddRepoErrorsToModelState(result.Errors);

                return View("Index", model);
            }

            return IndexRedirect("User Deactivated Successfully.", Porter.Data.Models.Constants.MessageType.Success);
        }

        [Authorize(Policy = "IsAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Reactivate(int id)
        {
            // Mirrors Deactivate; only the repository call and the success message differ.
            RepoResult result = await _users.ReactivateAsync(id);

            if (result.Errors.Any())
            {
                //If there's an issue, initialize the ViewModel first
                UserIndexViewModel model = await _users.GetIndexAsync();

                //Then add repository errors to the model state
                AddRepoErrorsToModelState(result.Errors);

                return View("Index", model);
            }

            return IndexRedirect("User Reactivated Successfully.", Porter.Data.Models.Constants.MessageType.Success);
        }

        #endregion

        #region Add Users and Roles

        /// <summary>
        /// Anonymous so that an empty database can be seeded before any account exists to sign in
        /// with.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> CreateUsers()
        {
            //Anyone may seed the first users; after that, only an admin may
            if (_userManager.Users.Any() && !User.IsInRole("Admin"))
            {
                return Forbid();
            }

            string message = "<h2>Adding Users</h2><p>";
            // The user name decides the role further down: usr001 and usr002 get Admin, usr003 to
            // usr006 get FAS Dean Writer, and usr007 and usr008 get FAS Dean Reader.
            List<ApplicationUser> appUsers = new List<ApplicationUser>
            {
                new ApplicationUser() { UserName="usr001", Email="dev.user@mail.example", FirstName = "Alex", LastName = "Morgan" },
                new ApplicationUser() { UserName="usr002", Email="user2@university.example", FirstName = "Blair", LastName = "Fenwick" },
                new ApplicationUser() { UserName="usr003", Email="user3@university.example", FirstName = "Casey", LastName = "Holt" },
                new ApplicationUser() { UserName="usr004", Email="user4@university.example", FirstName = "Dana", LastName = "Ridley" },
                new ApplicationUser() { UserName="usr005", Email="user5@university.example", FirstName = "Emery", LastName = "Stone" },
                new ApplicationUser() { UserName="usr006", Email="user6@university.example", FirstName = "Frankie", LastName = "Lowell" },
                new ApplicationUser() { UserName="usr007", Email="user7@university.example", FirstName = "Gray", LastName = "Norris" },
                new ApplicationUser() { UserName="usr008", Email="user8@university.example", FirstName = "Harper", LastName = "Quinlan" }
            };

            foreach (ApplicationUser appUser in appUsers)
            {
                // Blocks synchronously on the lookup; a user who already exists is not recreated
                // but still goes through the role step below.
                ApplicationUser dbUser = _userManager.FindByNameAsync(appUser.UserName).Result!;
                if (dbUser == null)
                {
                    // Accounts are created without a password and rely on the external login added
                    // below; usr001 also gets a password from the SeedAdminPassword configuration
                    // setting.
                    IdentityResult result = _userManager.CreateAsync(appUser).Result;

                    if (result.Succeeded)
                    {
                        if (appUser.UserName == "usr001")
                        {
                            await _userManager.AddPasswordAsync(appUser, _configuration["SeedAdminPassword"]);
                        }

                        // Links the account to the external provider named CAS, with the user name
                        // as the provider key, so a CAS login returning that name maps to this
                        // account.
                        await _userManager.AddLoginAsync(appUser, new UserLoginInfo("CAS", appUser.UserName, "CAS"));
                    }

                    message += string.Format("Added User {0}<br />", appUser.LongDisplayName);
                }
                else
                {
                    message += string.Format("User Exists: {0}<br />", appUser.LongDisplayName);
                }

                // Runs for new and existing users alike and reloads each user from the store.
                // AddToRoleAsync needs the role to exist, so CreateRoles must run before this.
                if (new[] { "usr001", "usr002" }.Contains(appUser.UserName))
                {
                    ApplicationUser updateUser = await _userManager.FindByNameAsync(appUser.UserName);
                    await _userManager.AddToRoleAsync(updateUser, "Admin");
                    message += string.Format(" &nbsp; &nbsp; Added User to Role: Admin<br />");
                }
                else if (new[] { "usr003", "usr004", "usr005", "usr006" }.Contains(appUser.UserName))
                {
                    ApplicationUser updateUser = await _userManager.FindByNameAsync(appUser.UserName);
                    await _userManager.AddToRoleAsync(updateUser, "FAS Dean Writer");
                    message += string.Format(" &nbsp; &nbsp; Added User to Role: FAS Dean Writer<br />");
                }
                else if (new[] { "usr007", "usr008" }.Contains(appUser.UserName))
                {
                    ApplicationUser updateUser = await _userManager.FindByNameAsync(appUser.UserName);
                    await _userManager.AddToRoleAsync(updateUser, "FAS Dean Reader");
                    message += string.Format(" &nbsp; &nbsp; Added User to Role: FAS Dean Reader<br />");
                }
            }

            message += "</p>";
            return View("SimpleMessage", new HtmlString(message));
        }

        /// <summary>
        /// Like CreateUsers, it is open while no role exists and admin-only after that.
        /// </summary>
        [AllowAnonymous]
        public async Task<IActionResult> CreateRoles()
        {
            //Anyone may seed the first roles; after that, only an admin may
            if (_roleManager.Roles.Any() && !User.IsInRole("Admin"))
            {
                return Forbid();
            }

            var message = "<h2>Adding Roles</h2><p>";
            List<ApplicationRole> roles = new List<ApplicationRole>
            {
                new ApplicationRole() { Name="Admin" },
                new ApplicationRole() { Name="FAS Dean Reader" },
                new ApplicationRole() { Name="FAS Dean Writer" },
                new ApplicationRole() { Name="Divisional Dean" },
            };

            foreach (ApplicationRole role in roles)
            {
                // Roles that already exist are skipped, so repeated calls create nothing new.
                bool roleExists = await _roleManager.RoleExistsAsync(role.Name);
                if (!roleExists)
                {
                    await _roleManager.CreateAsync(role);
                    message += string.Format("Added Role: {0}<br />", role.Name);
                }
                else
                {
                    message += string.Format("Role Exists: {0}<br />", role.Name);
                }

                // Fetched from the store so that claims are read from and added to the persisted
                // role, whether it was just created or already existed.
                ApplicationRole dbRole = await _roleManager.FindByNameAsync(role.Name);
                IList<Claim> claims = await _roleManager.GetClaimsAsync(dbRole);
                IEnumerable<string> claimTypes = claims.Select(c => c.Type);
                // Claims are added only while the role has no Base Data claim, which keeps reruns
                // from duplicating them. FAS Dean Writer gets W, while FAS Dean Reader and
                // Divisional Dean get R.
                if (role.Name == "Admin" && !claimTypes.Contains("Base Data"))
                {
                    await _roleManager.AddClaimAsync(dbRole, new Claim("Base Data", "W"));
                    // Only Admin receives a Salary Data claim, and it is added in the same step as
                    // Base Data.
                    await _roleManager.AddClaimAsync(dbRole, new Claim("Salary Data", "W"));
                }
                else if (role.Name == "FAS Dean Reader" && !claimTypes.Contains("Base Data"))
                {
                    await _roleManager.AddClaimAsync(dbRole, new Claim("Base Data", "R"));
                }
                else if (role.Name == "FAS Dean Writer" && !claimTypes.Contains("Base Data"))
                {
                    await _roleManager.AddClaimAsync(dbRole, new Claim("Base Data", "W"));
                }
                else if (role.Name == "Divisional Dean" && !claimTypes.Contains("Base Data"))
                {
                    await _roleManager.AddClaimAsync(dbRole, new Claim("Base Data", "R"));
                }
            }

            message += "</p>";
            return View("SimpleMessage", new HtmlString(message));
        }

        #endregion

        #region Redirects

        /// <summary>
        /// The entries become query string parameters bound by Index, for example message=User
        /// Created. and messageType=Success.
        /// </summary>
        private IActionResult IndexRedirect(string message, Porter.Data.Models.Constants.MessageType messageType)
        {
            var routeValues = new Dictionary<string, object>
            {
                { "message", message },
                { "messageType", messageType }
            };
            return RedirectToAction(nameof(Index), routeValues);
        }

        /// <summary>
        /// Sends the user to the Edit GET action, with Id bound to its id parameter.
        /// </summary>
        private IActionResult EditRedirect(int id, string message)
        {
            var routeValues = new Dictionary<string, string>
            {
                { "message", message },
                { "Id", id.ToString() }
            };
            return RedirectToAction(nameof(Edit), routeValues);
        }

        #endregion
    }
}
