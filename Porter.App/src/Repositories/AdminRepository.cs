/*
 * Backs the admin screens, building view models for signatory lookups, academic unit roles,
 * committee memberships, search committee imports, logs and lookup values, and writing their edits
 * through the context _db. Reads run EF Core queries, and AutoMapper turns the entities into rows;
 * many writes commit through UpdateDbAsync and hand back its errors. Roles and memberships are
 * date ranges keyed by person, unit or committee, and role: inserts refuse overlaps, committee
 * edits split or bridge ranges at academic-year bounds, and the integrity-check pairs list and
 * merge touching rows. Search committee import validates the newest ImportSearches batch in one
 * call and imports a batch chosen by its CreatedOn in another.
 */
using AutoMapper;
using HandlebarsDotNet;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Porter.App.Extensions;
using Porter.App.Models;
using Porter.App.Services;
using Porter.App.ViewModels;
using Porter.App.ViewModels.Admin;
using Porter.App.ViewModels.Json;
using Porter.App.ViewModels.Letters;
using Porter.Data;
using Porter.Data.Extensions;
using Porter.Data.Import;
using Porter.Data.Lookups;
using Porter.Data.Models;
using static Porter.Data.Models.Constants;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Porter.App.Repositories
{
    /// <summary>
    /// Academic unit roles and committee members each get a matching set of methods: a filtered
    /// listing, a post that inserts or updates, a delete, and an integrity check with its cleanup.
    /// </summary>
    public class AdminRepository : Repository
    {
        /// <summary>
        /// Static NLog logger shared by all instances; it records the exceptions caught by the two
        /// cleanup methods and by GetAppLastModifiedDate.
        /// </summary>
        private static NLog.ILogger _log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Maps entities to view-model rows, and RepoResult to JsonBase for the JSON-returning
        /// methods.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the current user's name, which is written to ModifiedBy on roles, members,
        /// persons and search approvals.
        /// </summary>
        private readonly IUserResolverService _userService;

        /// <summary>
        /// Whole-string check used by IsValidSearchCommitteeList: zero or more entries of a name
        /// (letters, digits, spaces, hyphens, apostrophes) followed by a NetId in parentheses
        /// (letters and digits only), each optionally followed by a comma. "Ann Lee (al12), Bo Ng
        /// (bn3)" matches, since the space after the comma is taken by the next name; "Ann Lee
        /// al12" and "A. Lee (al12)" do not.
        /// </summary>
        private readonly Regex _rxCommMembers = new Regex(@"^(?:[A-Za-z0-9\s\-']+?\(([A-Za-z0-9]+?)\)\,?)*$", RegexOptions.Compiled);
        /// <summary>
        /// Unanchored pattern used by GetSearchCommitteeNetIds; the name part is any run of
        /// characters other than '(', so it still pulls NetIds out of lists the strict pattern
        /// rejects, such as "A. Lee (al12)". Group 1 holds the NetId.
        /// </summary>
        private readonly Regex _rxCommMembersMulti = new Regex(@"[^\(]+?\(([A-Za-z0-9]+?)\)\,?", RegexOptions.Compiled);

        public AdminRepository(PorterDbContext db, IMapper mapper, IUserResolverService userService) : base(db)
        {
            _mapper = mapper;
            _userService = userService;
        }

        /// <summary>
        /// The admin index carries only the newest write time of the app assemblies, taken from
        /// GetAppLastModifiedDate.
        /// </summary>
        public AdminIndexViewModel GetIndex()
        {
            return new AdminIndexViewModel
            {
                AppLastModifiedDate = GetAppLastModifiedDate(),
            };
        }

        /// <summary>
        /// Lists stakeholder lookups of type "2", the same type AddSignatoryLookupAsync stores when
        /// none is given, ordered by the person's full legal name.
        /// </summary>
        public async Task<SignatoryLookupViewModel> GetSignatoryLookupAsync()
        {
            var vm = new SignatoryLookupViewModel();
            var models = await _db.LetterStakeholderLookups
                .Include(x => x.Person.AcademicUnitRoles)
                .ThenInclude(x => x.AcademicUnit)
                .Where(x => x.Type == "2")
                .OrderBy(x => x.Person.FullLegalName)
                .ToListAsync();

            // Person, their academic unit roles and those roles' units were loaded eagerly above,
            // so the mapping works on data already in memory.
            vm.Rows = _mapper.Map<List<SignatoryLookupViewModel.SignatoryLookup>>(models);

            return vm;
        }

        public async Task<RepoResult> AddSignatoryLookupAsync(int? personid, string type)
        {
            var result = new RepoResult();

            if (!personid.HasValue)
            {
                result.AddError("Person is required.");
                return result;
            }

            if (string.IsNullOrEmpty(type))
            {
                // An empty type falls back to "2", so a row added without a type appears in
                // GetSignatoryLookupAsync.
                type = "2";
            }

            // Id 0 leaves the key for the database to assign when the row is saved.
            _db.LetterStakeholderLookups.Add(new LetterStakeholderLookup
            {
                Id = 0,
                PersonId = personid.Value,
                Type = type,
            });

            return await UpdateDbAsync();
        }

        /// <summary>
        /// Returns false when no row has that id. The save calls SaveChangesAsync directly rather
        /// than UpdateDbAsync, so a failed save reaches the caller as an exception.
        /// </summary>
        public async Task<bool> DeleteSignatoryLookupAsync(int id)
        {
            var entity = await _db.LetterStakeholderLookups.FirstOrDefaultAsync(x => x.Id == id);

            if (entity == null)
            {
                return false;
            }

            _db.LetterStakeholderLookups.Remove(entity);

            await _db.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Lists, without tracking, every academic unit role that shares person, unit and role with
        /// at least one other row, each group ordered by start then end date. A group is listed
        /// whenever it has two or more rows, even when their dates neither overlap nor touch, so
        /// this view can show rows the cleanup leaves alone.
        /// </summary>
        public async Task<AURoleCommMembersIntegrityViewModel<AcademicUnitRole>> GetAURolesDataIntegrityCheck()           
        {
            var vm = new AURoleCommMembersIntegrityViewModel<AcademicUnitRole>();

            var roles = await _db.AcademicUnitRoles
                .AsNoTracking()
                .ToListAsync();

            // Sorting by person, unit and role before GroupBy makes the groups, and so the
            // listing, come out in key order.
            foreach (var auRoleGrouping in roles.OrderBy(x => x.PersonId).ThenBy(x => x.AcademicUnitId).ThenBy(x => x.Role).GroupBy(x => new { x.PersonId, x.AcademicUnitId, x.Role}).ToList())
            {
                // Picks the same rows as the group, re-sorted by StartDate then EndDate; a null
                // date sorts before any value.
                var nrRoles = roles.Where(x => x.PersonId == auRoleGrouping.Key.PersonId && x.AcademicUnitId == auRoleGrouping.Key.AcademicUnitId && x.Role == auRoleGrouping.Key.Role)
                    .OrderBy(x => x.StartDate).ThenBy(x => x.EndDate)
                    .ToList();

                if (nrRoles.Count() >= 2)
                {
                    vm.Rows.AddRange(nrRoles);
                }
            }

            return vm;
        }

        /// <summary>
        /// Merges each person/unit/role group's overlapping or adjacent rows, commits every merge
        /// with one SaveChanges, then returns a fresh GetAURolesDataIntegrityCheck listing. On any
        /// exception it logs, still returns the listing, and puts the exception message in
        /// vm.Message.
        /// </summary>
        public async Task<AURoleCommMembersIntegrityViewModel<AcademicUnitRole>> PostAURolesDataIntegrityCheck()
        {
            var vm = new AURoleCommMembersIntegrityViewModel<AcademicUnitRole>();

            try
            {
                // Loaded with tracking so the date edits and Remove calls below are saved.
                var roles = await _db.AcademicUnitRoles.ToListAsync();

                foreach (var auRoleGrouping in roles.OrderBy(x => x.PersonId).ThenBy(x => x.AcademicUnitId).ThenBy(x => x.Role).GroupBy(x => new { x.PersonId, x.AcademicUnitId, x.Role }).ToList())
                {
                    var nrRoles = roles.Where(x => x.PersonId == auRoleGrouping.Key.PersonId && x.AcademicUnitId == auRoleGrouping.Key.AcademicUnitId && x.Role == auRoleGrouping.Key.Role)
                        .OrderBy(x => x.StartDate).ThenBy(x => x.EndDate)
                        .ToList();

                    if (nrRoles.Count() >= 2)
                    {
                        // previousRole always points at the last kept row; after a merge that is
                        // the merged row, so a chain folds forward into the group's last row.
                        AcademicUnitRole previousRole = null;
                        foreach (var nrRole in nrRoles)
                        {
                            if (previousRole != null)
                            {
                                // Same merge rule as the committee member cleanup. The later role
                                // inherits the earlier start date, and the earlier end date when that
                                // is later, and the earlier row is removed, so a chain of three
                                // adjacent rows collapses into the last one. A null EndDate on the
                                // earlier row compares false, so it is never merged forward.
                                if (previousRole.EndDate >= nrRole.StartDate.Value.AddDays(-1))
                                {
                                    // Example: 2020-07-01..2025-06-30 followed by
                                    // 2022-07-01..2023-06-30 leaves one row,
                                    // 2020-07-01..2025-06-30, because the earlier end is the later
                                    // one.
                                    nrRole.StartDate = previousRole.StartDate;
                                    // When the later row has no EndDate this comparison is false,
                                    // so it stays open-ended.
                                    if (previousRole.EndDate > nrRole.EndDate)
                                    {
                                        nrRole.EndDate = previousRole.EndDate;
                                    }
                                    _db.AcademicUnitRoles.Remove(previousRole);
                                }
                            }
                            previousRole = nrRole;
                        }
                    }
                }

                // Runs once, after every group has been processed, so the whole cleanup is
                // committed by this single call.
                _db.SaveChanges();

                // The listing is re-read with AsNoTracking, so it shows the stored rows after the
                // save.
                vm = await GetAURolesDataIntegrityCheck();
            }
            catch (Exception e)
            {
                _log.Error(e, "Exception while cleaning up AU Roles");
                vm = await GetAURolesDataIntegrityCheck();
                // The listing still comes from the database, so it shows whatever the failed run
                // left stored.
                vm.Message = "Exception while cleaning up AU Roles: " + e.Message;
            }


            return vm;
        }

        /// <summary>
        /// Narrows roles in the database by as-of date, division, department and role, then in
        /// memory by start and end date text and by name, maps and sorts them, and adds the select
        /// lists and report timing.
        /// </summary>
        public async Task<AcademicUnitRolesViewModel> GetAcademicUnitRolesAsync(AcademicUnitRolesViewModel.AcademicUnitRoleFilters filters)
        {
            var vm = new AcademicUnitRolesViewModel();

            if (filters == null)
            {
                filters = new AcademicUnitRolesViewModel.AcademicUnitRoleFilters();
            }

            if (!filters.ReallyExists)
            {
                // A filter that was never submitted defaults to now, so the first view shows roles
                // active today.
                filters.AsOfDate = DateTime.Now;
            }

            vm.Filters = filters;

            var watch = new Stopwatch();
            watch.Start();

            // A role matches an as-of date when it started on or before it and either has no end
            // date or ends on or after it. Example: as of 2024-09-01, a role from 2024-07-01 with
            // no end is kept, one ending 2024-06-30 is not.
            var models = await _db.AcademicUnitRoles
                .Include(aur => aur.Person.Appointments)
                .ThenInclude(app => app.AcademicUnit)
                .Include(aur => aur.AcademicUnit)
                    .WhereIf(filters.AsOfDate.HasValue, aur => aur.StartDate <= filters.AsOfDate.Value && (!aur.EndDate.HasValue || aur.EndDate.Value >= filters.AsOfDate.Value))
                .WhereIf(!filters.Divisions.IsNullOrEmpty(), aur => filters.Divisions.Contains(aur.AcademicUnit.FASDivisionName))
                .WhereIf(!filters.DepartmentIds.IsNullOrEmpty(), aur => filters.DepartmentIds.Contains(aur.AcademicUnitId))
                .WhereIf(!filters.Roles.IsNullOrEmpty(), aur => filters.Roles.Contains(aur.Role))
                .ToListAsync();

            // Minor Extra Filters
            models = models.Where(x => string.IsNullOrEmpty(filters.StartDate) || new DateRangeFilter(filters.StartDate).Matches(x.StartDate)).ToList();
            // These run in memory after the query; an empty text keeps every row, otherwise a
            // DateRangeFilter is built from the text for each row and tested against that date.
            models = models.Where(x => string.IsNullOrEmpty(filters.EndDate) || new DateRangeFilter(filters.EndDate).Matches(x.EndDate)).ToList();

            if (!filters.Name.IsNullOrEmpty())
            {
                // Name matching is also done in memory, on the loaded Person.
                models = models.Where(c => c.Person.IsNameMatch(filters.Name)).ToList();
            }

            vm.Rows = _mapper.Map<List<AcademicUnitRolesViewModel.AcademicUnitRoleRow>>(models);

            // RoleSortOrder must be filled before the ordering below, which sorts on it within
            // each unit.
            await PopulateAURoleSortOrder(vm.Rows);

            // Order By (since we dont search by Role Type)
            vm.Rows = vm.Rows.OrderBy(r => r.AcademicUnitName)
                .ThenBy(x => x.RoleSortOrder)
                .ThenBy(x => x.StartDate)
                .ToList();

            // Selects
            vm.AcademicUnitRoles = await GetLookupSelectListItemsAsync(LookupType.AcademicUnitRole);
            // Unit choices combine departments with every unit already used by a role, so any role
            // shown can also be filtered on.
            vm.AcademicUnits = await GetAcademicUnitsForAURolesAsync();
            vm.Divisions = await GetFASDivisionSelectsAsync();

            watch.Stop();

            // The elapsed time covers the queries, in-memory filters, mapping and select lists,
            // and is recorded with the row count.
            FillReportData(vm, watch, vm.Rows.Count);

            return vm;
        }

        /// <summary>
        /// Unites the department list with every unit referenced by an academic unit role, so a
        /// role held on a non-department unit can still be chosen; values are unit Ids as text, the
        /// form the DepartmentIds filter uses.
        /// </summary>
        private async Task<List<SelectListItem>> GetAcademicUnitsForAURolesAsync()
        {
            var departments = await GetDepartmentsAsync();

            var aurUnits = await _db.AcademicUnitRoles.Include(au => au.AcademicUnit).Select(aur => aur.AcademicUnit).ToListAsync();

            // Sorted with DepartmentComparer before being turned into select items of display name
            // and Id.
            return departments.Union(aurUnits).OrderBy(x => x, new DepartmentComparer()).Select(au => new SelectListItem(au.DisplayName, au.Id.ToString())).ToList();
        }

        /// <summary>
        /// Validates the posted row, may update the person's contact details, then inserts a new
        /// role when AcademicUnitRoleId is 0 or updates the stored one. Validation, overlap and
        /// save failures are added to the row with AddError and the row is returned, so callers
        /// read its errors.
        /// </summary>
        public async Task<AcademicUnitRolesViewModel.AcademicUnitRoleRow> PostAURoleAsync(AcademicUnitRolesViewModel.AcademicUnitRoleRow role)
        {
            role.Success = true;

            if (!role.StartDate.HasValue)
            {
                role.AddError("The Start Date field is required.");
            }
            // Only these four roles may be saved with no End Date, which makes them open-ended;
            // every other role needs both dates.
            if (!role.EndDate.HasValue && !new[] { "Chair's Assistant", "Operations Manager", "Lead Administrator", "Other Admin Staff" }.Contains(role.Role))
            {
                role.AddError("The End Date field is required.");
            }

            // Stops before any database work when a required date is missing.
            if (role.Errors.Any())
            {
                return role;
            }

            var person = _db.Persons.FirstOrDefault(p => p.Id == role.PersonId);

            // Update contact info
            if (!string.IsNullOrEmpty(role.Email) || !string.IsNullOrEmpty(role.Phone))
            {
                // A blank Email or Phone never clears a stored value; only non-empty posted values
                // are written, and the person is stamped with the current user and time.
                if (person.PrimaryWorkEmail != role.Email || person.HomePhone != role.Phone)
                {
                    if (!string.IsNullOrEmpty(role.Email))
                    {
                        person.PrimaryWorkEmail = role.Email;
                    }
                    if (!string.IsNullOrEmpty(role.Phone))
                    {
                        person.HomePhone = role.Phone;
                    }

                    person.ModifiedOn = DateTime.Now;
                    person.ModifiedBy = _userService.User.Identity.Name;
                }
            }

            // All rows for the same unit, person and role, whatever their dates; only the insert
            // path's overlap check reads them.
            var existingRoles = await _db.AcademicUnitRoles
                .Include(aur => aur.Person.Appointments)
                .ThenInclude(app => app.AcademicUnit)
                .Include(aur => aur.AcademicUnit)
                .Where(r => r.AcademicUnitId == role.AcademicUnitId && r.PersonId == role.PersonId && r.Role == role.Role)
                .ToListAsync();

            var dbRole = new AcademicUnitRole();

            // Insert
            if (role.AcademicUnitRoleId == 0)
            {
                // Check for overlap; a missing End Date is open-ended
                if (existingRoles.Any(r => (!r.EndDate.HasValue || r.EndDate >= role.StartDate) && (!role.EndDate.HasValue || r.StartDate <= role.EndDate)))
                {
                    role.AddError("This person already has an overlapping Academic Unit Role for this period.");
                    return role;
                }

                // Adjacent ranges do not count as overlapping: an existing 2022-07-01..2023-06-30
                // and a new 2023-07-01..2024-06-30 pass the check, so a separate row is added
                // here; such pairs are merged by PostAURolesDataIntegrityCheck.
                dbRole = new AcademicUnitRole
                {
                    PersonId = role.PersonId.Value,
                    AcademicUnitId = role.AcademicUnitId.Value,
                    Role = role.Role,
                    StartDate = role.StartDate,
                    EndDate = role.EndDate,
                    ModifiedBy = _userService.User.Identity.Name,
                    ModifiedOn = DateTime.Now,
                };
                _db.AcademicUnitRoles.Add(dbRole);

                // Save errors are copied field by field onto the row, which is returned as posted.
                var repoResult = await UpdateDbAsync();
                if (repoResult.Errors.Any())
                {
                    repoResult.Errors.ForEach(e => role.AddError(e.FieldName, e.FieldError));
                    return role;
                }

                // The new key is read back from the saved entity before the reload.
                role.AcademicUnitRoleId = dbRole.Id;

                // Reload with appointments
                dbRole = await _db.AcademicUnitRoles
                    .Include(aur => aur.Person.Appointments)
                    .ThenInclude(app => app.AcademicUnit)
                    .Include(aur => aur.AcademicUnit)
                    .FirstOrDefaultAsync(r => r.Id == role.AcademicUnitRoleId);

                // The whole response row is rebuilt from the reloaded entity, so its fields come
                // from the stored role rather than the posted form.
                role = _mapper.Map<AcademicUnitRolesViewModel.AcademicUnitRoleRow>(dbRole);
                return role;
            }

            // Update
            dbRole = await _db.AcademicUnitRoles.FirstOrDefaultAsync(r => r.Id == role.AcademicUnitRoleId);

            // Update path: a posted id with no stored row is an error.
            if (dbRole == null)
            {
                role.AddError("Could not find existing academic unit role.");
                return role;
            }

            // Moving the role to another unit or role is refused when the person has any other row
            // under the new unit and role, whatever its dates; Id != AcademicUnitRoleId keeps the
            // row from blocking itself. A change of dates alone is saved without comparing other
            // rows.
            if (dbRole.AcademicUnitId != role.AcademicUnitId.Value || dbRole.Role != role.Role)
            {
                // Check for any overlapping roles first
                var dAUs = await _db.AcademicUnitRoles.Where(r => r.PersonId == role.PersonId.Value && r.AcademicUnitId == role.AcademicUnitId.Value && r.Role == role.Role && r.Id != role.AcademicUnitRoleId).ToListAsync();

                if (dAUs.IsNullOrEmpty())
                {
                    // No overlap, change to new aur.
                    dbRole.AcademicUnitId = role.AcademicUnitId.Value;
                    dbRole.Role = role.Role;
                }
                else
                {
                    role.AddError("This person has an existing role with this academic unit.");
                    return role;
                }
            }

            // The posted dates replace the stored ones outright; an empty End Date gets this far
            // only for the four open-ended roles.
            dbRole.StartDate = role.StartDate;
            dbRole.EndDate = role.EndDate;

            dbRole.ModifiedOn = DateTime.Now;
            dbRole.ModifiedBy = _userService.User.Identity.Name;
            var updateResult = await UpdateDbAsync();
            if (updateResult.Errors.Any())
            {
                updateResult.Errors.ForEach(e => role.AddError(e.FieldName, e.FieldError));
                return role;
            }

            dbRole = await _db.AcademicUnitRoles
                .Include(aur => aur.Person.Appointments)
                .ThenInclude(app => app.AcademicUnit)
                .Include(aur => aur.AcademicUnit)
                .FirstOrDefaultAsync(r => r.Id == role.AcademicUnitRoleId);

            // Unlike the insert path, only the unit and person names are refreshed; the other
            // fields go back as posted.
            role.AcademicUnitName = dbRole.AcademicUnit?.AcademicUnitName;
            role.PersonName = dbRole.Person.GetMassiveName();

            return role;
        }

        /// <summary>
        /// A missing id gives an error result; otherwise the row is removed and UpdateDbAsync's
        /// result is mapped to JsonBase.
        /// </summary>
        public async Task<JsonBase> DeleteAURoleAsync(int academicUnitRoleId)
        {
            var role = await _db.AcademicUnitRoles.FirstOrDefaultAsync(m => m.Id == academicUnitRoleId);
            if (role == null)
            {
                var result = new JsonBase();
                result.AddError("Could not find that ID in the database.");

                return result;
            }

            _db.AcademicUnitRoles.Remove(role);
            var repoResult = await UpdateDbAsync();
            return _mapper.Map<JsonBase>(repoResult);
        }

        /// <summary>
        /// Committee counterpart of GetAURolesDataIntegrityCheck: lists, untracked, every committee
        /// member row that shares person, committee and role with another, each group ordered by
        /// start then end date, whether or not its dates touch.
        /// </summary>
        public async Task<AURoleCommMembersIntegrityViewModel<CommitteeMember>> GetCommitteeMemberDataIntegrityCheck()
        {
            var vm = new AURoleCommMembersIntegrityViewModel<CommitteeMember>();

            var roles = await _db.CommitteeMembers
                .AsNoTracking()
                .ToListAsync();

            foreach (var auRoleGrouping in roles.OrderBy(x => x.PersonId).ThenBy(x => x.CommitteeId).ThenBy(x => x.Role).GroupBy(x => new { x.PersonId, x.CommitteeId, x.Role }).ToList())
            {
                var nrRoles = roles.Where(x => x.PersonId == auRoleGrouping.Key.PersonId && x.CommitteeId == auRoleGrouping.Key.CommitteeId && x.Role == auRoleGrouping.Key.Role)
                    .OrderBy(x => x.StartDate).ThenBy(x => x.EndDate)
                    .ToList();

                if (nrRoles.Count() >= 2)
                {
                    vm.Rows.AddRange(nrRoles);
                }
            }

            return vm;
        }

        /// <summary>
        /// Merges overlapping or adjacent rows in each person/committee/role group, saves once, and
        /// returns a fresh listing; on an exception it logs and still returns the listing with the
        /// message in vm.Message.
        /// </summary>
        public async Task<AURoleCommMembersIntegrityViewModel<CommitteeMember>> PostCommitteeMemberDataIntegrityCheck()
        {
            var vm = new AURoleCommMembersIntegrityViewModel<CommitteeMember>();

            try
            {
                // Tracked load, so the edits and removals are saved by the SaveChanges call below.
                var roles = await _db.CommitteeMembers.ToListAsync();

                foreach (var auRoleGrouping in roles.OrderBy(x => x.PersonId).ThenBy(x => x.CommitteeId).ThenBy(x => x.Role).GroupBy(x => new { x.PersonId, x.CommitteeId, x.Role }).ToList())
                {
                    var nrRoles = roles.Where(x => x.PersonId == auRoleGrouping.Key.PersonId && x.CommitteeId == auRoleGrouping.Key.CommitteeId && x.Role == auRoleGrouping.Key.Role)
                        .OrderBy(x => x.StartDate).ThenBy(x => x.EndDate)
                        .ToList();

                    if (nrRoles.Count() >= 2)
                    {
                        // previousRole is the last kept row; after a merge it is the merged one,
                        // so three consecutive terms end up as the last row spanning all three.
                        CommitteeMember previousRole = null;
                        foreach (var nrRole in nrRoles)
                        {
                            if (previousRole != null)
                            {
                                // Within one person/committee/role group, sorted by start then end
                                // date: a row that overlaps the next one, or ends the day before
                                // it starts, is folded into it. The later row takes the earlier
                                // start date, and the earlier end date when that is later, and the
                                // earlier row is deleted. Example: 2023-07-01..2024-06-30 followed
                                // by 2024-07-01..2025-06-30 leaves one row, 2023-07-01..2025-06-30.
                                if (previousRole.EndDate >= nrRole.StartDate.Value.AddDays(-1))
                                {
                                    nrRole.StartDate = previousRole.StartDate;
                                    // A later row with no EndDate keeps none, since the comparison
                                    // with null is false.
                                    if (previousRole.EndDate > nrRole.EndDate)
                                    {
                                        nrRole.EndDate = previousRole.EndDate;
                                    }
                                    _db.CommitteeMembers.Remove(previousRole);
                                }
                            }
                            previousRole = nrRole;
                        }
                    }
                }

                // Commits every merge in one call after all groups are processed.
                _db.SaveChanges();

                vm = await GetCommitteeMemberDataIntegrityCheck();
            }
            catch (Exception e)
            {
                _log.Error(e, "Exception while cleaning up Committee Members");
                vm = await GetCommitteeMemberDataIntegrityCheck();
                vm.Message = "Exception while cleaning up Committee Members: " + e.Message;
            }


            return vm;
        }

        /// <summary>
        /// Lists the committee memberships that overlap one academic year, flags which terms each
        /// row covers, and builds the year, committee and role select lists.
        /// </summary>
        public async Task<CommitteeMembersViewModel> GetCommitteeMembers(CommitteeMembersViewModel.CommitteeMembersFilters filters)
        {
            var vm = new CommitteeMembersViewModel();

            if (filters == null)
            {
                filters = new CommitteeMembersViewModel.CommitteeMembersFilters();
            }

            // An unsubmitted filter shows the current academic year.
            if (!filters.ReallyExists)
            {
                filters.ActiveFallOfYear = DateTime.Now.GetFallOfYear();
            }

            vm.Filters = filters;

            var watch = new Stopwatch();
            watch.Start();

            // An academic year runs from 1 July of ActiveFallOfYear to 30 June of the next year;
            // ActiveFallOfYear 2024 gives 2024-07-01..2025-06-30.
            var yearStartDate = new DateTime(filters.ActiveFallOfYear, 7, 1);
            var yearEndDate = new DateTime(filters.ActiveFallOfYear + 1, 6, 30);

            // A row is kept when it starts on or before the year's end and ends on or after its
            // start, so a multi-year membership appears in every year it touches.
            var models = await _db.CommitteeMembers
                .Include(r => r.Person.Appointments)
                .ThenInclude(app => app.AcademicUnit)
                .Include(r => r.Committee)
                .Where(r => r.StartDate <= yearEndDate && r.EndDate >= yearStartDate)
                .WhereIf(!filters.CommitteeIds.IsNullOrEmpty(), r => filters.CommitteeIds.Contains(r.CommitteeId))
                .WhereIf(!filters.Roles.IsNullOrEmpty(), r => filters.Roles.Contains(r.Role))
                .ToListAsync();

            // Rows are sorted by committee name, then person name, after mapping.
            vm.Rows = _mapper.Map<List<CommitteeMembersViewModel.CommitteeMember>>(models)
                .OrderBy(r => r.CommitteeName)
                .ThenBy(r => r.PersonName)
                .ToList();
            // Each row tells which terms of the year it covers; the form posts the year's dates for
            // the ticked terms, which PostCommitteeMemberAsync bridges or splits on.
            vm.Rows.ForEach(r =>
            {
                // FallOfYear goes back with each row; PostCommitteeMemberAsync requires it to
                // rebuild the year's bounds.
                r.FallOfYear = filters.ActiveFallOfYear;
                // IsFall means the row starts before 1 January after the fall, IsSpring that it
                // ends after 31 December of the fall year. For 2024, a row 2024-07-01..2024-12-31
                // is fall only and one 2025-01-01..2025-06-30 spring only.
                r.IsFall = r.StartDate < new DateTime(filters.ActiveFallOfYear + 1, 1, 1);
                r.IsSpring = r.EndDate > new DateTime(filters.ActiveFallOfYear, 12, 31);
            });

            // Selects: the years run from the earliest membership (or this year) to next year.
            var firstYear = (await _db.CommitteeMembers.MinAsync(c => c.StartDate)).GetFallOfYear() ?? DateTime.Now.GetFallOfYear();
            // Years are listed newest first, from one past the current fall year down to the
            // earlier of the first membership's year and the selected year. Example: current 2024,
            // first membership 2021, selected 2024 gives 2025, 2024, 2023, 2022, 2021; selecting
            // 2019 extends the list down to 2019.
            for (int i = DateTime.Now.GetFallOfYear() + 1; i >= Math.Min(firstYear, filters.ActiveFallOfYear); i--)
            {
                // Each item shows the academic-year text and posts the fall year number.
                vm.AcademicYears.Add(new SelectListItem(i.GetAcademicYear(), i.ToString()));
            }
            // Committees in name order, valued by Id.
            vm.Committees = await _db.Committees.OrderBy(c => c.Name).Select(c => new SelectListItem(c.Name, c.Id.ToString())).ToListAsync();
            vm.CommitteeMemberRoles = await GetLookupSelectListItemsAsync(LookupType.CommitteeMemberRole);

            watch.Stop();

            FillReportData(vm, watch, vm.Rows.Count);

            return vm;
        }

        /// <summary>
        /// Validates, then inserts when CommitteeMemberId is 0, bridging with adjacent rows, or
        /// else reshapes the stored row against the academic year FallOfYear. On update, a posted
        /// start of 1 July or end of 30 June extends the row to that bound, merging a neighbour;
        /// any other posted date is applied, and the part of the stored range beyond the year is
        /// first split into its own row.
        /// </summary>
        public async Task<CommitteeMembersViewModel.CommitteeMember> PostCommitteeMemberAsync(CommitteeMembersViewModel.CommitteeMember member)
        {
            member.Success = true;

            if (!member.FallOfYear.HasValue)
            {
                member.AddError("The Fall of Year is not provided.");
            }
            if (!member.StartDate.HasValue)
            {
                member.AddError("The Start Date field is required.");
            }
            if (!member.EndDate.HasValue)
            {
                member.AddError("The End Date field is required.");
            }

            if (member.Errors.Any())
            {
                return member;
            }

            var userName = _userService.User.Identity.Name;

            // Same year bounds as GetCommitteeMembers: FallOfYear 2024 gives 2024-07-01 and
            // 2025-06-30.
            var yearStartDate = new DateTime(member.FallOfYear.Value, 7, 1);
            var yearEndDate = new DateTime(member.FallOfYear.Value + 1, 6, 30);

            // Every row for the same committee, person and role, whatever its dates; both the
            // insert checks and the update bridging read from it.
            var members = await _db.CommitteeMembers
                .Include(r => r.Person.Appointments)
                .ThenInclude(app => app.AcademicUnit)
                .Include(r => r.Committee)
                .Where(r => r.CommitteeId == member.CommitteeId && r.PersonId == member.PersonId && r.Role == member.Role)
                .ToListAsync();

            // Remains an empty placeholder unless the insert creates a new row; on update it is
            // replaced by the stored row.
            var dbRole = new CommitteeMember();

            // Insert
            if (member.CommitteeMemberId == 0)
            {
                // Check for overlap
                if (members.Any(r => r.EndDate >= member.StartDate && r.StartDate <= member.EndDate))
                {
                    member.AddError("This person already has a similar Committee Member record for this period.");
                    return member;
                }

                // Neighbours are found by exact DateTime equality one day either side of the new
                // range, so stored and posted dates must share the same time of day to bridge.
                var existingRoleEndsTheDayBefore = members.FirstOrDefault(r => r.EndDate == member.StartDate.Value.AddDays(-1));
                var existingRoleStartsTheDayAfter = members.FirstOrDefault(r => r.StartDate == member.EndDate.Value.AddDays(+1));

                // Found one that ends the day before this one begins and one that starts the day after this one ends
                if (existingRoleEndsTheDayBefore != null && existingRoleStartsTheDayAfter != null)
                {
                    // Both neighbours exist: the earlier one takes the later one's end and the
                    // later one is removed. Example: 2023-07-01..2024-06-30 and
                    // 2025-07-01..2026-06-30 with a new 2024-07-01..2025-06-30 become one row
                    // 2023-07-01..2026-06-30, and the response shows that row.
                    existingRoleEndsTheDayBefore.EndDate = existingRoleStartsTheDayAfter.EndDate;
                    _db.CommitteeMembers.Remove(existingRoleStartsTheDayAfter);
                    member.CommitteeMemberId = existingRoleEndsTheDayBefore.Id;
                }
                // Only one ends before this one begins
                else if (existingRoleEndsTheDayBefore != null)
                {
                    // The earlier neighbour is extended to the new end; no row is added.
                    existingRoleEndsTheDayBefore.EndDate = member.EndDate;
                    member.CommitteeMemberId = existingRoleEndsTheDayBefore.Id;
                }
                // Only one starts after this one ends
                else if (existingRoleStartsTheDayAfter != null)
                {
                    // The later neighbour is moved back to the new start; no row is added.
                    existingRoleStartsTheDayAfter.StartDate = member.StartDate;
                    member.CommitteeMemberId = existingRoleStartsTheDayAfter.Id;
                }
                // No overlap or bridging, create new
                else
                {
                    // Only this branch creates a row; its Id becomes known after the save below.
                    dbRole = new CommitteeMember
                    {
                        PersonId = member.PersonId.Value,
                        CommitteeId = member.CommitteeId.Value,
                        Role = member.Role,
                        StartDate = member.StartDate,
                        EndDate = member.EndDate,
                        ModifiedBy = userName,
                        ModifiedOn = DateTime.Now
                    };
                    _db.CommitteeMembers.Add(dbRole);
                }

                // Save errors are copied onto the member, which is returned without a reload.
                var repoResult = await UpdateDbAsync();
                if (repoResult.Errors.Any())
                {
                    repoResult.Errors.ForEach(e => member.AddError(e.FieldName, e.FieldError));
                    return member;
                }

                // A bridged insert has already set CommitteeMemberId to the neighbour's Id; only a
                // brand-new row takes its Id here.
                if (member.CommitteeMemberId == 0)
                {
                    member.CommitteeMemberId = dbRole.Id;
                }

                // Reload with appointments
                dbRole = await _db.CommitteeMembers
                    .Include(r => r.Person.Appointments)
                    .ThenInclude(app => app.AcademicUnit)
                    .Include(r => r.Committee)
                    .FirstOrDefaultAsync(r => r.Id == member.CommitteeMemberId);

                // The response is rebuilt from the reloaded row, which after bridging is the
                // neighbour that absorbed the posted range.
                member = _mapper.Map<CommitteeMembersViewModel.CommitteeMember>(dbRole);
                return member;
            }

            // Update
            dbRole = await _db.CommitteeMembers.FirstOrDefaultAsync(r => r.Id == member.CommitteeMemberId);

            // Update path: a posted id with no stored row is an error.
            if (dbRole == null)
            {
                member.AddError("Could not find existing academic unit role.");
                return member;
            }

            // Check for Starts
            if (member.StartDate.Value == yearStartDate)
            {
                // Bridge Up
                if (dbRole.StartDate > member.StartDate)
                {
                    // Posted start is 1 July and the stored row starts later, so the row is
                    // extended back. A sibling ending on or after 30 June and starting before it
                    // is merged in: the row takes its start and the sibling is removed. Example
                    // for 2024: a row from 2024-09-01 and a sibling 2023-07-01..2024-06-30 give
                    // one row from 2023-07-01. A row already starting on or before 1 July keeps
                    // its start.
                    var existingRoleEndsTheDayBefore = members.FirstOrDefault(r => r.Id != member.CommitteeMemberId && r.EndDate >= member.StartDate.Value.AddDays(-1) && r.StartDate < member.StartDate.Value.AddDays(-1));

                    // Found one that ends just before this one begins so we can bridge
                    if (existingRoleEndsTheDayBefore != null)
                    {
                        dbRole.StartDate = existingRoleEndsTheDayBefore.StartDate;
                        _db.CommitteeMembers.Remove(existingRoleEndsTheDayBefore);
                    }
                    // Just Adjust
                    else
                    {
                        // No sibling to merge, so the row simply starts on 1 July.
                        dbRole.StartDate = member.StartDate;
                    }
                }
            }
            else
            {
                // Split
                if (dbRole.StartDate < yearStartDate)
                {
                    // Posted start is not 1 July. When the stored row began before this year, that
                    // earlier part is kept as a new row ending 30 June. Example: row
                    // 2023-07-01..2025-06-30, FallOfYear 2024, posted 2025-01-01..2025-06-30
                    // leaves 2023-07-01..2024-06-30 and 2025-01-01..2025-06-30.
                    var newRole = new CommitteeMember()
                    {
                        CommitteeId = dbRole.CommitteeId,
                        PersonId = dbRole.PersonId,
                        Role = dbRole.Role,
                        StartDate = dbRole.StartDate,
                        EndDate = yearStartDate.AddDays(-1),
                        ModifiedBy = userName,
                        ModifiedOn = DateTime.Now
                    };

                    _db.CommitteeMembers.Add(newRole);
                }
                // Applied whether or not a split happened, so a start inside the year just moves
                // the row's start.
                dbRole.StartDate = member.StartDate;
            }

            // Check for Ends
            if (member.EndDate.Value == yearEndDate)
            {
                // Bridge Down
                if (dbRole.EndDate < member.EndDate)
                {
                    // Mirror of the start logic: posted end is 30 June and the stored row ends
                    // earlier, so it is extended, merging a sibling that starts on or before 1
                    // July and ends after it; the row takes that sibling's end and the sibling is
                    // removed.
                    var existingRoleStartsTheDayAfter = members.FirstOrDefault(r => r.Id != member.CommitteeMemberId && r.StartDate <= member.EndDate.Value.AddDays(+1) && r.EndDate > member.EndDate.Value.AddDays(+1));

                    // Found one that starts just after this one ends so we can bridge
                    if (existingRoleStartsTheDayAfter != null)
                    {
                        dbRole.EndDate = existingRoleStartsTheDayAfter.EndDate;
                        _db.CommitteeMembers.Remove(existingRoleStartsTheDayAfter);
                    }
                    // Just Adjust
                    else
                    {
                        // No sibling to merge, so the row now ends on 30 June.
                        dbRole.EndDate = member.EndDate;
                    }
                }
            }
            else
            {
                // Split
                if (dbRole.EndDate > yearEndDate)
                {
                    // Posted end is not 30 June; a stored end beyond the year is kept as a new row
                    // from 1 July of the next year. Example: row 2024-07-01..2026-06-30 with
                    // posted end 2024-12-31 for 2024 leaves 2024-07-01..2024-12-31 and
                    // 2025-07-01..2026-06-30.
                    var newRole = new CommitteeMember()
                    {
                        CommitteeId = dbRole.CommitteeId,
                        PersonId = dbRole.PersonId,
                        Role = dbRole.Role,
                        StartDate = yearEndDate.AddDays(+1),
                        EndDate = dbRole.EndDate,
                        ModifiedBy = userName,
                        ModifiedOn = DateTime.Now
                    };

                    _db.CommitteeMembers.Add(newRole);
                }

                dbRole.EndDate = member.EndDate;
            }

            // Moving to another committee or role is refused when the person has any other row
            // under the new committee and role, whatever its dates; the refusal returns before
            // UpdateDbAsync, so this call commits none of the date changes or split rows staged
            // above.
            if (dbRole.CommitteeId != member.CommitteeId.Value || dbRole.Role != member.Role)
            {
                // Check for any overlapping roles first
                var dbMembersExisting = await _db.CommitteeMembers.Where(r => r.PersonId == member.PersonId.Value && r.CommitteeId == member.CommitteeId.Value && r.Role == member.Role && r.Id != member.CommitteeMemberId).ToListAsync();

                if (dbMembersExisting.IsNullOrEmpty())
                {
                    // No overlap, change to new committee and role.
                    dbRole.CommitteeId = member.CommitteeId.Value;
                    dbRole.Role = member.Role;
                    dbRole.ModifiedOn = DateTime.Now;
                    dbRole.ModifiedBy = userName;
                }
                else
                {
                    member.AddError("This person has an existing role with this academic unit.");
                    return member;
                }

            }

            var updateResult = await UpdateDbAsync();
            if (updateResult.Errors.Any())
            {
                updateResult.Errors.ForEach(e => member.AddError(e.FieldName, e.FieldError));
                return member;
            }

            if (member.CommitteeMemberId == 0)
            {
                member.CommitteeMemberId = dbRole.Id;
            }

            // Reload with appointments
            dbRole = await _db.CommitteeMembers
                .Include(r => r.Person.Appointments)
                .ThenInclude(app => app.AcademicUnit)
                .Include(r => r.Committee)
                .FirstOrDefaultAsync(r => r.Id == member.CommitteeMemberId);

            member.CommitteeName = dbRole.Committee?.Name;
            member.PersonName = dbRole.Person.GetMassiveName();
            // The audit fields come from the stored row; within this method they are stamped only
            // when the committee or role changes.
            member.ModifiedBy = dbRole.ModifiedBy;
            member.ModifiedOn = dbRole.ModifiedOn;

            return member;
        }

        /// <summary>
        /// Cuts the span startDate..endDate out of one membership row: any part of the stored row
        /// before or after it is re-added as a new row, and the original is removed. Example: row
        /// 2023-07-01..2026-06-30 with span 2024-07-01..2025-06-30 leaves 2023-07-01..2024-06-30
        /// and 2025-07-01..2026-06-30; a span covering the whole row just removes it.
        /// </summary>
        public async Task<JsonBase> DeleteCommitteeMemberAsync(int committeeMemberId, DateTime? startDate, DateTime? endDate)
        {
            var member = await _db.CommitteeMembers.FirstOrDefaultAsync(m => m.Id == committeeMemberId);

            if (member != null)
            {
                
                // Compared by .Date, so the time of day plays no part in deciding whether a piece
                // remains.
                if (member.StartDate.Value.Date < startDate.Value.Date)
                {
                    var newMemberStart = new CommitteeMember
                    {
                        PersonId = member.PersonId,
                        CommitteeId = member.CommitteeId,
                        Role = member.Role,
                        StartDate = member.StartDate,
                        EndDate = startDate.Value.AddDays(-1)
                    };
                    _db.CommitteeMembers.Add(newMemberStart);
                }

                if (member.EndDate.Value.Date > endDate.Value.Date)
                {
                    var newMemberEnd = new CommitteeMember
                    {
                        PersonId = member.PersonId,
                        CommitteeId = member.CommitteeId,
                        Role = member.Role,
                        StartDate = endDate.Value.AddDays(1),
                        EndDate = member.EndDate
                    };
                    // The remaining pieces copy person, committee and role but carry no ModifiedBy
                    // or ModifiedOn.
                    _db.CommitteeMembers.Add(newMemberEnd);
                }

                // The removal and the new pieces go to one UpdateDbAsync call, whose result is
                // mapped to JsonBase.
                _db.CommitteeMembers.Remove(member);
                var repoResult = await UpdateDbAsync();
                return _mapper.Map<JsonBase>(repoResult);
            }
            else
            {
                var result = new JsonBase();
                result.AddError("Could not find that ID in the database.");

                return result;
            }
        }

        /// <summary>
        /// Pushes end dates one year forward for rows ending on a single 30 June: newFoY is one
        /// more than the fall year of the latest end date in the chosen table, and only rows ending
        /// exactly on 30 June of newFoY move, for example 2025-06-30 to 2026-06-30. type "AURoles"
        /// or "CommitteeMembers" picks the table.
        /// </summary>
        public async Task<JsonBase> InitiateNewAcademicYear(string type)
        {
            if (type == "AURoles")
            {
                // Max skips rows with no EndDate; the exact-date match below leaves rows ending on
                // any other day as they are.
                var maxEndDate = _db.AcademicUnitRoles.Max(r => r.EndDate);
                int newFoY = maxEndDate.GetFallOfYear().Value + 1;
                var auRoles = await _db.AcademicUnitRoles.Where(r => r.EndDate.HasValue && r.EndDate == new DateTime(newFoY, 6, 30)).ToListAsync();

                foreach (var role in auRoles)
                {
                    role.EndDate = role.EndDate.Value.AddYears(1);
                }
            }
            else if (type == "CommitteeMembers")
            {
                var maxEndDateCM = _db.CommitteeMembers.Max(r => r.EndDate);
                int newFoY = maxEndDateCM.GetFallOfYear().Value + 1;
                var members = await _db.CommitteeMembers.Where(r => r.EndDate.HasValue && r.EndDate == new DateTime(newFoY, 6, 30)).ToListAsync();

                foreach (var role in members)
                {
                    role.EndDate = role.EndDate.Value.AddYears(1);
                }
            }

            // Runs for any type; with an unknown type nothing has been changed beforehand.
            return _mapper.Map<JsonBase>(await UpdateDbAsync());
        }

        /// <summary>
        /// Builds the validation view for the newest ImportSearches batch: each row's chair,
        /// diversity rep and other lists are checked against the strict pattern, and every NetId
        /// pulled from them must match a person's NetId regardless of case. Problems are appended
        /// to row.Notes and clear that list's valid flag; nothing is written to the database.
        /// </summary>
        public async Task<ValidateSearchCommitteeMembersViewModel> GetValidateSearchCommitteeMembersAsync()
        {
            var vm = new ValidateSearchCommitteeMembersViewModel();

            var allSearchesToImport = await _db.ImportSearches.ToListAsync();

            // Only the newest import batch, by exact CreatedOn, is shown. An empty ImportSearches
            // table gives DateTime.MinValue and no rows.
            vm.LatestDate = allSearchesToImport.Select(x => x.CreatedOn).DefaultIfEmpty().Max();

            // All imported rows are loaded and narrowed in memory to the batch with exactly that
            // CreatedOn.
            var rows = _mapper.Map<IEnumerable<ValidateSearchCommitteeMembersViewModel.SearchRow>>(allSearchesToImport.Where(x => x.CreatedOn == vm.LatestDate));

            // People without a NetId are left out, so they can never match.
            var dbPersons = await _db.Persons.Where(p => !string.IsNullOrWhiteSpace(p.NetId)).ToListAsync();

            foreach (var row in rows)
            {
                row.IsChairValid = IsValidSearchCommitteeList(row.SearchCommitteeChair);
                row.IsDivRepValid = IsValidSearchCommitteeList(row.SearchCommitteeDivRep);
                row.IsOtherValid = IsValidSearchCommitteeList(row.SearchCommitteeOthers);
                if (!row.IsChairValid)
                {
                    // Notes build up in order across the pattern and NetId checks, each piece
                    // ending in ", " or a space.
                    row.Notes += "Failed Chair Regex, ";
                }
                if (!row.IsDivRepValid)
                {
                    row.Notes += "Failed Div Rep Regex, ";
                }
                if (!row.IsOtherValid)
                {
                    row.Notes += "Failed Other Regex, ";
                }

                // NetIds are extracted with the lenient pattern even when the strict check failed,
                // so unknown NetIds are still reported for malformed lists.
                var chairNetIds = GetSearchCommitteeNetIds(row.SearchCommitteeChair);
                var divRepNetIds = GetSearchCommitteeNetIds(row.SearchCommitteeDivRep);
                var otherNetIds = GetSearchCommitteeNetIds(row.SearchCommitteeOthers);

                if (chairNetIds.Any())
                {
                    foreach (var netId in chairNetIds)
                    {
                        // Case is ignored by lowering both sides; an unmatched NetId marks only
                        // the list it came from as invalid.
                        var dbPerson = dbPersons.FirstOrDefault(p => p.NetId.ToLower() == netId.ToLower());
                        if (dbPerson == null)
                        {
                            row.Notes += "Could not match NetId: " + netId + " ";
                            row.IsChairValid = false;
                        }
                    }
                }

                if (divRepNetIds.Any())
                {
                    foreach (var netId in divRepNetIds)
                    {
                        var dbPerson = dbPersons.FirstOrDefault(p => p.NetId.ToLower() == netId.ToLower());
                        if (dbPerson == null)
                        {
                            row.Notes += "Could not match NetId: " + netId + " ";
                            row.IsDivRepValid = false;
                        }
                    }
                }

                if (otherNetIds.Any())
                {
                    foreach (var netId in otherNetIds)
                    {
                        var dbPerson = dbPersons.FirstOrDefault(p => p.NetId.ToLower() == netId.ToLower());
                        if (dbPerson == null)
                        {
                            row.Notes += "Could not match NetId: " + netId + " ";
                            row.IsOtherValid = false;
                        }
                    }
                }
            }

            vm.Searches = rows;

            return vm;
        }

        /// <summary>
        /// Imports the committee lists of one batch, picked by exact CreatedOn, as
        /// SearchCommitteeMember rows with roles "Chair", "Diversity Rep" and "Member". A person
        /// who already holds that role on that search is skipped, and the result counts the rows
        /// added as "chair|divrep|member|total", for example "2|1|5|8".
        /// </summary>
        public async Task<string> ImportSearchCommitteeMembersAsync(DateTime createdOn)
        {
            int countChair = 0;
            int countDivRep = 0;
            int countMember = 0;

            // Only rows flagged IsValid, with a SearchId and at least one non-null list are read;
            // this method does not re-run the checks GetValidateSearchCommitteeMembersAsync shows.
            var allSearchesToImport = await _db.ImportSearches
                .Where(r => r.IsValid && r.SearchId.HasValue)
                .Where(r => r.CreatedOn == createdOn)
                .Where(r => r.SearchCommitteeChair != null || r.SearchCommitteeDivRep != null || r.SearchCommitteeOthers != null)
                .ToListAsync();

            // Existing memberships are loaded with each person so the duplicate checks below run
            // in memory.
            var dbPersons = await _db.Persons.Include(x => x.SearchCommitteeMembers)
                .Where(p => !string.IsNullOrWhiteSpace(p.NetId)).ToListAsync();

            foreach (var search in allSearchesToImport)
            {
                if (!string.IsNullOrWhiteSpace(search.SearchCommitteeChair))
                {
                    // NetIds come from the lenient pattern; each is matched to a person ignoring
                    // case.
                    var chairNetIds = GetSearchCommitteeNetIds(search.SearchCommitteeChair);
                    foreach (var netId in chairNetIds)
                    {
                        var dbPerson = dbPersons.FirstOrDefault(p => p.NetId.ToLower() == netId.ToLower());

                        // Skips a person who already has this role on this search; other roles on
                        // the same search do not block it.
                        if (!dbPerson.SearchCommitteeMembers.Any(x => x.SearchId == search.SearchId && x.Role == "Chair"))
                        {

                            var member = new SearchCommitteeMember()
                            {
                                SearchId = search.SearchId.Value,
                                PersonId = dbPerson.Id,
                                Role = "Chair"
                            };

                            _db.SearchCommitteeMembers.Add(member);
                            // Counted only when a row is actually added.
                            countChair++;
                        }

                    }
                }

                if (!string.IsNullOrWhiteSpace(search.SearchCommitteeDivRep))
                {
                    var divRepNetIds = GetSearchCommitteeNetIds(search.SearchCommitteeDivRep);
                    foreach (var netId in divRepNetIds)
                    {
                        var dbPerson = dbPersons.FirstOrDefault(p => p.NetId.ToLower() == netId.ToLower());

                        if (!dbPerson.SearchCommitteeMembers.Any(x => x.SearchId == search.SearchId && x.Role == "Diversity Rep"))
                        {
                            var member = new SearchCommitteeMember()
                            {
                                SearchId = search.SearchId.Value,
                                PersonId = dbPerson.Id,
                                Role = "Diversity Rep"
                            };

                            _db.SearchCommitteeMembers.Add(member);
                            countDivRep++;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(search.SearchCommitteeOthers))
                {
                    var otherNetIds = GetSearchCommitteeNetIds(search.SearchCommitteeOthers);

                    foreach (var netId in otherNetIds)
                    {
                        var dbPerson = dbPersons.FirstOrDefault(p => p.NetId.ToLower() == netId.ToLower());

                        if (!dbPerson.SearchCommitteeMembers.Any(x => x.SearchId == search.SearchId && x.Role == "Member"))
                        {
                            var member = new SearchCommitteeMember()
                            {
                                SearchId = search.SearchId.Value,
                                PersonId = dbPerson.Id,
                                Role = "Member"
                            };

                            _db.SearchCommitteeMembers.Add(member);
                            countMember++;
                        }
                    }
                }

                // Saved once per search row, so rows imported before a failing search stay saved.
                _db.SaveChanges();
            }

            return $"{countChair}|{countDivRep}|{countMember}|{countChair + countDivRep + countMember}";
        }

        /// <summary>
        /// Blank or whitespace lists count as valid; anything else must match _rxCommMembers as a
        /// whole.
        /// </summary>
        private bool IsValidSearchCommitteeList(string list)
        {
            if (string.IsNullOrWhiteSpace(list))
            {
                return true;
            }

            return _rxCommMembers.IsMatch(list);
        }

        /// <summary>
        /// Returns the NetIds in the order they appear, duplicates included; null or empty input
        /// gives an empty list, and text with no "(...)" entry gives no matches.
        /// </summary>
        private List<string> GetSearchCommitteeNetIds(string list)
        {
            var vals = new List<string>();

            if (string.IsNullOrEmpty(list))
            {
                return vals;
            }

            var matches = _rxCommMembersMulti.Matches(list);
            foreach (Match match in matches)
            {
                vals.Add(match.Groups[1].Value);
            }

            return vals;
        }

        /// <summary>
        /// For every search, adds one SearchApproval per SearchApprovalSubmissionType lookup value
        /// whose Name is not yet a SubmissionType on that search. New rows start with IsAdded false
        /// and IsHardstop copied from the lookup's BitFlag, so a second run adds only approvals for
        /// types added since.
        /// </summary>
        public async Task FillMissingSearchApprovals()
        {
            var searches = await _db.Searches.Include(x => x.SearchApprovals).ToListAsync();

            // Read once and indexed by position for every search.
            var lvalues = (await GetLookupValuesAsync(LookupType.SearchApprovalSubmissionType)).ToList();

            foreach (var search in searches)
            {
                for (int i = 0; i < lvalues.Count(); i++)
                {
                    // Matching is by exact name, so renaming a lookup value makes it count as
                    // missing on every search.
                    if (!search.SearchApprovals.Select(x => x.SubmissionType).Contains(lvalues[i].Name))
                    {
                        _db.SearchApprovals.Add(new SearchApproval() { SearchId = search.Id, SubmissionType = lvalues[i].Name, IsAdded = false, IsHardstop = lvalues[i].BitFlag.Value, ModifiedBy = _userService.User.Identity.Name, ModifiedOn = DateTime.Now });
                    }
                }
                // Saved per search, so searches processed before an error keep their new
                // approvals.
                _db.SaveChanges();
            }
        }

        /// <summary>
        /// Loads log entries from ImportLogs when the filter's LogType is ImportLog and from
        /// AppLogs for any other type, narrowed by level and an inclusive timestamp range.
        /// </summary>
        public async Task<LogViewModel> GetLogsAsync(LogViewModel.LogFilters filters)
        {
            var vm = new LogViewModel();

            // A missing or unsubmitted filter shows application logs from the last 30 days, with
            // no level filter and no end date.
            if (filters == null || !filters.ReallyExists)
            {
                filters = new LogViewModel.LogFilters
                {
                    LogType = LogType.AppLog,
                    StartDate = DateTime.Now.AddDays(-30)
                };
            }

            vm.Filters = filters;
            vm.LogTypes = GetLogTypes();
            vm.Levels = GetLogLevels();

            // Both branches apply the same filters and map to the same LogEntry rows; only the
            // source table differs.
            if (filters.LogType == LogType.ImportLog)
            {
                var models = await _db.ImportLogs
                    .WhereIf(!filters.Levels.IsNullOrEmpty(), l => filters.Levels.Contains(l.Level))
                    .WhereIf(filters.StartDate.HasValue, l => l.Timestamp >= filters.StartDate.Value)
                    .WhereIf(filters.EndDate.HasValue, l => l.Timestamp <= filters.EndDate.Value)
                    .ToListAsync();

                vm.LogEntries = _mapper.Map<List<LogViewModel.LogEntry>>(models);
            }
            else
            {
                var models = await _db.AppLogs
                    .WhereIf(!filters.Levels.IsNullOrEmpty(), l => filters.Levels.Contains(l.Level))
                    .WhereIf(filters.StartDate.HasValue, l => l.Timestamp >= filters.StartDate.Value)
                    .WhereIf(filters.EndDate.HasValue, l => l.Timestamp <= filters.EndDate.Value)
                    .ToListAsync();

                vm.LogEntries = _mapper.Map<List<LogViewModel.LogEntry>>(models);
            }

            return vm;
        }

        /// <summary>
        /// The options are the LogType enum names.
        /// </summary>
        private IEnumerable<SelectListItem> GetLogTypes()
        {
            return Enum.GetNames(typeof(LogType)).ToSelectListItems();
        }

        /// <summary>
        /// Fixed level names; the Levels filter compares the stored Level text against the selected
        /// ones exactly.
        /// </summary>
        private IEnumerable<SelectListItem> GetLogLevels()
        {
            var vals = new List<string>() { "ERROR", "WARN", "INFO", "DEBUG", "TRACE" };

            return vals.ToSelectListItems();
        }

        /// <summary>
        /// Shows the values of one lookup type ordered by SortOrder then Name, together with the
        /// type list and a read-only flag for the view.
        /// </summary>
        public async Task<LookupValueIndexViewModel> GetLookupIndexAsync(LookupValueIndexViewModel.LookupFilters filters)
        {
            var vm = new LookupValueIndexViewModel();
            vm.LookupTypes = GetLookupTypes();

            if (filters == null || !filters.ReallyExists)
            {
                filters = new LookupValueIndexViewModel.LookupFilters();
                // With no submitted filter the first type of the label-sorted list is shown,
                // "Admin - Academic Unit Roles".
                filters.Type = vm.LookupTypes.First().Value;
            }

            // Every type whose label in GetLookupTypes ends in "*" is in this list, which also
            // holds some without a star. The flag only reaches the view; EditLookupAsync and
            // DeleteLookupAsync do not consult it.
            vm.IsReadOnly = new[] { LookupType.CaseStatus.ToString(),
                                    LookupType.LetterFundingType.ToString(), 
                                    LookupType.SearchLevel.ToString(), 
                                    LookupType.SearchStatus.ToString(), 
                                    LookupType.LetterStatus.ToString(),
                                    LookupType.LetterType.ToString(),
                                    LookupType.SearchApprovalSubmissionType.ToString(),
                                    LookupType.RetentionStatus.ToString(),
                                    LookupType.LetterStakeholderRole.ToString(),
                                    LookupType.CaseType.ToString(),
                                    LookupType.VotingBodyType.ToString()
            }.Contains(filters.Type);

            vm.Filters = filters;

            var models = await _db.LookupValues.Where(l => l.Type == vm.Filters.Type).OrderBy(l => l.SortOrder).ThenBy(l => l.Name).ToListAsync();

            vm.LookupValues = _mapper.Map<IEnumerable<LookupValueIndexViewModel.LookupValue>>(models);

            return vm;
        }

        /// <summary>
        /// Id 0 adds a new value of the posted Type; any other Id updates Name, SortOrder, BitFlag
        /// and Code of the stored value, never its Type. An unknown Id throws rather than returning
        /// a RepoResult.
        /// </summary>
        public async Task<RepoResult> EditLookupAsync(LookupValueIndexViewModel.LookupValue lu)
        {
            var dbLookup = new LookupValue();

            if (lu.Id == 0)
            {
                _db.LookupValues.Add(new LookupValue { Type = lu.Type, Name = lu.Name, SortOrder = lu.SortOrder, BitFlag = lu.BitFlag, Code = lu.Code });
            }
            else
            {
                dbLookup = await _db.LookupValues.FirstOrDefaultAsync(x => x.Id == lu.Id);

                if (dbLookup == null)
                {
                    throw new Exception($"Lookup value could not be found for {lu.Id} - {lu.Name}");
                }

                dbLookup.Name = lu.Name;
                dbLookup.SortOrder = lu.SortOrder;
                dbLookup.BitFlag = lu.BitFlag;
                dbLookup.Code = lu.Code;
            }

            return await UpdateDbAsync();
        }

        /// <summary>
        /// An unknown id comes back as a RepoResult error rather than an exception.
        /// </summary>
        public async Task<RepoResult> DeleteLookupAsync(int id)
        {
            var dbLookup = await _db.LookupValues.FirstOrDefaultAsync(l => l.Id == id);

            if (dbLookup == null)
            {
                return new RepoResult("Could not find that ID in the database.");
            }

            _db.LookupValues.Remove(dbLookup);

            return await UpdateDbAsync();
        }

        /// <summary>
        /// Labels are prefixed by area and the list is sorted by label, so its first entry is the
        /// default for GetLookupIndexAsync.
        /// </summary>
        private IEnumerable<SelectListItem> GetLookupTypes()
        {
            return new List<SelectListItem> {
                new SelectListItem("Admin - Academic Unit Roles", LookupType.AcademicUnitRole.ToString()),
                new SelectListItem("Admin - Committee Member Roles", LookupType.CommitteeMemberRole.ToString()),

                new SelectListItem("Cases - Case Type *", LookupType.CaseType.ToString()),
                new SelectListItem("Cases - Vote Participant Role", LookupType.VoteParticipantRole.ToString()),
                new SelectListItem("Cases - Cancellation Reason", LookupType.CancellationReason.ToString()),

                new SelectListItem("Departures - Departure Types", LookupType.DepartureType.ToString()),

                new SelectListItem("Letters - Funding Frequencies", LookupType.LetterFundingFrequency.ToString()),
                new SelectListItem("Letters - Funding Types", LookupType.LetterFundingType.ToString()),
                new SelectListItem("Letters - Letter Status *", LookupType.LetterStatus.ToString()),
                new SelectListItem("Letters - Stakeholder Roles *", LookupType.LetterStakeholderRole.ToString()),
                new SelectListItem("Letters - Appointment Rank", LookupType.LetterAppointmentRank.ToString()),

                new SelectListItem("Persons - Gender", LookupType.Gender.ToString()),

                new SelectListItem("Retentions - Confidence Degree", LookupType.RetentionConfidenceDegree.ToString()),
                new SelectListItem("Retentions - Priority", LookupType.RetentionPriority.ToString()),

                new SelectListItem("Searches - Search Approval Submission Type *", LookupType.SearchApprovalSubmissionType.ToString()),
                new SelectListItem("Searches - Search Committee Member Role", LookupType.SearchCommitteeMemberRole.ToString()),
                new SelectListItem("Searches - Search Levels *", LookupType.SearchLevel.ToString()),
                new SelectListItem("Searches - Search Status *", LookupType.SearchStatus.ToString()),
                new SelectListItem("Searches - West Campus Institute", LookupType.WestCampusInstitute.ToString()),
            }.OrderBy(sli => sli.Text);
        }

        /// <summary>
        /// Returns the newest last-write time of the three app assemblies in the base directory, or
        /// null when reading throws before any time is collected. File.GetLastWriteTime does not
        /// throw for a missing file but returns a fixed early date, which Max passes over as long
        /// as another file exists.
        /// </summary>
        public DateTime? GetAppLastModifiedDate()
        {
            var modifieds = new List<DateTime>();
            try
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                modifieds.Add(System.IO.File.GetLastWriteTime(Path.Combine(dir, "Porter.dll")));
                modifieds.Add(System.IO.File.GetLastWriteTime(Path.Combine(dir, "Porter.Views.dll")));
                modifieds.Add(System.IO.File.GetLastWriteTime(Path.Combine(dir, "Porter.Data.dll")));
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Failed to get App Last Modified Date with message: " + ex.Message);
            }

            // If an exception stops the reads part way, the newest of the times already read is
            // returned.
            if (!modifieds.Any())
            {
                return null;
            }

            return modifieds.Max();
        }

    }
}
