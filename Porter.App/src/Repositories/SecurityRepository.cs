/*
 * Gives derived repositories a save step that turns any exception into an error on a RepoResult
 * instead of throwing, plus lookups of one user's roles and claims. Those lookups load the whole
 * Roles, UserRoles and UserClaims tables into fields on first use and filter them in memory
 * afterwards, so a long-lived instance won't see rows added later.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Porter.App.Models.Security;
using System.Security.Claims;

namespace Porter.App.Repositories
{
    public class SecurityRepository
    {
        protected readonly Porter.App.Data.ApplicationDbContext _db;

        private IEnumerable<ApplicationRole> _roles;
        private IEnumerable<IdentityUserRole<int>> _userRoles;
        private IEnumerable<IdentityUserClaim<int>> _userClaims;


        public SecurityRepository(Porter.App.Data.ApplicationDbContext db)
        {
            _db = db;
        }

        protected async Task<RepoResult> UpdateDbAsync()
        {
            var result = new RepoResult();

            try
            {
                await _db.SaveChangesAsync();
            }
            catch (Exception e)
            {
                // Callers must check the returned result for errors, since save failures are
                // caught here and never propagate as exceptions.
                if (e.InnerException != null)
                    result.AddError("Database Error: " + e.InnerException.Message);
                else
                    result.AddError("Database Error: " + e.Message);
            }

            return result;
        }

        protected async Task<IEnumerable<ApplicationRole>> GetUserRolesAsync(ApplicationUser user)
        {
            // Both lists are loaded together so a user's role ids and the roles they point to come
            // from the same snapshot.
            if (_roles == null || _userRoles == null)
            {
                _roles = await this._db.Roles.ToListAsync();
                _userRoles = await this._db.UserRoles.ToListAsync();
            }
            return _roles.Where(r =>
                 _userRoles.Where(ur => ur.UserId == user.Id).Select(ur => ur.RoleId)
                        .Contains(r.Id));
        }

        protected async Task<IEnumerable<Claim>> GetUserClaimsAsync(ApplicationUser user)
        {
            if (_userClaims == null)
            {
                _userClaims = await this._db.UserClaims.ToListAsync();
            }

            // Filtering is deferred, so it runs again each time the returned sequence is
            // enumerated.
            return _userClaims
                .Where(uc => uc.UserId == user.Id)
                .Select(uc => new Claim(uc.ClaimType, uc.ClaimValue));
        }

    }
}
