/*
 * Wraps a single RetentionData for the retention view page.
 */
namespace Porter.App.ViewModels.Retentions
{
    public class RetentionsViewViewModel
    {        
        public RetentionData Form { get; set; }  
    }
}
