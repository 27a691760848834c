/*
 * Form model for a username and password sign-in, both required, with a remember-me checkbox
 * labelled for display.
 */
using System.ComponentModel.DataAnnotations;

namespace Porter.App.Models.Security
{
    public class LoginViewModel
    {
        [Required]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Display(Name = "Remember me?")]
        public bool RememberMe { get; set; }
    }
}
