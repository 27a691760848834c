/*
 * Holds the person fields shared by the overdue-response and retention-departure check rows, which
 * derive from it.
 */
namespace Porter.App.ViewModels.Reports.Validation
{
    public class ValidationReportRowBase
    {
        public int PersonId { get; set; }
        public string PersonName { get; set; }
        public string PersonDepartment { get; set; }
    }
}
