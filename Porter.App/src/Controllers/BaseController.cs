using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Porter.App.Repositories;

namespace Porter.App.Controllers
{
    public class BaseController : Controller
    {
        protected async Task<IActionResult> JsonRepoResultAsync(Func<Task<RepoResult>> task)
        {
            // Model-state errors are checked before the repository operation starts, so an invalid
            // request returns 400 without running it.
            if(!ModelState.IsValid)
                return BadRequest(ModelState);

            var result = await task();
            if(result.Errors.Any())
                return BadRequest(result.Errors);

            return Json(result);
        }
    }
}
