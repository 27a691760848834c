/*
 * Plain candidate record whose only logic is the isnonbinary flag, derived from gender.
 */
namespace Porter.App.Models.LetterTemplates;

public class LetterTemplateCandidate
{
    public string firstname { get; set; } = null!;
    public string lastname { get; set; } = null!;
    public string gender { get; set; } = null!;
    /// <summary>
    /// True only for the exact, case-sensitive string "Non-binary"; other casing or spelling gives
    /// false.
    /// </summary>
    public bool isnonbinary => gender == "Non-binary";
    public string rankatcurrent { get; set; } = null!;
    public string highestdegree { get; set; } = null!;
    public bool isdr {  get; set;}
    public DateTime? academictenuredate { get; set;}
}
