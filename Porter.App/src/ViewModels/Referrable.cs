namespace Porter.App.ViewModels
{
    /// <summary>
    /// A view model that remembers the page it was opened from, so a save can return there.
    /// </summary>
    public class Referrable : Messageable
    {
        public string? ReferredBy { get; set; }
        public int? ReferralId { get; set; }
        public string? ReferralUrl { get; set; }
    }
}
