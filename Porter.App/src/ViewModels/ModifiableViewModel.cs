namespace Porter.App.ViewModels
{
    /// <summary>
    /// A form that shows who changed the record last and when, as ModifiableEntity holds it.
    /// </summary>
    public class ModifiableViewModel
    {
        public DateTime? ModifiedOn { get; set; }
        public string? ModifiedBy { get; set; }
    }
}
