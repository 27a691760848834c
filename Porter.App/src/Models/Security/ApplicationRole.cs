/*
 * Identity role type keyed by an integer id instead of a string.
 */
using Microsoft.AspNetCore.Identity;

namespace Porter.App.Models.Security;

public class ApplicationRole : IdentityRole<int>
{
    public ApplicationRole() : base() { }
}
