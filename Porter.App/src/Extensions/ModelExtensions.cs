/*
 * Copies only the view model's rank fields into a temporary data-model Case, so the rank text
 * comes from that model's GetRankDisplay(true).
 */
using Porter.App.ViewModels.Cases;
using Porter.Data.Extensions;
using Porter.Data.Models;

namespace Porter.App.Extensions
{
    public static class ModelExtensions
    {
        public static string? GetRankDisplay(this CaseBaseViewModel.Case casVm)
        {
            return new Porter.Data.Models.Case { FromRank = casVm.FromRank, ToRank = casVm.ToRank }.GetRankDisplay(true);
        }
    }
}
