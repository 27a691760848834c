/*
 * Carries the letters that can be produced for one case, each with a type, label, recipients,
 * subject and body. Every string and list starts empty, so none is null unless a caller sets it
 * so.
 */
namespace Porter.App.ViewModels.Cases
{
    public class LetterTemplateViewModel
    {
        public int CaseId { get; set; }
        public string FileName { get; set; } = string.Empty;
        public List<Letter> Letters { get; set; } = new List<Letter>();

        public class Letter
        {
            public string LetterType { get; set; } = string.Empty;
            public string LetterLabel { get; set; } = string.Empty;
            public List<string> LetterRecipients { get; set; } = new List<string>();
            public string LetterSubject { get; set; } = string.Empty;
            public string LetterBody { get; set; } = string.Empty;
            public Letter(){ }
        }
    }
}
