/*
 * Plain record pairing an AUName string with an optional probationary end date.
 */
namespace Porter.App.Models.LetterTemplates;

public class LetterTemplateAppointment
{
    public string AUName { get; set; }
    public DateTime? ProbationaryEndDate {  get; set; }
}
