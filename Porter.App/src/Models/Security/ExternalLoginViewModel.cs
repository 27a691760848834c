/*
 * Form model carrying one required, well-formed email address for an external sign-in.
 */
using System.ComponentModel.DataAnnotations;

namespace Porter.App.Models.Security
{
    public class ExternalLoginViewModel
    {
        [Required]
        [EmailAddress]
        public string? Email { get; set; }
    }
}
