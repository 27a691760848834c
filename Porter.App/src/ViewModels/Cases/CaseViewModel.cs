/*
 * Wraps one full Case as the edit form, which the constructor starts empty, plus two flags the
 * view reads.
 */
namespace Porter.App.ViewModels.Cases
{
    public class CaseViewModel : CaseBaseViewModel
    {
        public bool IsCaseTypeExternal { get; set; }
        public bool IsMedSchoolOnly { get; set; }
        public Case Form { get; set; }

        public CaseViewModel()
        {
            Form = new Case();
        }
    }
}
