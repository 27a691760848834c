/*
 * Loads, validates and saves offer letters and the offer milestones they belong to, and builds the
 * view models for the create, edit and view pages along with their lookup lists. Letter saves run
 * ValidateLetterData first. They then copy form fields onto tracked Letter entities and their
 * signatory, funding and appointment child rows, supersede earlier letters, copy accepted
 * ladder-offer dates onto the linked case, and save through UpdateDbAsync. Submitted child rows
 * carry an Id and an Action code, where Id 0 means a row not yet stored. Offer methods work on
 * Milestone records that have an OfferStatus, and status changes on letters and offers call
 * triggers around the save. Rows created or edited here are stamped with the current user's name
 * and local time.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Porter.App.Extensions;
using Porter.App.Services;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Letters;
using Porter.App.ViewModels.Persons;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using static Porter.App.Repositories.RepoResult;
using LetterStakeholder = Porter.Data.Models.LetterStakeholder;
using LetterFunding = Porter.Data.Models.LetterFunding;
using LetterAppointment = Porter.Data.Models.LetterAppointment;

namespace Porter.App.Repositories;

public class LettersRepository : Repository {

	/// <summary>
	/// AutoMapper instance that turns Letter, Milestone and Applicant entities into form and list
	/// view models, and also fills a new letter from the most recent active one.
	/// </summary>
	private readonly IMapper _mapper;

	/// <summary>
	/// Source of the current user: its name becomes ModifiedBy, and its IsAdmin and
	/// CanWrite("Salary Data") checks decide the status choices and whether funding rows are
	/// written.
	/// </summary>
	private readonly IUserResolverService _userService;

	public LettersRepository(PorterDbContext db, IMapper mapper, IUserResolverService userService) : base(db) {

		_mapper = mapper;
		_userService = userService;

	}

	/// <summary>
	/// Maps the letter and its loaded graph into the form; no lookup lists are filled for the view
	/// page.
	/// </summary>
	public async Task<LettersViewViewModel> GetViewAsync(int id) {

		var vm = new LettersViewViewModel();

		var let = await GetLetterAsync(id);

		vm.Form = _mapper.Map<LetterData>(let);

		return vm;
	}

	///<summary>Create a new letter for the given milestone id.</summary>
	public async Task<LettersEditViewModel> GetCreateAsync(int milestoneId) {

		var vm = new LettersEditViewModel();

		// A zero id is rejected before any query, so a missing route value surfaces as an error
		// rather than as an empty form.
		if (milestoneId == 0) {
			throw new Exception("Error loading Milestone for new Letter. Zero Id encountered.");
		}

		// The load uses SingleAsync, so an id with no milestone throws inside the query.
		var mil = await GetMilestoneForNewLetter(milestoneId);

		if (mil == null) {
			throw new Exception($"Error loading Milestone for new Letter. Milestone not found for given id {milestoneId}.");
		}
		vm.Form = await GetNewLetterByMilestone(mil);

		// ConfirmOnSave is set only when the form was copied from an earlier active letter, so
		// these notes appear exactly when saving will supersede that letter.
		if (vm.Form.ConfirmOnSave) {
			vm.AddMessage(MessageType.Info, "<strong>Note:</strong> This new Letter has been pre-populated with values from the existing active Letter. Please double-check all values carefully.");
			vm.AddMessage(MessageType.Warning, "<strong>Warning:</strong> There are other letters associated with this Milestone. Clicking <strong>SAVE</strong> will set all previous letters to a Superseded status.");
		}

		await FillEditLookupValues(vm);
		// A null letter tells the status lookup that the form is new; the milestone and the admin
		// flag narrow the choices.
		vm.LetterStatuses = await GetAvailableLetterStatuses(null, mil, _userService.User.IsAdmin());

		return vm;
	}

	public async Task<LettersEditViewModel> GetEditAsync(int id) {

		var vm = new LettersEditViewModel();

		var let = await GetLetterAsync(id);

		vm.Form = _mapper.Map<LetterData>(let);
		// Superseded letters can still be opened for editing; the warning points users to the
		// active letter instead.
		if (vm?.Form?.Status == "Superseded") {
			vm.AddMessage(MessageType.Warning, "<strong>WARNING:</strong> This letter has been superseded. If current data is being entered please edit the active letter.");
		}
		await FillEditLookupValues(vm);

		vm.LetterStatuses = await GetAvailableLetterStatuses(let, let.Milestone, _userService.User.IsAdmin());

		return vm;
	}

	public async Task<RepoResult> PostCreateAsync(LetterData form) {
		string? modBy = _userService.User?.Identity?.Name;

		// Validation runs before any entity is built, so a failing form returns its errors and
		// nothing is added to the context.
		RepoResult preValid = await ValidateLetterData(form);

		if (preValid.Errors.Any()) { return preValid; }

		Letter newLet = new Letter() {
			MilestoneId = form.MilestoneId,
			LetterType = form.LetterType,
			Status = form.Status,
			LetterDate = form.LetterDate,
			ResponseDate = form.ResponseDate,
			ResponseDeadline = form.ResponseDeadline,
			StartDate = form.StartDate,
			EndDate = form.EndDate,
			EarlyLeave = form.EarlyLeave,
			EarlyTuitionAssistance = form.EarlyTuitionAssistance,
			OtherAgreementTerms = form.OtherAgreementTerms,
			Notes = form.Notes,
			CoursesPerYear = form.CoursesPerYear,
			BenefitsEligibility = form.BenefitsEligibility,
			FTE = form.FTE,
			IsRenewable = form.IsRenewable,
			ModifiedBy = modBy,
			ModifiedOn = DateTime.Now
		};

		// Each selected person id becomes a Signatory row attached through the navigation
		// property, so EF Core sets the letter id when the letter is inserted.
		foreach (int id in form.LetterSignatories) {
			var ls = new LetterStakeholder() {
				PersonId = id,
				Letter = newLet,
				StakeholderRole = LetterStakeholderRole.Signatory.ToString(),
				ModifiedBy = modBy,
				ModifiedOn = DateTime.Now
			};
			newLet.LetterStakeholders.Add(ls);
		}

		// Funding rows are written only for users who may write salary data; for others the
		// submitted funding is ignored and the new letter has none. Rows flagged "D" were removed
		// in the form and are skipped.
		if (_userService.User.CanWrite("Salary Data")) {
			foreach (var row in form.LetterFunding.Where(x => x.Action != "D")) {
				var newFund = new LetterFunding {
					Type = row.Type,
					Amount = row.Amount,
					Unit = row.Unit,
					Frequency = row.Frequency,
					Duration = row.Duration,
					Description = row.Description,
					ModifiedBy = modBy,
					ModifiedOn = DateTime.Now
				};
				newLet.LetterFunding.Add(newFund);
			}
		}

		// Appointment rows are kept for every user, again skipping rows flagged "D".
		foreach (var row in form.LetterAppointments.Where(x => x.Action != "D")) {
			var newAppt = new LetterAppointment {
				LetterId = form.Id,
				AcademicUnitId = row.AcademicUnitId,
				Rank = row.Rank,
				ApptType = row.ApptType,
				ModifiedBy = modBy,
				ModifiedOn = DateTime.Now
			};
			newLet.LetterAppointments.Add(newAppt);
		}
		// For an accepted ladder offer, the letter's start and end dates are copied to the
		// milestone's case unless that date is locked there; a milestone with no case is left
		// alone.
		if (newLet.LetterType == "Ladder Offer" && newLet.Status == "Formally Accepted") {
			var mil = await _db.Milestones.FirstOrDefaultAsync(x => x.Id == newLet.MilestoneId && x.CaseId != null);
			var cs = mil?.Case;
			if (cs != null) {
				if (!cs.IsFutureApptStartDateLocked) {
					cs.FutureApptStartDate = newLet.StartDate;
				}
				if (!cs.IsFutureApptEndDateLocked) {
					cs.FutureApptEndDate = newLet.EndDate;
				}
			}
		}
		// This runs before the new letter is added to the context, so the superseding pass only
		// touches letters the milestone already had: an existing letter dated on or before the new
		// one becomes Superseded, while one dated after it stays active.
		UpdateRelatedLetterData(form);
		_db.Letters.Add(newLet);
		// The status trigger runs before saving, so whatever it changes is committed by the same
		// UpdateDbAsync call.
		await LetterStatusChangeTrigger(newLet, form, modBy);

		var rr = await UpdateDbAsync();

		// The new id is read after the save, because the database assigns it on insert.
		rr.NewId = newLet.Id;
		return rr;
	}

	///<summary>Post the edited letter data to the database.</summary>
	public async Task<RepoResult> PostEditAsync(LetterData form) {
		string? modBy = _userService.User?.Identity?.Name;
		string? redirectTo = null;

		RepoResult preValid = await ValidateLetterData(form);

		if (preValid.Errors.Any()) { return preValid; }

		var let = await GetLetterAsync(form.Id);

		// The stored status is captured before the form overwrites it, so the trigger below runs
		// only on a real status change.
		var isLetterStatusChanged = let.Status != form.Status;

		if (form.LetterType == "Retention" && form.Status == "Declined") {
			// Requires Departure
			if (let.Milestone.DepartureId == null) {
				// A declined retention with no departure yet sends the user on to the departure
				// form for this milestone; the save itself still goes ahead.
				redirectTo = GetRedirectUrl("/Departures/Edit/0", MessageType.Info, $"Due to the unsuccessful Retention, please enter a Departure.",new Dictionary<string, string> { { "milestoneId", let.MilestoneId.ToString() } });
			}
		}

		if (form.LetterType == "Ladder Offer" && form.Status == "Declined") {
			// Requires After Institution
			if (let.Milestone.AfterInstitutionId == null && string.IsNullOrEmpty(let.Milestone.AfterInstitutionOther)) {
				// Likewise, a declined ladder offer with neither an after-institution id nor free
				// text redirects to the offer edit page so that one can be entered.
				redirectTo = GetRedirectUrl($"/Letters/EditOffer/{let.MilestoneId}", MessageType.Info, $"Due to this offer being declined, please enter an after institution.",null);
			}
		}

		// Letter fields
		let.LetterType = form.LetterType;
		let.Status = form.Status;
		let.LetterDate = form.LetterDate;
		let.ResponseDate = form.ResponseDate;
		let.ResponseDeadline = form.ResponseDeadline;
		let.StartDate = form.StartDate;
		let.EndDate = form.EndDate;
		let.EarlyLeave = form.EarlyLeave;
		let.EarlyTuitionAssistance = form.EarlyTuitionAssistance;
		let.OtherAgreementTerms = form.OtherAgreementTerms;
		let.Notes = form.Notes;
		let.CoursesPerYear = form.CoursesPerYear;
		let.BenefitsEligibility = form.BenefitsEligibility;
		let.FTE = form.FTE;
		let.IsRenewable = form.IsRenewable;

		let.ModifiedBy = modBy;
		let.ModifiedOn = DateTime.Now;

		// Stakeholder children
		List<LetterStakeholder> rem = new List<LetterStakeholder>();
		foreach (var stake in let.LetterStakeholders) {
			// Only Signatory rows are compared with the form; stakeholders with other roles are
			// kept as they are.
			if (stake.StakeholderRole == LetterStakeholderRole.Signatory.ToString()) {
				if (!(form?.LetterSignatories?.Contains(stake.PersonId) ?? false)) {
					rem.Add(stake);
				}
			}
		}
		_db.RemoveRange(rem);

		// This query is deferred, so each Contains re-reads the collection and sees rows added
		// earlier in the loop; an id listed twice, such as [5, 5] with 5 not yet stored, is added
		// only once.
		var existingSigIDs = let.LetterStakeholders.Where(s => s.StakeholderRole == LetterStakeholderRole.Signatory.ToString()).Select(s => s.PersonId);
		foreach (var pId in form.LetterSignatories) {
			if (!existingSigIDs.Contains(pId)) {
				let.LetterStakeholders.Add(new LetterStakeholder() {
					PersonId = pId,
					LetterId = let.Id,
					StakeholderRole = LetterStakeholderRole.Signatory.ToString(),
					ModifiedBy = modBy,
					ModifiedOn = DateTime.Now
				});
			}
		}

		// Funding children
		if (_userService.User.CanWrite("Salary Data")) {
			// Each submitted row's Id and Action decide its fate: Id 0 with "C" or "U" is
			// inserted, a stored Id with "U" overwrites that row, and a stored Id with "D" deletes
			// it, while a stored row marked "C" is left as is.
			foreach (var fund in form.LetterFunding) {
				// Add
				if ((fund.Id == 0) && (fund.Action == "C" || fund.Action == "U")) {
					var newFund = new LetterFunding {
						Type = fund.Type,
						Amount = fund.Amount,
						Unit = fund.Unit,
						Frequency = fund.Frequency,
						Duration = fund.Duration,
						Description = fund.Description,
						ModifiedBy = modBy,
						ModifiedOn = DateTime.Now
					};
					let.LetterFunding.Add(newFund);

					// Update
				} else if (fund.Action == "U") {
					// Single requires the id to belong to this letter's loaded funding rows; an id
					// from another letter throws.
					var orig = let.LetterFunding.Single(f => f.Id == fund.Id);
					orig.Type = fund.Type;
					orig.Amount = fund.Amount;
					orig.Unit = fund.Unit;
					orig.Frequency = fund.Frequency;
					orig.Duration = fund.Duration;
					orig.Description = fund.Description;
					orig.ModifiedBy = modBy;
					orig.ModifiedOn = DateTime.Now;

				} else if (fund.Action == "D") {
					// Delete
					var orig = let.LetterFunding.Single(f => f.Id == fund.Id);
					_db.LetterFunding.Remove(orig);
				}
			}
		}

		// Appointment Children
		foreach (var appt in form.LetterAppointments) {
			// Add
			if ((appt.Id == 0) && (appt.Action == "C" || appt.Action == "U")) {
				// Appointments follow the same Id and Action rules as funding but are written for
				// every user, not only those with salary-data rights.
				var newAppt = new LetterAppointment {
					LetterId = form.Id,
					AcademicUnitId = appt.AcademicUnitId,
					Rank = appt.Rank,
					ApptType = appt.ApptType,
					ModifiedBy = modBy,
					ModifiedOn = DateTime.Now
				};
				let.LetterAppointments.Add(newAppt);

				// Update
			} else if (appt.Action == "U") {
				var orig = let.LetterAppointments.Single(f => f.Id == appt.Id);
				orig.AcademicUnitId = appt.AcademicUnitId;
				orig.Rank = appt.Rank;
				orig.ApptType = appt.ApptType;
				orig.ModifiedBy = modBy;
				orig.ModifiedOn = DateTime.Now;

				// Delete
			} else if (appt.Action == "D") {
				var orig = let.LetterAppointments.Single(f => f.Id == appt.Id);
				_db.LetterAppointments.Remove(orig);
			}
		}
		// On edit, dates are copied to the case only when its type is "External Appointment", and
		// each date's lock is still respected.
		if (let.LetterType == "Ladder Offer" && let.Status == "Formally Accepted") {
			if (let.Milestone?.Case != null) {
				var cs = let.Milestone.Case;
				if (cs.CaseType == "External Appointment") {
					if (!cs.IsFutureApptStartDateLocked) {
						cs.FutureApptStartDate = let.StartDate;
					}
					if (!cs.IsFutureApptEndDateLocked) {
						cs.FutureApptEndDate = let.EndDate;
					}
				}
			}
		}
		// For an existing letter form.Id is non-zero, so this call supersedes nothing.
		UpdateRelatedLetterData(form);

		var result = await UpdateDbAsync();
		// The letter is saved first; the status trigger runs only when the status changed, and a
		// second save follows only when the trigger returns true.
		if (!preValid.Errors.Any() & isLetterStatusChanged) {
			if (await LetterStatusChangeTrigger(let, form, modBy)) {
				result = await UpdateDbAsync();
			}
		}
		// The redirect chosen above is attached to the result even when the save reports errors.
		result.RedirectTo = redirectTo;
		return result;
	}

	public async Task<OffersViewModel> GetOffersAsync(OffersViewModel.OffersFilters filters) {

		// A null filter object is replaced with defaults so the query below can read it safely.
		if (filters == null) {
			filters = new OffersViewModel.OffersFilters();
		}

		var vm = new OffersViewModel();
		vm.Filters = filters;
		// When the filters were not actually submitted, the view keeps the object it was given,
		// but filtering uses fresh defaults.
		if (!filters.ReallyExists) {
			filters = new OffersViewModel.OffersFilters();
		}
		await FillOffersLookups(vm);

		// Only milestones with an offer status count as offers; the status list filter is applied
		// inside the database query when one is given.
		var qry = GetOffersQuery()
					.Where(m => !string.IsNullOrEmpty(m.OfferStatus))
					.WhereIf(!filters.OfferStatuses.IsNullOrEmpty(), m => filters.OfferStatuses.Contains(m.OfferStatus));

		var res = await qry.ToListAsync();

		// Name matching is applied to the loaded list rather than in the database query.
		if (!filters.Name.IsNullOrEmpty()) {
			res = res.Where(m => m.Person.IsNameMatch(filters.Name)).ToList();
		}
		foreach (var m in res) {
			// Retention letters are dropped from each milestone before mapping, so the mapped
			// offer sees only its non-retention letters.
			m.Letters = m.Letters.Where(l => l.LetterType != "Retention").ToList();
		}
		vm.Offers = _mapper.Map<List<OffersViewModel.Offer>>(res);

		// The remaining filters run on the mapped offers. Divisions match by substring of
		// DivisionDisplay, and ranks are one "; "-joined string, so "Professor; Associate
		// Professor" matches a filter on either rank. Date filters parse their range text with
		// DateRangeFilter, and an empty filter lets every row through.
		vm.Offers = (from m in vm.Offers
					 where filters.Divisions.IsNullOrEmpty() || filters.Divisions.Any(j => m.DivisionDisplay?.Contains(j) ?? false)
					 where filters.DepartmentIds.IsNullOrEmpty() || m.DeptIds.Any(d => filters.DepartmentIds.Contains(d))
					 where filters.Ranks.IsNullOrEmpty() || m.Rank.Split("; ").Any(r => filters.Ranks.Contains(r))
					 where String.IsNullOrEmpty(filters.LetterDate) || new DateRangeFilter(filters.LetterDate).Matches(m.LetterDate)
					 where String.IsNullOrEmpty(filters.ResponseDate) || new DateRangeFilter(filters.ResponseDate).Matches(m.ResponseDate)
					 where String.IsNullOrEmpty(filters.ResponseDeadline) || new DateRangeFilter(filters.ResponseDeadline).Matches(m.ResponseDeadline)
					 where String.IsNullOrEmpty(filters.StartDate) || new DateRangeFilter(filters.StartDate).Matches(m.StartDate)
					 orderby m.LetterDate descending, m.Name
					 select m).ToList();
		return vm;
	}

	private async Task FillOffersLookups(OffersViewModel vm) {
		vm.Divisions = await GetFASDivisionSelectsAsync();
		vm.Departments = await GetDepartmentsLOVAsync();
		vm.Ranks = await GetLookupSelectListItemsAsync(LookupType.LetterAppointmentRank);
		vm.OfferStatuses = await GetOfferStatusesAsync(false);
	}

	public async Task<OfferViewModel> GetCreateOfferAsync(int? candidateId) {

		// Without a candidate the form is a blank draft offer for the current initiation year.
		var vm = new OfferViewModel();
		vm.Form = new OfferViewModel.Milestone() {
			InitiationYear = DateTime.Now.GetInitiationYear(),
			OfferStatus = "Drafting Offer"
		};

		if (candidateId != null) {
			// Verify that this candidate doesn't already have an offer, if so edit it
			var can = await _db.Applicants
				.Include(x => x.Search)
				.Include(x => x.Person.Milestones).ThenInclude(x => x.Search)
				.Include(x => x.Person.Milestones).ThenInclude(x => x.Letters).ThenInclude(x => x.LetterFunding)
				.Include(m => m.Person.Milestones).ThenInclude(m => m.Case)
				.Include(m => m.Person.Appointments).ThenInclude(a => a.AcademicUnit)
				.SingleAsync(x => x.Id == candidateId.Value);

			// A milestone the candidate already has for that same search is reopened for editing.
			// Otherwise the form is prefilled from the candidate and the search, with statuses
			// chosen by search and person. An unknown candidate id throws in SingleAsync.
			var mil = can.Person.Milestones.FirstOrDefault(m => m.SearchId != null && m.SearchId == can.SearchId);
			if (mil != null) {
				vm.Form = _mapper.Map<OfferViewModel.Milestone>(mil);
				vm.OfferStatuses = await GetAvailableOfferStatuses(mil);
			} else {
				vm.Form.PersonId = can.Person.Id;
				vm.Form.PersonName = can.Person.GetMassiveName();
				vm.Form.CandidateId = can.Id;

				vm.Form.SearchId = can.SearchId;
				vm.Form.SearchDisplay = can.Search?.GetSearchString();

				vm.OfferStatuses = await GetAvailableOfferStatuses(can.SearchId, can.PersonId);
			}
		}
		return vm;
	}

	public async Task<OfferViewModel> GetOfferAsync(int milestoneId) {

		var vm = new OfferViewModel();
		// A zero or unknown id returns an empty view model rather than throwing.
		if (milestoneId == 0) {
			return vm;
		}
		var mil = await _db.Milestones

			.Include(m => m.Search.SearchesAcademicUnits).ThenInclude(x => x.AcademicUnit)
			.Include(m => m.Letters).ThenInclude(l => l.LetterFunding)
			.Include(m => m.Letters).ThenInclude(l => l.LetterAppointments).ThenInclude(la => la.AcademicUnit)
			.Include(i => i.Person.Appointments).ThenInclude(a => a.AcademicUnit)
			.Include(i => i.Person.Applicants).ThenInclude(a => a.Search)
			.Include(m=> m.Case.Votes).ThenInclude(v=>v.AcademicUnit)
			.Include(m => m.BeforeInstitution)
			.Include(m=> m.AfterInstitution)
			.FirstOrDefaultAsync(m => m.Id == milestoneId);

		if (mil == null) {
			return vm;
		}
		vm.Form = _mapper.Map<Milestone, OfferViewModel.Milestone>(mil);
		if (mil?.Person?.Applicants != null) {
			// Candidate details appear only when the person applied to this milestone's search.
			// The first such application is used, and its after-institution and offer status are
			// replaced with the milestone's values.
			if (mil.Person.Applicants.Any(x => x.SearchId == mil?.SearchId)) {
				vm.Candidate = new CandidateViewModel() {
					Form = _mapper.Map<Applicant, CandidateViewModel.Candidate>(mil.Person.Applicants.First(x => x.SearchId == mil?.SearchId))
				};
				vm.Candidate.Form.AfterInstitutionId = mil.AfterInstitutionId;
				vm.Candidate.Form.AfterInstitutionName = mil.AfterInstitution?.SchoolName;
				vm.Candidate.Form.AfterInstitutionOther = mil.AfterInstitutionOther;
				vm.Candidate.Form.OfferStatus = mil.OfferStatus;
			}
		}
		// The milestone's current status is merged into the available statuses, so the value
		// already stored is part of the list.
		vm.OfferStatuses = (await GetAvailableOfferStatuses(mil)).UnionCurrentValue(mil.OfferStatus);
		return vm;

	}

	public async Task<RepoResult> PostCreateOfferAsync(OfferViewModel.Milestone form) {

		string? modBy = _userService.User?.Identity?.Name;

		// PersonId must be present, or .Value throws. The Search entity is loaded and attached so
		// the trigger below can reach it before the first save.
		var mil = new Milestone() {
			InitiationYear = DateTime.Now.GetInitiationYear(),
			PersonId = form.PersonId.Value,
			OfferStatus = form.OfferStatus,
			ModifiedBy = modBy,
			ModifiedOn = DateTime.Now,
			SearchId = form.SearchId,
			Search = form.SearchId.HasValue ? await _db.Searches.FindAsync(form.SearchId.Value) : null
		};

		_db.Milestones.Add(mil);

		// The trigger runs before saving, so its changes commit together with the new milestone.
		await TriggerSearchStatusChangeOnOfferStatusUpdate(mil, form.OfferStatus, modBy);

		var res = await UpdateDbAsync();
		res.NewId = mil.Id;
		return res;
	}

	public async Task<RepoResult> PostEditOfferAsync(OfferViewModel.Milestone form) {

		string? userName = _userService.User?.Identity?.Name;
		var getMil = _db.Milestones.Include(m => m.Search).SingleAsync(m => m.Id == form.Id);
		getMil.Wait();
		var mil = getMil.Result;

		// The search trigger runs only when a stored status changes to a different non-empty one.
		// It runs before the new status is written, so the milestone still holds its old status.
		if (!string.IsNullOrEmpty(mil.OfferStatus) && !string.IsNullOrEmpty(form.OfferStatus) && mil.OfferStatus != form.OfferStatus) {

			await TriggerSearchStatusChangeOnOfferStatusUpdate(mil, form.OfferStatus, userName);

		}
		// A search link is set only on a milestone that lacks one; an existing link is never
		// replaced.
		if (!mil.SearchId.HasValue) {
			if (form.SearchId.HasValue) {
				mil.SearchId = form.SearchId;
			}
		}
		mil.AfterInstitutionId = form.AfterInstitutionId;
		mil.AfterInstitutionOther = form.AfterInstitutionOther?.Trim();
		mil.OfferStatus = form.OfferStatus;
		mil.ModifiedOn = DateTime.Now;
		mil.ModifiedBy = userName;

		var res = await UpdateDbAsync();
		res.NewId = mil.Id;
		return res;
	}

	public async Task<bool> DeleteOfferAsync(int id) {

		var off = await _db.Milestones.Include(x => x.Letters).FirstOrDefaultAsync(x => x.Id == id);

		// Deletion is refused when the id is unknown, when the milestone has no offer status, or
		// when it links to a retention, departure or case; each of these returns false with
		// nothing changed.
		if (off == null) { return false; }
		if (string.IsNullOrEmpty(off.OfferStatus)) { return false; }
		if (off.RetentionId != null || off.DepartureId != null || off.CaseId != null) {
			return false;
		}
		// Every letter is removed through DeleteLetterAsync before the milestone itself, and the
		// save calls SaveChangesAsync directly rather than UpdateDbAsync.
		foreach (var row in off.Letters) {
			await DeleteLetterAsync(row.Id);
		}
		_db.Milestones.Remove(off);

		await _db.SaveChangesAsync();
		return true;

	}

	private async Task<RepoResult> ValidateLetterData(LetterData letter) {

		// Errors collect in one RepoResult; those keyed "Form.ResponseDate" attach to that input,
		// and the others carry only a message.
		var errors = new RepoResult();

		// These four statuses require a Response Date.
		if (new string[] { "Informally Accepted", "Formally Accepted", "Declined", "Superseded" }.Contains(letter.Status)) {
			if (letter.ResponseDate == null) {
				errors.AddError("Form.ResponseDate", "Response Date is required.");
			}
		}
		if(letter.ResponseDate != null) {
			if (letter.LetterDate != null) {
				// A response on the same day as the letter is allowed; only a letter date later
				// than the response date fails.
				if (letter.LetterDate.Value > letter.ResponseDate.Value) {
					errors.AddError("Form.ResponseDate", "Response Date cannot precede Letter Date.");
				}
			}
		}
		if(letter.ResponseDate != null && letter.Status == "Letter Sent") {
			errors.AddError("Please clear Response Date or update Letter Status.");
		}
		// Rows flagged "D" are left out of the counts, so a Primary row deleted and replaced in
		// the same submission is not counted twice.
		var primCount = letter.LetterAppointments.Count(x => x.ApptType == "Primary" && x.Action != "D");
		var jointCount = letter.LetterAppointments.Count(x => x.ApptType == "Fully Joint" && x.Action != "D");
		if(primCount > 1) {
			errors.AddError("Only one Primary appointment is allowed per letter.");
		}
		if (primCount > 0 && jointCount > 0) {
			errors.AddError("Primary and Fully Joint appointments cannot be mixed.");
		}
		// The rank check reads the database only when every form check has passed.
		if (errors.Errors.Count == 0) { //If all checks above pass then this 'if' will pass and load 'mil' with db values
			var mil = await _db.Milestones.Include(x => x.Case).FirstOrDefaultAsync(x => x.Id == letter.MilestoneId);
			// Read && before ||: the outer test passes when no appointment has rank "Professor",
			// or when the case targets "PROF" and its next step is a vote or Finished. The inner
			// test does the same for "Associate Professor Tenure" and "AOPT", and only passing
			// both returns with no error. Example: a Professor appointment, no tenure appointment,
			// and a case with ToRank "PROF" and NextStep "Finished" passes.
			if (!(letter?.LetterAppointments?.Any(x => x.Rank == "Professor")).GetValueOrDefault()
					|| mil.CaseId != null
					&& mil.Case.ToRank == "PROF"
					&& new[] { "JBPO Vote", "Corporation Vote", "Finished" }.Contains(mil.Case.NextStep)) {
				if (!(letter?.LetterAppointments?.Any(x => x.Rank == "Associate Professor Tenure")).GetValueOrDefault()
						|| mil.CaseId != null
						&& mil.Case.ToRank == "AOPT"
						&& new[] { "JBPO Vote", "Corporation Vote", "Finished" }.Contains(mil.Case.NextStep)) {
					return errors;
				}
			}
			errors.AddError("Please check to make sure there is a completed TAC case with the correct rank.");
		}
		return errors;

	}

	private void UpdateRelatedLetterData(LetterData form) {
		string? modBy = _userService.User?.Identity?.Name;
		var mod = DateTime.Now;
		// Supersede any earlier letters for this Milestone when a new letter is added
		var mil = _db.Milestones
			.Include(m => m.Letters)
			.Include(m => m.Retention)
			.Include(m => m.Search)
			.Single(m => m.Id == form.MilestoneId);
		// Only a new letter that is not itself Superseded supersedes others. It affects each
		// active letter of the milestone dated on or before it. A null date on either side
		// compares false, so undated letters are left alone.
		if (form.Id == 0 && form.Status != "Superseded") {
			foreach (var rec in mil.Letters.Where(l => l.Id != form.Id && l.Status != "Superseded" && l.LetterDate <= form.LetterDate)) {
				rec.Status = "Superseded";
				rec.ModifiedBy = modBy;
				rec.ModifiedOn = mod;
			}
		}
	}

	///<summary>Fill the lookup lists in the given view model.</summary>
	private async Task FillEditLookupValues(LettersEditViewModel vm) {

		vm.CoursesPerYearOptions = GetCoursesPerYearOptions();
		vm.LetterFundingTypes = await GetLookupSelectListItemsAsync(LookupType.LetterFundingType);
		vm.LetterFundingFrequencies = await GetLookupSelectListItemsAsync(LookupType.LetterFundingFrequency);
		vm.LetterApptRanks = await GetLookupSelectListItemsAsync(LookupType.LetterAppointmentRank);
		vm.LetterApptTypes = await GetLookupSelectListItemsAsync(LookupType.LetterAppointmentType);

		vm.Departments = await GetDepartmentsLOVAsync();

		// Signatories

		var signatories = await GetLetterStakeholderLookupsAsync((int)LetterStakeholderRole.Signatory);
		// Signatory choices merge the configured signatory lookup with people who hold
		// academic-unit roles on the letter date, or on today's date when the letter is undated.
		var union = signatories.UnionSelectLists(await GetLetterStakeholderLookupsFromAURolesAsync(vm.Form.LetterDate ?? DateTime.Now));
		// Signatories already on the letter are added as well, so a saved choice stays selectable
		// even when neither lookup returns that person now.
		if (vm.Form.LetterStakeholders?.Any(x => x.StakeholderRole == LetterStakeholderRole.Signatory.ToString()) ?? false) {
			union = union.UnionSelectLists(
				vm.Form.LetterStakeholders.Where(x => x.StakeholderRole == LetterStakeholderRole.Signatory.ToString())
							.Select(x => new SelectListItem(x.Person.GetMassiveName(), x.PersonId.ToString()))
			);
		}

		vm.Signatories = union.OrderBy(x => x.Text);
	}

	///<summary>Load the milestone with the data needed to create a new letter.</summary>
	private async Task<Milestone> GetMilestoneForNewLetter(int milestoneId) {

		// SingleAsync throws when no milestone has the id; the letters, retention link and person
		// appointments loaded here feed the new-letter defaults.
		return await _db.Milestones.Include(m => m.Letters)
							.Include(m => m.Retention)
							.Include(m => m.Case)
							.Include(m => m.Search)
							.Include(m => m.Person.Appointments).ThenInclude(a => a.AcademicUnit)
							.SingleAsync(m => m.Id == milestoneId);
	}

	private async Task<LetterData> GetNewLetterByMilestone(Milestone mil) {
		var newLet = new LetterData() {
			MilestoneId = mil.Id,
			Milestone = mil,
			Status = "Draft Letter",
			PersonName = mil.Person.GetMassiveName()
		};
		// Set letter type
		if (mil.RetentionId != null) {
			newLet.LetterType = "Retention";
		} else {
			newLet.LetterType = "Ladder Offer";
		}
		// Kind of horrible - setting defaults based on most recent letter, if available
		var lastLet = mil.Letters
						.OrderByDescending(x => x.Id)
						.FirstOrDefault(l => l.Status != "Superseded");

		// When one exists, the newest non-Superseded letter by Id replaces these defaults
		// entirely, including its type. It is reloaded with its full graph so every child row maps
		// across.
		if (lastLet != null) {
			var lastLetter = await GetLetterAsync(lastLet.Id);
			newLet = _mapper.Map<LetterData>(lastLetter);
			// Ids are zeroed and child rows marked "C" so the save paths treat each copied row as
			// new; dates and status are cleared so the copy starts as an unsent draft.
			newLet.Id = 0;
			newLet.Status = "Draft Letter";
			newLet.ConfirmOnSave = true;
			newLet.LetterDate = null;
			newLet.ResponseDate = null;
			foreach (var row in newLet.LetterStakeholders) {
				row.Id = 0;
				row.LetterId = 0;
			}
			foreach (var row in newLet.LetterAppointments) {
				row.Id = 0;
				row.Action = "C";
			}
			foreach (var row in newLet.LetterFunding) {
				row.Id = 0;
				row.LetterId = 0;
				row.Action = "C";
			}
		}
		return newLet;
	}

	private async Task<Letter> GetLetterAsync(int id) {

		// Returns null when no letter has the id. The includes cover what the mapper, the status
		// lists and PostEditAsync read, such as the milestone's case, retention and person
		// appointments.
		return await _db.Letters
				.Include(r => r.Milestone.Person.Appointments).ThenInclude(a => a.AcademicUnit)
				.Include(r => r.Milestone.Search.SearchApprovals)
				.Include(r => r.Milestone.Retention)
				.Include(r => r.Milestone.Case)
				.Include(l => l.LetterFunding)
				.Include(l => l.LetterStakeholders).ThenInclude(l => l.Person)
				.Include(l => l.LetterAppointments).ThenInclude(l => l.AcademicUnit)
				.FirstOrDefaultAsync(r => r.Id == id);
	}

	private IEnumerable<SelectListItem> GetCoursesPerYearOptions() {
		// A fixed list of choices, in which the "+" variants are separate options from the bare
		// numbers.
		var opts = new List<string>() { "1+", "2", "2+", "2.5+", "3", "3+", "4", "6" };
		return opts.ToSelectListItems();
	}
}
