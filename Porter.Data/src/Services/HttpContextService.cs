using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Porter.Data.Services;

/// <summary>
/// Claim types of the CAS attributes that the sign-in puts on the user (the CAS stand-in in
/// stubs/CasAuthentication uses the same names).
/// </summary>
public static class CASAttributes
{
    public const string FullName = "fullName";
    public const string Email = "email";
}

/// <summary>
/// Reads facts about the signed-in user from the current request.
/// </summary>
public class HttpContextService
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public HttpContextService(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    private ClaimsPrincipal? User => _httpContextAccessor.HttpContext?.User;

    /// <summary>
    /// The current user's user name (the PID), or empty when no one is signed in.
    /// </summary>
    public string GetPID()
    {
        return User?.Identity?.Name ?? "";
    }

    /// <summary>
    /// The value of the named CAS attribute (a claim on the current user), or empty.
    /// </summary>
    public string GetCASAttribute(string name)
    {
        return User?.FindFirst(name)?.Value ?? "";
    }
}
