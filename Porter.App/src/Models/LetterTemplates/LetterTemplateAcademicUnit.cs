/*
 * Plain data record for one academic unit; LetterTemplateModel counts these by their type string.
 */
namespace Porter.App.Models.LetterTemplates;

public class LetterTemplateAcademicUnit
{
    public int id { get; set; }
    public string type { get; set; } = null!;
    public string name { get; set; } = null!;
    public string chairname { get; set; } = null!;
    public string chairrole { get; set; } = null!;
}
