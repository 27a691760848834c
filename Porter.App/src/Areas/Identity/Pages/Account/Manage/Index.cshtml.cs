/*
 * Shows the signed-in user's PID, full name and email as a read-only profile page. All three
 * values are read from the current request's CAS data through HttpContextService when the page
 * model is constructed, and OnGet only renders the page that displays those properties.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Porter.Data.Models;
using Porter.Data.Services;

namespace Porter.App.Areas.Identity.Pages.Account.Manage
{
    /// <summary>
    /// Displays the user's profile information.
    /// </summary>
    /// <remarks>
    /// The user's profile information is derived from CAS (Central Authentication System.)
    /// Therefore, we can only display that information as read-only and tell the user to contact 
    /// the the helpdesk if they need to change anything.
    /// </remarks>
    [Authorize]
    public class IndexModel : PageModel
    {
        /// <summary>
        /// You can't change your PID since this is their primary key.
        /// </summary>
        public string Pid { get; set; }

        /// <summary>
        /// You will still have the same name even if you are logged into a different environment using a different PID.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// You can't change or remove your email address. This is simply to make sure that the links are valid.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// All profile values are filled here rather than in OnGet, so they are already set
        /// whenever the page renders.
        /// </summary>
        public IndexModel(HttpContextService httpContextService)
        {
            // The PID comes from its own accessor instead of the generic attribute lookup used for
            // the name and email.
            Pid = httpContextService.GetPID();
            Name = httpContextService.GetCASAttribute(CASAttributes.FullName);
            // The email is looked up by the literal attribute name "email" instead of a
            // CASAttributes constant.
            Email = httpContextService.GetCASAttribute("email");
        }

        /// <summary>
        /// Shows the profile page.
        /// </summary>
        /// <returns></returns>
        public IActionResult OnGet()
        {
            // No data is loaded here because the constructor has already set every property the
            // page shows.
            return Page();
        }
    }
}
