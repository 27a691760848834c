namespace Porter.App.ViewModels
{
    /// <summary>
    /// A row of an editable table: Action is "C" (create), "U" (update) or "D" (delete), set by
    /// the page script, and tells the repository what to do with the row on save.
    /// </summary>
    public class ActionableViewModel
    {
        public string? Action { get; set; }
    }
}
