/*
 * Carries a single optional last-modified date, which stays null unless set.
 */
using System; 

namespace Porter.App.ViewModels.Admin
{ 
    public class AdminIndexViewModel
    {
        public DateTime? AppLastModifiedDate { get; set; }
    }
}
