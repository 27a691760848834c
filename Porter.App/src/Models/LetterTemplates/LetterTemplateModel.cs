/*
 * Holds case, unit and candidate data, and the flag properties recompute from the stored fields on
 * every read.
 */
namespace Porter.App.Models.LetterTemplates;

public class LetterTemplateModel
{
    public int personid { get; set; }
    public bool isappt { get; set; }
    public bool isfullreview { get; set; } = false;
    public DateTime? duedate { get; set; }
    /// <summary>
    /// With no due date this is true; otherwise only months January to June give true, so July
    /// gives false.
    /// </summary>
    public bool isacademicyear => duedate.HasValue ? duedate?.Month < 7 : true;
    public string fromrank { get; set; } = string.Empty;
    public string torank { get; set; } = string.Empty;
    public bool isaopn => torank == "AOPN";
    public bool isaopt => torank == "AOPT";
    public string tac { get; set; } = string.Empty;
    public string casetype { get; set; } = string.Empty;
    public bool isinternalreappnofullreview => casetype == "Internal Reappointment" && !isfullreview;
    /// <summary>
    /// A null aus makes the lifted comparison false, and so does exactly one unit.
    /// </summary>
    public bool isplural => aus?.Count() > 1;
    /// <summary>
    /// Tested in order, so a casetype containing both "Promotion" and "Reappointment" yields
    /// "promotion".
    /// </summary>
    public string casetypedesc => casetype.Contains("Promotion") ? "promotion" : casetype.Contains("Reappointment") ? "reappointment" : casetype.Contains("Appointment") ? "appointment" : "";
    public DateTime? futureapptenddate { get; set; }
    public string fastapsystem { get; set; } = string.Empty;
    public string actingfastapsystem { get; set; } = string.Empty;
    /// <summary>
    /// Index 0 counts Department units and index 1 Program units; a null aus gives {0, 0}.
    /// </summary>
    public int[] autypes => new int[] { aus?.Count(x => x.type == "Department") ?? 0, aus?.Count(x => x.type == "Program") ?? 0 };
    public List<LetterTemplateAcademicUnit> aus { get; set; } = new();
    public LetterTemplateCandidate candidate { get; set; } = new();
    public bool isexternal => casetype.Contains("External");
    public List<LetterTemplateAppointment> appts { get; set; }
}
