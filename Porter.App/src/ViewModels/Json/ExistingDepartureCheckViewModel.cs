/*
 * Result of checking a person for existing records, giving the departure, case, retention or
 * milestone id found, each null when absent.
 */
namespace Porter.App.ViewModels.Json
{
    public class ExistingDepartureCheckViewModel : ExistingCheckViewModel
    {
        public int PersonId { get; set; }
        public int? DepartureId { get; set; }
        public int? CaseId { get; set; }
        public int? RetentionId { get; set; }
        public int? MilestoneId { get; set; }
        public string? MilestoneType { get; set; }
    }
}
