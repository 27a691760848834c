/*
 * Loads, filters, validates, saves and deletes Retention records through the shared database
 * context inherited from Repository, and uses AutoMapper to turn entities into view models. The
 * index path loads every retention with its milestone, letters and appointments, filters in
 * memory, maps, then filters again on mapped fields. Create and edit first run ValidateRetention,
 * then copy form values onto the entity with ApplyRetentionValues, save with UpdateDbAsync, and
 * let FillRepoResult decide the follow-up step. Delete removes the retention's letters, then the
 * retention, then the milestone if nothing else uses it.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Porter.App.Services;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Milestones;
using Porter.App.ViewModels.Retentions;
using Porter.Data.Extensions;
using Porter.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Porter.App.ViewModels.Milestones.MilestoneViewModel;

namespace Porter.App.Repositories
{
	/// <summary>
	/// Contains the methods used within the controller for specific View SQL commands.
	/// </summary>
	public class RetentionsRepository : Repository
	{
		/// <summary>
		/// Maps Retention and Milestone entities to the index and form view models.
		/// </summary>
		private readonly AutoMapper.IMapper _mapper;
		/// <summary>
		/// Supplies the current user's name for the ModifiedBy stamps written in
		/// ApplyRetentionValues.
		/// </summary>
		private readonly IUserResolverService _userService;

		public RetentionsRepository(Porter.Data.PorterDbContext db,
			IMapper mapper, IUserResolverService userService) : base(db)
		{
			_mapper = mapper;
			_userService = userService;
		}

		/// <summary>
		/// Get the data required for the /Retentions/Index view
		/// </summary>
		/// <returns></returns>
		public async Task<RetentionsIndexViewModel> GetIndexAsync(RetentionsIndexViewModel.RetentionFilters filters)
		{
			RetentionsIndexViewModel vm = new RetentionsIndexViewModel();

			// A null filter set is replaced with an empty one so the predicates below can read it,
			// but vm.Filters is then left at its own default.
			if (filters == null)
			{
				filters = new RetentionsIndexViewModel.RetentionFilters();
			}
			else
			{
				vm.Filters = filters;
			}

			// get all of the dropdowns for the filters
			await FillIndexLookupsAsync(vm);

			// The whole Retentions table is loaded before filtering, so every Where below runs in
			// memory on this list.
			var retentions = await _db.Retentions
			.Include(r => r.Milestone.Letters)
			.Include(r => r.Milestone.Person.Appointments)
			.ThenInclude(a => a.AcademicUnit)
			.ToListAsync();

			// Each filter passes a row when its criterion is empty. When a division or department
			// filter is set, a retention with no appointments on its status date gives null and is
			// excluded. Results are sorted newest status date first, then by legal name.
			retentions = retentions
			.Where(d => filters.Divisions.IsNullOrEmpty() || (d.GetAppointmentsOnStatusDate()?.Any(app => filters.Divisions.Contains(app.AcademicUnit.FASDivisionName)) ?? false))
			.Where(r => filters.DepartmentIds.IsNullOrEmpty() || (r.GetAppointmentsOnStatusDate()?.Any(app => filters.DepartmentIds.Contains(app.AcademicUnitId)) ?? false))
			.Where(d => string.IsNullOrEmpty(filters.InitiationDate) || new ViewModels.DateRangeFilter(filters.InitiationDate).Matches(d.InitiationDate))
			.Where(d => string.IsNullOrEmpty(filters.StatusDate) || new ViewModels.DateRangeFilter(filters.StatusDate).Matches(d.StatusDate))
			.Where(r => filters.RetentionStatuses.IsNullOrEmpty() || filters.RetentionStatuses.Contains(r.Status))
			.Where(r => filters.Name.IsNullOrEmpty() || r.Milestone.Person.IsNameMatch(filters.Name))
			.OrderByDescending(r => r.StatusDate)
			.ThenBy(r => r.Milestone.Person.FullLegalName)
			.ToList();

			// transform into the view model
			vm.Retentions = _mapper.Map<List<Retention>, List<RetentionsIndexViewModel.Retention>>(retentions);

			// Rank and track are filtered after mapping because RankDisplay and
			// TrackTypeCategories exist only on the view model. Rank is a substring test, so a
			// filter of "Professor" keeps a RankDisplay of "Associate Professor". A null
			// TrackTypeCategories is excluded when tracks are filtered.
			vm.Retentions = vm.Retentions
			.Where(x => filters.Ranks.IsNullOrEmpty() || filters.Ranks.Any(y => !string.IsNullOrEmpty(x.RankDisplay) && x.RankDisplay.Contains(y)))
			.Where(x => !filters.Tracks.IsNullOrEmpty() ? (x.TrackTypeCategories?.Any(y => filters.Tracks.Contains(y))) ?? false : true)
			.ToList();

			// don't do the filter at the repository layer because the sort is done at the string level in the db
			if (!string.IsNullOrEmpty(filters.EffectiveDate))
				vm.Retentions = vm.Retentions.Where(x => new ViewModels.DateRangeFilter(filters.EffectiveDate).Matches(x.EffectiveDate)).ToList();

			return vm;
		}

		/// <summary>
		/// Fill the filter picklist used by the index view.
		/// </summary>
		/// <param name="vm"></param>
		private async Task FillIndexLookupsAsync(RetentionsIndexViewModel vm)
		{

			// Fills every picklist the index filters need. The lookups are awaited one after
			// another.
			vm.Divisions = await GetFASDivisionSelectsAsync();
			vm.RetentionStatuses = await GetRetentionStatusesAsync();
			vm.Departments = await GetDepartmentsLOVAsync();
			vm.Tracks = await GetTrackTypeCategoriesAsync();
			vm.Ranks = await GetRanksAsync();
		}

		/// <summary>
		/// Get the data required for the /Retentions/View view
		/// </summary>
		/// <param name="id">Retention id</param>
		/// <returns></returns>
		public async Task<RetentionsViewViewModel> GetViewAsync(int id)
		{
			RetentionsViewViewModel vm = new RetentionsViewViewModel();

			vm.Form = await GetRetentionData(id);

			return vm;
		}

		/// <summary>
		/// Get the data required for the /Retentions/Edit view when "Edit" is selected
		/// </summary>
		/// <param name="id">Retention id</param>
		/// <returns></returns>
		public async Task<RetentionsEditViewModel> GetEditAsync(int id, int? milestoneId)
		{
			RetentionsEditViewModel vm = new RetentionsEditViewModel();

			await FillEditLookupValues(vm);

			// An id of 0 means create. With a milestone id, the form is mapped from that
			// milestone's Retention, or from a new one linked to the milestone. Otherwise defaults
			// are used.
			if (id == 0)
			{
				// A milestone id of 0 is treated the same as no milestone id.
				if (milestoneId != null && milestoneId != 0)
				{
					vm.Form = await GetNewRetentionByMilestone(milestoneId.Value);
				}
				else
				{
					vm.Form = new RetentionData
					{
						MilestoneId = 0,
						Priority = "Medium",
						StatusDate = DateTime.Now.GetDateOnly()
						// milestonestatus not carried, since it should refer to entire milestone
					};
				}

			}
			else
			{
				vm.Form = await GetRetentionData(id);
			}


			return vm;
		}
		/// <summary>
		/// Loads the picklists for the retention form and for its letter section.
		/// </summary>
		private async Task FillEditLookupValues(RetentionsEditViewModel vm)
		{
			vm.RetentionStatuses = await GetRetentionStatusesAsync();
			vm.ConfidenceDegrees = await GetConfidenceDegreesAsync();
			vm.Priorities = await GetPrioritiesAsync();

			vm.LetterFundingTypes = await GetLookupSelectListItemsAsync(Porter.Data.Models.Constants.LookupType.LetterFundingType);
			vm.LetterStatuses = await GetLookupSelectListItemsAsync(Porter.Data.Models.Constants.LookupType.LetterStatus);
			vm.LetterStakeholderRoles = await GetLookupSelectListItemsAsync(Porter.Data.Models.Constants.LookupType.LetterStakeholderRole);

		}

		/// <summary>
		/// If the milestone already has a Retention, that existing record is mapped into the form.
		/// Otherwise an unsaved Retention linked to the milestone supplies the defaults. It is
		/// never added to the context.
		/// </summary>
		private async Task<RetentionData> GetNewRetentionByMilestone(int milestoneId)
		{
			// SingleAsync throws if no milestone has this id.
			var milestone = await _db.Milestones
			.Include(m => m.Person.Appointments)
			.ThenInclude(a => a.AcademicUnit)
			.Include(m => m.Letters)
			.Include(m => m.Retention)
			.Include(m => m.BeforeInstitution)
			.Include(m => m.AfterInstitution)
			.SingleAsync(m => m.Id == milestoneId);

			return _mapper.Map<RetentionData>(milestone.Retention ?? new Retention { Milestone = milestone, Priority = "Medium", StatusDate = DateTime.Now.GetDateOnly() });
		}

		private async Task<RetentionData> GetRetentionData(int id)
		{
			// Letters are included three times so that three separate branches load: stakeholders
			// with their person, funding, and appointments with their unit.
			var retention = await _db.Retentions
			.Include(r => r.Milestone.Person.Appointments)
			.ThenInclude(r => r.AcademicUnit)
			.Include(r => r.Milestone.Letters)
			.ThenInclude(l => l.LetterStakeholders)
			.ThenInclude(s => s.Person)
			.Include(r => r.Milestone.Letters)
			.ThenInclude(l => l.LetterFunding)
			.Include(r => r.Milestone.Letters)
			.ThenInclude(l => l.LetterAppointments)
			.ThenInclude(la => la.AcademicUnit)
			.Include(r => r.Milestone.BeforeInstitution)
			.Include(r => r.Milestone.AfterInstitution)
			.FirstOrDefaultAsync(r => r.Id == id);

			return _mapper.Map<RetentionData>(retention);
		}

		/// <summary>
		/// Saves a new Retention entity with the submitted associated values
		/// </summary>
		/// <param name="form"></param>
		/// <returns></returns>
		public async Task<RetentionRepoResult> PostCreateAsync(RetentionData form)
		{
			// Validation runs first; on any error the method returns before touching the database.
			RetentionRepoResult res = await ValidateRetention(form);

			if (res.Errors.Any()) return res;

			var ret = new Retention();

			// An existing milestone is loaded with its letters, because ApplyRetentionValues and
			// FillRepoResult both check whether letters exist.
			if (form.MilestoneId != null && form.MilestoneId.Value != 0)
			{
				var milestone = await _db.Milestones
				.Include(m => m.Letters)
				.SingleAsync(m => m.Id == form.MilestoneId.Value);

				ret.Milestone = milestone;
			}
			else
			{
				// PersonId.Value does not throw here because ValidateRetention reports an error
				// when PersonId is null.
				ret.Milestone = new Porter.Data.Models.Milestone
				{
					PersonId = form.PersonId.Value,
					InitiationYear = DateTime.Now.GetInitiationYear(),
					BeforeInstitutionId = Porter.Data.Models.Constants.FensaniaSchoolId
				};
			}


			ApplyRetentionValues(form, ret);

			// Adding the retention also adds a newly created milestone, since it is reachable from
			// ret.Milestone.
			_db.Retentions.Add(ret);

			var upRes = await UpdateDbAsync();

			return FillRepoResult(upRes, ret);
		}

		/// <summary>
		/// Saves a modified Retention entity
		/// </summary>
		/// <param name="form"></param>
		/// <returns></returns>
		public async Task<RetentionRepoResult> PostEditAsync(RetentionData form)
		{
			RetentionRepoResult res = await ValidateRetention(form);


			if (res.Errors.Any()) return res;

			// Letters are loaded because they decide whether status fields may change and whether
			// a letter must be created.
			var ret = await _db.Retentions
			.Include(r => r.Milestone.Letters)
			.FirstOrDefaultAsync(r => r.Id == form.Id);

			// Covers a retention removed after the edit form was opened.
			if (ret == null)
			{
				res.AddError("This retention no longer exists.");
				return res;
			}

			ApplyRetentionValues(form, ret);

			var upRes = await UpdateDbAsync();

			return FillRepoResult(upRes, ret);
		}
		/// <summary>
		/// Status and status date are written only for a new retention or when the milestone has no
		/// letters. Once letters exist, the submitted status is ignored. The form's InitiationDate
		/// and StatusDate must have values, because .Value throws on null.
		/// </summary>
		private void ApplyRetentionValues(RetentionData form, Retention ret)
		{
			string? username = _userService.User?.Identity?.Name;
			// One timestamp is shared so the retention and its milestone carry the same
			// modification time.
			DateTime timestamp = DateTime.Now;

			if (ret.Id == 0 || (ret.Milestone?.Letters?.IsNullOrEmpty() ?? true))
			{
				ret.StatusDate = form.StatusDate.Value;
				ret.Status = form.Status;
			}

			ret.InitiationDate = form.InitiationDate.Value;
			ret.Priority = form.Priority;
			ret.ConfidenceDegree = form.ConfidenceDegree;
			ret.TermsOffered = form.TermsOffered;
			ret.Notes = form.Notes;
			ret.Milestone.AfterInstitutionId = form.CompetingInstitutionId;
			// Trimmed before saving; a null value stays null.
			ret.Milestone.AfterInstitutionOther = form.CompetingInstitutionOther?.Trim();

			ret.ModifiedBy = username;
			ret.ModifiedOn = timestamp;

			ret.Milestone.ModifiedBy = username;
			ret.Milestone.ModifiedOn = timestamp;
		}
		/// <summary>
		/// Wraps the save result and adds the ids and follow-up actions the controller needs.
		/// "Draft Letter" and "Letter Sent" with no letters set CreateLetter. "Unsuccessful" on a
		/// milestone with no departure sets a redirect to a new Departure for that milestone.
		/// </summary>
		private RetentionRepoResult FillRepoResult(RepoResult res, Retention ret)
		{
			var resTyped = new RetentionRepoResult(res);
			resTyped.NewId = ret.Id;
			resTyped.MilestoneId = ret.Milestone.Id;

			// if "Draft Letter" selected and no letter exists, attempt to create one
			if (ret.Status == "Draft Letter" || ret.Status == "Letter Sent")
			{
				var letters = ret.Milestone?.Letters;

				if (letters == null || !letters.Any())
				{
					resTyped.CreateLetter = true;
				}
			}

			// if "Unsuccessful" selected and no Departure exists, redirect to Departures/Edit
			if (ret.Status == "Unsuccessful")
			{
				if (ret.Milestone.DepartureId == null)
				{
					resTyped.RedirectTo = GetRedirectUrl("/Departures/Edit/0", Porter.Data.Models.Constants.MessageType.Warning
						, "Due to the unsuccessful Retention, please enter a Departure."
						, new Dictionary<string, string>()
						{
						{"milestoneId", ret?.Milestone?.Id.ToString()}
						}
					);
				}
			}


			return resTyped;
		}
		/// <summary>
		/// Errors are keyed to form fields such as "Form.PersonName" so they appear next to those
		/// inputs.
		/// </summary>
		private async Task<RetentionRepoResult> ValidateRetention(RetentionData form)
		{
			RetentionRepoResult repRes = new RetentionRepoResult();

			if (form.PersonId == null)
			{
				repRes.AddError("Form.PersonName", "You must select a valid person from the drop-down list.");
			}

			if (!form.CompetingInstitutionName.IsNullOrEmpty())
			{
				if (form.CompetingInstitutionId == null)
				{
					repRes.AddError("Form.CompetingInstitutionId", "If a value is entered for competing institution, it must be selected from the list of available schools.");
				}
			}

			// If either date is null, the comparison is false and no error is added.
			if (form.InitiationDate > form.StatusDate)
			{
				repRes.AddError("Form.InitiationDate", "Initiation Date must be before or equal to Status Date");
				repRes.AddError("Form.StatusDate", "Status Date must be after or equal to Initiation Date");
			}

			// Edits and forms that already have errors skip the duplicate check below.
			if (repRes.Errors.Any() || form.Id != 0) return repRes; // done validating!


			// new retention, get existing retention records

			var retentions = await _db.Retentions
.Include(r => r.Milestone.Person)
.Where(r => r.Milestone.PersonId == form.PersonId)
.ToListAsync();


			// same person AND in the same year already exits
			if (!repRes.Errors.Any() && retentions.Any(r => r.InitiationDate.IsInSameAcademicYear(form.InitiationDate)) && !form.IsSecondCheck)
			{
				// The flag is set on the form before the warning is returned. If the flag is
				// posted back, the next Save skips this check and the retention is created.
				form.IsSecondCheck = true;
				repRes.AddError("WARNING: There is an existing retention for this person in the same academic year. If this additional retention creation is intended, press Save again.");
			}

			return repRes;
		}
		/// <summary>
		/// Returns false when the retention does not exist or when any step throws; failures are
		/// logged.
		/// </summary>
		public async Task<bool> DeleteRetentionAsync(int id)
		{
			var ret = await _db.Retentions
			.Include(x => x.Milestone.Letters)
			.FirstOrDefaultAsync(x => x.Id == id);

			if (ret == null)
			{
				return false;
			}

			try
			{

				// The milestone id is captured before removal so the milestone can be checked
				// afterwards.
				int milId = ret.Milestone.Id;
				ret.Milestone.RetentionId = null;

				// Only letters of type "Retention" are deleted; other letter types on the
				// milestone stay.
				var retentionLetterIds = ret.Milestone.Letters.Where(x => x.LetterType == "Retention").Select(x => x.Id).ToList();

				foreach (var letterId in retentionLetterIds)
				{
					await DeleteLetterAsync(letterId);
				}

				_db.Retentions.Remove(ret);
				await _db.SaveChangesAsync();
				// Runs after SaveChangesAsync, so the milestone is checked without the removed
				// retention.
				await DeleteMilestoneIfEmptyAsync(milId);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Retention Deletion Failed. Attempted to delete Retention with Id: " + id);
				return false;
			}

			return true;

		}
		#region LOVs

		/// <summary>
		/// Gets LOVs from the DB for Retention Statuses and fills a SelectItemList
		/// </summary>
		/// <returns></returns>
		public async Task<IEnumerable<SelectListItem>> GetRetentionStatusesAsync()
		{
			// Each method in this region returns the select list for one lookup type.
			return await GetLookupSelectListItemsAsync(Porter.Data.Models.Constants.LookupType.RetentionStatus);
		}

		/// <summary>
		/// Gets LOVs from the DB for priorities
		/// </summary>
		/// <returns></returns>
		public async Task<IEnumerable<SelectListItem>> GetPrioritiesAsync()
		{
			return await GetLookupSelectListItemsAsync(Porter.Data.Models.Constants.LookupType.RetentionPriority);
		}

		/// <summary>
		/// Gets LOVs from the DB for Retention Confidence states
		/// </summary>
		/// <returns></returns>
		public async Task<IEnumerable<SelectListItem>> GetConfidenceDegreesAsync()
		{
			return await GetLookupSelectListItemsAsync(Porter.Data.Models.Constants.LookupType.RetentionConfidenceDegree);
		}

		#endregion LOVs

		/// <summary>
		/// Logger for this class, used when a deletion fails.
		/// </summary>
		private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
	}
}
