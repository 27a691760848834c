// STAND-IN: this library stands in for the CAS client package (GSS.Authentication.CAS.AspNetCore)
// and for the university's CAS sign-in service. It asks for a user name only: no passwords, no keys.

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace CasAuthentication;

public class CasOptions : RemoteAuthenticationOptions
{
    public CasOptions()
    {
        // The stand-in serves its own sign-in page at this path: GET shows the form, POST signs in.
        CallbackPath = "/cas/login";
        // The form is served and posted on the same site, often over plain http during testing.
        CorrelationCookie.SameSite = SameSiteMode.Lax;
        CorrelationCookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.SameAsRequest;
    }

    /// <summary>The "email" attribute is the user name at this domain.</summary>
    public string EmailDomain { get; set; } = "example.edu";

    /// <summary>Carries the authentication properties through the sign-in page.</summary>
    public ISecureDataFormat<AuthenticationProperties> StateDataFormat { get; set; } = default!;
}
