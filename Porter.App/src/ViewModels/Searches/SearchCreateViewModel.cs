/*
 * Starts the create page with an empty SearchData form, so the view can bind its fields without a
 * null Form.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.Data.Models;
using Porter.Data.Services;
namespace Porter.App.ViewModels.Searches
{
    public class SearchCreateViewModel : SearchViewModel
    {
        public SearchCreateViewModel()
        {
            Form = new SearchData();
        }    
    }
}
