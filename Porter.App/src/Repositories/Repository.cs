/*
 * Base repository over an IPorterDbContext that derived repositories build on: it saves changes,
 * cascades a letter's status onto its milestone, retention and search, recomputes how many
 * openings a search has left, works out which letter, offer and search statuses a user may pick
 * next, and loads lookup lists for dropdowns. LetterStatusChangeTrigger maps the letter status to
 * an offer or retention status and passes a new offer status to
 * TriggerSearchStatusChangeOnOfferStatusUpdate. It then reloads the search, runs
 * CalculateSearchOpenings and may set the search EndDate. The trigger methods only change loaded
 * entities, so the caller persists them with UpdateDbAsync, while the two delete methods save on
 * their own. The status-option methods run CalculateSearchOpenings first because their rules read
 * NumOpeningsRemain and NumOffersOut.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using NLog;
using Porter.App.Extensions;
using Porter.App.Models;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Admin;
using Porter.App.ViewModels.Home;
using Porter.App.ViewModels.Letters;
using Porter.App.ViewModels.Reports;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Porter.App.Repositories
{
    /// <summary>
    /// Holds only the database context; the members are mostly protected helpers used by derived
    /// repositories, with a few public queries and status-option builders.
    /// </summary>
    public class Repository
    {
        #region Protected Fields
        /// <summary>
        /// The single context every method reads and writes through; changes made to entities
        /// loaded from it are written only when SaveChangesAsync runs on it, through UpdateDbAsync
        /// or the delete methods.
        /// </summary>
        protected readonly IPorterDbContext _db;
        #endregion
        public Repository(IPorterDbContext db)
        {
            this._db = db;
        }
        #region Protected Methods
        /// <summary>
        /// Convenience overload that saves with a fresh, error-free result object.
        /// </summary>
        protected async Task<RepoResult> UpdateDbAsync()
        {
            return await this.UpdateDbAsync(new RepoResult());
        }
        /// <summary>
        /// Saves all pending changes on the context and never throws on a failed save: the
        /// exception becomes an error message on the returned result, so callers must inspect the
        /// result to learn whether the save worked. A null result argument is replaced by a new
        /// one.
        /// </summary>
        protected async Task<RepoResult> UpdateDbAsync(RepoResult result)
        {
            result ??= new RepoResult();

            try
            {
                await _db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // EF Core wraps database failures in an update exception whose inner exception
                // holds the provider's message, so the inner message is preferred when it exists;
                // otherwise the outer message is used. Both get the same "Database Error: "
                // prefix.
                if (ex.InnerException != null)
                {
                    result.AddError(@"Database Error: " + ex.InnerException.Message);
                }
                else
                {
                    result.AddError(@"Database Error: " + ex.Message);
                }
            }

            return result;
        }
        /// <summary>
        /// Cascades a letter's new status (taken from the form data, not from the Letter entity)
        /// onto related records and returns true when anything was modified. Nothing is saved here.
        /// The letter's Milestone must be loaded, and its Retention navigation must be loaded when
        /// RetentionId is set. A null letter or a letter without a milestone returns false with no
        /// changes.
        /// </summary>
        protected async Task<bool> LetterStatusChangeTrigger(Letter let, LetterData form, string modBy)
        {
            // One timestamp is shared by every ModifiedOn set in this call, so the retention,
            // milestone and search edits made together carry the same time.
            var modOn = DateTime.Now;
            var isChanged = false;

            if (let?.Milestone != null)
            {
                // A milestone tied to a retention follows retention statuses only; every other
                // milestone gets its OfferStatus changed, which can in turn change the search
                // status.
                if (let.Milestone.RetentionId != null)
                {
                    // IF there is a retentionId, set Retention fields based on Letter.Status
                    if (SetRetentionStatusFromLetterStatus(let.Milestone.Retention, form))
                    {
                        isChanged = true;
                        let.Milestone.Retention.ModifiedBy = modBy;
                        let.Milestone.Retention.ModifiedOn = modOn;
                    }
                }
                else
                {
                    // Otherwise, set Milestone fields based on Letter.Status
                    // AND trigger other related status updates to Milestone and Search
                    if (SetOfferStatusFromLetterStatus(let.Milestone, form))
                    {
                        isChanged = true;
                        // Called after OfferStatus has been set, so the search logic sees the new
                        // value; it also stamps the search's own ModifiedBy and ModifiedOn when it
                        // changes the search status.
                        await TriggerSearchStatusChangeOnOfferStatusUpdate(let.Milestone, let.Milestone.OfferStatus, modBy);
                        let.Milestone.ModifiedBy = modBy;
                        let.Milestone.ModifiedOn = modOn;
                    }
                }

                // Runs even when no status changed above. The search is reloaded with milestones
                // and their letters so that the opening counts and GetActiveLetter see every
                // letter, not just the one being edited. A milestone without a search matches no
                // row, so this block is skipped.
                var dbSearch = await _db.Searches.Include(x => x.Milestones).ThenInclude(x => x.Letters).FirstOrDefaultAsync(x => x.Id == let.Milestone.SearchId);
                if (dbSearch != null)
                {
                    // recalc NumOpeningsRemain
                    this.CalculateSearchOpenings(dbSearch);

                    // When the search has no openings left, its EndDate becomes the latest
                    // response date among the active letters of accepted milestones; for targeted
                    // appointments declined milestones count as well. For example, accepted offers
                    // answered on day 3 and day 10 give day 10. A null NumOpeningsRemain skips
                    // this.
                    if (dbSearch.NumOpeningsRemain != null && dbSearch.NumOpeningsRemain < 1)
                    {
                        var acceptedMils = dbSearch.Milestones.Where(x => x.OfferStatus == "Offer Accepted" || (dbSearch.IsTargetedAppt && x.OfferStatus == "Offer Declined")).ToList();
                        // Only letters with a response date are considered, sorted newest first;
                        // if none has one, endDt stays null and EndDate is left unchanged.
                        var endDt = acceptedMils.Select(x => x.GetActiveLetter()?.ResponseDate).Where(x => x.HasValue).OrderByDescending(x => x).FirstOrDefault();
                        if (endDt.HasValue)
                        {
                            dbSearch.EndDate = endDt.Value;
                            dbSearch.ModifiedBy = modBy;
                            dbSearch.ModifiedOn = modOn;
                            isChanged = true;
                        }
                    }
                }
            }

            return isChanged;
        }
        /// <summary>
        /// Maps a non-retention letter status onto the milestone's OfferStatus and returns true
        /// whenever it assigned a value, even if that value was already there. For example "Term
        /// Sheet Sent" gives "Drafting Offer" and "Informally Accepted" gives "Offer Accepted".
        /// Retention letters and unlisted statuses such as "Superseded" return false and leave the
        /// milestone untouched.
        /// </summary>
        protected bool SetOfferStatusFromLetterStatus(Milestone mil, LetterData let)
        {
            if (let.LetterType != "Retention")
            {
                if (let.Status == "Letter Sent")
                {
                    mil.OfferStatus = "Offer Out";
                    return true;
                }
                else if (new[] { "Draft Letter", "Term Sheet Sent" }.Contains(let.Status))
                {
                    mil.OfferStatus = "Drafting Offer";
                    return true;
                }
                else if (new[] { "Formally Accepted", "Informally Accepted" }.Contains(let.Status))
                {
                    mil.OfferStatus = "Offer Accepted";
                    return true;
                }
                else if (let.Status == "Declined")
                {
                    mil.OfferStatus = "Offer Declined";
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Maps a letter status onto the retention: draft and sent copy the status with the letter
        /// date, either acceptance becomes "Successful" and a decline "Unsuccessful", both dated by
        /// the response. LetterDate must have a value for draft or sent and ResponseDate for the
        /// accepted or declined cases, or reading .Value throws. Other statuses return false.
        /// </summary>
        protected bool SetRetentionStatusFromLetterStatus(Retention ret, LetterData let)
        {
            switch (let.Status)
            {
                case "Draft Letter":
                    ret.Status = "Draft Letter";
                    ret.StatusDate = let.LetterDate.Value;
                    return true;
                case "Letter Sent":
                    ret.Status = "Letter Sent";
                    ret.StatusDate = let.LetterDate.Value;
                    return true;
                case "Informally Accepted":
                case "Formally Accepted":
                    ret.Status = "Successful";
                    ret.StatusDate = let.ResponseDate.Value;
                    return true;
                case "Declined":
                    ret.Status = "Unsuccessful";
                    ret.StatusDate = let.ResponseDate.Value;
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Updates the search status after a milestone's offer status changes, without saving.
        /// mil.Search must be loaded; the search is also reloaded with its milestones to count the
        /// live offers. Conditions read the reloaded dbSearch, while the new status is written to
        /// mil.Search.
        /// </summary>
        protected async Task TriggerSearchStatusChangeOnOfferStatusUpdate(Milestone mil, string newOfferStatus, string modBy)
        {
            if (mil?.Search != null)
            {
                var dbSearch = await _db.Searches.Include(x => x.Milestones).FirstOrDefaultAsync(x => x.Id == mil.Search.Id);
                // This counts the milestones on the search that are not declined, plus one when the
                // milestone is new (Id 0) and not yet among them. For example, a search with one
                // saved, undeclined milestone and a new one gives 2, which leads to "Multiple
                // Offers".
                int nonDeclinedOffersCount = (dbSearch?.Milestones?.Count(x => x.OfferStatus != "Offer Declined") ?? 0) + (mil.Id == 0 && dbSearch?.Milestones?.Contains(mil) != true ? 1 : 0);
                // With exactly one live offer and a decision-stage status, the search mirrors that
                // status, e.g. one offer moving to "Offer Out" sets the search to "Offer Out".
                // With several live offers any status other than "Shortlisted" sets "Multiple
                // Offers". A count of one with an unlisted status changes nothing here.
                if (nonDeclinedOffersCount == 1 && new[] { "Case Under Review", "Pending FSQ", "Drafting Offer", "Offer Out", "Offer Accepted", "Offer Declined" }.Contains(newOfferStatus))
                {
                    mil.Search.Status = newOfferStatus; // if there are decision statuses in Milestone, Search.Status needs to equal Milestone.OfferStatus
                    mil.Search.ModifiedOn = DateTime.Now;
                    mil.Search.ModifiedBy = modBy;
                }
                else if (nonDeclinedOffersCount > 1 && newOfferStatus != "Shortlisted")
                {
                    mil.Search.Status = "Multiple Offers";
                    mil.Search.ModifiedOn = DateTime.Now;
                    mil.Search.ModifiedBy = modBy;
                }
                // These checks run after the block above and can overwrite it. On a targeted
                // appointment, a withdrawal makes the search "Offer Declined" and the
                // canceled-offer status makes it "Canceled". On a non-targeted search in an early
                // offer stage, either of those statuses sends the search back to "Interviewing
                // Shortlist".
                if (dbSearch.IsTargetedAppt && newOfferStatus == "Withdrew Before Formal Offer")
                {
                    mil.Search.Status = "Offer Declined";
                    mil.Search.ModifiedOn = DateTime.Now;
                    mil.Search.ModifiedBy = modBy;
                }
                else if (dbSearch.IsTargetedAppt && newOfferStatus == "Fensania Canceled Offer")
                {
                    mil.Search.Status = "Canceled";
                    mil.Search.ModifiedOn = DateTime.Now;
                    mil.Search.ModifiedBy = modBy;
                }
                else if (!dbSearch.IsTargetedAppt && new[] { "Case Under Review", "Pending FSQ", "Drafting Offer" }.Contains(dbSearch.Status) && new[] { "Withdrew Before Formal Offer", "Fensania Canceled Offer" }.Contains(newOfferStatus))
                {
                    mil.Search.Status = "Interviewing Shortlist";
                    mil.Search.ModifiedOn = DateTime.Now;
                    mil.Search.ModifiedBy = modBy;
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Loads just the person row, without any related collections; null when the id is unknown.
        /// </summary>
        public async Task<Person> GetSmallPersonAsync(int personId)
        {
            return await _db.Persons.FirstOrDefaultAsync(p => p.Id == personId);
        }
        /// <summary>
        /// Loads a person with applicants, appointments (with their academic unit) and milestones;
        /// null when the id is unknown.
        /// </summary>
        protected async Task<Person> GetPersonAsync(int personId)
        {
            IQueryable<Person> personsQuery = _db.Persons.Include(p => p.Applicants).Include(p => p.Appointments).ThenInclude(a => a.AcademicUnit).Include(p => p.Milestones);

            return await personsQuery.FirstOrDefaultAsync(p => p.Id == personId);
        }
        /// <summary>
        /// Builds an academic-year dropdown covering every year from the earliest role start to the
        /// latest role end, newest first, using GetFallOfYear on both bounds. For fall years 2021
        /// and 2023 it yields "2023-24", "2022-23" and "2021-22", each valued by its first year.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetAURolesAcademicYearsAsync()
        {
            var minStartDt = await _db.AcademicUnitRoles.MinAsync(c => c.StartDate);
            int? minFOY = minStartDt.GetFallOfYear();
            var maxEndDt = await _db.AcademicUnitRoles.MaxAsync(c => c.EndDate);
            int? maxFOY = maxEndDt.GetFallOfYear();

            var acYears = new List<SelectListItem>();

            // Counts down so the most recent year is first; both bounds are inclusive.
            for (int i = maxFOY.Value; i >= minFOY.Value; i--)
            {
                // Substring(2, 2) keeps the last two digits of the following four-digit year, so
                // 2023 is labeled "2023-24".
                acYears.Add(new SelectListItem(i.ToString() + "-" + (i + 1).ToString().Substring(2, 2), i.ToString()));
            }

            return acYears;
        }
        /// <summary>
        /// Fills each row's sort order from the lookup table and returns a new list sorted by it;
        /// OrderBy is stable, so rows with the same order keep their incoming order.
        /// </summary>
        public async Task<List<AcademicUnitRolesViewModel.AcademicUnitRoleRow>> OrderByLookupOrder(List<AcademicUnitRolesViewModel.AcademicUnitRoleRow> auRoles)
        {
            await this.PopulateAURoleSortOrder(auRoles);

            return auRoles.OrderBy(x => x.RoleSortOrder).ToList();
        }
        /// <summary>
        /// Loads every AcademicUnitRole lookup once and matches rows to it in memory by role name,
        /// taking the first match. A role with no lookup gets 99, which places it after roles whose
        /// lookup order is lower.
        /// </summary>
        protected async Task PopulateAURoleSortOrder(List<AcademicUnitRolesViewModel.AcademicUnitRoleRow> auRoles)
        {
            var auRoleLookups = await _db.LookupValues.Where(x => x.Type == LookupType.AcademicUnitRole.ToString()).ToListAsync();
            auRoles.ForEach(x => x.RoleSortOrder = auRoleLookups.FirstOrDefault(y => y.Name == x.Role)?.SortOrder ?? 99);
        }
        /// <summary>
        /// Same matching as the overload above, applied to the lookup view model's role type.
        /// </summary>
        protected async Task PopulateAURoleSortOrder(List<AcademicUnitRoleLookupViewModel.AURole> auRoles)
        {
            var auRoleLookups = await _db.LookupValues.Where(x => x.Type == LookupType.AcademicUnitRole.ToString()).ToListAsync();
            auRoles.ForEach(x => x.RoleSortOrder = auRoleLookups.FirstOrDefault(y => y.Name == x.Role)?.SortOrder ?? 99);
        }
        /// <summary>
        /// Builds a relative URL with query parameters, returning null for an empty root. A
        /// non-empty message adds messageType (Warning when none is given) and message. For example
        /// ("/Home", null, "Saved ok") gives "/Home?messageType=Warning&amp;message=Saved+ok".
        /// Values are URL-encoded; keys are used as given.
        /// </summary>
        protected string GetRedirectUrl(string rootUrl, MessageType? messageType = null, string message = null, Dictionary<string, string> additionalParams = null)
        {
            if (string.IsNullOrEmpty(rootUrl))
            {
                return null;
            }

            var returnStr = rootUrl;

            if (!string.IsNullOrEmpty(message))
            {
                // A passed-in dictionary is modified in place, and it must not already hold
                // "messageType" or "message", because Dictionary.Add throws on a duplicate key.
                if (additionalParams == null)
                {
                    additionalParams = new Dictionary<string, string>();
                }

                if (messageType == null)
                {
                    messageType = MessageType.Warning;
                }

                additionalParams.Add("messageType", messageType.ToString());
                additionalParams.Add("message", message);
            }


            if (additionalParams != null && additionalParams.Any())
            {
                returnStr += "?";
                // Parameters appear in the dictionary's enumeration order, with "&" only between
                // them.
                for (var i = 0; i < additionalParams.Count(); i++)
                {
                    returnStr += ((i > 0 ? "&" : "") + additionalParams.ElementAt(i).Key + "=" + HttpUtility.UrlEncode(additionalParams.ElementAt(i).Value));
                }
            }

            return returnStr;
        }
        /// <summary>
        /// Stamps a report view model with the current time, the stopwatch's elapsed time as
        /// formatted by GetSecondsDisplay, and the row count; the caller decides whether the
        /// stopwatch has been stopped.
        /// </summary>
        protected void FillReportData(ReportViewModel vm, Stopwatch watch, int rowCount)
        {
            vm.ReportRunAt = DateTime.Now;
            vm.ReportRunTime = watch.GetSecondsDisplay();
            vm.ReportRowCount = rowCount;
        }
        /// <summary>
        /// Loads a case with everything the case screens and redirect rules read: milestone, search
        /// with academic units, the person's degrees, applicants and appointments, and votes with
        /// participants and unit. Null when the id is unknown.
        /// </summary>
        protected async Task<Case> GetCase(int id)
        {
            return await _db.Cases.Include(c => c.Milestone).ThenInclude(m => m.Search).ThenInclude(s => s.SearchesAcademicUnits).ThenInclude(sa => sa.AcademicUnit)
                                        .Include(c => c.Milestone).ThenInclude(m => m.Person.Degrees)
                                        .Include(c => c.Milestone).ThenInclude(m => m.Person.Applicants)
                                        .Include(c => c.Milestone).ThenInclude(m => m.Person.Appointments).ThenInclude(p => p.AcademicUnit)
                                        .Include(c => c.Votes).ThenInclude(v => v.VoteParticipants).ThenInclude(vp => vp.Person)
                                        .Include(c => c.Votes).ThenInclude(v => v.AcademicUnit)
                                        .FirstOrDefaultAsync(c => c.Id == id);
        }
        /// <summary>
        /// Returns a redirect to a new Departure form for an internal promotion or reappointment
        /// whose milestone has no linked departure, or null otherwise. A cancellation reason takes
        /// priority over votes. A "No" verdict redirects only for reappointments or promotions from
        /// "AP" or "AOPN"; for example a promotion from "AOPT" with a No vote returns null.
        /// Milestone and Votes must be loaded.
        /// </summary>
        public string ProcessCaseRedirectConditions(Case cas)
        {
            if (new[] { "Internal Promotion", "Internal Reappointment" }.Contains(cas.CaseType))
            {
                if (cas.Milestone.DepartureId == null) // if Case of appropriate CaseType is LINKED, do not trigger Departure form
                {
                    if (!string.IsNullOrEmpty(cas.CancellationReason) && cas.CaseType != "External Appointment")
                    {
                        return GetRedirectUrl("/Departures/Edit/0", null, "Due to the cancelation of the Case, please enter a Departure.", new Dictionary<string, string>() { { "milestoneId", cas.Milestone?.Id.ToString() }, { "redirectReason", "CancelledCase" } });
                    }
                    else if (cas.Votes.Any(vot => vot.Verdict == false))
                    {
                        if (cas.CaseType == "Internal Reappointment" || (cas.CaseType == "Internal Promotion" && new[] { "AP", "AOPN" }.Contains(cas.FromRank)))
                        {
                            return GetRedirectUrl("/Departures/Edit/0", null, "Due to a verdict of 'No' being entered for the Case, please enter a Departure.", new Dictionary<string, string>() { { "milestoneId", cas.Milestone?.Id.ToString() }, { "redirectReason", "DownVote" } });
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Recalculates the future appointment start and end dates of an internal case, leaving
        /// each date alone when its lock flag is set. External appointments and a null case are
        /// left untouched. The milestone's person must be loaded for the date rules below.
        /// </summary>
        protected void UpdateFutureApptDatesForInternalCases(Case cas)
        {
            if (cas != null && cas.CaseType != "External Appointment")
            {
                if (!cas.IsFutureApptStartDateLocked)
                {
                    if (cas.CaseType == "Internal Reappointment" && !new[] { "AP", "AOPN" }.Contains(cas.FromRank))
                    {
                        // internal reappt non-AP: FutureApptStartDate(readonly) = HighestEndDt from Temp Appts + 1 (0+ days)
                        cas.FutureApptStartDate = cas.Milestone.Person.HighestTermEndDate == null ? cas.FutureApptStartDate : cas.Milestone.Person.HighestTermEndDate.Value.AddDays(1);
                    }
                    else
                    {
                        // extra day logic for j&b po since v-vote is after effective dt
                        if (cas.DueDate.HasValue)
                        {
                            // startMonth is the month argument of the DateTime below. By
                            // default the start is therefore July 1.
                            int startMonth = 7;
                            // The start is the July 1 after the reference date: month 3 of year Y
                            // gives July 1 of Y, month 9 gives July 1 of Y+1. For a track starting
                            // January 1 (ranks other than "AOPT"), the reference moves to a later
                            // JBPO vote date, and a reference from July onward gives January 1 of
                            // the next year. For example, a month 5 due date with a month 8 vote
                            // gives January 1 of Y+1.
                            var referenceDate = cas.DueDate.Value;
                            // Earliest track start among the person's active primary appointments;
                            // null when the person or appointments are not loaded.
                            var trackStartDt = cas.Milestone.Person?.Appointments?.Where(x => x.IsActivePrimaryAppointment()).Min(x => x.TrackStartDate);
                            // Comparing the "MM/dd" text tests only the month and day, so any
                            // year's January 1 matches.
                            if (cas.FromRank != "AOPT" && trackStartDt != null && trackStartDt.Value.ToString("MM/dd") == "01/01")
                            {
                                // Latest dated JBPO vote on the case, if any; it replaces the due
                                // date only when it is later.
                                var jbpo = cas.Votes?.Where(x => x.VotingBodyType == "JBPO" && x.VoteDate != null).Max(x => x.VoteDate);
                                if (jbpo != null && jbpo > referenceDate)
                                    referenceDate = jbpo.Value;
                                if (referenceDate.Month >= 7)
                                    startMonth = 1;
                            }
                            // A reference in July through December rolls the start into the next
                            // calendar year, whichever startMonth was chosen.
                            cas.FutureApptStartDate = new DateTime(referenceDate.Month < 7 ? referenceDate.Year : referenceDate.Year + 1, startMonth, 1);
                        }
                    }
                }

                // The end date is derived only from a known start date. For example, a start of
                // July 1 of year Y gives June 30 of Y+3 for a three-year rank and June 30 of Y+5
                // for a five-year rank.
                if (!cas.IsFutureApptEndDateLocked)
                {
                    if (cas.FutureApptStartDate != null)
                    {
                        if (new[] { "Lector", "Senior Lector I", "Lecturer" }.Contains(cas.ToRank))
                        {
                            // IF (toRank IN [Lector, SLI, Lecturer]): FutureApptEndDate = FutureApptStartDate + 3 YEARS - 1 DAY 
                            cas.FutureApptEndDate = cas.FutureApptStartDate.Value.AddYears(3).AddDays(-1);
                        }
                        else if (new[] { "Senior Lecturer", "Senior Lecturer II", "Senior Lector II", "Associate Professor Adjunct", "Professor Adjunct", "Professor in the Practice" }.Contains(cas.ToRank))
                        {
                            // ELSE IF (toRank IN [SLII, Senior Lector II, APA, PA, PiP]): FutureApptEndDate = FutureApptStartDate + 5 YEARS - 1 DAY 
                            cas.FutureApptEndDate = cas.FutureApptStartDate.Value.AddYears(5).AddDays(-1);
                        }
                        else if (!new[] { "AOPT", "PROF" }.Contains(cas.ToRank))
                        {
                            // Once the start date has passed, the end date is left as it is for
                            // these ranks.
                            if (DateTime.Now < cas.FutureApptStartDate)
                            {
                                cas.FutureApptEndDate = cas.Milestone.Person?.Appointments?.Where(x => x.IsActivePrimaryAppointment()).Max(x => x.ProbationaryEndDate);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes a milestone only when it is unused: no search, retention, departure, leave or
        /// case link, no offer status and no letters. Returns false when it is missing or still in
        /// use and true after deleting. The save also writes any other pending changes on the
        /// shared context.
        /// </summary>
        public async Task<bool> DeleteMilestoneIfEmptyAsync(int id)
        {
            var mil = await this._db.Milestones.Include(m => m.Letters).FirstOrDefaultAsync(x => x.Id == id);

            if (mil == null)
            {
                return false;
            }

            if (mil.SearchId != null || mil.RetentionId != null || mil.DepartureId != null || mil.LeaveId != null || mil.CaseId != null || !string.IsNullOrEmpty(mil.OfferStatus) || mil.Letters.Any())
            {
                return false;
            }

            // Marking the entry Deleted removes the row on the following save.
            this._db.Entry(mil).State = EntityState.Deleted;
            await this._db.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Deletes a letter together with its funding, appointment and stakeholder rows in one
        /// save, and returns false when the id is unknown. It does not run
        /// LetterStatusChangeTrigger, so the milestone and search statuses are not recalculated.
        /// </summary>
        public async Task<bool> DeleteLetterAsync(int id)
        {
            var let = await this._db.Letters.Include(x => x.LetterFunding).Include(x => x.LetterAppointments).Include(x => x.LetterStakeholders).FirstOrDefaultAsync(m => m.Id == id);

            if (let == null)
            {
                return false;
            }

            // The child rows are removed explicitly because they were loaded with the letter
            // above.
            this._db.LetterFunding.RemoveRange(let.LetterFunding);
            this._db.LetterAppointments.RemoveRange(let.LetterAppointments);
            this._db.LetterStakeholders.RemoveRange(let.LetterStakeholders);
            this._db.Letters.Remove(let);

            await this._db.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Deferred query for letters awaiting a response past their deadline: not superseded, a
        /// deadline at or before the current time, and no response date. Includes letter
        /// appointment units and the milestone person's appointments for display; the caller adds
        /// filters and runs it.
        /// </summary>
        public IQueryable<Letter> GetOverdueLettersQuery()
        {
            return this._db.Letters
                                .Include(l => l.LetterAppointments).ThenInclude(la => la.AcademicUnit)
                                .Include(l => l.Milestone).ThenInclude(m => m.Person).ThenInclude(p => p.Appointments).ThenInclude(app => app.AcademicUnit)
                                .Where(l => l.Status != "Superseded" && l.ResponseDeadline != null && l.ResponseDate == null && l.ResponseDeadline <= DateTime.Now);
        }
        /// <summary>
        /// Unfiltered deferred query over all milestones with letters, search units, person
        /// appointments and case votes loaded, as the base for offer listings.
        /// </summary>
        public IQueryable<Milestone> GetOffersQuery()
        {
            return _db
                                .Milestones.Include(m => m.Letters).ThenInclude(l => l.LetterAppointments).ThenInclude(la => la.AcademicUnit)
                                .Include(m => m.Search.SearchesAcademicUnits).ThenInclude(x => x.AcademicUnit)
                                .Include(m => m.Person.Appointments).ThenInclude(a => a.AcademicUnit)
                                .Include(m => m.Case.Votes).ThenInclude(v => v.AcademicUnit);
        }
        /// <summary>
        /// Loads just the search row, without milestones or approvals; null when the id is unknown.
        /// </summary>
        public async Task<Search> GetSearchLite(int searchId)
        {
            return await _db.Searches.FirstOrDefaultAsync(x => x.Id == searchId);
        }
        /// <summary>
        /// Recomputes the offer counters and openings left from the search's Milestones in memory,
        /// without saving. Milestones must be loaded, or every count comes out 0. A null search is
        /// ignored.
        /// </summary>
        public void CalculateSearchOpenings(Search dbSearch)
        {
            if (dbSearch == null)
            {
                return;
            }

            // Each counter is a plain count of milestones in that offer status; a null Milestones
            // collection counts as 0.
            dbSearch.NumOffersAccepted = dbSearch?.Milestones?.Count(x => x.OfferStatus == "Offer Accepted") ?? 0;
            dbSearch.NumOffersDeclined = dbSearch?.Milestones?.Count(x => x.OfferStatus == "Offer Declined") ?? 0;
            dbSearch.NumOffersOut = dbSearch?.Milestones?.Count(x => x.OfferStatus == "Offer Out") ?? 0;

            // A rejected, canceled or superseded search has no openings left, whatever its offers.
            if (new[] { "Rejected", "Canceled", "Superseded" }.Contains(dbSearch.Status))
            {
                dbSearch.NumOpeningsRemain = 0;
            }
            else if (dbSearch.IsTargetedAppt)
            {
                // A targeted search uses up an opening with any final outcome: accepted, withdrawn
                // or cancelled here, and declined below. The result is floored at zero.
                dbSearch.NumOpeningsRemain = Math.Max((dbSearch?.NumOpenings ?? 0) - (dbSearch?.Milestones?.Count(x => new[] { "Offer Accepted", "Withdrew Before Formal Offer", "Fensania Canceled Offer" }.Contains(x.OfferStatus)) ?? 0), 0);
            }
            else
            {
                // Only accepted offers use up openings here, floored at zero: 3 openings with 1
                // accepted gives 2, and 1 opening with 2 accepted gives 0. Offers out or declined
                // do not reduce it.
                dbSearch.NumOpeningsRemain = Math.Max((dbSearch?.NumOpenings ?? 0) - (dbSearch?.NumOffersAccepted ?? 0), 0);
            }

            if (dbSearch.IsTargetedAppt) // for Approved, NumOpeningsRemain should equal NumOpenings(which should be 1 for Targeted) minus any Declined Offers
            {
                // Declined offers are taken off only here, floored at zero, so a closed search
                // stays at 0. For example, a targeted search with 1 opening and 1 declined offer
                // gives 1 above, then 0 here.
                dbSearch.NumOpeningsRemain = Math.Max((dbSearch.NumOpeningsRemain ?? 0) - (dbSearch.NumOffersDeclined ?? 0), 0);
            }
        }
        /// <summary>
        /// Committee dropdown with the name as text and the id as value, in database order.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetCommitteesAsync()
        {
            return await _db.Committees.Select(c => new SelectListItem(c.Name, c.Id.ToString())).ToListAsync();
        }
        /// <summary>
        /// Offer-status lookups; with editableOnly only entries whose BitFlag is true are returned.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetOfferStatusesAsync(bool editableOnly = false)
        {
            return await this.GetEditableLookupValuesAsync<LookupValue>(LookupType.OfferStatus, editableOnly);
        }
        /// <summary>
        /// Reads lookup names of one type from the set for T, optionally only those with BitFlag
        /// true, ordered by SortOrder and then Name, and converts them with ToSelectListItems.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetEditableLookupValuesAsync<T>(LookupType lookupType, bool editableOnly = false) where T : LookupValue
        {
            var returnVals = await this._db.Set<T>().Where(l => l.Type == lookupType.ToString() && (!editableOnly || l.BitFlag == true)).OrderBy(l => l.SortOrder).ThenBy(l => l.Name).Select(l => l.Name).ToListAsync();

            return returnVals.ToSelectListItems();
        }
        /// <summary>
        /// Full lookup rows of one type, ordered by SortOrder and then Name.
        /// </summary>
        protected async Task<IEnumerable<LookupValue>> GetLookupValuesAsync(LookupType lookupType)
        {
            return await this._db.LookupValues.Where(l => l.Type == lookupType.ToString()).OrderBy(l => l.SortOrder).ThenBy(l => l.Name).ToListAsync();
        }
        /// <summary>
        /// Lookup names of one type in SortOrder then Name order, converted with ToSelectListItems.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetLookupSelectListItemsAsync(LookupType lookupType)
        {
            var returnVals = await this._db.LookupValues.Where(l => l.Type == lookupType.ToString()).OrderBy(l => l.SortOrder).ThenBy(l => l.Name).Select(l => l.Name).ToListAsync();

            return returnVals.ToSelectListItems();
        }
        /// <summary>
        /// Available Letter.Status options when editing a letter; if an admin is editing a letter, go ahead and give them options for every status.
        /// </summary>
        public async Task<IEnumerable<SelectListItem>> GetAvailableLetterStatuses(Letter let, Milestone mil, bool isAdmin)
        {
            // Checks run in order: an admin gets every lookup status, a null milestone gets none,
            // and a milestone without a search gets every lookup status. Otherwise the list holds
            // the letter's own current status, where listed, plus the statuses it may move to,
            // judged from the search and the milestone's letters.
            List<Letter> otherLetters;

            // If an admin is editing a letter, go ahead and give them options for every status
            if (isAdmin)
            {
                return await this.GetLookupSelectListItemsAsync(LookupType.LetterStatus);
            }

            if (mil == null)
            {
                return new List<SelectListItem>();
            }

            if (!mil.SearchId.HasValue)
            {
                return await this.GetLookupSelectListItemsAsync(LookupType.LetterStatus);
            }

            var letterStatuses = new List<string>();

            // Get relevant data for status option exclusion
            var sea = await this._db.Searches.Include(x => x.Milestones).Include(x => x.SearchApprovals).FirstOrDefaultAsync(x => x.Id == mil.SearchId);
            if (sea == null)
            {
                return new List<SelectListItem>();
            }

            // Openings are recalculated in memory first because the Letter Sent rule reads
            // NumOpeningsRemain and NumOffersOut, which this call always sets to values, so
            // reading .Value on them afterwards does not fail.
            this.CalculateSearchOpenings(sea);
            // Includes the letter being edited once it is saved, which is why later counts expect
            // 1 other letter for an existing letter and 0 for a new one.
            otherLetters = await this._db.Letters.Where(x => x.MilestoneId == mil.Id).ToListAsync();

            // # Letters on Milestone? = (new or Status == null & otherLetters.Status not in [TermSheet, LetterSent, Superseded] is 0) | otherLetters.Status not in [DraftLetter, TermSheet, LetterSent, Superseded] is 1
            if ((let?.Status == "Draft Letter")
                    || (let?.Status == null && otherLetters.Count(x => !new[] { "Term Sheet Sent", "Letter Sent", "Superseded" }.Contains(x.Status)) == 0))
            {
                // For example, a new letter on a milestone whose only letter is "Superseded" gets
                // "Draft Letter"; if that other letter were "Declined" it would not.
                letterStatuses.Add("Draft Letter");
            }

            if ((let?.Status == "Term Sheet Sent")
                    || ((let?.Status == null || let?.Status == "Draft Letter") && otherLetters.Count(x => !new[] { "Draft Letter", "Term Sheet Sent", "Letter Sent", "Superseded" }.Contains(x.Status)) == 0))
            {
                // A blank or draft letter may move to "Term Sheet Sent" only when every letter on
                // the milestone is still in draft, term sheet, sent or superseded state.
                letterStatuses.Add("Term Sheet Sent");
            }

            // "Letter Sent" is kept once sent; otherwise it is offered unless it is the
            // milestone's only letter and the search, with no overoffering, has openings left
            // minus offers out of 0 or less, or another letter has a status beyond those early
            // ones, or the search is not in an interviewing or offer stage. For example, 1 opening
            // and 1 offer out blocks a first letter.
            if (let?.Status == "Letter Sent")
            {
                letterStatuses.Add("Letter Sent");
            }
            else if (!((otherLetters.Count() <= ((let?.Id ?? 0) != 0 ? 1 : 0) && !(sea.IsOverofferingAllowed ?? false) && sea.NumOpeningsRemain.Value - sea.NumOffersOut.Value <= 0)
                    || (otherLetters.Count() != ((let?.Id ?? 0) != 0 ? 1 : 0) && otherLetters.Count(x => !new[] { "Draft Letter", "Term Sheet Sent", "Letter Sent", "Superseded" }.Contains(x.Status)) != 0)
                    || !new[] { "Interviewing", "Interviewing Shortlist", "Final Candidate(s) Selected", "Case Under Review", "Pending FSQ", "Drafting Offer", "Offer Out", "Offer Accepted", "Offer Declined", "Multiple Offers" }.Contains(sea.Status)))
            {
                // Even then, "Letter Sent" is withheld while a "Faculty Search Questionnaire - DO"
                // approval has no response, or while a linked case has not reached JBPO Vote,
                // Corporation Vote or Finished for the listed search levels and ranks. mil.Case
                // must be loaded when CaseId is set.
                if (!(sea?.SearchApprovals?.Any(x => x.SubmissionType == "Faculty Search Questionnaire - DO" && !x.ResponseDate.HasValue) == true
                    || (!new[] { "Non-Tenured (Ladder)", "Open (Ladder)", "Assistant/Associate" }.Contains(sea.Level) && (mil.CaseId.HasValue && !new[] { "JBPO Vote", "Corporation Vote", "Finished" }.Contains(mil.Case.NextStep)))
                    || (sea.Level != "Tenured" && (mil.CaseId.HasValue && new[] { "AOPT", "PROF" }.Contains(mil.Case.ToRank) && !new[] { "JBPO Vote", "Corporation Vote", "Finished" }.Contains(mil.Case.NextStep)))))
                {
                    letterStatuses.Add("Letter Sent");
                }
            }

            // Response statuses are offered only from "Letter Sent" or the same status; "Formally
            // Accepted" can also follow "Informally Accepted".
            if (let?.Status == "Informally Accepted" || let?.Status == "Letter Sent")
            {
                letterStatuses.Add("Informally Accepted");
            }

            if (new[] { "Formally Accepted", "Letter Sent", "Informally Accepted" }.Contains(let?.Status))
            {
                letterStatuses.Add("Formally Accepted");
            }

            if (let?.Status == "Declined" || let?.Status == "Letter Sent")
            {
                letterStatuses.Add("Declined");
            }

            // "Superseded" is offered only to a letter that already has it, so it is never chosen
            // here as a new status.
            if (let?.Status == "Superseded")
            {
                letterStatuses.Add("Superseded");
            }

            // Text and value are the same status string.
            return letterStatuses.Select(x => new SelectListItem(x.ToString(), x.ToString()));
        }
        /// <summary>
        /// Uses the milestone's Search navigation, which must be loaded; a null Search yields an
        /// empty list.
        /// </summary>
        public async Task<IEnumerable<SelectListItem>> GetAvailableOfferStatuses(Milestone mil)
        {
            return await GetAvailableOfferStatuses(mil.Search, mil, mil.PersonId);
        }
        /// <summary>
        /// Loads the search and, when an id is given, the milestone with its case, applicants,
        /// letters and search approvals, then applies the shared rules. An unknown search id gives
        /// an empty list.
        /// </summary>
        public async Task<IEnumerable<SelectListItem>> GetAvailableOfferStatuses(int searchId, int? personId, int? milestoneId = null)
        {
            var search = await this._db.Searches.Include(s => s.Milestones).Include(s => s.SearchApprovals).FirstOrDefaultAsync(s => s.Id == searchId);

            Milestone mil = null;
            if (milestoneId.HasValue)
            {
                // The milestone is loaded only when it has no SearchId or belongs to this search.
                // A milestone attached to another search comes back null here, so the checks below
                // treat it as absent.
                mil = await this._db.Milestones.Include(m => m.Case).Include(m => m.Person.Applicants).Include(m => m.Letters).Include(m => m.Search.SearchApprovals).FirstOrDefaultAsync(x => x.Id == milestoneId && (x.SearchId == null || x.SearchId == searchId));
            }

            // The overload below reloads the search by id, so the copy loaded here only supplies
            // that id and the null check.
            return await this.GetAvailableOfferStatuses(search, mil, personId);
        }
        /// <summary>
        /// Reloads the search with milestones and approvals regardless of the instance passed,
        /// recalculates its openings, and returns "Shortlisted" when allowed followed by each
        /// status accepted by CheckAvailableOfferStatus. The milestone may be null, meaning a
        /// person not yet on the search.
        /// </summary>
        public async Task<IEnumerable<SelectListItem>> GetAvailableOfferStatuses(Search search, Milestone mil, int? personId)
        {
            var availableStatuses = new List<string>();

            if (search == null)
            {
                return availableStatuses.Select(x => new SelectListItem(x.ToString(), x.ToString()));
            }

            var searchId = search.Id;
            search = await this._db.Searches.Include(s => s.Milestones).Include(s => s.SearchApprovals).FirstOrDefaultAsync(s => s.Id == searchId);
            if (search == null)
            {
                return new List<SelectListItem>();
            }

            this.CalculateSearchOpenings(search);

            // Searches whose FASSearchId is one of the three listed values always allow
            // "Shortlisted". Others need an interviewing or offer-stage status, a questionnaire or
            // search report approval that was submitted or answered, and a person not already
            // holding a milestone on the search. For example, a person who already has a milestone
            // gets no "Shortlisted".
            if (!new List<int?> { 9999, 8888, 7777 }.Contains(search.FASSearchId))
            {
                // Regular Search Logic (not hard-coded)
                if (new[] { "Interviewing", "Interviewing Shortlist", "Interviewing Longlist", "Final Candidate(s) Selected", "Case Under Review", "Pending FSQ", "Drafting Offer", "Offer Out", "Offer Accepted", "Offer Declined", "Multiple Offers" }.Contains(search.Status)
                    && search.SearchApprovals?.Count(x => new[] { "Faculty Search Questionnaire - DO", "Faculty Search Report" }.Contains(x.SubmissionType) && (x.SubmissionDate.HasValue || x.ResponseDate.HasValue)) > 0
                    && (!personId.HasValue || search?.Milestones?.Any(x => x.PersonId == personId) != true))
                {
                    availableStatuses.Add("Shortlisted");
                }
            }
            else
            {
                availableStatuses.Add("Shortlisted");
            }

            // The order of these checks fixes the order of the dropdown items.
            if (CheckAvailableOfferStatus("Withdrew Before Formal Offer", search, mil))
            {
                availableStatuses.Add("Withdrew Before Formal Offer");
            }
            if (CheckAvailableOfferStatus("Fensania Canceled Offer", search, mil))
            {
                availableStatuses.Add("Fensania Canceled Offer");
            }
            if (CheckAvailableOfferStatus("Case Under Review", search, mil))
            {
                availableStatuses.Add("Case Under Review");
            }
            if (CheckAvailableOfferStatus("Pending FSQ", search, mil))
            {
                availableStatuses.Add("Pending FSQ");
            }
            if (CheckAvailableOfferStatus("Drafting Offer", search, mil))
            {
                availableStatuses.Add("Drafting Offer");
            }

            return availableStatuses.Select(x => new SelectListItem(x.ToString(), x.ToString()));
        }
        /// <summary>
        /// Decides whether one offer status may be chosen for a milestone on a search. A blank
        /// status returns false; statuses not handled below, such as "Offer Out", return true. The
        /// milestone's Letters must be loaded when the milestone is not null.
        /// </summary>
        public bool CheckAvailableOfferStatus(string desiredOfferStatus, Search search, Milestone mil)
        {
            if (string.IsNullOrWhiteSpace(desiredOfferStatus))
            {
                return false;
            }

            bool can = true;
            if (desiredOfferStatus == "Withdrew Before Formal Offer")
            {
                can = false;
                // A withdrawal is allowed only from a pre-letter offer status (or when already
                // withdrawn) and while no letter on the milestone has been sent, answered or
                // superseded.
                if (mil != null
                    && new[] { "Case Under Review", "Pending FSQ", "Drafting Offer", "Withdrew Before Formal Offer" }.Contains(mil.OfferStatus)
                    && !mil.Letters.Any(x => new[] { "Letter Sent", "Formally Accepted", "Informally Accepted", "Declined", "Superseded" }.Contains(x.Status)))
                {
                    return true;
                }
            }
            else if (desiredOfferStatus == "Fensania Canceled Offer")
            {
                // Allowed while the milestone is at "Offer Out" or an earlier offer stage, or when
                // the search is canceled; search must not be null when the milestone test fails,
                // because search.Status is then read.
                can = (mil != null && new[] { "Case Under Review", "Pending FSQ", "Drafting Offer", "Offer Out", "Fensania Canceled Offer" }.Contains(mil.OfferStatus))
                                || (search.Status == "Canceled");
            }
            else if (desiredOfferStatus == "Case Under Review")
            {
                can = false;
                if (search != null)
                {
                    // FASSearchId 7777 skips the opening, level and status test. Otherwise an
                    // opening must be free (or overoffering allowed), the level must be one of the
                    // four listed, and the search must be in an interviewing or offer stage, or be
                    // an approved targeted search. For example, 2 openings, 1 offer out, level
                    // "Tenured" and status "Interviewing" pass.
                    if ((search.FASSearchId == 7777)
                        || ((search.IsOverofferingAllowed == true || ((search.NumOpeningsRemain ?? 0) - (search.NumOffersOut ?? 0) > 0))
                            && new[] { "Tenured", "Open (Ladder)", "Assistant/Associate", "Instructional" }.Contains(search.Level)
                            && (new[] { "Interviewing", "Interviewing Shortlist", "Final Candidate(s) Selected", "Case Under Review", "Pending FSQ", "Drafting Offer", "Offer Out", "Offer Accepted", "Offer Declined", "Multiple Offers" }.Contains(search.Status) || (search.IsTargetedAppt == true && search.Status == "Approved"))))
                    {
                        // A milestone without a case passes; one with a case needs a rank other
                        // than "AP" or "AOPN" and a case still at department or committee vote.
                        // Then no letter may be sent, answered or superseded, and a null milestone
                        // counts as having no letters.
                        if (mil?.Case == null
                            || (!new[] { "AP", "AOPN" }.Contains(mil.Case.ToRank)
                                && new[] { "Department Vote", "Committee Vote" }.Contains(mil.Case.NextStep)))
                        {
                            return mil?.Letters?.Any(x => new[] { "Letter Sent", "Informally Accepted", "Formally Accepted", "Declined", "Superseded" }.Contains(x.Status)) != true;
                        }
                    }
                }
            }
            else if (new[] { "Pending FSQ", "Drafting Offer" }.Contains(desiredOfferStatus))
            {
                can = false;
                if (search != null)
                {
                    // Both statuses share one gate: an opening or overoffering, an interviewing or
                    // offer stage, no sent or answered letters, and case progress. A tenured
                    // search needs a case at JBPO Vote, Corporation Vote or Finished; other levels
                    // also accept no case or an "AOPT" or "PROF" target. FASSearchId 7777 bypasses
                    // the gate for "Drafting Offer" only.
                    if (((search.FASSearchId == 7777) && (desiredOfferStatus == "Drafting Offer"))
                        || (((search.IsOverofferingAllowed == true) || ((search.NumOpeningsRemain ?? 0) - (search.NumOffersOut ?? 0) > 0))
                            && ((new[] { "Interviewing", "Interviewing Shortlist", "Final Candidate(s) Selected", "Case Under Review", "Pending FSQ", "Drafting Offer", "Offer Out", "Offer Accepted", "Offer Declined", "Multiple Offers" }.Contains(search.Status)) || (search.IsTargetedAppt == true && search.Status == "Approved"))
                            && (mil?.Letters?.Any(x => new[] { "Letter Sent", "Informally Accepted", "Formally Accepted", "Declined", "Superseded" }.Contains(x.Status)) != true)
                            && ((search.Level == "Tenured" && (mil?.Case != null && new[] { "JBPO Vote", "Corporation Vote", "Finished" }.Contains(mil.Case.NextStep)))
                                || (search.Level != "Tenured" && (mil?.Case == null || new[] { "AOPT", "PROF" }.Contains(mil.Case.ToRank) || new[] { "JBPO Vote", "Corporation Vote", "Finished" }.Contains(mil.Case.NextStep))))))
                    {
                        // Past the gate, an unanswered "Faculty Search Questionnaire - DO"
                        // approval means "Pending FSQ" and its absence means "Drafting Offer", so
                        // the two are never both true. SearchApprovals must be loaded here.
                        if ((desiredOfferStatus == "Pending FSQ") && search.SearchApprovals.Any(x => x.SubmissionType == "Faculty Search Questionnaire - DO" && !x.ResponseDate.HasValue))
                            return true;
                        if ((desiredOfferStatus == "Drafting Offer") && search.SearchApprovals.Any(x => x.SubmissionType == "Faculty Search Questionnaire - DO" && !x.ResponseDate.HasValue) != true)
                            return true;
                    }
                }
            }

            return can;
        }
        /// <summary>
        /// Lists the statuses a search may be set to, usually including its current one so it stays
        /// selectable. A null or unsaved search can only be "Pending Approval". The rules are
        /// checked in the order below and each passing rule appends its statuses.
        /// </summary>
        public IEnumerable<SelectListItem> GetAvailableSearchStatuses(Search search)
        {
            var availableStatuses = new List<string>();
            if (search == null || search.Id == 0)
            {
                return new List<SelectListItem>() { new SelectListItem("Pending Approval", "Pending Approval") };
            }

            var approvalsCount = search.SearchApprovals?.Count() ?? 0;
            var requestsResponded = search.SearchApprovals?.Count(sa => sa.SubmissionType == "Search Request" && sa.ResponseDate != null) ?? 0;
            var requestsPending = search.SearchApprovals?.Count(sa => sa.SubmissionType == "Search Request" && sa.ResponseDate == null) ?? 0;
            // Requests count as approved only when at least one "Search Request" was answered and
            // none is pending. For example, one answered and one pending request gives false,
            // which also keeps "Pending Approval" on the list.
            var requestsApproved = requestsResponded >= 1 && requestsPending == 0;

            if (search.Status == "Pending Approval" || approvalsCount == 0 || requestsPending > 0)
            {
                availableStatuses.Add("Pending Approval");
            }
            // Rejected and Postponed stay available once chosen, and become available from the
            // early statuses only after the requests are approved.
            if (new[] { "Rejected", "Postponed" }.Contains(search.Status)
                || (new[] { "Pending Approval", "Conditionally Approved", "Paused", "Canceled", "Rejected", "Postponed" }.Contains(search.Status) && requestsApproved))
            {
                availableStatuses.Add("Rejected");
                availableStatuses.Add("Postponed");
            }
            if (search.Status == "Conditionally Approved"
                || (new[] { "Pending Approval", "Paused", "Canceled", "Rejected" }.Contains(search.Status) && requestsApproved))
            {
                availableStatuses.Add("Conditionally Approved");
            }
            if (search.Status == "Approved"
                || (new[] { "Pending Approval", "Conditionally Approved", "Paused", "Canceled", "Rejected", "Postponed" }.Contains(search.Status) && requestsApproved))
            {
                availableStatuses.Add("Approved");
            }
            // Moving into applications needs a non-targeted search with at least one answered
            // "Initial Search Materials" approval and none pending.
            if (new[] { "Accepting Applications", "Reviewing Applications" }.Contains(search.Status)
                || (new[] { "Approved", "Postponed", "Paused" }.Contains(search.Status) && !search.IsTargetedAppt
                    && (search.SearchApprovals?.Count(sa => sa.SubmissionType == "Initial Search Materials" && sa.ResponseDate != null) ?? 0) >= 1
                    && (search.SearchApprovals?.Count(sa => sa.SubmissionType == "Initial Search Materials" && sa.ResponseDate == null) ?? 0) == 0))
            {
                availableStatuses.Add("Accepting Applications");
                availableStatuses.Add("Reviewing Applications");
            }
            // Interviewing needs an advertised date and an answered "Interview Approval Form"; the
            // longlist rule below needs only the advertised date, and the shortlist rule also
            // accepts a move from the longlist once a "Faculty Search Report" is answered.
            if (search.Status == "Interviewing"
                || (new[] { "Approved", "Postponed", "Paused", "Accepting Applications", "Reviewing Applications" }.Contains(search.Status) && !search.IsTargetedAppt && search.DateAdvertised.HasValue
                    && (search.SearchApprovals?.Count(sa => sa.SubmissionType == "Interview Approval Form" && sa.ResponseDate != null) ?? 0) >= 1))
            {
                availableStatuses.Add("Interviewing");
            }
            if (search.Status == "Interviewing Longlist"
                || (new[] { "Approved", "Postponed", "Paused", "Accepting Applications", "Reviewing Applications" }.Contains(search.Status) && !search.IsTargetedAppt && search.DateAdvertised.HasValue))
            {
                availableStatuses.Add("Interviewing Longlist");
            }
            if (search.Status == "Interviewing Shortlist"
                || (new[] { "Approved", "Postponed", "Paused", "Accepting Applications", "Reviewing Applications", "Interviewing Longlist" }.Contains(search.Status) && !search.IsTargetedAppt && search.DateAdvertised.HasValue
                    && (search.SearchApprovals?.Count(sa => sa.SubmissionType == "Faculty Search Report" && sa.ResponseDate != null) ?? 0) >= 1))
            {
                availableStatuses.Add("Interviewing Shortlist");
            }
            // A non-targeted search can move here from "Interviewing"; a targeted one can from the
            // early statuses once requests are approved and any questionnaire approval exists,
            // answered or not.
            if (search.Status == "Final Candidate(s) Selected"
                || (!search.IsTargetedAppt && search.Status == "Interviewing")
                || (new[] { "Pending Approval", "Conditionally Approved", "Postponed", "Paused", "Canceled" }.Contains(search.Status) && search.IsTargetedAppt && requestsApproved
                    && (search.SearchApprovals?.Count(sa => sa.SubmissionType == "Faculty Search Questionnaire - DO") ?? 0) > 0))
            {
                availableStatuses.Add("Final Candidate(s) Selected");
            }
            // Any status from "Conditionally Approved" through "Drafting Offer", plus Paused,
            // Postponed and Canceled, may be paused or canceled.
            if (new[] { "Canceled", "Paused", "Postponed", "Conditionally Approved", "Approved", "Accepting Applications", "Reviewing Applications", "Interviewing", "Interviewing Longlist", "Interviewing Shortlist", "Final Candidate(s) Selected", "Case Under Review", "Pending FSQ", "Drafting Offer" }.Contains(search.Status))
            {
                availableStatuses.Add("Paused");
                availableStatuses.Add("Canceled");
            }
            if (new[] { "Pending Approval", "Offer Declined", "Multiple Offers", "Superseded" }.Contains(search.Status))
            {
                availableStatuses.Add("Canceled");
            }
            // "Superseded" is offered for any search with a positive opening count, whatever its
            // status; a null count fails the comparison.
            if (search.NumOpenings > 0)
            {
                availableStatuses.Add("Superseded");
            }

            return availableStatuses.Select(x => new SelectListItem(x, x));
        }
        /// <summary>
        /// Academic units as id and display name, sorted by name; a non-blank search string is
        /// passed to WhereIf to match a substring of either the name or the code.
        /// </summary>
        public async Task<IEnumerable<TinyThing>> GetTinyAcademicUnitsAsync(string names)
        {
            return await _db.AcademicUnits.WhereIf(!string.IsNullOrWhiteSpace(names), x => x.AcademicUnitName.Contains(names) || x.Code.Contains(names))
                                               .OrderBy(x => x.AcademicUnitName)
                                               .Select(x => new TinyThing(x.Id, x.DisplayName))
                                               .ToListAsync();
        }
        /// <summary>
        /// Loads every person, or only current ones when asked, builds each display name with
        /// GetMassiveName, and only then filters and sorts in memory. That in-memory Contains is
        /// case-sensitive and matches anywhere in the built name.
        /// </summary>
        public async Task<IEnumerable<TinyPerson>> GetTinyPeopleAsync22(string names, bool? isCurrentOnly)
        {
            var peopleQuery = _db.Persons.Include(p => p.Appointments).ThenInclude(a => a.AcademicUnit);

            var tinyPeeps = await peopleQuery.WhereIf(isCurrentOnly == true, p => p.IsCurrent)
                                             .Select(p => new TinyPerson(p.Id, p.GetMassiveName()))
                                             .ToListAsync();

            return tinyPeeps.Where(p => (string.IsNullOrWhiteSpace(names) || p.Name.Contains(names))).OrderBy(p => p.Name).ToList();
        }
        /// <summary>
        /// Filters in the query on NetId and the preferred and legal name columns, so case
        /// sensitivity follows the database collation; results are ordered by last, first and
        /// middle preferred name.
        /// </summary>
        public async Task<IEnumerable<TinyPerson>> GetTinyPeopleAsync(string names, bool? isCurrentOnly)
        {
            var peopleQuery = _db.Persons.Include(p => p.Appointments)
                                         .ThenInclude(a => a.AcademicUnit);

            return await peopleQuery.WhereIf(isCurrentOnly == true, p => p.IsCurrent)
                                             .Where(p => (string.IsNullOrWhiteSpace(names) || p.NetId.Contains(names) || p.PrefLastName.Contains(names) || p.PrefFirstName.Contains(names) || p.PrefMiddleName.Contains(names) || p.FullLegalName.Contains(names)))
                                             .OrderBy(p => p.PrefLastName)
                                             .ThenBy(p => p.PrefFirstName)
                                             .ThenBy(p => p.PrefMiddleName)
                                             .Select(p => new TinyPerson(p.Id, p.GetMassiveName()))
                                             .ToListAsync();
        }
        /// <summary>
        /// Schools matching the country code (any country when it is blank) and containing the
        /// search text, sorted by name. Schools whose SchoolWorkdayId starts with the shown prefix
        /// are dropped in memory.
        /// </summary>
        public async Task<IEnumerable<TinySchool>> GetTinySchoolsAsync(string names, string countryCode)
        {
            var schools = await _db.Schools.Where(s => s.CountryCode == countryCode || string.IsNullOrWhiteSpace(countryCode))
                                           .Where(s => string.IsNullOrWhiteSpace(names) || s.SchoolName.Contains(names))
                                           .OrderBy(s => s.SchoolName)
                                           .ToListAsync();

            var returnForm = schools.Where(s => !s.SchoolWorkdayId.StartsWith("SCHOOL-3-"))
                                    .Select(s => new TinySchool(s.Id, s.SchoolName, s.CountryCode, s.DisplayName))
                                    .ToList();

            // Without search text the alphabetical list is returned as is.
            if (string.IsNullOrEmpty(names)) { return returnForm; }

            // Case-insensitive exact name matches move to the front, and the rest keep their
            // alphabetical order. For example, searching "abc" over "ABC Institute" and "ABC"
            // returns "ABC" first.
            var exactMatchesFirst = new List<TinySchool>();
            if (returnForm.Any())
            {
                exactMatchesFirst.AddRange(returnForm.Where(s => s.Name.ToLower() == names.ToLower()));
                exactMatchesFirst.AddRange(returnForm.Where(s => s.Name.ToLower() != names.ToLower()));
            }

            return exactMatchesFirst;
        }
        /// <summary>
        /// Stakeholder lookups whose stored type equals the number as text, ordered by the person's
        /// preferred last, first and middle name, with the person's full name as text and the
        /// person id as value.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetLetterStakeholderLookupsAsync(int type)
        {
            return await this._db.LetterStakeholderLookups
                                    .Include(l => l.Person.Appointments).ThenInclude(a => a.AcademicUnit)
                                    .Where(l => l.Type == type.ToString())
                                    .OrderBy(l => l.Person.PrefLastName).ThenBy(l => l.Person.PrefFirstName).ThenBy(l => l.Person.PrefMiddleName)
                                    .Select(l => new SelectListItem(l.Person.GetMassiveName(), l.PersonId.ToString()))
                                    .ToListAsync();
        }
        /// <summary>
        /// Chairs and acting chairs whose role period includes forDate, both ends inclusive; the
        /// person id is the value.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetLetterStakeholderLookupsFromAURolesAsync(DateTime forDate)
        {
            return await this._db.AcademicUnitRoles.Include(x => x.Person.Appointments).ThenInclude(x => x.AcademicUnit)
                                    .Where(x => x.Role == "Chair" || x.Role == "Acting Chair")
                                    .Where(x => x.StartDate <= forDate && x.EndDate >= forDate)
                                    .Select(x => new SelectListItem(x.Person.GetMassiveName(), x.PersonId.ToString()))
                                    .ToListAsync();
        }
        /// <summary>
        /// Reads the same lookup type as GetLetterAppointmentRanksAsync, so both return identical
        /// lists.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetRanksAsync()
        {
            return await this.GetLookupSelectListItemsAsync(LookupType.LetterAppointmentRank);
        }
        protected async Task<IEnumerable<SelectListItem>> GetLetterAppointmentRanksAsync()
        {
            return await this.GetLookupSelectListItemsAsync(LookupType.LetterAppointmentRank);
        }
        /// <summary>
        /// Track type category names in lookup order.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetTrackTypeCategoriesAsync()
        {
            return await this.GetLookupSelectListItemsAsync(LookupType.TrackTypeCategory);
        }
        /// <summary>
        /// Deferred query for units whose subtype is one of the listed department-like kinds.
        /// </summary>
        private IQueryable<AcademicUnit> GetDepartmentsQuery()
        {
            var departmentSubtypes = new[] { "Department", "Program", "Academic Center", "Academic Institute", "School" };
            return _db.AcademicUnits.Where(au => departmentSubtypes.Contains(au.Subtype));
        }
        protected async Task<IEnumerable<AcademicUnit>> GetDepartmentsAsync()
        {
            return await this.GetDepartmentsQuery().OrderBy(au => au.AcademicUnitName).ToListAsync();
        }
        /// <summary>
        /// Drops units flagged as excluded from lists, then sorts in memory with
        /// DepartmentComparer; text is GetDisplayName and value the unit id.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetDepartmentsLOVAsync()
        {
            var units = await this.GetDepartmentsQuery().Where(au => au.IsExcludedFromLOV == false).ToListAsync();
            return units.OrderBy(x => x, new DepartmentComparer()).Select(au => new SelectListItem(au.GetDisplayName(), au.Id.ToString())).ToList();
        }
        /// <summary>
        /// Units with a division name, ordered by DivisionSortOrder; Distinct removes repeats of a
        /// division shared by several units.
        /// </summary>
        protected async Task<IEnumerable<string>> GetFASDivisionsAsync()
        {
            var units = await _db.AcademicUnits.Where(x => !string.IsNullOrEmpty(x.FASDivisionName)).ToListAsync();

            return units.OrderBy(x => x.DivisionSortOrder)
                        .Select(x => x.FASDivisionName)
                        .Distinct()
                        .ToList();
        }
        /// <summary>
        /// Division items with the display name as text and the stored name as value;
        /// SelectListItemComparer is used to drop repeats that several units produce.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetFASDivisionSelectsAsync()
        {
            var units = await _db.AcademicUnits.Where(x => !string.IsNullOrEmpty(x.FASDivisionName)).ToListAsync();

            var displayList = units.OrderBy(x => x.DivisionSortOrder)
                        .Select(x => new SelectListItem(x.FASDivisionNameDisplay, x.FASDivisionName))
                        .ToList();

            return displayList.Distinct(new SelectListItemComparer());
        }
        /// <summary>
        /// States ordered by code with the code as value; the text is the full state name when
        /// withLongName is true, otherwise the code.
        /// </summary>
        protected async Task<IEnumerable<SelectListItem>> GetStatesAsync(bool withLongName = false)
        {
            if (withLongName)
            {
                return await _db.States.OrderBy(s => s.StateCode).Select(s => new SelectListItem(s.StateName, s.StateCode)).ToListAsync();
            }

            return await _db.States.OrderBy(s => s.StateCode).Select(s => new SelectListItem(s.StateCode, s.StateCode)).ToListAsync();
        }
        #endregion
    }
}
