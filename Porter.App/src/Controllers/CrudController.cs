using System;
using System.Collections.Generic;
using System.Linq;
using Porter.App.Extensions;
using Porter.App.Repositories;
using Porter.App.ViewModels;
using static Porter.Data.Models.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Porter.App.Controllers
{
    [Authorize]
    public class CrudController : Controller
    {
        /// <summary>
        /// Adds validation results from the Repo to the ModelState for automatic display on pages with validation tags
        /// </summary>
        /// <param name="errors">ValidationResults from the Repo</param>
        protected void AddRepoErrorsToModelState(List<RepoResult.RepoError> errors)
        {
            // Each repository error is attached to its field name so validation tags on the page
            // show it beside the field.
            foreach(var err in errors)
            {
                ModelState.AddModelError(err.FieldName, err.FieldError);
            }
        }

        public ViewResult NotFoundView()
        {
            // We get a 200 Response code by default, which is stupid, since we definitely did not find it.
            this.Response.StatusCode = 404;
            return base.View("NotFound");
        }

        /// <summary>
        /// A null model always yields the NotFound view with status 404 instead of an empty page.
        /// </summary>
        public override ViewResult View(object model)
        {
            if(model == null)
                return this.NotFoundView();

            return base.View(model);
        }

        public override ViewResult View(string viewName, object model)
        {
            // The NotFound view is exempt from the null check; otherwise NotFoundView would turn
            // into a loop when it has no model.
            if(viewName != "NotFound")
            {
                if(model == null)
                    return this.NotFoundView();
            }
            return base.View(viewName, model);
        }

        protected void AddMessageToViewModel(Messageable vm, string messageType, string message)
        {
            if(vm == null || String.IsNullOrEmpty(message))
                return;
            // An unknown or missing message type falls back to Warning, and the match ignores
            // case.
            var parsed = Enum.TryParse<MessageType>(messageType, true, out MessageType type);
            vm.AddMessage(parsed ? type : MessageType.Warning, message);
        }
    }
}
