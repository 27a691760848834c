using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Porter.App.Repositories;

namespace Porter.App.Controllers
{
    public class BaseController : Controller
    {
        protected async Task<IActionResult> JsonRepoResultAsync(Task<RepoResult> task)
        {
            // Model-state errors are checked before awaiting, so an invalid request returns 400
            // without observing the repository task's outcome.
            if(!ModelState.IsValid)
                return BadRequest(ModelState);

            var result = await task;
            if(result.Errors.Any())
                return BadRequest(result.Errors);

            return Json(result);
        }
    }
}
