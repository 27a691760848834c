/*
 * Contract for building the home page view model and an academic-unit role lookup by unit id.
 */
using Porter.App.ViewModels.Home;

namespace Porter.App.Repositories
{
    public interface IHomeRepository
    {
        Task<HomeViewModel> GetIndexAsync(string homePage);
        Task<AcademicUnitRoleLookupViewModel> AcademicUnitRoleLookupAsync(int academicUnitId);
    }
}
