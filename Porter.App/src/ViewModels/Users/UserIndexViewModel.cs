/*
 * Holds the users page list, with each user flattened to display fields; the message members come
 * from Messageable.
 */
namespace Porter.App.ViewModels.Users
{
    /// <summary>
    /// The list of users with their roles and claims.
    /// </summary>
    public class UserIndexViewModel : Messageable
    {
        /// <summary>
        /// Starts empty, so a page with no users renders without a null check.
        /// </summary>
        public List<User> Users { get; set; } = new List<User>();

        public class User
        {
            public int Id { get; set; }
            public string? UserName { get; set; }
            public string? SortName { get; set; }
            public string? Email { get; set; }
            public string? DefaultHomepage { get; set; }
            /// <summary>
            /// Roles and claims are single strings, not collections, so each arrives already
            /// formatted for display.
            /// </summary>
            public string? Roles { get; set; }
            public string? Claims { get; set; }
            public bool IsLockedOut { get; set; }
        }
    }
}
