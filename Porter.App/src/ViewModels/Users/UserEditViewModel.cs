using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Porter.App.ViewModels.Users
{
    /// <summary>
    /// The user form: the posted Data, with the role and homepage options and one claim row for
    /// each claim type in use.
    /// </summary>
    public class UserEditViewModel : Messageable
    {
        public Data Form { get; set; } = new Data();
        public List<SelectListItem> RoleOptions { get; set; } = new List<SelectListItem>();
        public List<SelectListItem> DefaultHomepageOptions { get; set; } = new List<SelectListItem>();

        public class Data
        {
            public int Id { get; set; }
            [Required, StringLength(256)]
            public string Username { get; set; } = "";
            [Required, EmailAddress]
            public string? Email { get; set; }
            [Display(Name = "First Name"), StringLength(100)]
            public string? FirstName { get; set; }
            [Display(Name = "Last Name"), StringLength(100)]
            public string? LastName { get; set; }
            [Display(Name = "Default Homepage"), Required]
            public string? DefaultHomepage { get; set; }
            public string? Role { get; set; }
            public List<Claim> Claims { get; set; } = new List<Claim>();
        }

        /// <summary>
        /// Value is "R", "W" or "N" (not held).
        /// </summary>
        public class Claim
        {
            public string ClaimType { get; set; } = "";
            public string Value { get; set; } = "N";
            public bool IsRoleClaim { get; set; }
        }
    }
}
