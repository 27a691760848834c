/*
 * Contract for services that need a user's claims as one ClaimsPrincipal.
 */
using System.Security.Claims;

namespace Porter.App.Services
{
    public interface IUserResolverService
    {
        ClaimsPrincipal User { get; }
    }
}
