/*
 * Renders the shared Error view for status-code routes such as /Error/404, choosing a message by
 * code. When the request carries an unhandled-exception feature, it also logs the failing path and
 * exception through ErrorsRepository.
 */
using Porter.App.Repositories;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Porter.App.Controllers
{
    public class ErrorController : Controller
    {
        private readonly ErrorsRepository _repo;
        private readonly ILogger _logger;

        public ErrorController(ErrorsRepository repo, ILogger<ErrorController> logger)
        {
            _repo = repo;
            _logger = logger;
        }

        /// <summary>
        /// Needs no sign-in and is never cached, so the error page can be shown to anyone and is
        /// rebuilt for every request.
        /// </summary>
        [AllowAnonymous]
        [Route("Error/{statusCode:int}")]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult HandleErrorCode(int statusCode)
        {
            var exceptionFeature = HttpContext.Features.Get<IExceptionHandlerPathFeature>();
            if(exceptionFeature != null)
            {
                var path = exceptionFeature.Path;
                var error = exceptionFeature.Error;
                try
                {
                    // 404s are logged as warnings and every other code as errors; any exception
                    // raised while logging is swallowed so the page still renders.
                    if(statusCode == 404)
                        _repo.LogUnhandledWarning(statusCode, path, error);
                    else
                        _repo.LogUnhandledError(statusCode, path, error);
                }
                catch { }
            }

            switch(statusCode)
            {
                case 404:
                    ViewBag.ErrorMessage = "HTTP 404: Sorry, the page or record you requested could not be found.";
                    break;
                case 500:
                    ViewBag.ErrorMessage = "HTTP 500: Sorry, something went wrong on the server. Please contact an administrator.";
                    break;
                // Codes other than 404 and 500 get a generic message that names no code.
                default:
                    ViewBag.ErrorMessage = "Sorry, something went wrong on the server. Please contact an administrator.";
                    break;
            }
            return View("Error");
        }

        public IActionResult Test500()
        {
            // Always throws, so requesting it runs the unhandled-exception path.
            throw new Exception("Test Unhandled Error.");
        }
    }
}
