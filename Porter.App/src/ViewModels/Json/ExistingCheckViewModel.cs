/*
 * Abstract base for existence-check results, carrying only the IsFound flag.
 */
namespace Porter.App.ViewModels.Json
{
    public abstract class ExistingCheckViewModel
    {
        public bool IsFound { get; set; }
    }
}
