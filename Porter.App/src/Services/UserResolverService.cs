/*
 * Returns the claims principal of the current HTTP request, read through the injected accessor
 * each time User is accessed.
 */
using System.Security.Claims;

namespace Porter.App.Services
{
    public class UserResolverService : IUserResolverService
    {
        private readonly IHttpContextAccessor _context;

        public UserResolverService(IHttpContextAccessor context)
        {
            _context = context;
        }

        public ClaimsPrincipal User
        {
            get { return _context.HttpContext.User; }
        }
    }
}
