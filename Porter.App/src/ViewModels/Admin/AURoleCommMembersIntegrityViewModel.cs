/*
 * Holds rows of any reference type plus an optional message; Rows starts as an empty list.
 */
namespace Porter.App.ViewModels.Admin
{
    public class AURoleCommMembersIntegrityViewModel<T> where T : class
    {
        public List<T> Rows { get; set; }
        public string? Message { get; set; }

        public AURoleCommMembersIntegrityViewModel()
        {
            Rows = new List<T>();
        }
    }
}
