/*
 * Builds the view models for the candidate (Applicant) and Person screens, and saves the forms
 * posted back from them, through the inherited `_db` context and the base-class lookup helpers.
 * The read methods load entity graphs with `Include` chains and apply the filters the query can
 * express with `WhereIf`. They then filter the loaded list in memory and map the result to view
 * models with AutoMapper. The candidate save methods copy trimmed form values onto the Applicant
 * and also onto its linked Person. When the offer status is anything other than "Shortlisted",
 * they create or update the Milestone for that Person and Search. Every save goes through
 * `UpdateDbAsync`, and the create methods read database-generated ids back only after that await
 * completes.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Porter.App.Extensions;
using Porter.App.Services;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Persons;
using Porter.App.ViewModels.Milestones;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;

namespace Porter.App.Repositories
{
    /// <summary>
    /// Data Repository for managing Persons and their Applicant records
    /// </summary>
    public class PersonsRepository : Repository
    {
        /// <summary>
        /// Turns loaded entity graphs into view-model classes. The `Include` chains in each getter
        /// decide which navigation properties are filled before mapping.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the current user's identity name, which every save method writes into
        /// `ModifiedBy`. With no user, `ModifiedBy` is stored as null.
        /// </summary>
        private readonly IUserResolverService _userService;

        /// <summary>
        /// Constructor for Persons repository.
        /// </summary>
        public PersonsRepository(PorterDbContext db, IMapper mapper, IUserResolverService userService)
            : base(db)
        {
            _mapper = mapper;
            _userService = userService;
        }

        /// <summary>
        /// Populates the Candidates view model for the given filters
        /// </summary>
        public async Task<CandidatesViewModel> GetCandidatesAsync(CandidatesViewModel.CandidateFilters filters)
        {
            // Builds the candidate list in three stages: a database query with conditional
            // filters, in-memory name and division filters, and then the lookup lists and
            // AutoMapper projection.
            var vm = new CandidatesViewModel();

            // Replacing a null filter object lets the later `filters.*` reads run without null
            // checks, and gives the view a filter object to bind to.
            if (filters == null)
            {
                filters = new CandidatesViewModel.CandidateFilters();
            }
                
            vm.Filters = filters;

            // The includes load what both the mapper and the division filter below read: search
            // units with their AcademicUnit, and milestone letters with their appointments' units.
            // For the offer-status filter, a candidate passes in two cases. The first is when
            // "Shortlisted" is selected and the person has no milestone for this search with a
            // non-empty status. The second is when some milestone for this search has a selected
            // status. Example: with filters {"Shortlisted", "X"}, a candidate with no milestone
            // passes, and one whose milestone status is "Y" fails.
            var candidates = await _db.Applicants.AsQueryable()
                .Include(a => a.Person.Milestones)
                    .ThenInclude(s => s.Case.Votes)
                    .ThenInclude(v => v.AcademicUnit)
                .Include(x => x.Search.SearchesAcademicUnits)
                    .ThenInclude(sa => sa.AcademicUnit)
                .Include(a => a.Person.Milestones)
                    .ThenInclude(m => m.BeforeInstitution)
                .Include(a => a.Person.Milestones)
                    .ThenInclude(m => m.AfterInstitution)
                .Include(a => a.Person.Milestones)
                    .ThenInclude(m => m.Letters)
                    .ThenInclude(l => l.LetterAppointments)
                    .ThenInclude(la => la.AcademicUnit)
                .Include(m => m.Person.Appointments)
                    .ThenInclude(a => a.AcademicUnit)
                .WhereIf(!filters.DepartmentIds.IsNullOrEmpty(), c => c.Search.SearchesAcademicUnits.Any(sa => filters.DepartmentIds.Contains(sa.AcademicUnitId)))
                .WhereIf(!filters.OfferStatuses.IsNullOrEmpty(), c => (
                        (filters.OfferStatuses.Contains("Shortlisted") && 
                            !c.Person.Milestones.Any(mil => mil.SearchId == c.SearchId && (!string.IsNullOrEmpty(mil.OfferStatus))))
                        || c.Person.Milestones.Any(m => m.SearchId == c.SearchId && filters.OfferStatuses.Contains(m.OfferStatus)))
                )
                .WhereIf(filters.FASSearchId.HasValue, c => c.Search.FASSearchId == filters.FASSearchId.Value)
                .ToListAsync();

            // Filter by Name
            if (!filters.Name.IsNullOrEmpty())
            {
                // This runs on the already loaded list, so it only narrows rows that passed the
                // department, offer-status and search filters in the database query.
                candidates = candidates.Where(c => c.Person.IsNameMatch(filters.Name)).ToList();
            }

            // Filter by Division
            if (!filters.Divisions.IsNullOrEmpty())
            {
                // A candidate passes if any academic unit on its search belongs to a listed
                // division. Failing that, it passes if a milestone for the same search has an
                // active letter whose appointments point to a listed division. A null Milestones
                // collection ends in `?? false`, which drops the candidate.
                candidates = candidates.Where(c =>
                {
                    // Find division in search, if in search, option is valid
                    if (c.Search.SearchesAcademicUnits.Any(sa => filters.Divisions!.Contains(sa.AcademicUnit.FASDivisionName!)))
                        return true;

                    // If in search, find division from current or single letter on milestone.  If no letter, no division available.
                    return c.Person.Milestones?
                        .Where(mil => c.SearchId == mil.SearchId)
                        .Any(mil =>
                        {
                            // A milestone with no active letter contributes nothing, so the
                            // candidate then depends on another milestone for the same search.
                            var letter = mil.GetActiveLetter();
                            return letter != null && letter.LetterAppointments.Any(y => filters.Divisions.Contains(y.AcademicUnit.FASDivisionName!));
                        }) ?? false;
                }).ToList();
            }


            // The lookup lists are filled whether or not any candidate matched, so the filter
            // drop-downs still render on an empty result.
            vm.Divisions = await GetFASDivisionSelectsAsync();
            vm.Departments = await GetDepartmentsLOVAsync();
            vm.OfferStatuses = await GetOfferStatusesAsync();

            // Populate results using AutoMapper
            vm.Candidates = _mapper.Map<IEnumerable<CandidatesViewModel.Candidate>>(candidates);

            return vm;
        }

        /// <summary>
        /// Populates the Create Candidate view model
        /// </summary>
        public async Task<CandidateViewModel> GetCreateCandidateAsync(int milestoneId)
        {
            // With a positive `milestoneId` the form is prefilled from that milestone. Otherwise
            // it is a blank manual entry.
            var vm = new CandidateViewModel();

            // Fills every select list except `OfferStatuses`, which depends on the milestone and
            // is set just below.
            await FillCandidateLookupValuesAsync(vm);

            // Zero or a negative id means there is no milestone to start from.
            if (milestoneId > 0)
            {
                // Loads the milestone with its person, appointments, search units, search
                // applicants, before-institution, case and letters. This is the graph the mapper
                // and the offer-status lookup read.
                var mil = await GetMilestoneForNewApplicantAsync(milestoneId);

                // Uses the base-class overload that works out the allowed statuses from the
                // milestone itself.
                vm.OfferStatuses = await GetAvailableOfferStatuses(mil);
                vm.Form = _mapper.Map<CandidateViewModel.Candidate>(mil);

                // Display warning if this is a WD person
                if (mil?.Person?.IsInWorkday == true)
                {
                    vm.AddMessage(MessageType.Info, "<strong>INFO:</strong> This Candidate is attached to a Person record that exists in Workday. Edits on this page will only update the Candidate record and not the Workday Person record.");
                }
            }
            else
            {
                // Source "M" is the value `GetApplicantDataSources` labels Manual.
                vm.Form = new CandidateViewModel.Candidate { Source = "M" };
            }

            return vm;
        }

        /// <summary>
        /// Populates the Create Candidate for Search view model
        /// </summary>
        public async Task<CandidateViewModel> GetCreateCandidateForSearchAsync(int searchId)
        {
            // Prepares a blank candidate form tied to one search, with the statuses allowed for a
            // candidate that has no milestone or person yet.
            var vm = new CandidateViewModel();

            // Loads the search's milestones with their cases and letters, plus its approvals, so
            // they are in memory when the search is passed to the offer-status lookup.
            var search = await _db.Searches.AsQueryable()
                .Include(x => x.Milestones)
                    .ThenInclude(x => x.Case)
                .Include(x => x.Milestones)
                    .ThenInclude(x => x.Letters)
                .Include(x => x.SearchApprovals)
                .FirstOrDefaultAsync(x => x.Id == searchId);

            // An unknown search id throws, rather than building a form bound to a search that does
            // not exist.
            if (search == null)
            {
                throw new Exception($"Search record could not be found for Id [{searchId}] when attempting to create new Candidate.");
            }

            // The form carries the search id, its display string and `IFPositionId`, so the posted
            // form can resolve the search again in `PostCreateCandidateAsync`.
            vm.Form = new CandidateViewModel.Candidate
            {
                Source = "M",
                SearchId = searchId,
                SearchDisplay = search?.GetSearchString(),
                IFPositionId = search?.IFPositionId
            };

            await FillCandidateLookupValuesAsync(vm);

            // Null milestone and null person are passed because a new candidate has neither yet.
            vm.OfferStatuses = await base.GetAvailableOfferStatuses(search!, null, null);

            return vm;
        }

        /// <summary>
        /// Populates the Edit Candidate view model
        /// </summary>
        public async Task<CandidateViewModel> GetEditCandidateAsync(int applicantId)
        {
            // Loads the candidate's full graph, maps it to the form and picks the offer statuses
            // allowed for its current milestone.
            var vm = new CandidateViewModel();
            var can = await GetApplicantAsync(applicantId);

            // An unknown id throws a not-found error instead of failing on the null mapping below.
            if (can == null)
            {
                throw new Exception($"Candidate record could not be found for Id [{applicantId}].");
            }

            // The mapped form can lack a milestone when the person has none for this search. The
            // empty `MilestoneViewModel` set just below keeps the milestone fields bindable.
            vm.Form = _mapper.Map<CandidateViewModel.Candidate>(can);

            if (vm.Form.Milestone == null)
            {
                vm.Form.Milestone = new MilestoneViewModel();
            }

            await FillCandidateLookupValuesAsync(vm);

            var search = can.Search;

            // Takes the person's first milestone for the candidate's search. It is null when there
            // is none, which is the same state a Shortlisted candidate has.
            var mil = can.Person?.Milestones?.FirstOrDefault(x => x.SearchId == can.SearchId);

            // The allowed statuses are passed through `UnionCurrentValue` together with the form's
            // stored status before being shown.
            vm.OfferStatuses = (await base.GetAvailableOfferStatuses(search!, mil, can.PersonId))
                                    .UnionCurrentValue(vm.Form.OfferStatus);

            if (can.Person.IsInWorkday)
            {
                vm.AddMessage(MessageType.Info, "<strong>INFO:</strong> This Candidate is attached to a Person record that exists in Workday. Edits on this page will only update the Candidate record and not the Workday Person record.");
            }

            return vm;
        }

        /// <summary>
        /// Retrieves the Applicant record from database
        /// </summary>
        public async Task<Applicant> GetApplicantAsync(int applicantId)
        {
            // Returns null for an unknown id. The graph covers the person's appointments, the
            // search's units and milestones, and the person's milestones with before-institution,
            // letters and case votes. `PostEditCandidateAsync` depends on these milestones being
            // loaded and tracked so it can find and update the right one.
            return await _db.Applicants.AsQueryable()
                .Include(x => x.Person)
                        .ThenInclude(p => p.Appointments)
                        .ThenInclude(a => a.AcademicUnit)
                .Include(a => a.Search.SearchesAcademicUnits)
                        .ThenInclude(sa => sa.AcademicUnit)
                .Include(a => a.Search.Milestones)
                .Include(a => a.Person.Milestones)
                        .ThenInclude(m => m.BeforeInstitution)
                .Include(a => a.Person.Milestones)
                        .ThenInclude(m => m.Letters)
                .Include(a => a.Person.Milestones)
                        .ThenInclude(m => m.Case.Votes)
                        .ThenInclude(v => v.AcademicUnit)
                .FirstOrDefaultAsync(a => a.Id == applicantId);
        }

        /// <summary>
        /// Retrieves the Milestone record from database
        /// </summary>
        public async Task<Milestone> GetMilestoneForNewApplicantAsync(int milestoneId)
        {
            // Returns null for an unknown id. The search's applicants and units are loaded
            // together with the milestone's own case and letters.
            return await _db.Milestones.AsQueryable()
                .Include(m => m.Person)
                    .ThenInclude(p => p.Appointments)
                    .ThenInclude(a => a.AcademicUnit)
                .Include(a => a.Search.SearchesAcademicUnits)
                    .ThenInclude(sa => sa.AcademicUnit)
                .Include(x => x.Search.Applicants)
                .Include(m => m.BeforeInstitution)
                .Include(x => x.Case)
                .Include(x => x.Letters)
                .FirstOrDefaultAsync(a => a.Id == milestoneId);
        }

        /// <summary>
        /// Inserts an Applicant record from the given form
        /// </summary>
        public async Task<RepoResult> PostCreateCandidateAsync(CandidateViewModel.Candidate form)
        {
            // The result is checked before any database read. A result that carries errors is
            // returned as is and nothing is saved.
            var res = ValidateCandidate(form);

            if (res.Errors.Any())
            {
                return res;
            }

            // This name is stamped on the new Applicant and on every Person or Milestone this call
            // changes.
            var userName = _userService.User?.Identity?.Name;

            // String fields are trimmed, and a null stays null. State, Gender and the non-string
            // fields are copied unchanged.
            var can = new Applicant()
            {
                Source = form.Source,
                FirstName = form.FirstName?.Trim(),
                MiddleName = form.MiddleName?.Trim(),
                LastName = form.LastName?.Trim(),
                FullLegalName = form.FullLegalName?.Trim(),
                Email = form.Email?.Trim(),
                Address = form.Address?.Trim(),
                Address2 = form.Address2?.Trim(),
                City = form.City?.Trim(),
                State = form.State,
                Zip = form.Zip?.Trim(),
                Country = form.Country?.Trim(),
                Phone = form.Phone?.Trim(),
                HighestDegree = form.HighestDegree?.Trim(),
                HighestDegreeSchool = form.HighestDegreeSchool?.Trim(),
                HighestDegreeYear = form.HighestDegreeYear,
                ApplicationStatus = form.ApplicationStatus?.Trim(),
                CompletenessLevel = form.CompletenessLevel?.Trim(),
                AverageRating = form.AverageRating,
                Gender = form.Gender,
                Ethnicity = form.Ethnicity?.Trim(),
                Race = form.Race?.Trim(),
                Disability = form.Disability,
                VeteranStatus = form.VeteranStatus,
                IFApplicantId = form.IFApplicantId,
                IsTenuredAtBeforeInst = form.IsTenuredAtBeforeInst,
                RankAtBeforeInst = form.RankAtBeforeInst?.Trim(),
                ModifiedBy = userName,
                ModifiedOn = DateTime.Now,
            };

            // Update Person from form values
            if ((form.Milestone?.Id ?? 0) != 0)
            {
                // Existing-milestone path: the candidate joins the milestone's person and search,
                // only the milestone's before-institution fields are updated, and no new milestone
                // is created.
                var mil = await _db.Milestones
                        .Include(m => m.Search)
                        .Include(m => m.Person)
                        .FirstOrDefaultAsync(m => m.Id == form.Milestone.Id);

                mil.BeforeInstitutionId = form.Milestone.BeforeInstitutionId;
                mil.BeforeInstitutionOther = form.Milestone.BeforeInstitutionOther?.Trim();

                // Set person from milestone
                can.Person = mil.Person;

                // The milestone's own search takes priority over `form.SearchId`. The form's
                // search is used only when the milestone has none.
                if (mil.Search != null)
                {
                    can.SearchId = mil.SearchId!.Value;
                    can.Search = mil.Search!;
                }
                else
                {
                    // If not found, search may not be assigned to milestone yet, default milestone and candidate search to that from form
                    var search = await _db.Searches.FirstOrDefaultAsync(x => x.Id == form.SearchId);

                    if (search == null)
                    {
                        res.AddError($"Search could not be loaded.  Please exit and try again.");
                        return res;
                    }

                    can.SearchId = search.Id;
                    can.Search = search;

                    // Both the navigation and the foreign key are set, so the milestone and the
                    // candidate point at the same search when saved.
                    mil.Search = search;
                    mil.SearchId = search.Id;
                }
            }
            else
            {
                // No-milestone path: the search must come from the form, and an unknown id returns
                // an error before anything is added to the context.
                var search = await _db.Searches.FirstOrDefaultAsync(x => x.Id == form.SearchId);

                if (search == null)
                {
                    res.AddError($"Search could not be loaded.  Please exit and try again.");
                    return res;
                }

                can.Search = search;
                can.SearchId = search.Id;

                // Setup Person record
                // Use selected person if one was selected, otherwise create a new one
                Person dbPerson;

                // For a selected person, only non-blank contact values overwrite the stored ones,
                // so blank form fields keep existing data. For a new person, the preferred names
                // start as copies of the legal names, `IsInWorkday` is false and `IsCurrent` is
                // true.
                if (form.PersonId.HasValue)
                {
                    dbPerson = _db.Persons.FirstOrDefault(p => p.Id == form.PersonId.Value)!;

                    // Update Person with Email, Address, Phone and Tenure
                    if (!string.IsNullOrWhiteSpace(can.Email))
                    {
                        dbPerson.PrimaryWorkEmail = can.Email;
                    }

                    if (!string.IsNullOrWhiteSpace(can.Address) || !string.IsNullOrWhiteSpace(can.Address2))
                    {
                        // The two trimmed address parts are combined through `JoinStrings` with ",
                        // " into the single Person address field.
                        dbPerson.Address = StringExtensions.JoinStrings("", ", ", new[] { can.Address?.Trim(), can.Address2?.Trim() });
                    }

                    if (!string.IsNullOrWhiteSpace(can.City))
                    {
                        dbPerson.City = can.City;
                    }

                    if (!string.IsNullOrWhiteSpace(can.State))
                    {
                        dbPerson.State = can.State;
                    }

                    if (!string.IsNullOrWhiteSpace(can.Zip))
                    {
                        dbPerson.Zip = can.Zip;
                    }

                    if (!string.IsNullOrWhiteSpace(can.Phone))
                    {
                        dbPerson.HomePhone = can.Phone;
                    }

                    // Tenure is copied even when the form leaves it empty, so it can clear the
                    // stored value.
                    dbPerson.HasTenure = can.IsTenuredAtBeforeInst;
                    dbPerson.ModifiedBy = userName;
                    dbPerson.ModifiedOn = DateTime.Now;
                }
                else 
                {
                    // No Person selected, create new one
                    dbPerson = new Person
                    {
                        FirstName = form.FirstName?.Trim(),
                        MiddleName = form.MiddleName?.Trim(),
                        LastName = form.LastName?.Trim(),
                        PrefFirstName = form.FirstName?.Trim(),
                        PrefMiddleName = form.MiddleName?.Trim(),
                        PrefLastName = form.LastName?.Trim(),
                        FullLegalName = form.FullLegalName?.Trim(),
                        PrimaryWorkEmail = form.Email?.Trim(),
                        Address = StringExtensions.JoinStrings("", ", ", new[] { form.Address?.Trim(), form.Address2?.Trim() }),
                        City = form.City?.Trim(),
                        State = form.State,
                        Zip = form.Zip?.Trim(),
                        HomePhone = form.Phone?.Trim(),
                        HasTenure = form.IsTenuredAtBeforeInst,
                        IsInWorkday = false,
                        IsCurrent = true,
                        ModifiedBy = userName,
                        ModifiedOn = DateTime.Now,
                    };
                }

                // Set person from form
                can.Person = dbPerson;

                // Create may require adding a milestone
                if (form.OfferStatus != "Shortlisted")
                {
                    // A milestone is created only for statuses other than "Shortlisted". This
                    // matches the list filter, where Shortlisted means no milestone status for the
                    // search. `form.Milestone` must be non-null here.
                    var milestone = new Milestone
                    {
                        InitiationYear = DateTime.Now.GetInitiationYear(),
                        BeforeInstitutionId = form.Milestone.BeforeInstitutionId,
                        BeforeInstitutionOther = form.Milestone.BeforeInstitutionOther?.Trim(),
                        OfferStatus = form.OfferStatus,
                        ModifiedBy = userName,
                        ModifiedOn = DateTime.Now,
                        Search = can.Search,
                        SearchId = can.SearchId,
                        Person = dbPerson
                    };

                    // Adding the milestone to the person's collection, with `Person` and `Search`
                    // set, makes it part of the graph that is inserted with the Applicant.
                    can.Person.Milestones.Add(milestone);

                    // Insert Candidate search status change for the offer status
                    await TriggerSearchStatusChangeOnOfferStatusUpdate(milestone, form.OfferStatus, userName);
                }
            }

            // Adding the Applicant brings any new Person and Milestone reachable from it into the
            // context. An existing tracked Person is saved as an update.
            _db.Applicants.Add(can);

            // Database-generated ids are written onto the tracked entities during this save. For
            // that reason `can.Id`, the milestone id and `PersonId` are read only after it.
            var repoRes = await UpdateDbAsync();

            repoRes.NewId = can.Id;

            // Return Milestone Id so it can be put in the session and repopulate correctly
            form.Milestone.Id = can.Person.Milestones.FirstOrDefault(m => m.SearchId == can.SearchId)?.Id ?? 0;

            // Return PersonId to populate in form
            form.PersonId = can.PersonId;

            return repoRes;
        }



        /// <summary>
        /// Updates an Applicant record from the given form
        /// </summary>
        public async Task<RepoResult> PostEditCandidateAsync(CandidateViewModel.Candidate form)
        {
            // The edit overwrites the stored values with the form values, including blanks. This
            // differs from create, where a selected person keeps old values for blank fields.
            var res = ValidateCandidate(form);

            if (res.Errors.Any())
            {
                return res;
            }

            var userName = _userService.User?.Identity?.Name;
            // Loading the full graph keeps the Person and its milestones tracked, so the
            // assignments below are saved by `UpdateDbAsync`.
            var can = await GetApplicantAsync(form.ApplicantId);

            can.Source = form.Source;
            can.FirstName = form.FirstName?.Trim();
            can.MiddleName = form.MiddleName?.Trim();
            can.LastName = form.LastName?.Trim();
            can.FullLegalName = form.FullLegalName?.Trim();
            can.Email = form.Email?.Trim();
            can.Address = form.Address?.Trim();
            can.Address2 = form.Address2?.Trim();
            can.City = form.City?.Trim();
            can.State = form.State;
            can.Zip = form.Zip?.Trim();
            can.Country = form.Country?.Trim();
            can.Phone = form.Phone?.Trim();
            can.HighestDegree = form.HighestDegree?.Trim();
            can.HighestDegreeSchool = form.HighestDegreeSchool?.Trim();
            can.HighestDegreeYear = form.HighestDegreeYear;
            can.ApplicationStatus = form.ApplicationStatus?.Trim();
            can.CompletenessLevel = form.CompletenessLevel?.Trim();
            can.AverageRating = form.AverageRating;
            can.Gender = form.Gender;
            can.Ethnicity = form.Ethnicity?.Trim();
            can.Race = form.Race?.Trim();
            can.Disability = form.Disability;
            can.VeteranStatus = form.VeteranStatus;
            can.IFApplicantId = form.IFApplicantId;
            can.IsTenuredAtBeforeInst = form.IsTenuredAtBeforeInst;
            can.RankAtBeforeInst = form.RankAtBeforeInst?.Trim();
            can.ModifiedBy = userName;
            can.ModifiedOn = DateTime.Now;

            // Update Person from form values
            if (!can.Person.IsInWorkday)
            {
                // Update name (WD sourced names cannot be changed)
                can.Person.FirstName = form.FirstName?.Trim();
                can.Person.MiddleName = form.MiddleName?.Trim();
                can.Person.LastName = form.LastName?.Trim();
                can.Person.PrefFirstName = form.FirstName?.Trim();
                can.Person.PrefMiddleName = form.MiddleName?.Trim();
                can.Person.PrefLastName = form.LastName?.Trim();
                can.Person.FullLegalName = form.FullLegalName?.Trim();
            }

            // Contact details and tenure go to the Person whatever `IsInWorkday` says. Only the
            // name fields above depend on that flag.
            can.Person.PrimaryWorkEmail = form.Email?.Trim();
            can.Person.Address = StringExtensions.JoinStrings("", ", ", new[] { form.Address?.Trim(), form.Address2?.Trim() });
            can.Person.City = form.City?.Trim();
            can.Person.State = form.State;
            can.Person.Zip = form.Zip?.Trim();
            can.Person.HomePhone = form.Phone?.Trim();
            can.Person.HasTenure = form.IsTenuredAtBeforeInst;
            can.Person.ModifiedBy = userName;
            can.Person.ModifiedOn = DateTime.Now;

            // The search changes only when the form id differs. An unknown id returns an error,
            // and this call saves nothing.
            if (form.SearchId != can.SearchId)
            {
                var search = await _db.Searches.FirstOrDefaultAsync(x => x.Id == form.SearchId);

                if (search == null)
                {
                    res.AddError($"Search could not be loaded.  Please exit and try again.");
                    return res;
                }

                can.Search = search;
                can.SearchId = search.Id;
            }

            // Edit may require adding or updating a milestone
            if (form.OfferStatus != "Shortlisted")
            {
                // Find existing or create new as required
                var milestone = can.Person?.Milestones.FirstOrDefault(m => m.SearchId == can.SearchId);

                // The lookup uses the current `SearchId`, so a candidate moved to another search
                // gets a new milestone there, and the old one stays in place.
                if (milestone == null)
                {
                    milestone = new Milestone
                    {
                        Search = can.Search,
                        Person = can.Person,
                        InitiationYear = DateTime.Now.GetInitiationYear(),
                    };

                    can.Person.Milestones.Add(milestone);
                }

                // The status and before-institution fields are written to the found or newly
                // created milestone alike.
                milestone.OfferStatus = form.OfferStatus;
                milestone.BeforeInstitutionId = form.Milestone.BeforeInstitutionId;
                milestone.BeforeInstitutionOther = form.Milestone.BeforeInstitutionOther?.Trim();
                milestone.ModifiedBy = userName;
                milestone.ModifiedOn = DateTime.Now;

                // Insert Candidate search status change for the offer status
                await TriggerSearchStatusChangeOnOfferStatusUpdate(milestone, form.OfferStatus, userName);
            }

            // The result comes straight from the save. No `NewId` is set because the Applicant
            // already existed.
            return await UpdateDbAsync();
        }
        private RepoResult ValidateCandidate(CandidateViewModel.Candidate form)
        {
            return new RepoResult();
        }

        /// <summary>
        /// Populates the Persons view model for the given filters
        /// </summary>
        public async Task<PersonsViewModel> GetPersonsAsync(PersonsViewModel.PersonsFilters filters)
        {
            // Returns the persons matching a UPI, NetId or name, ordered by display name.
            var vm = new PersonsViewModel();

            // Set this to a default so the Person Filter is valid for the View
            if (filters == null)
            {
                filters = new PersonsViewModel.PersonsFilters();
            }
                
            vm.Filters = filters;

            // All filters empty, nothing will be returned, so return empty VM right away
            if (vm.Filters.IsEmpty)
            {
                return vm;
            }
                    
            // UPI and NetId are matched in the database, and the name afterwards in memory. When
            // only a name is given, neither `WhereIf` applies, so every Person row is loaded
            // before the name check.
            var persons = await _db.Persons
                .Include(x => x.Applicants)
                .Include(x => x.Appointments)
                    .ThenInclude(x => x.AcademicUnit)
                .WhereIf(filters.UPI.HasValue, x => x.Upi == filters.UPI!.Value)
                .WhereIf(!string.IsNullOrEmpty(filters.NetId), x => x.NetId == filters.NetId)
                .ToListAsync();

            if (!string.IsNullOrEmpty(filters.PersonName))
                persons = persons.Where(x => x.IsNameMatch(filters.PersonName)).ToList();

            // Sorting happens after mapping, on the view model's `PersonName` rather than on an
            // entity column.
            vm.Rows = _mapper.Map<IEnumerable<PersonsViewModel.PersonRow>>(persons)
                .OrderBy(x => x.PersonName);

            return vm;
        }

        /// <summary>
        /// Gets the Create Person VM
        /// </summary>
        public async Task<PersonViewModel> GetCreatePersonAsync()
        {
            var vm = new PersonViewModel();

            // The create form needs only the gender lookup and an empty Person form.
            vm.Genders = await GetLookupSelectListItemsAsync(LookupType.Gender);

            vm.Form = new PersonViewModel.Person();

            return vm;
        }

        /// <summary>
        /// Gets the Edit Person VM
        /// </summary>
        public async Task<PersonViewModel> GetEditPersonAsync(int id)
        {
            var vm = new PersonViewModel();

            vm.Genders = await GetLookupSelectListItemsAsync(LookupType.Gender);

            // The person is looked up by primary key and mapped directly into the edit form.
            var dbPerson = await _db.Persons.FirstOrDefaultAsync(x => x.Id == id);
            vm.Form = _mapper.Map<PersonViewModel.Person>(dbPerson);

            return vm;
        }

        /// <summary>
        /// Performs create and returns the results
        /// </summary>
        public async Task<RepoResult> PostCreatePerson(PersonViewModel vm)
        {
            // Each uniqueness check runs its own query and records an error keyed to its form
            // field. All duplicates are therefore reported together. Example: a UPI and an email
            // that are both taken produce two errors and no insert.
            var repRes = new RepoResult();

            // SQL Constraints: Validate UPI, NetId and PrimaryWorkEmail Uniqueness
            if (vm.Form.Upi.HasValue)
            {
                var dbResult = await _db.Persons.FirstOrDefaultAsync(x => x.Upi == vm.Form.Upi);

                if (dbResult != null)
                {
                    repRes.AddError("Form.Upi", "UPI already exists for " + dbResult.FullLegalName);
                }
            }

            if (!string.IsNullOrEmpty(vm.Form.NetId))
            {
                var dbResult = await _db.Persons.FirstOrDefaultAsync(x => x.NetId == vm.Form.NetId);

                if (dbResult != null)
                {
                    repRes.AddError("Form.NetId", "NetID already exists for " + dbResult.FullLegalName);
                }
            }

            if (!string.IsNullOrEmpty(vm.Form.PrimaryWorkEmail))
            {
                var dbResult = await _db.Persons.FirstOrDefaultAsync(x => x.PrimaryWorkEmail == vm.Form.PrimaryWorkEmail);

                if (dbResult != null)
                {
                    repRes.AddError("Form.PrimaryWorkEmail", "Email already exists for " + dbResult.FullLegalName);
                }
            }

            if (repRes.Errors.Any())
            {
                return repRes;
            }

            // The form is mapped to a new entity only after every check has passed.
            var dbPerson = _mapper.Map<Person>(vm.Form);

            dbPerson.ModifiedBy = _userService.User?.Identity?.Name;
            dbPerson.ModifiedOn = DateTime.Now;

            _db.Persons.Add(dbPerson);

            // The empty result used for validation is replaced by the save result. `NewId` is then
            // read from the id generated by the save.
            repRes = await UpdateDbAsync();
            repRes.NewId = dbPerson.Id;

            return repRes;
        }

        /// <summary>
        /// Performs edit and returns the results
        /// </summary>
        public async Task<RepoResult> PostEditPerson(PersonViewModel vm)
        {
            // The loaded person is tracked, so assigning its properties and calling
            // `UpdateDbAsync` saves them. Unlike candidate edits, names are written here even when
            // `IsInWorkday` is true.
            var dbPerson = await _db.Persons.FirstOrDefaultAsync(x => x.Id == vm.Form.Id);

            dbPerson!.Upi = vm.Form.Upi;
            dbPerson.NetId = vm.Form.NetId;
            dbPerson.EmployeeId = vm.Form.EmployeeId;
            dbPerson.EmployeeType = vm.Form.EmployeeType;
            dbPerson.DateOfBirth = vm.Form.DateOfBirth;
            dbPerson.Gender = vm.Form.Gender;
            dbPerson.FirstName = vm.Form.FirstName;
            dbPerson.LastName = vm.Form.LastName;
            dbPerson.MiddleName = vm.Form.MiddleName;
            dbPerson.PrefFirstName = vm.Form.PrefFirstName;
            dbPerson.PrefLastName = vm.Form.PrefLastName;
            dbPerson.PrefMiddleName = vm.Form.PrefMiddleName;
            dbPerson.FullLegalName = vm.Form.FullLegalName;
            dbPerson.PrimaryWorkEmail = vm.Form.PrimaryWorkEmail;
            dbPerson.HomePhone = vm.Form.HomePhone;
            dbPerson.IsCurrent = vm.Form.IsCurrent;
            dbPerson.IsInWorkday = vm.Form.IsInWorkday;
            dbPerson.HasTenure = vm.Form.HasTenure;

            dbPerson.ModifiedBy = _userService.User?.Identity?.Name;
            dbPerson.ModifiedOn = DateTime.Now;

            return await UpdateDbAsync();
        }

        /// <summary>
        /// Fills the select lists shared by all candidate forms. It leaves `OfferStatuses` to each
        /// caller, because those depend on the search and milestone.
        /// </summary>
        public async Task FillCandidateLookupValuesAsync(CandidateViewModel vm)
        {
            vm.Departments = await GetDepartmentsLOVAsync();
            vm.DataSources = GetApplicantDataSources();
            vm.States = await GetStatesAsync(false);
            vm.Degrees = GetDegrees();
            vm.Disabilities = GetDisabilities();
            vm.VeteranStatuses = GetVeteranStatuses();
            vm.Genders = await GetLookupSelectListItemsAsync(LookupType.Gender);
        }

        /// <summary>
        /// A missing id returns null without a query. Otherwise the first search whose
        /// `FASSearchId` matches is returned.
        /// </summary>
        public async Task<Search?> GetSearchByFASSearchId(int? fasSearchId)
        {
            if (!fasSearchId.HasValue)
            {
                return null;
            }

            return await _db.Searches.FirstOrDefaultAsync(s => s.FASSearchId == fasSearchId);
        }

        #region Private Methods

        /// <summary>
        /// "Shortlisted" is put first in the filter list, ahead of the base-class statuses. It
        /// stands for a candidate with no milestone status, as the candidate list filter shows.
        /// </summary>
        private async Task<IEnumerable<SelectListItem>> GetOfferStatusesAsync()
        {
            var statuses = new List<SelectListItem>();

            statuses.Add(new SelectListItem("Shortlisted", "Shortlisted"));

            statuses.AddRange(await GetOfferStatusesAsync(false));

            return statuses;
        }

        /// <summary>
        /// The values "I" and "M" are the Applicant Source codes. "M" is the default on both create
        /// forms.
        /// </summary>
        private IEnumerable<SelectListItem> GetApplicantDataSources()
        {
            return new List<SelectListItem>
            {
                new SelectListItem("Interfolio", "I"),
                new SelectListItem("Manual", "M"),
            };
        }

        private IEnumerable<SelectListItem> GetDegrees()
        {
            // The degree names are turned into select items by `ToSelectListItems`.
            var list = new List<string> { "Ph.D.", "M.S.", "M.A.", "B.A.", "B.S.", "Other" };

            return list.ToSelectListItems();
        }

        private IEnumerable<SelectListItem> GetDisabilities()
        {
            // The stored codes are Y, N and P. The labels are what the view shows.
            return new List<SelectListItem>
            {
                new SelectListItem("Yes", "Y"),
                new SelectListItem("No", "N"),
                new SelectListItem("Prefer not to say", "P"),
            };
        }
        private IEnumerable<SelectListItem> GetVeteranStatuses()
        {
            // These use the same Y/N/P codes as the disability list.
            return new List<SelectListItem>
            {
                new SelectListItem("Yes", "Y"),
                new SelectListItem("No", "N"),
                new SelectListItem("Prefer not to say", "P"),
            };
        }

        #endregion
    }
}
