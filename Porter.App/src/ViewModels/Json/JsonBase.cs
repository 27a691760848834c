/*
 * Gives JSON replies a common shape: a Success flag, a list of field errors, and an optional id
 * and data string. Every AddError call clears Success, so Success has to be set true before errors
 * are added, as the RepoResult constructor does.
 */
using Porter.App.Repositories;

namespace Porter.App.ViewModels.Json
{
    public class JsonBase
    {
        public bool Success { get; set; }
        public List<Error> Errors { get; set; }

        public int? Id { get; set; }
        public string? Data { get; set; }

        /// <summary>
        /// Success stays false until a caller sets it.
        /// </summary>
        public JsonBase()
        {
            Errors = [];
        }

        /// <summary>
        /// Sets Success true first, and each copied error then clears it, so a null repoResult or
        /// one with no errors leaves a successful reply.
        /// </summary>
        public JsonBase(RepoResult repoResult)
        {
            Errors = [];
            Success = true;
            if (repoResult != null && repoResult.Errors.Any())
            {
                foreach(var error in repoResult.Errors)
                {
                    AddError(error.FieldName, error.FieldError);
                }
            }
        }

        /// <summary>
        /// Uses an empty field name for errors not tied to a field.
        /// </summary>
        public void AddError(string message)
        {
            Success = false;
            AddError(string.Empty, message);
        }

        public void AddError(string field, string message)
        {
            Success = false;
            Errors.Add(new Error(field, message));
        }

        /// <summary>
        /// A null list changes nothing, but any non-null list clears Success, even one that holds
        /// no errors.
        /// </summary>
        public void AddErrors(List<Error> errors)
        {
            if (errors != null)
            {
                Success = false;
                foreach(var message in errors)
                {
                    AddError(message.FieldName, message.FieldError);
                }
            }
        }

        public class Error
        {
            public string FieldName { get; set; }
            public string FieldError { get; set; }
            public Error(string fieldName, string fieldError)
            {
                FieldName = fieldName;
                FieldError = fieldError;
            }
        }
    }
}
