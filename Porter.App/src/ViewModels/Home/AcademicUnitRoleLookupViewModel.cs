/*
 * Lists people holding roles in an academic unit; each row has its start date, a RoleSortOrder for
 * ordering, and who last changed it and when.
 */
namespace Porter.App.ViewModels.Home;

public class AcademicUnitRoleLookupViewModel
{
    public IEnumerable<AURole> AURoles { get; set; }

    public class AURole
    {
        public int Id { get; set; }
        public string? PersonName { get; set; }
        public DateTime? StartDate { get; set; }
        public string? Role { get; set; }
        public int RoleSortOrder { get; set; }
        public string? ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
