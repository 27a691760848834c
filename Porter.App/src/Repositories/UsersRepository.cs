/*
 * Manages application user accounts through ASP.NET Core Identity's user and role managers,
 * building list and edit view models and applying create, update, lockout and claim changes.
 * Screen reads mostly query the database context directly, while writes go through the managers,
 * and HandleIdentityErrors turns their error lists into RepoResult errors. Edit forms pair every
 * known claim type with a value: a claim from the selected role wins over a user claim, and a
 * missing user claim shows as "N". On save, "N" means the claim is dropped. Users sign in through
 * a "CAS" external login keyed by the lower-cased username.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Porter.App.Data;
using Porter.App.Extensions;
using Porter.App.Models.Security;
using Porter.App.Services;
using Porter.App.ViewModels.Users;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc.Rendering;
using AutoMapper;

namespace Porter.App.Repositories;

public class UsersRepository : SecurityRepository
{
    private readonly IMapper _mapper;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly RoleManager<ApplicationRole> _roleManager;
    private readonly IUserResolverService _userService;

    public UsersRepository(UserManager<ApplicationUser> userManager, RoleManager<ApplicationRole> roleManager, IUserResolverService userService, ApplicationDbContext db, IMapper mapper)
        : base(db)
    {
        _userManager = userManager;
        _roleManager = roleManager;
        _userService = userService;
        _mapper = mapper;
    }

    /// <summary>
    /// Lists every user by last name, then first name, and flattens each user's roles and claims
    /// into comma-separated text such as "Type: Value, Type: Value".
    /// </summary>
    public async Task<UserIndexViewModel> GetIndexAsync()
    {
        var vm = new UserIndexViewModel();
        // The user list is loaded fully before the loop, so the role and claim lookups awaited
        // inside it run on the context after that query has finished.
        foreach (var user in await _db.Users.OrderBy(u => u.LastName).ThenBy(u => u.FirstName).ToListAsync())
        {
            vm.Users.Add(new UserIndexViewModel.User
            {
                Id = user.Id,
                UserName = user.UserName,
                SortName = user.SortName,
                Email = user.Email,
                DefaultHomepage = user.DefaultHomepage,
                Roles = string.Join(", ", (await GetUserRolesAsync(user)).Select(r => r.Name)),
                Claims = string.Join(", ", (await GetUserClaimsAsync(user)).Select(c => $"{c.Type}: {c.Value}")),
                IsLockedOut = user.IsLockedOut()
            });
        }

        return vm;
    }

    /// <summary>
    /// Builds a blank create form with "FAS Dean Reader" preselected; with no user passed,
    /// FillUserClaims lists every known claim type as a non-role claim valued "N".
    /// </summary>
    public async Task<UserEditViewModel> GetCreateAsync()
    {
        var vm = new UserEditViewModel();
        vm.Form = new UserEditViewModel.Data { Role = "FAS Dean Reader" };
        vm.RoleOptions = await GetRoleOptionsAsync();
        vm.DefaultHomepageOptions = GetDefaultHomepageOptions();
        await FillUserClaims(vm);

        return vm;
    }

    /// <summary>
    /// Returns null for an unknown id, leaving the caller to decide how to answer.
    /// </summary>
    public async Task<UserEditViewModel?> GetUpdateAsync(int id)
    {
        var user = await _db.Users.FirstOrDefaultAsync(u => u.Id == id);
        if (user == null)
        {
            return null;
        }

        var vm = _mapper.Map<UserEditViewModel>(user);
        vm.Form = _mapper.Map<UserEditViewModel.Data>(user);
        // Only the first role is shown, because the form edits a single role and UpdateAsync
        // replaces all of the user's roles with it.
        vm.Form.Role = (await _userManager.GetRolesAsync(user)).FirstOrDefault();
        vm.RoleOptions = await GetRoleOptionsAsync();
        vm.DefaultHomepageOptions = GetDefaultHomepageOptions();
        await FillUserClaims(vm, user);
        // The warning appears only when the form's username equals the signed-in principal's name,
        // compared as an exact, case-sensitive string.
        if (vm.Form.Username == _userService.User.Identity.Name)
        {
            vm.AddMessage(Porter.Data.Models.Constants.MessageType.Warning, "<strong>Warning:</strong> You are editing your own user record! Changing your permissions here could lock you out of the Admin Features in the future. Be careful!");
        }

        return vm;
    }

    /// <summary>
    /// Fills vm.Form.Claims with one entry per claim type found anywhere in the user or role claim
    /// tables. vm.Form.Role must already be set, since the role's claims are looked up from it.
    /// Example: types CanEdit and Dept, role claim CanEdit=Y, user claim Dept=FAS gives CanEdit Y
    /// marked as a role claim and Dept FAS as a user claim.
    /// </summary>
    private async Task FillUserClaims(UserEditViewModel vm, ApplicationUser? user = null)
    {
        // The union gathers the types of all users and roles, not just this one, so every form
        // shows the same sorted list of types.
        var claims = await (from c in _db.UserClaims select c.ClaimType).Union(from rc in _db.RoleClaims select rc.ClaimType).Distinct().OrderBy(c => c).ToListAsync();

        IList<Claim> roleClaims = new List<Claim>();
        IList<Claim> userClaims = new List<Claim>();

        // With no user, both lists stay empty and every entry becomes a user claim valued "N".
        if (user != null)
        {
            if (!string.IsNullOrEmpty(vm.Form.Role))
            {
                var role = await _roleManager.FindByNameAsync(vm.Form.Role);
                if (role != null)
                {
                    roleClaims = await _roleManager.GetClaimsAsync(role);
                }
            }
            userClaims = await _userManager.GetClaimsAsync(user);
        }       

        foreach(var claim in claims)
        {
            // A role claim shadows a user claim of the same type, and only the first role claim of
            // that type is used.
            var rClaim = roleClaims.FirstOrDefault(rc => rc.Type == claim);
            if(rClaim != null)
            {
                vm.Form.Claims.Add(new UserEditViewModel.Claim { ClaimType = claim, Value = rClaim.Value, IsRoleClaim = true });
            }
            else
            {
                vm.Form.Claims.Add(new UserEditViewModel.Claim { ClaimType = claim, Value = userClaims.FirstOrDefault(c => c.Type == claim)?.Value ?? "N", IsRoleClaim = false });
            }
        }
    }

    /// <summary>
    /// Creates a password-less, email-confirmed user and then adds the role and the CAS login. The
    /// steps run in order and stop at the first failure; anything an earlier step saved stays in
    /// place.
    /// </summary>
    public async Task<RepoResult> CreateAsync(UserEditViewModel.Data vm)
    {
        // The username is lower-cased here and in UpdateAsync, so it matches the CAS login key.
        var user = new ApplicationUser { UserName = vm.Username.ToLower(), Email = vm.Email, FirstName = vm.FirstName, LastName = vm.LastName, DefaultHomepage = vm.DefaultHomepage, TwoFactorEnabled = false, EmailConfirmed = true };

        IdentityResult result = await _userManager.CreateAsync(user);
        if (result.Errors.Any())
        {
            return HandleIdentityErrors(result.Errors);
        }

        result = await _userManager.AddToRoleAsync(user, vm.Role);
        if (result.Errors.Any())
        {
            return HandleIdentityErrors(result.Errors);
        }

        result = await _userManager.AddLoginAsync(user, new UserLoginInfo("CAS", user.UserName, "CAS"));
        if (result.Errors.Any())
        {
            return HandleIdentityErrors(result.Errors);
        }

        // Identity's create step has already assigned user.Id, which is returned as the new
        // record's id.
        return new RepoResult { NewId = user.Id };
    }

    public async Task<RepoResult> UpdateAsync(UserEditViewModel.Data vm)
    {
        var user = await _db.Users.FirstOrDefaultAsync(u => u.Id == vm.Id);
        IdentityResult result = new IdentityResult();

        // This comparison is case-sensitive against the stored lower-case name, so entering "JDoe"
        // for "jdoe" still enters the branch. The lookup then finds the same user, the check
        // passes, and the login is rebuilt with the same key.
        if (user.UserName != vm.Username)
        {
            // A name that another user holds is refused before the logins are replaced, so the
            // user keeps the login it has.
            var holder = await _userManager.FindByNameAsync(vm.Username);
            if (holder != null && holder.Id != user.Id)
            {
                return HandleIdentityErrors(new[] { _userManager.ErrorDescriber.DuplicateUserName(vm.Username) });
            }

            foreach(var login in await _userManager.GetLoginsAsync(user))
            {
                await _userManager.RemoveLoginAsync(user, login.LoginProvider, login.ProviderKey);
            }
            // The new login key is the lower-cased username, like UserName below and at creation.
            await _userManager.AddLoginAsync(user, new UserLoginInfo("CAS", vm.Username.ToLower(), "CAS"));
        }

        // Nothing below calls an explicit save; the user manager's role removal writes the user
        // record, so these assignments must come before it.
        user.UserName = vm.Username.ToLower();
        user.Email = vm.Email;
        user.FirstName = vm.FirstName;
        user.LastName = vm.LastName;
        user.DefaultHomepage = vm.DefaultHomepage;

        result = await _userManager.RemoveFromRolesAsync(user, await _userManager.GetRolesAsync(user));
        if (result.Errors.Any())
        {
            return HandleIdentityErrors(result.Errors);
        }

        // An empty role leaves the user with no role at all after the removal above.
        if (!string.IsNullOrEmpty(vm.Role))
        {
            result = await _userManager.AddToRoleAsync(user, vm.Role);
            if (result.Errors.Any())
            {
                return HandleIdentityErrors(result.Errors);
            }
        }

        var response = new RepoResult();
        // Each user claim is deleted and then re-added unless its value is "N". The errors of
        // every step are gathered into the returned result.
        foreach (var claim in vm.Claims.Where(c => !c.IsRoleClaim))
        {
            // DeleteClaimAsync removes only the first claim of the given type.
            response.AddErrors((await DeleteClaimAsync(user, claim.ClaimType)).Errors);
            if (claim.Value != "N")
            {
                response.AddErrors((await AddClaimAsync(user, claim.ClaimType, claim.Value)).Errors);
            }
        }

        return response;
    }

    /// <summary>
    /// Locks the user out by enabling lockout and pushing its end to the latest possible date; the
    /// results of the two setter calls are not checked.
    /// </summary>
    public async Task<RepoResult> DeactivateAsync(int id)
    {
        ApplicationUser? user = await _userManager.FindByIdAsync(id.ToString());
        await _userManager.SetLockoutEnabledAsync(user, true);
        await _userManager.SetLockoutEndDateAsync(user, DateTimeOffset.MaxValue);
        // Only this final update's errors are reported.
        var result = await _userManager.UpdateAsync(user);
        if (result.Errors.Any())
        {
            return HandleIdentityErrors(result.Errors);
        }
        return new RepoResult();
    }

    /// <summary>
    /// Clears the lockout end date but leaves lockout enabled, so failed sign-in lockouts still
    /// apply after reactivation.
    /// </summary>
    public async Task<RepoResult> ReactivateAsync(int id)
    {
        ApplicationUser? user = await _userManager.FindByIdAsync(id.ToString());
        await _userManager.SetLockoutEndDateAsync(user, null);
        var result = await _userManager.UpdateAsync(user);
        if (result.Errors.Any())
        {
            return HandleIdentityErrors(result.Errors);
        }
        return new RepoResult();
    }

    /// <summary>
    /// Resolves the id to a user and delegates to the overload below.
    /// </summary>
    public async Task<RepoResult> DeleteClaimAsync(int id, string claimType)
    {
        var user = await _userManager.FindByIdAsync(id.ToString());
        return await DeleteClaimAsync(user, claimType);
    }

    /// <summary>
    /// A type the user lacks counts as success with no change, and only the first claim of that
    /// type is removed.
    /// </summary>
    public async Task<RepoResult> DeleteClaimAsync(ApplicationUser user, string claimType)
    {
        IList<Claim>? claims = await _userManager.GetClaimsAsync(user);
        Claim? claim = claims.FirstOrDefault(c => c.Type == claimType);
        if (claim != null)
        {
            var result = await _userManager.RemoveClaimAsync(user, claim);
            if (result.Errors.Any())
            {
                return HandleIdentityErrors(result.Errors);
            }
        }

        return new RepoResult();
    }

    /// <summary>
    /// Resolves the id to a user and delegates to the overload below.
    /// </summary>
    public async Task<RepoResult> AddClaimAsync(int id, string claim, string value)
    {
        var user = await _userManager.FindByIdAsync(id.ToString());
        return await AddClaimAsync(user, claim, value);
    }

    /// <summary>
    /// Adds another claim without removing existing claims of the same type, which is why
    /// UpdateAsync deletes a type before re-adding it.
    /// </summary>
    public async Task<RepoResult> AddClaimAsync(ApplicationUser user, string claim, string value)
    {
        var result = await _userManager.AddClaimAsync(user, new Claim(claim, value));
        if (result.Errors.Any())
        {
            return HandleIdentityErrors(result.Errors);
        }
        return new RepoResult();
    }

    /// <summary>
    /// Returns null when no user has that id.
    /// </summary>
    public async Task<ApplicationUser?> GetUserAsync(int userId)
    {
        return await _userManager.FindByIdAsync(userId.ToString());
    }

    /// <summary>
    /// Returns null when no user has that name.
    /// </summary>
    public async Task<ApplicationUser?> GetUserAsync(string userName)
    {
        return await _userManager.FindByNameAsync(userName);
    }

    /// <summary>
    /// Each option uses the same string as its text and its value.
    /// </summary>
    private List<SelectListItem> GetDefaultHomepageOptions()
    {
        return new List<SelectListItem>() { new SelectListItem("FAS", "FAS"), new SelectListItem("SEAS", "SEAS") };
    }

    /// <summary>
    /// Role names serve as both text and value, because AddToRoleAsync and FindByNameAsync take a
    /// role's name.
    /// </summary>
    private async Task<List<SelectListItem>> GetRoleOptionsAsync()
    {
        var roles = await _roleManager.Roles.OrderBy(x => x.Name).ToListAsync();
        if (roles != null)
        {
            return roles.Select(a => new SelectListItem { Text = a.Name, Value = a.Name }).ToList();
        }
        return new List<SelectListItem>();
    }

    /// <summary>
    /// Produces one error per Identity error, e.g. "Identity Error: DuplicateUserName - " followed
    /// by that error's description.
    /// </summary>
    private RepoResult HandleIdentityErrors(IEnumerable<IdentityError> errors)
    {
        var result = new RepoResult();
        foreach (var err in errors)
        {
            result.AddError("Identity Error: " + err.Code + " - " + err.Description);
        }
        return result;
    }
}
