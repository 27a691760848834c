/*
 * Extends a repository result with a letter flag and milestone id, optionally seeded from another
 * result's new id and errors.
 */
using NLog;
using Porter.Data.Models;
using Porter.App.Models;

namespace Porter.App.Repositories
{
    public class RetentionRepoResult : RepoResult
    {
        public bool CreateLetter { get; set; }
        public int MilestoneId {get; set;}
        public RetentionRepoResult() { }
        public RetentionRepoResult(RepoResult res)
        {
            // A null source is skipped, so NewId and Errors keep the values the base constructor
            // gives them.
            if (res != null)
            {
                NewId = res.NewId;
                Errors = res.Errors;
            }
        }
    }
}
