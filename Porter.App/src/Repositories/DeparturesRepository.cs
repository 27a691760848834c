/*
 * Backs the departure screens: it builds the filtered list, the read-only view and the edit form,
 * and it saves creates, edits and deletes of departures along with the milestone each one belongs
 * to. Reads load a departure with its milestone, person, appointments and their academic units,
 * and the after-institution, and then AutoMapper turns them into view models. Create validates
 * first, then either links to an existing milestone or builds a new one for the chosen person,
 * stamping both rows with one user name and time. Delete detaches the milestone, removes the
 * departure, then removes the milestone if it is left empty.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Porter.App.Services;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Departures;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Models;
using System.Data;

namespace Porter.App.Repositories;
/// <summary>
/// The context goes to the base Repository, which supplies _db, UpdateDbAsync and the lookup
/// helpers used here.
/// </summary>
public class DeparturesRepository(PorterDbContext db, IMapper mapper, IUserResolverService userService) : Repository(db)
{
	private readonly IMapper _mapper = mapper;
	private readonly IUserResolverService _userService = userService;

	#region Index

	/// <summary>
	/// Loads every departure with its related rows and filters them in memory, where each filter
	/// passes when its criterion is empty. Rank and track are filtered only after mapping, because
	/// they test display values that the mapping produces. For example, a Ranks value of "Assoc"
	/// keeps a row whose RankDisplay is "Associate Professor", since the match is a substring test.
	/// </summary>
	public async Task<DeparturesIndexViewModel> GetIndexAsync(DeparturesIndexViewModel.DepartureFilters filters)
	{
		// Get 
		DeparturesIndexViewModel vm = new();

		// Handle empty filters
		if (filters is null) filters = new();
		// Stored after the null replacement so the view always gets a filters object to redisplay
		// the chosen values.
		vm.Filters = filters;

		// Get 
		List<Departure> rows = await _db.Departures
			.Include(d => d.Milestone.Person.Appointments)
			.ThenInclude(m => m.AcademicUnit)
			.Include(d => d.Milestone.AfterInstitution)
			.ToListAsync();

		// Apply filters
		rows = rows
			.Where(d => filters.Divisions.IsNullOrEmpty() || d.Milestone.Person.GetActivePrimaryAppointments()?.Any(app => filters.Divisions.Contains(app.AcademicUnit.FASDivisionName)) == true)
			.Where(d => filters.DepartmentIds.IsNullOrEmpty() || d.Milestone.Person.GetActivePrimaryAppointments()?.Any(app => filters.DepartmentIds.Contains(app.AcademicUnitId)) == true)
			.Where(d => string.IsNullOrEmpty(filters.InitiationDate) || new DateRangeFilter(filters.InitiationDate).Matches(d.InitiationDate))
			.Where(d => string.IsNullOrEmpty(filters.DepartureDate) || new DateRangeFilter(filters.DepartureDate).Matches(d.DepartureDate))
			.Where(d => string.IsNullOrEmpty(filters.PhasedRetirementStartDate) || new DateRangeFilter(filters.PhasedRetirementStartDate).Matches(d.PhasedRetirementStartDate))
			.Where(d => filters.DepartureTypes.IsNullOrEmpty() || filters.DepartureTypes.Contains(d.Type))
			.Where(d => filters.Name.IsNullOrEmpty() || d.Milestone.Person.IsNameMatch(filters.Name))
			.OrderBy(d => d.Milestone.Person.PrefLastName)
			.ThenBy(d => d.Milestone.Person.PrefFirstName)
			.ToList();

		// Map
		vm.Departures = _mapper.Map<List<DeparturesIndexViewModel.Departure>>(rows);

		// More filters that are dependent on display text
		vm.Departures = [.. vm.Departures
			.Where(x => filters.Ranks.IsNullOrEmpty() || filters.Ranks.Any(y => !string.IsNullOrEmpty(x.RankDisplay) && x.RankDisplay.Contains(y)))
			.Where(x => filters.Tracks.IsNullOrEmpty() || x.TrackTypeCategories?.Any(y => filters.Tracks.Contains(y)) == true)
		];

		// Lookups
		vm.DepartureTypes = await GetDepartureTypesAsync();
		// Option lists for the filter drop-downs.
		vm.Divisions = await GetFASDivisionSelectsAsync();
		vm.Departments = await GetDepartmentsLOVAsync();
		vm.Tracks = await GetTrackTypeCategoriesAsync();
		vm.Ranks = await GetRanksAsync();

		// Return
		return vm;
	}

	#endregion Index

	#region View

	public async Task<DeparturesViewViewModel> GetViewAsync(int id)
	{
		// Get
		DeparturesViewViewModel vm = new();
		// SingleAsync throws when no departure has this id.
		vm.Form = await GetDepartureData(id);

		// Return
		return vm;
	}

	#endregion View

	#region Edit

	/// <summary>
	/// An id of 0 means a new form. A non-zero milestoneId prefills the form from that milestone,
	/// and redirectReason is passed along to it.
	/// </summary>
	public async Task<DeparturesEditViewModel> GetEditAsync(int id, int? milestoneId, string redirectReason = null)
	{
		// Get
		DeparturesEditViewModel vm = new();

		// Fill lookup values
		await FillEditLookupValues(vm);

		// If id = 0, its a new form.  See if we're creating it from milestone
		if (id == 0)
		{
			// A null milestoneId and a milestoneId of 0 are treated the same way: a blank form.
			if (milestoneId.HasValue && milestoneId.Value != 0)
			{
				vm.Form = await GetNewDepartureByMilestone(milestoneId.Value, redirectReason);
			}
			else
			{
				vm.Form = new();
			}
		}
		else
		{
			vm.Form = await GetDepartureData(id);
		}

		// Return
		return vm;
	}

	/// <summary>
	/// Only the edit form's drop-downs are filled here; the index lookups are separate.
	/// </summary>
	private async Task FillEditLookupValues(DeparturesEditViewModel vm)
	{
		vm.DepartureTypes = await GetDepartureTypesAsync();
		vm.NextPlacementRatings = GetNextPlacementRatings();
	}

	/// <summary>
	/// When the milestone has no departure yet, an unsaved departure dated today is attached in
	/// memory so the mapper has a source. This method does not save it.
	/// </summary>
	private async Task<DepartureData> GetNewDepartureByMilestone(int milestoneId, string redirectReason)
	{
		// Query
		Milestone milestone = await _db.Milestones
			.Include(m => m.Person.Appointments)
			.ThenInclude(a => a.AcademicUnit)
			.Include(m => m.AfterInstitution)
			.Include(m => m.Letters)
			.Include(m => m.Departure)
			.Include(m => m.Case.Votes)
			.SingleAsync(m => m.Id == milestoneId);

		// If we aren't creating from a copy, create a base departure that the milestone links to
		if (!milestone.DepartureId.HasValue)
		{
			milestone.Departure = new()
			{
				Milestone = milestone,
				InitiationDate = DateTime.Now.GetDateOnly(),				
			};
		}

		// If this came from the down vote action, add the case dates as departure dates
		DepartureData form = _mapper.Map<DepartureData>(milestone.Departure);
		// A "DownVote" redirect prefills the type and uses the person's highest term end date as
		// the departure date. The initiation date comes from the most recently modified vote with
		// a false verdict, or null when there is no case or no such vote.
		if (redirectReason == "DownVote")
		{
			form.Type = "Did Not Pass Review";
			form.DepartureDate = milestone.Person.HighestTermEndDate;
			form.InitiationDate = milestone.Case?.Votes?.OrderByDescending(x => x.ModifiedOn).FirstOrDefault(x => x.Verdict == false)?.VoteDate;
		}

		// Return
		return form;
	}

	/// <summary>
	/// Loads the same related rows as the index so the mapping sees the person, the appointments
	/// and the institution.
	/// </summary>
	private async Task<DepartureData> GetDepartureData(int id)
	{
		// Get
		Departure dep = await _db.Departures
			.Include(r => r.Milestone.Person.Appointments)
			.ThenInclude(a => a.AcademicUnit)
			.Include(d => d.Milestone.AfterInstitution)
			.Where(r => r.Id == id)
			.SingleAsync();

		// Return
		return _mapper.Map<DepartureData>(dep);
	}

	/// <summary>
	/// Validation runs first, and any error returns before anything is written. On success, NewId
	/// carries the new departure's key.
	/// </summary>
	public async Task<RepoResult> PostCreateAsync(DepartureData form)
	{
		// Validate
		RepoResult postResult = await ValidateCreateDeparture(form);
		if (postResult.Errors.Any()) return postResult;

		// Get user and time so save operations on all 3 related objects have the same stamps
		string userName = _userService.User?.Identity?.Name;
		// One timestamp is shared by the departure and the milestone rows.
		DateTime modOn = DateTime.Now;

		// Create the full range of related objects
		Departure dep = new();

		// If we're redoing something in an existing milestone
		if (form.MilestoneId.HasValue)
		{
			// SingleAsync throws if the milestone id on the form no longer exists.
			Milestone mil = await _db.Milestones.SingleAsync(m => m.Id == form.MilestoneId.Value);
			dep.Milestone = mil;
		}
		else
		{
			// Creating a brand new milestone.
			if (!form.PersonId.HasValue)
			{
				RepoResult resultOut = new();
				resultOut.AddError("You must select a valid person from the drop-down list.");
				return resultOut;
			}
			else
			{
				// A new milestone starts at the constant institution, with the initiation year
				// taken from the current date.
				dep.Milestone = new()
				{
					PersonId = form.PersonId.Value,
					InitiationYear = DateTime.Now.GetInitiationYear(),
					BeforeInstitutionId = Porter.Data.Models.Constants.FensaniaSchoolId,
				};
			}
		}

		// Applied to both existing and new milestones. The "other" text is trimmed, and null stays
		// null.
		dep.Milestone.AfterInstitutionId = form.AfterInstitutionId;
		dep.Milestone.AfterInstitutionOther = form.AfterInstitutionOther?.Trim();
		dep.Milestone.ModifiedBy = userName;
		dep.Milestone.ModifiedOn = modOn;

		dep.Type = form.Type;
		dep.InitiationDate = form.InitiationDate.Value;

		// Only APC for phased
		if (form.Type == "Retired-Phased")
		{
			// Only "Retired-Phased" keeps a phased start date; any other type stores null, so a
			// date entered before switching type is dropped.
			dep.PhasedRetirementStartDate = form.PhasedRetirementStartDate;
		}
		else
		{
			dep.PhasedRetirementStartDate = null;
		}

		dep.DepartureDate = form.DepartureDate.Value;
		dep.NextPlacementRating = form.NextPlacementRating;
		dep.Notes = form.Notes;
		dep.ModifiedBy = userName;
		dep.ModifiedOn = modOn;

		// Save
		_db.Departures.Add(dep);
		// The key is read after the save, when EF Core has filled in the generated id.
		postResult = await UpdateDbAsync();
		postResult.NewId = dep.Id;

		// Return
		return postResult;
	}

	/// <summary>
	/// Overwrites the departure fields and the milestone's after-institution fields. The person and
	/// the milestone link stay as they were.
	/// </summary>
	public async Task<RepoResult> PostEditAsync(DepartureData form)
	{
		// Validate
		RepoResult result = ValidateEditDeparture(form);
		// Edit validation is lighter than create: it only checks the phased start date.
		if (result.Errors.Any()) return result;
		
		string userName = _userService.User?.Identity?.Name;
		DateTime modOn = DateTime.Now;

		// Query
		Departure dep = await _db.Departures
			.Include(d => d.Milestone.AfterInstitution)
			.FirstOrDefaultAsync(x => x.Id == form.Id);

		// Update departure
		dep.Type = form.Type;
		dep.InitiationDate = form.InitiationDate.Value;
		
		// Same rule as on create: other types clear the phased start date.
		if (form.Type == "Retired-Phased")
		{
			dep.PhasedRetirementStartDate = form.PhasedRetirementStartDate;
		}
		else
		{
			dep.PhasedRetirementStartDate = null;
		}

		dep.DepartureDate = form.DepartureDate.Value;
		dep.NextPlacementRating = form.NextPlacementRating;
		dep.Notes = form.Notes;
		dep.ModifiedBy = userName;
		dep.ModifiedOn = modOn;

		// Update milestone
		dep.Milestone.AfterInstitutionId = form.AfterInstitutionId;
		dep.Milestone.AfterInstitutionOther = form.AfterInstitutionOther?.Trim();
		dep.Milestone.ModifiedBy = userName;
		dep.Milestone.ModifiedOn = modOn;

		// Save
		result = await UpdateDbAsync();

		// Return
		return result;
	}

	/// <summary>
	/// Adds a field-keyed error so the message shows beside the start date input.
	/// </summary>
	private RepoResult ValidateEditDeparture(DepartureData form)
	{
		// Create result
		RepoResult res = new();

		// Phased retirement requires a start date
		if (form.Type == "Retired-Phased")
		{
			if (!form.PhasedRetirementStartDate.HasValue)
			{
				res.AddError("Form.PhasedRetirementStartDate", "Required for Retired-Phased.");
			}
		}

		// Return
		return res;
	}

	/// <summary>
	/// Field errors return early, so the database is queried only for a valid person. Then all of
	/// the person's departures are checked: a "Deceased" one blocks creation, and otherwise one
	/// whose initiation date is in the same academic year as the form's blocks it. Only the first
	/// of these two messages is ever added.
	/// </summary>
	private async Task<RepoResult> ValidateCreateDeparture(DepartureData form)
	{
		// Must always select a person
		RepoResult res = new();
		if (!form.PersonId.HasValue)
		{
			res.AddError("Form.PersonId", "You must select a valid person from the drop-down list.");
		}

		// Phased retirement requires a start date
		if (form.Type == "Retired-Phased")
		{
			if (!form.PhasedRetirementStartDate.HasValue)
			{
				res.AddError("Form.PhasedRetirementStartDate", "Required for Retired-Phased.");
			}
		}

		// Return
		if (res.Errors.Any()) return res;

		// Query other departures to handle business rule for multiple departures
		List<Departure> olds = await _db.Departures
			.Include(d => d.Milestone.Person)
			.Where(d => d.Milestone.PersonId == form.PersonId)
			.ToListAsync();

		// Business rules for creating a new departure that is in the same academic year or after a deceased departure
		if (olds.Any(d => d.Type == "Deceased"))
		{
			res.AddError("This person is listed as deceased in an existing departure.  A new departure cannot be created.");
		}
		else if (olds.Any(d => d.InitiationDate.IsInSameAcademicYear(form.InitiationDate)))
		{
			res.AddError("There is an existing departure for this person in the same academic year.  A new departure cannot be created.");
		}

		// Return
		return res;
	}
	#endregion Edit

	#region Delete

	/// <summary>
	/// Returns false when the id is not found. Otherwise the milestone's DepartureId is cleared,
	/// the departure is removed and saved, and the milestone is removed if nothing else uses it.
	/// </summary>
	public async Task<bool> DeleteDepartureAsync(int id)
	{
		// Get
		Departure dep = await _db.Departures
			.Include(x => x.Milestone)
			.FirstOrDefaultAsync(x => x.Id == id);

		if (dep is null) return false;

		// Unassign a milestone
		dep.Milestone.DepartureId = null;

		// Delete
		int milId = dep.Milestone.Id;
		_db.Departures.Remove(dep);
		// Saved before the cleanup, so the milestone check no longer sees this departure.
		await _db.SaveChangesAsync();

		// Save
		await DeleteMilestoneIfEmptyAsync(milId);

		// Return
		return true;
	}

	#endregion Delete

	#region Methods

	/// <summary>
	/// Shared by the index filters and the edit form.
	/// </summary>
	public async Task<IEnumerable<SelectListItem>> GetDepartureTypesAsync()
	{
		// Query
		return await GetLookupSelectListItemsAsync(Constants.LookupType.DepartureType);
	}

	/// <summary>
	/// A fixed scale of -1, 0 and 1, where each value is also its display text.
	/// </summary>
	public IEnumerable<SelectListItem> GetNextPlacementRatings()
		=> [
			new SelectListItem("-1", "-1"),
			new SelectListItem("0", "0"),
			new SelectListItem("1", "1"),
		];

	#endregion Methods
}
