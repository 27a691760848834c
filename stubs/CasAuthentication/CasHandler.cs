// STAND-IN: this library stands in for the CAS client package (GSS.Authentication.CAS.AspNetCore)
// and for the university's CAS sign-in service. It asks for a user name only: no passwords, no keys.
//
// Flow: a challenge of the "CAS" scheme redirects to CallbackPath (/cas/login) with the
// authentication properties protected in "state". GET on that path shows a form asking for a user
// name (and an optional full name); POST builds the CAS principal and, as any remote handler does,
// signs it in to the SignInScheme (Identity's external cookie) and redirects to the RedirectUri
// (Identity's ExternalLogin callback), which then finds an ExternalLoginInfo for provider "CAS".

using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Porter.Data.Services;

namespace CasAuthentication;

public class CasHandler : RemoteAuthenticationHandler<CasOptions>
{
    public CasHandler(IOptionsMonitor<CasOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    {
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        if (string.IsNullOrEmpty(properties.RedirectUri))
            properties.RedirectUri = OriginalPathBase + OriginalPath + Request.QueryString;
        // Identity's ExternalLogin page sets this; a direct challenge needs it too.
        if (!properties.Items.ContainsKey("LoginProvider"))
            properties.Items["LoginProvider"] = Scheme.Name;

        GenerateCorrelationId(properties);
        var state = Options.StateDataFormat.Protect(properties);
        Response.Redirect(QueryHelpers.AddQueryString(OriginalPathBase + Options.CallbackPath, "state", state));
        return Task.CompletedTask;
    }

    public override async Task<bool> HandleRequestAsync()
    {
        if (await ShouldHandleRequestAsync() && HttpMethods.IsGet(Request.Method))
        {
            await WriteFormAsync(Request.Query["state"].ToString(), null);
            return true;
        }
        return await base.HandleRequestAsync();
    }

    protected override async Task<HandleRequestResult> HandleRemoteAuthenticateAsync()
    {
        if (!HttpMethods.IsPost(Request.Method) || !Request.HasFormContentType)
            return HandleRequestResult.Fail("The CAS sign-in expects a form post.");

        var form = await Request.ReadFormAsync(Context.RequestAborted);
        var state = form["state"].ToString();
        var properties = Options.StateDataFormat.Unprotect(state);
        if (properties == null)
            return HandleRequestResult.Fail("The CAS sign-in state is missing or invalid.");

        var userName = form["username"].ToString().Trim();
        if (userName.Length == 0)
        {
            await WriteFormAsync(state, "Please enter a user name.");
            return HandleRequestResult.Handle();
        }

        if (!ValidateCorrelationId(properties))
            return HandleRequestResult.Fail("Correlation failed.", properties);

        var fullName = form["fullname"].ToString().Trim();
        var claims = new[]
        {
            new Claim(ClaimTypes.NameIdentifier, userName, ClaimValueTypes.String, ClaimsIssuer),
            new Claim(ClaimTypes.Name, userName, ClaimValueTypes.String, ClaimsIssuer),
            new Claim(CASAttributes.FullName, fullName.Length > 0 ? fullName : userName, ClaimValueTypes.String, ClaimsIssuer),
            new Claim(CASAttributes.Email, userName + "@" + Options.EmailDomain, ClaimValueTypes.String, ClaimsIssuer),
        };
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name));
        return HandleRequestResult.Success(new AuthenticationTicket(principal, properties, Scheme.Name));
    }

    private async Task WriteFormAsync(string state, string? error)
    {
        var html = HtmlEncoder.Default;
        var action = html.Encode(OriginalPathBase + Options.CallbackPath);
        var errorHtml = error == null ? "" : $"<p style=\"color:#b00\">{html.Encode(error)}</p>";
        Response.StatusCode = error == null ? 200 : 400;
        Response.ContentType = "text/html; charset=utf-8";
        Response.Headers.CacheControl = "no-cache, no-store";
        await Response.WriteAsync($"""
            <!DOCTYPE html>
            <html lang="en">
            <head><meta charset="utf-8" /><title>CAS sign-in (stand-in)</title></head>
            <body style="font-family:sans-serif;max-width:30em;margin:3em auto">
            <h1>CAS sign-in</h1>
            <p>Stand-in for the university's CAS service: enter a user name (no password).</p>
            {errorHtml}
            <form method="post" action="{action}">
            <input type="hidden" name="state" value="{html.Encode(state)}" />
            <p><label for="username">User name</label><br /><input id="username" name="username" required autofocus /></p>
            <p><label for="fullname">Full name (optional)</label><br /><input id="fullname" name="fullname" /></p>
            <p><button type="submit">Sign in</button></p>
            </form>
            </body>
            </html>
            """);
    }
}
