/*
 * Permission checks on the signed-in user. A claim value of W grants read and write, R grants read
 * only, and the Admin role passes both checks.
 */
using System.Security.Claims;
using Porter.App.Models.Security;

namespace Porter.App.Extensions;

public static class UserExtensions
{
    public static bool CanRead(this ClaimsPrincipal user, string claimType)
    {
        return (user.IsAdmin() || user.HasClaim(claimType, "W") || user.HasClaim(claimType, "R"));
    }

    public static bool CanWrite(this ClaimsPrincipal user, string claimType)
    {
        return (user.IsAdmin() || user.HasClaim(claimType, "W"));
    }

    /// <summary>
    /// A user is locked out only while LockoutEnd lies in the future; a null or past end means not
    /// locked.
    /// </summary>
    public static bool IsLockedOut(this ApplicationUser user)
    {
        if (user.LockoutEnd.HasValue)
        {
            return user.LockoutEnd.Value > DateTimeOffset.Now;
        }

        return false;
    }

    /// <summary>
    /// Convenience extension method; returns bool indicating whether user is in the Admin role
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public static bool IsAdmin(this ClaimsPrincipal user)
    {
        return user.IsInRole("Admin");
    }

    /// <summary>
    /// A null user name is never a developer; otherwise the name must match the fixed list exactly.
    /// </summary>
    public static bool IsDeveloper(this ClaimsPrincipal user)
    {
        var developerUsers = new[] {"devuser1"};
        return user.Identity.Name != null && developerUsers.Contains(user.Identity.Name);
    }

    

}
