/*
 * Sends a signed-in user to a dashboard and builds the dashboards and a lookup partial. Index
 * loads the current user and redirects to the named route given by that user's DefaultHomepage. It
 * can also forward a status message to that route. Fas and Seas are such named routes. Each asks
 * the repository for the dashboard under its own key, appends any bound message and renders the
 * shared Dashboard view.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Porter.Data.Models.UI;
using Porter.App.Repositories;
using Porter.App.Models;
using Porter.App.ViewModels.Home;
using Porter.App.Models.Security;
using Microsoft.AspNetCore.Identity;
using Porter.App.Services;

namespace Porter.App.Controllers
{
    public class HomeController : Controller
    {

        protected readonly ILogger _logger;
        protected readonly IHomeRepository _repo;
        private readonly IUserResolverService _userService;
        private readonly UserManager<ApplicationUser> _userManager;

        public HomeController(IHomeRepository repo, ILogger<HomeController> logger, IUserResolverService userService, UserManager<ApplicationUser> userManager)
        {
            _logger = logger;
            _repo = repo;
            _userService = userService;
            _userManager = userManager;
        }

        public async Task<IActionResult> Index(Message message)
        {
            // The user is resolved from the principal the resolver service supplies.
            // DefaultHomepage is lowercased to match the lower-case route names declared below, so
            // "FAS" becomes "fas".
            var user = await _userManager.GetUserAsync(_userService.User);
            // A message with text is passed along as route values (MessageType, MessageText,
            // Title) so the target dashboard can bind it; without text the redirect carries
            // nothing extra.
            if (message != null && !string.IsNullOrEmpty(message.MessageText))
                return RedirectToRoute(user.DefaultHomepage.ToLower(), message);
            return RedirectToRoute(user.DefaultHomepage.ToLower());
        }

        [HttpGet("fas", Name = "fas")]
        public async Task<IActionResult> Fas(Message message)
        {
            // Message binds from the query values Index forwards. Appending it keeps any messages
            // the repository already put on the view model, so Messages must be non-null.
            var vm = await _repo.GetIndexAsync("fas");
            ViewData["title"] = "FAS";
            if (message != null && !string.IsNullOrEmpty(message.MessageText))
                vm.Messages.Add(message);
            return View("Dashboard", vm);
        }

        [HttpGet("seas", Name = "seas")]
        public async Task<IActionResult> Seas(Message message)
        {
            // This is the same flow as Fas; only the repository key and the title differ.
            var vm = await _repo.GetIndexAsync("seas");
            ViewData["title"] = "SEAS";
            if (message != null && !string.IsNullOrEmpty(message.MessageText))
                vm.Messages.Add(message);
            return View("Dashboard", vm);
        }

        [HttpGet]
        public async Task<IActionResult> AcademicUnitRoleLookup(int id)
        {
            // Only a partial is returned, so the caller gets markup for a single academic unit id
            // to insert into an existing page.
            var vm = await _repo.AcademicUnitRoleLookupAsync(id);
            return PartialView("_AcademicUnitRoleLookupPartial", vm);
        }

    }
}
