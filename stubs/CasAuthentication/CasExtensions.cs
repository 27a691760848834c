// STAND-IN: this library stands in for the CAS client package (GSS.Authentication.CAS.AspNetCore)
// and for the university's CAS sign-in service. It asks for a user name only: no passwords, no keys.

using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Porter.Data.Services;

namespace CasAuthentication;

public static class CasExtensions
{
    public const string SchemeName = "CAS";

    /// <summary>
    /// Adds the "CAS" scheme. Its sign-in page is served by the authentication middleware
    /// (app.UseAuthentication()) at options.CallbackPath, so no endpoint needs mapping.
    /// </summary>
    public static AuthenticationBuilder AddCAS(this AuthenticationBuilder builder, Action<CasOptions>? configure = null)
    {
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<CasOptions>, CasPostConfigureOptions>());
        return builder.AddRemoteScheme<CasOptions, CasHandler>(SchemeName, SchemeName, configure);
    }

    /// <summary>
    /// Keeps the CAS attributes (full name, email) on Identity's application cookie: they are
    /// copied from the external cookie when the user signs in, or else from the current user (the
    /// person at the keyboard, e.g. when an admin starts emulating), and kept when the security
    /// stamp validator renews the cookie.
    /// </summary>
    public static IServiceCollection AddCasAttributesToApplicationCookie(this IServiceCollection services)
    {
        services.PostConfigure<CookieAuthenticationOptions>(IdentityConstants.ApplicationScheme, options =>
        {
            var previous = options.Events.OnSigningIn;
            options.Events.OnSigningIn = async context =>
            {
                if (context.Principal?.Identity is ClaimsIdentity target)
                {
                    var external = await context.HttpContext.AuthenticateAsync(IdentityConstants.ExternalScheme);
                    CopyAttributes(external.Succeeded ? external.Principal : context.HttpContext.User, target);
                }
                await previous(context);
            };
        });
        services.PostConfigure<SecurityStampValidatorOptions>(options =>
        {
            var previous = options.OnRefreshingPrincipal;
            options.OnRefreshingPrincipal = async context =>
            {
                if (context.NewPrincipal?.Identity is ClaimsIdentity target)
                    CopyAttributes(context.CurrentPrincipal, target);
                if (previous != null)
                    await previous(context);
            };
        });
        return services;
    }

    private static void CopyAttributes(ClaimsPrincipal? source, ClaimsIdentity target)
    {
        foreach (var type in new[] { CASAttributes.FullName, CASAttributes.Email })
        {
            var value = source?.FindFirst(type)?.Value;
            if (!string.IsNullOrEmpty(value) && !target.HasClaim(c => c.Type == type))
                target.AddClaim(new Claim(type, value));
        }
    }

    private sealed class CasPostConfigureOptions : IPostConfigureOptions<CasOptions>
    {
        private readonly IDataProtectionProvider _dataProtection;

        public CasPostConfigureOptions(IDataProtectionProvider dataProtection)
        {
            _dataProtection = dataProtection;
        }

        public void PostConfigure(string? name, CasOptions options)
        {
            options.StateDataFormat ??= new PropertiesDataFormat(
                (options.DataProtectionProvider ?? _dataProtection).CreateProtector(typeof(CasHandler).FullName!, name ?? SchemeName));
        }
    }
}
