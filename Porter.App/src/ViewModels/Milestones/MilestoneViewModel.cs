namespace Porter.App.ViewModels.Milestones
{
    /// <summary>
    /// The milestone fields that the candidate form edits beside the candidate.
    /// </summary>
    public class MilestoneViewModel
    {
        public int Id { get; set; }
        public string? OfferStatus { get; set; }
        public int? BeforeInstitutionId { get; set; }
        public string? BeforeInstitutionOther { get; set; }
    }
}
