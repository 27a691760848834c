using System;
using System.Collections.Generic;
using System.Linq;
using Porter.Data.Comparers;
using Porter.Data.Models;

namespace Porter.Data.Extensions;

public static class ModelExtensions
{
    public static string GetDisplayName(this Person person)
    {
        // Example: "Jane", "Ann", "Smith" gives "Jane Ann Smith". With no middle name it gives
        // "Jane Smith".
        var displayName = person.PrefFirstName + " ";
        if (!string.IsNullOrEmpty(person.PrefMiddleName))
            displayName = displayName + person.PrefMiddleName + " ";
        displayName += person.PrefLastName;
        return displayName;
    }

    /// <summary>
    ///     Le nom
    /// </summary>
    /// <param name="person"></param>
    /// <returns></returns>
    public static string GetSortName(this Person person)
    {
        return GetPersonSortName(person);
    }

    /// <summary>
    ///     Le candidat
    /// </summary>
    /// <param name="candidate"></param>
    /// <returns></returns>
    public static string GetSortName(this Applicant candidate)
    {
        return GetApplicantSortName(candidate);
    }

    private static string GetPersonSortName(Person person)
    {
        return GetSortName(person.PrefFirstName, person.PrefMiddleName, person.PrefLastName);
    }

    private static string GetApplicantSortName(Applicant applicant)
    {
        return GetSortName(applicant?.FirstName, applicant?.MiddleName, applicant?.LastName);
    }

    private static string GetSortName(string firstName, string middleName, string lastName)
    {
        // Returns null only when all three parts are null or empty. A missing first name still
        // gives something like "Smith, ".
        if (string.IsNullOrEmpty(firstName + middleName + lastName))
            return null;
        // Example: last "Smith", first "Jane", middle "Ann" gives "Smith, Jane Ann".
        var sortName = lastName + ", " + firstName;
        if (!string.IsNullOrEmpty(middleName))
            sortName = sortName + " " + middleName;

        return sortName;
    }

    public static string GetNetIdName(this Person person)
    {
        var netIdName = GetPersonSortName(person);
        // Example: "Smith, Jane (jsmith)". The NetId is lowercased for display.
        if (!string.IsNullOrEmpty(person.NetId)) netIdName += $" ({person.NetId.ToLower()})";

        return netIdName;
    }

    /// <summary>
    /// Gets the full name, net id and department string.
    /// </summary>
    /// <param name="person">The person.</param>
    /// <returns></returns>
    public static string GetMassiveName(this Person person)
    {
        var fullName = GetSortName(person);
        var departmentString = GetDepartmentString(person);

        // The parentheses are added if there is a NetId or a department string. Departments follow
        // a " | " separator, for example "Smith, Jane (jsmith | CHEM)".
        if (!string.IsNullOrEmpty(person.NetId) || !departmentString.IsNullOrEmpty())
            fullName += $" ({person.NetId?.ToLower()}" +
                        $"{(!departmentString.IsNullOrEmpty() ? $" | {departmentString}" : "")})";

        return fullName;
    }

    public static IEnumerable<int> GetDepartmentIds(this Milestone milestone)
    {
        // Only the unprefixed "Primary" and "Fully Joint" types count for letter appointments. The
        // prefixed forms accepted by IsPrimaryAppointment are not matched here.
        var primaryLetterAppts = milestone?.GetActiveLetter()?.LetterAppointments?.Where(x => 
            x.ApptType == "Primary" || x.ApptType == "Fully Joint");
        // Returns null, not an empty sequence, when there is no active letter or no matching
        // appointment. Units appearing more than once are reported once.
        if (primaryLetterAppts.IsNullOrEmpty()) return null;

        return primaryLetterAppts?.Select(a => a.AcademicUnitId).Distinct();
    }

    /// <summary>
    /// Gets a list of academic units' ids for a person's primary appointments
    /// </summary>
    /// <param name="person"></param>
    /// <returns></returns>
    public static IEnumerable<int> GetDepartmentIds(this Person person)
    {
        var primaryAppts = GetActivePrimaryAppointments(person);
        // Returns null when the person has no primary appointments, including past ones found by
        // the fallback.
        if (primaryAppts.IsNullOrEmpty()) return null;

        return primaryAppts.Select(a => a.AcademicUnitId);
    }

    /// <summary>
    /// Get the Department list for a Person. This will be joined by ';' to create the display string
    /// </summary>
    /// <param name="person"></param>
    /// <param name="showFullName"></param>
    /// <returns></returns>
    public static string GetDepartmentString(this Person person, bool showFullName = false)
    {
        var primaryAppts = person.GetActivePrimaryAppointments();
        // Names are de-duplicated before sorting, so a person with two appointments in one unit
        // shows that unit once.
        if (showFullName)
            return string.Join("; ", primaryAppts
                .Select(a => a.AcademicUnit?.AcademicUnitName).Distinct()
                .OrderBy(a => a));
        
        return string.Join("; ", primaryAppts
            .Select(a => a.AcademicUnit?.CodeOrName).Distinct()
            .OrderBy(a => a));
    }
    
    /// <summary>
    /// Get the division list for a Milestone. This will be joined by ';' to create the display string
    /// </summary>
    /// <param name="milestone"></param>
    public static string GetDivisionString(this Milestone milestone)
    {
        var la = milestone?.GetActiveLetter()?.LetterAppointments?.Select(x => x.AcademicUnit);
        if (la.IsNullOrEmpty()) return null;
        // Units are filtered on having a division name, but the displayed value is
        // FASDivisionCodeOrName.
        return string.Join("; ", la
            .Where(a => !string.IsNullOrEmpty(a.FASDivisionName))
            .Select(a => a.FASDivisionCodeOrName).Distinct()
            .OrderBy(a => a));
    }

    /// <summary>
    /// Get the division list for a Person. This will be joined by ';' to create the display string
    /// </summary>
    /// <param name="person"></param>
    public static string GetDivisionString(this Person person)
    {
        var primaryAppts = person.GetActivePrimaryAppointments();
        return string.Join("; ", primaryAppts
            .Where(a => !string.IsNullOrEmpty(a.AcademicUnit.FASDivisionName))
            .Select(a => a.AcademicUnit.FASDivisionName).Distinct()
            .OrderBy(a => a));
    }

    /// <summary>
    /// Returns a list of primary appointments for a person
    /// </summary>
    /// <param name="person"></param>
    /// <param name="suppressPastRecords"></param>
    /// <returns></returns>
    public static IEnumerable<Appointment> GetActivePrimaryAppointments(this Person person, bool suppressPastRecords = false)
    {
        // With no appointments loaded, callers get an empty list rather than null, so they can
        // enumerate it directly.
        if (person.Appointments == null) return new List<Appointment>();
        // Will be the case 90% of the time
        var primaryAppts = person.Appointments.Where(a =>
            a.IsPrimaryAppointment() && a.IsActiveAppointment());
        // If person has no active primary appointments, and we are looking for past records, then find any appointments
        // that have the max start date. If someone has split departments (two appointments with CM43), then both will
        // be used. 
        if (!suppressPastRecords && primaryAppts.IsNullOrEmpty())
            primaryAppts = person.Appointments.OrderBy(a => a.AcademicUnit.AcademicUnitName)
                .Where(a => a.IsPrimaryAppointment()
                            && a.ApptStartDate == person.Appointments.Where(a2 =>
                                    a2.IsPrimaryAppointment())
                                .Max(a2 => a2.ApptStartDate));

        return primaryAppts;
    }

    /// <summary>
    /// Returns a list of primary appointments for a person, even if the appointment has expired
    /// </summary>
    /// <param name="person"></param>
    /// <returns></returns>
    public static IEnumerable<Appointment> GetPrimaryAppointments(this Person person)
    {
        if (person.Appointments == null) return new List<Appointment>();
        return person.Appointments.Where(x => x.IsPrimaryAppointment());
    }

    /// <summary>
    /// See if any part of the nameMatch is in the full name, first name, or last name
    /// </summary>
    /// <param name="person"></param>
    /// <param name="nameMatch"></param>
    /// <returns></returns>
    public static bool IsNameMatch(this Person person, string nameMatch)
    {
        if (string.IsNullOrEmpty(nameMatch) || person == null) return false;
        nameMatch = nameMatch.NormalizeUnicodeString();
        
        // Each check is a case-insensitive substring match. For the last-first form, commas are
        // stripped from the query, so "Smith, Jane" becomes "Smith Jane" and matches "Smith Jane
        // Ann".
        return person.FullLegalName.NormalizeUnicodeString().Contains(nameMatch, StringComparison.OrdinalIgnoreCase)
               || person.PrefFirstName.NormalizeUnicodeString().Contains(nameMatch, StringComparison.OrdinalIgnoreCase)
               || person.PrefLastName.NormalizeUnicodeString().Contains(nameMatch, StringComparison.OrdinalIgnoreCase) 
               || (person.PrefLastName.NormalizeUnicodeString() + " " 
                   + person.PrefFirstName.NormalizeUnicodeString() + " " 
                   + person.PrefMiddleName.NormalizeUnicodeString()).Contains(nameMatch.Replace(",", ""),
                       StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Get the list of appointments for a Person on a given date
    /// </summary>
    /// <param name="person"></param>
    /// <param name="date"></param>
    /// <returns></returns>
    public static IEnumerable<Appointment> GetAppointmentsOnDate(this Person person, DateTime date)
    {
        // This returns null, not an empty sequence, when the person has no appointments at all.
        if (!person.Appointments.Any()) return null;
        
        var comparer = new DateComparers.LatestDateWithNulls();
        // Only primary appointments count. Affiliation and training tracks are dropped, and a null
        // track or appointment end date means the appointment is still open on that date.
        return person.GetPrimaryAppointments().Where(x => 
                !new [] { "Academic Affiliation", "Training" }.Contains(x.TrackTypeCategory) &&
                x.ApptStartDate <= date && (x.TrackEndDate == null || x.TrackEndDate >= date) && (x.ApptEndDate == null || x.ApptEndDate >= date))
            .ToList()
            .OrderByDescending(x => x.ApptStartDate)
            .ThenByDescending(x => x.ApptEndDate, comparer)
            .GroupBy(x => x.AcademicUnitId)
            .Select(x => x.First());
    }

    /// <summary>
    /// Match the person's first name. The first name might also be a part of a dual name (like Chang, Hye--Ri)
    /// </summary>
    /// <param name="person"></param>
    /// <param name="firstName"></param>
    /// <returns></returns>
    public static bool FuzzyFirstNameMatch(this Person person, string firstName)
    {
        if (person == null) return false;
        // Hyphens are treated as spaces so each part of a compound name matches alone. For
        // example, "Hye-Ri" gives "hye" and "ri", and "ri" matches.
        var personNames = person.FirstName.Replace('-',' ').ToLower().Split(' ');
        var prefNames = person.PrefFirstName.Replace('-',' ').ToLower().Split(' ');

        // The match is on whole name parts only, so "Jan" does not match "Jane".
        return personNames.Contains(firstName.ToLower()) || prefNames.Contains(firstName.ToLower());
    }

    #region Academic Unit Extensions

    public static string GetDepartmentDisplayString(this IEnumerable<AcademicUnit> aus, bool showFullName = false, bool addPrimaryArea = false)
    {
        // Returns null for a null or empty input, while the Person overloads return an empty
        // string.
        if (aus.IsNullOrEmpty()) return null;

        // With addPrimaryArea, each unit is followed by its area, e.g. "HIST (HUM)".
        string AreaOf(AcademicUnit au) => addPrimaryArea && !string.IsNullOrEmpty(au.PrimaryArea) ? $" ({au.DivisionCodeOrName})" : "";

        if (showFullName)
            return string.Join("; ", aus
                .Select(au => au.AcademicUnitName + AreaOf(au)).Distinct()
                .OrderBy(a => a));
        return string.Join("; ", aus
            .Select(au => au.CodeOrName + AreaOf(au)).Distinct()
            .OrderBy(a => a));
    }

    public static string GetDivisionDisplayString(this IEnumerable<AcademicUnit> aus, bool useShortCodes = false)
    {
        if (aus.IsNullOrEmpty()) return null;

        if (useShortCodes)
            return string.Join("; ", aus
            .Where(au => !string.IsNullOrEmpty(au.FASDivisionName))
            .Select(au => au.FASDivisionName.GetDivisionShortCode()).Distinct()
            .OrderBy(a => a));

        return string.Join("; ", aus
            .Where(au => !string.IsNullOrEmpty(au.FASDivisionName))
            .Select(au => au.FASDivisionName).Distinct()
            .OrderBy(a => a));
    }

    /// <summary>
    /// Translate a name like "History (HIST)" for display
    /// </summary>
    /// <param name="academicUnit"></param>
    /// <returns></returns>
    public static string GetDisplayName(this AcademicUnit academicUnit)
    {
        return $"{academicUnit.AcademicUnitName}{(!academicUnit.Code.IsNullOrEmpty() ? $" ({academicUnit.Code})" : "")}";
    }

    public static string GetDivisionTACDisplay(this AcademicUnit academicUnit)
    {
        if (academicUnit == null) return null;
        return academicUnit.PrimaryArea.GetDivisionTACDisplay();
    }

    /// <summary>
    /// An unknown area is returned unchanged, so new areas still display, just without a committee
    /// suffix.
    /// </summary>
    public static string GetDivisionTACDisplay(this string primaryArea)
    {
        switch (primaryArea)
        {
            case "Biological Science":
                return "Biological Science (TACBS)";
            case "Humanities":
                return "Humanities (HTAC)";
            case "Physical Science & Engineering":
                return "Physical Science & Engineering (PSETAC)";
            case "Social Science":
                return "Social Science (SSTAC)";
            case "Medical School":
                return "Medical School";
            default:
                return primaryArea;
        }
    }

    public static string GetDivisionCode(this string primaryArea)
    {
        switch (primaryArea)
        {
            case "Biological Science":
                return "BIO SCI";
            case "Humanities":
                return "HUM";
            case "Physical Science & Engineering":
            // The older "Physical Science" name maps to the same code as the current one.
            case "Physical Science":
                return "PS&E";
            case "Social Science":
                return "SOC SCI";
            case "Medical School":
                return "MED SCH";
            default:
                return primaryArea;
        }
    }

    public static string GetDivisionShortCode(this string primaryArea)
    {
        switch (primaryArea)
        {
            case "Humanities":
                return "HU";
            case "Social Science":
                return "SS";
            case "Biological Science":
                return "BS";
            case "Physical Science & Engineering":
            case "Physical Science":
                return "PS";
            case "School of Engineering and Applied Science":
            case "School of Engineering & Applied Science":
                return "SEAS";
            case "Medical School":
                return "YSM";
            case "Professional School":
                return "PR";
            default:
                return primaryArea;
        }
    }

    /// <summary>
    /// Set the sort order for each division TAC for display
    /// </summary>
    /// <param name="academicUnit"></param>
    /// <returns></returns>
    public static int GetDivisionSortOrder(this AcademicUnit academicUnit)
    {
        // A missing area sorts after every known and unknown area: 99 against 9.
        if (string.IsNullOrEmpty(academicUnit?.PrimaryArea)) return 99;
        return academicUnit.PrimaryArea.GetDivisionSortOrder();
    }

    public static int GetDivisionSortOrder(this string primaryArea)
    {
        switch (primaryArea)
        {
            case "Humanities":
                return 1;
            case "Social Science":
                return 2;
            case "Biological Science":
                return 3;
            case "Physical Science & Engineering":
            case "Physical Science":
                return 4;
            case "School of Engineering and Applied Science":
            case "School of Engineering & Applied Science":
                return 5;
            case "Medical School":
                return 6;
            case "Professional School":
                return 7;
            default:
                // Any area not listed sorts after the seven known areas but before units with no
                // area.
                return 9;
        }
    }

    public static int GetOfferStatusSortOrder(this string offerStatus)
    {
        // Only "Offer Out" is lifted to the top. All other statuses share one sort slot.
        if (offerStatus == "Offer Out") return 1;
        return 9;
    }

    public static string GetTACCode(this AcademicUnit academicUnit)
    {
        if (academicUnit == null || string.IsNullOrEmpty(academicUnit.PrimaryArea)) return null;
        return academicUnit.PrimaryArea.GetTACCode();
    }

    /// <summary>
    /// The Medical School shares the biological science committee. An unknown area has no committee
    /// and yields null.
    /// </summary>
    public static string GetTACCode(this string primaryArea)
    {
        switch (primaryArea)
        {
            case "Biological Science":
            case "Medical School":
                return "TACBS";
            case "Humanities":
                return "HTAC";
            case "Physical Science & Engineering":
                return "PSETAC";
            case "Social Science":
                return "SSTAC";
            default:
                return null;
        }
    }
    
    public static string GetCodeOrName(this AcademicUnit academicUnit)
    {
        // Only a null Code falls back to the name. An empty Code is returned as is.
        return academicUnit?.Code ?? academicUnit?.AcademicUnitName;
    }
    
    /// <summary>
    /// Gets the academic units for a milestone of candidate type or offer type milestone
    /// sort them by AcademicUnitName
    /// </summary>
    /// <param name="mil"></param>
    /// <returns></returns>
    public static IEnumerable<AcademicUnit> GetAcademicUnitsForCandidatesAndOffers(this Milestone mil)
    {
        // The precedence is: units on the active letter, then units of the department votes, then
        // the units on the search. The first source that has any entries wins, even if later
        // sources hold more.
        if (mil != null)
        {
            // First check for departments for an offer if there is an active letter
            var letter = mil.GetActiveLetter();
            if (letter != null) 
                return letter.LetterAppointments?.Select(la => la.AcademicUnit);

            // Second check for departments in candidate screen if there is a committee review
            var votes = mil.Case?.Votes?.Where(v => v.VotingBodyType == "Department");
            if (!votes.IsNullOrEmpty())
                return votes?.Select(v => v.AcademicUnit);

            // Third check for departments in the search
            var searchAus = mil.Search?.SearchesAcademicUnits;
            if (!searchAus.IsNullOrEmpty())
                return searchAus.Select(x => x.AcademicUnit);
        }

        return null;
    }

    #endregion
    
    #region Appointment Extensions

    /// <summary>
    /// Get the rank string from a bunch of appointments for display
    /// Rank will look like '10 Chem; 3 PhSc',
    /// The list of appointments should be filtered in the code calling this before calling GetRankDisplayString
    /// </summary>
    /// <param name="appts"></param>
    /// <returns></returns>
    public static string GetRankDisplayString(this IEnumerable<Appointment> appts)
    {
        // Returns an empty string for no appointments, so it can be placed in display text
        // directly. Ranks are shortened before removing duplicates, and input order is kept.
        if (appts.IsNullOrEmpty()) return string.Empty;
        
        return $"{string.Join("; ", appts.Where(x => !string.IsNullOrEmpty(x.AcademicRank))
            .Select(x => x.AcademicRank.GetShortRank()).Distinct())}";
    }

    /// <summary>
    /// Checks if this is one of tthe allowed primary appointment types (ApptType)
    /// </summary>
    /// <param name="appt"></param>
    /// <returns></returns>
    public static bool IsPrimaryAppointment(this Appointment appt)
    {
        // Both the prefixed and the unprefixed type labels are accepted. A null appointment gives
        // false rather than throwing.
        return new [] { "P - Primary","FJ - Fully Joint","Primary","Fully Joint"}
            .Contains(appt?.ApptType);
    }

    /// <summary>
    /// Checks if this appointment is current
    /// </summary>
    /// <param name="appt"></param>
    /// <returns></returns>
    public static bool IsActiveAppointment(this Appointment appt)
    {
        return appt.IsCurrent;
    }
    
    /// <summary>
    /// Checks if this is one of tthe allowed primary appointment types (ApptType) and is current
    /// </summary>
    /// <param name="appt"></param>
    /// <returns></returns>
    public static bool IsActivePrimaryAppointment(this Appointment appt)
    {
        return appt.IsPrimaryAppointment() && appt.IsActiveAppointment();
    }
    
    #endregion

    #region Milestone Extensions

    /// <summary>
    /// In some rare cases, a milestone may have more than one active letter (2 unsupserseded letters).
    /// In this case get the latest of the two letters
    /// </summary>
    /// <returns></returns>
    public static Letter GetActiveLetter(this Milestone mil)
    {
        if (mil == null) return null;
        // Letters are taken by descending Id, so when two letters are not superseded, the one with
        // the higher Id wins. A null Letters collection yields null.
        return mil.Letters?.OrderByDescending(l => l.Id).FirstOrDefault(l => l.Status != "Superseded");
    }
    
    public static int? GetAcademicFallOfYearForOffer(this Milestone mil)
    {
        // A milestone without an offer status has no offer year.
        if (mil?.OfferStatus == null) return null;
        if (mil.Letters.Any())
        {
            // Where there is a current letter, use the start date
            var currLetter = mil.GetActiveLetter();
            if (currLetter != null)
            {
                // An active letter without a start date falls through to the initiation year, just
                // like a milestone with no letter.
                if (currLetter.StartDate.HasValue)
                    return currLetter.StartDate.Value.GetFallOfYear();
            }
        }

        // Where there is no letter, use the initiation year instead
        return mil.InitiationYear.GetFallOfYear();
    }
    
    public static string GetAcademicYearForOffer(this Milestone mil)
    {
        return mil.GetAcademicFallOfYearForOffer()?.GetAcademicYear();
    }
    
    public static string GetBeforeInstitutionName(this Milestone mil)
    {
        if (mil == null) return string.Empty;
        // With no institution id set, the free-text "other" name is shown instead of a looked-up
        // institution.
        if (!mil.BeforeInstitutionId.HasValue) return mil.BeforeInstitutionOther;
        return mil.BeforeInstitution?.DisplayName;
    }

    public static string GetAfterInstitutionName(this Milestone mil)
    {
        if (mil == null) return string.Empty;
        if (!mil.AfterInstitutionId.HasValue) return mil.AfterInstitutionOther;
        return mil.AfterInstitution?.DisplayName;
    }

    public static string GetRankDisplay(this Milestone mil, bool useShortCodes = false)
    {
        if (mil == null) return string.Empty;
        // First check for ranks for an offer if there is an active letter
        var letter = mil.GetActiveLetter();
        if (letter != null)
        {
            // Ranks keep letter appointment order after removing duplicates. With no active
            // letter, the search level text is shown instead.
            return string.Join("; ",
                letter.LetterAppointments.Select(x => x.Rank.GetShortRank()).Distinct());
        }

        return mil.Search?.Level ?? string.Empty;
    }

    public static string GetDisplayStringForOffer(this Milestone mil)
    {
        return $"{mil.Person.GetSortName()} | {mil.GetAcademicUnitsForCandidatesAndOffers().GetDepartmentDisplayString()} " +
               $"| {mil.OfferStatus} | {mil.GetRankDisplay()} | " +
               $"{mil.GetActiveLetter()?.LetterDate?.GetDateDisplay()}";
    }
    
    #endregion
    
    #region Letter Extensions

    /// <summary>
    /// Like 10 Chem
    /// </summary>
    /// <returns></returns>
    public static string GetDepartmentString(this Letter letter)
    {
        if (letter == null) return string.Empty;
        
        var letterAppointments = letter.LetterAppointments ?? new List<LetterAppointment>();
        return string.Join("; ", letterAppointments
            .Select(a => a.AcademicUnit?.CodeOrName).Distinct()
            .OrderBy(a => a));
    }
    
    public static string GetRankString(this Letter letter)
    {
        if (letter == null) return string.Empty;
        
        var letterAppointments = letter.LetterAppointments ?? new List<LetterAppointment>();
        // Unlike the milestone rank display, this output is sorted alphabetically.
        return string.Join("; ", letterAppointments
            .Select(a => a.Rank.GetShortRank()).Distinct().OrderBy(a => a));
    }
    
    #endregion
    
    #region LetterFunding Extensions

    public static string GetAmountDisplay(this LetterFunding funding)
    {
        // N0 rounds to whole numbers with culture group separators. For example, 5000 with unit
        // "$" gives "$5,000", and 50 with "%" gives "50 %". Unknown units show the number alone.
        if (funding == null || funding?.Amount == null) return "";
        return funding.Unit switch
        {
            "$" => $"${funding.Amount.Value:N0}",
            "%" => $"{funding.Amount.Value:N0} {funding.Unit}",
            "mo" => $"{funding.Amount.Value:N0} {funding.Unit}",
            "courses" => $"{funding.Amount.Value:N0} {funding.Unit}",
            _ => funding.Amount.Value.ToString("N0")
        };
    }

    #endregion
    
    #region String Extensions

    public static string GetTenureType(this string rank)
    {
        if (!string.IsNullOrEmpty(rank))
        {
            // Any rank not in either list, and a missing rank, both show as "-".
            if (new [] { "AP", "AOPN" }.Contains(rank)) // Non-tenured faculty
                return "NT";
            if (new [] { "AOPT", "PROF" }.Contains(rank)) // Tenured faculty
                return "T";
        }

        return "-";
    }

    #endregion
    
    #region Case Extensions

    // Academic Date is TAC vote date or max dept vote date
    //  or modified on date
    public static DateTime? GetAcademicDate(this Case cas)
    {
        // First check TAC vote date
        var dateOut = cas?.Votes?.FirstOrDefault(v => v.VotingBodyType == "TAC")
            ?.VoteDate;

        if (!dateOut.HasValue)
        {
            // Check max department vote date next
            dateOut = cas?.Votes?.OrderByDescending(v => v.VoteDate)
                .FirstOrDefault(v => v.VotingBodyType == "Department" && v.VoteDate != null)?.VoteDate;
            if (!dateOut.HasValue)
            {
                return cas?.ModifiedOn;
            }
        }

        return dateOut;
    }

    public static int? GetAcademicFallOfYear(this Case cas)
    {
        if (cas != null)
        {
            var stfor = cas.GetAcademicDate();
            if (stfor.HasValue) return stfor.GetFallOfYear();
        }

        return null;
    }
    
    public static string GetAcademicYear(this Case cas)
    {
        if (cas != null)
        {
            var stfor = cas.GetAcademicDate();
            if (stfor.HasValue) return stfor.GetAcademicYear();
        }

        return null;
    }
    
    /// <summary>
    /// Like 10 Chem
    /// </summary>
    /// <param name="cas"></param>
    /// <returns></returns>
    public static string GetDepartmentString(this Case cas)
    {
        if (cas == null) return string.Empty;
        var aus = cas.Votes.Where(v => v.VotingBodyType == "Department");
        return string.Join("; ", aus.Select(v => v.AcademicUnit.GetCodeOrName()).OrderBy(s => s));
    }
    
    public static string GetFirstDivision(this Case cas)
    {
        // "First" means alphabetically first by PrimaryArea among voting units, not the primary
        // department.
        return cas.Votes.Where(v => v.AcademicUnitId != null).Select(v => v.AcademicUnit)
            .OrderBy(a => a.PrimaryArea).FirstOrDefault()?.PrimaryArea;
    }

    public static string GetDivisionCodeString(this Case cas)
    {
        var aus = cas.Votes.Where(v => v.AcademicUnitId != null).Select(v => v.AcademicUnit);
        return string.Join("; ", aus
            .Where(a => !string.IsNullOrEmpty(a.PrimaryArea)).Select(a => a.PrimaryArea.GetDivisionCode()).Distinct()
            .OrderBy(a => a));
    }

    /// <summary>
    /// Order decides the result. A cancellation reason wins over every vote, and any failed vote
    /// (department, then TAC, then JBPO) wins over any pass. A case with no decisive votes returns
    /// an empty string, which GetFinalStatusCssClass maps to "table-primary".
    /// </summary>
    public static string GetFinalStatus(this Case cas)
    {
        if (!string.IsNullOrEmpty(cas.CancellationReason))
            return "Canceled";
        // A vote with no verdict yet counts as neither pass nor fail in these checks.
        if (cas.Votes.Any(v => v.VotingBodyType == "Department" && v.Verdict.HasValue && v.Verdict.Value == false))
            return "Did Not Pass Department";
        if (cas.Votes.Any(v => v.VotingBodyType == "TAC" && v.Verdict.HasValue && v.Verdict.Value == false))
            return "Did Not Pass TAC";
        if (cas.Votes.Any(v => v.VotingBodyType == "JBPO" && v.Verdict.HasValue && v.Verdict.Value == false))
            return "Did Not Pass JBPO";
        // One "yes" from either the Corporation or the JBPO is enough to pass, whatever the other
        // bodies show, as long as no earlier failure matched.
        if (cas.Votes.Any(v => new[] {"Corporation", "JBPO"}.Contains(v.VotingBodyType) && v.Verdict.HasValue && v.Verdict.Value == true))
            return "Passed";
        // Once any TAC vote exists, department votes are no longer looked at here. Every TAC vote
        // must have a true verdict, so a TAC vote still pending keeps the status empty.
        if (cas.Votes.Any(v => v.VotingBodyType == "TAC"))
        {
            if (cas.Votes.Where(v => v.VotingBodyType == "TAC").All(y => y.Verdict.HasValue && y.Verdict.Value == true))
                return "Passed";
        }
        else if (cas.Votes.Any(v => v.VotingBodyType == "Department"))
        {
            if (cas.Votes.Where(v => v.VotingBodyType == "Department")
                .All(x => x.Verdict.HasValue && x.Verdict.Value == true))
                return "Passed";
        }

        return "";
    }

    /// <summary>
    /// Can surface color or status information about a result (top of details screen) using the table-primary, table-success etc. style guide
    /// Table-orange, table-active (gray) are custom
    /// </summary>
    /// <param name="finalStatus"></param>
    /// <returns></returns>
    public static string GetFinalStatusCssClass(this string finalStatus)
    {
        // The keys must match the strings returned by GetFinalStatus exactly. Any other value,
        // including the empty "undecided" status, falls to "table-primary".
        switch (finalStatus)
        {
            case "Canceled":
                return "table-warning";
            case "Did Not Pass Department":
                return "table-danger";
            case "Did Not Pass TAC":
                return "table-orange";
            case "Did Not Pass JBPO":
                return "table-active";
            case "Passed":
                return "table-success";
            default:
                return "table-primary";
        }
    }

    public static string GetInterfolioCaseLink(this int? IFCaseId)
    {
        // A non-breaking space keeps an empty table cell from collapsing.
        if (!IFCaseId.HasValue) return "&nbsp;";
        
        var ifSlug = "https://rpt.interfolio.com/00000/cases";
        return $"<a href=\"{ifSlug}/{IFCaseId}\" target=\"_blank\">{IFCaseId}</a>";
    }

    public static string GetInterfolioPositionLink(this int? IFPositionId)
    {
        if (!IFPositionId.HasValue) return "&nbsp;";
        
        var ifSlug = "https://facultysearch.interfolio.com/00000/positions";
        return $"<a href=\"{ifSlug}/{IFPositionId}\" target=\"_blank\">{IFPositionId}</a>";
    }
    
    public static string GetRankDisplay(this Case cas, bool useHtml = true)
    {
        if (cas == null) return string.Empty;
        var arrow = useHtml ? "&nbsp;<i class=\"fa fa-arrow-right\"></i>&nbsp;" : " -> ";
        // Example: from "AP" to "AOPT" gives the short ranks joined by the arrow. With no
        // from-rank, only the to-rank is shown.
        return $"{(!string.IsNullOrEmpty(cas.FromRank) ? cas.FromRank.GetShortRank() + arrow : "")}{cas.ToRank.GetShortRank()}";
    }

    public static string GetTacDisplay(this Case cas)
    {
        return string.Join("; ",
            cas.Votes.Where(x => x.VotingBodyType == "TAC")?.Select(x => x.VotingBody).Distinct());
    }
    
    public static string GetDisplayStringForCase(this Case cas)
    {
        return $"{cas.Milestone.Person.GetSortName()} | {cas.GetDepartmentString()} " +
               $"| {cas.GetTacDisplay()} | {cas.DueDate?.GetTimelineValue()} | {cas.GetRankDisplay(false)} | " +
               $"{cas.NextStep}";
    }

    public static string GetNextStepName(this Vote vote)
    {
        // No pending vote means the case has no next step.
        if (vote == null) return "Finished";
        switch (vote.VotingBodyType)
        {
            case "Corporation":
                return "Corporation Vote";
            case "JBPO":
                return "JBPO Vote";
            case "ACE":
                return "ACE Vote";
            case "Department":
                return "Department Vote";
            case "TAC":
                return "Committee Vote";
        }

        return "Finished";
    }

    public static string GetVoteTalliesDisplay(this Vote vote)
    {
        // A missing count shows as 0 when at least one count is present. For example, yes 3, no 1
        // and abstain null give "3 : 1 : 0". All three null gives an empty string.
        if (vote.NumYes != null || vote.NumNo != null || vote.NumAbstain != null)
            return $"{vote.NumYes ?? 0} : {vote.NumNo ?? 0} : {vote.NumAbstain ?? 0}";
        return string.Empty;
    }

    #endregion

    #region Retention Extensions

    public static List<AcademicUnit> GetAcademicUnits(this Retention retention)
    {
        // First check for departments for an offer if there is an active letter
        var letter = retention.Milestone.GetActiveLetter();
        if (letter != null) return letter.LetterAppointments?.Select(la => la.AcademicUnit).ToList();

        return retention.Milestone.Person.GetActivePrimaryAppointments().Select(x => x.AcademicUnit).ToList();
    }

    public static IEnumerable<Appointment> GetAppointmentsOnStatusDate(this Retention retention)
    {
        return retention.Milestone.Person.GetAppointmentsOnDate(retention.StatusDate);
    }

    /// <summary>
    /// Get the display string for a retention.
    /// </summary>
    /// <param name="ret"></param>
    /// <returns></returns>
    public static string GetDisplayStringForRetention(this Retention ret)
    {
        var appts = ret.GetAppointmentsOnStatusDate() ?? Enumerable.Empty<Appointment>();
        return $"{ret.Milestone.Person.GetSortName()} " +
               $"| {appts.Select(x => x.AcademicUnit).GetDepartmentDisplayString()} " +
               $"| {ret.Status} | {string.Join("; ", appts.Select(x => x.AcademicRank.GetShortRank()).Distinct())} | " +
               $"{ret.StatusDate.GetDateDisplay()}";
    }
    
    #endregion
    
    #region Departure Extensions

    public static IEnumerable<Appointment> GetAppointmentsOnDepartureDate(this Departure departure)
    {
        return departure.Milestone.Person.GetAppointmentsOnDate(departure.DepartureDate);
    }

    #endregion

    #region Search

    /// <summary>
    /// The T, O, NT, I, AA codes are used by the GIF search grid.
    /// If provided level is null or isn't one of the five allowable strings, then
    /// the provided level is returned.
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public static string GetSearchLevelCode(this string level)
    {
        // The checks are prefix matches, so "Tenured Professor" gives "T". "Non-Tenured" does not
        // start with "Tenured", so the order of these checks is not significant.
        if (string.IsNullOrEmpty(level)) return level;
        if (level.StartsWith("Tenured")) return "T";
        if (level.StartsWith("Non-Tenured")) return "NT";
        if (level.StartsWith("Open")) return "O";
        if (level.StartsWith("Instructional")) return "I";
        if (level.StartsWith("Assistant")) return "AA";
        
        // If not one of the five things supported, return the original value
        return level;
    }
    
    public static int GetSearchLevelSortOrder(this string level)
    {
        // This order differs from the code checks: Tenured, Open, Assistant, Non-Tenured,
        // Instructional. Empty or unknown levels come last.
        if (string.IsNullOrEmpty(level)) return 9;
        if (level.StartsWith("Tenured")) return 1;
        if (level.StartsWith("Open")) return 2;
        if (level.StartsWith("Assistant")) return 3;
        if (level.StartsWith("Non-Tenured")) return 4;
        if (level.StartsWith("Instructional")) return 5;
        return 9;
    }

    /// <summary>
    /// Check if the search been deleted (not in GIF) or should appear in searches that start with the term and end in the spring.
    /// This is consistent with the GIF search grid. Some special-case searches would not appear either, even though they will have
    /// Candidates on their search opportunities
    /// </summary>
    /// <param name="search"></param>
    /// <returns></returns>
    public static bool IsActiveSearch(this Search search)
    {
        // Special-case searches are never shown
        if (new List<int> { 9999, 8888}.Contains(search.FASSearchId.GetValueOrDefault()))
            return false;
        
        if (search.EndDate.HasValue)
        {
            // Searches ending before July 1 of the current academic fall year are hidden. Searches
            // with no end date are always shown.
            var startDate = new DateTime(DateExtensions.GetFallOfYear(DateTime.Now), 7, 1);
            return search.EndDate.Value >= startDate;
        }
        
        // All other searches should be shown
        return true;
    }

    /// <summary>
    /// Display the search at the top of the candidate screen. May need to display the primary division only in the future
    /// </summary>
    /// <param name="search"></param>
    /// <returns></returns>
    public static string GetSearchString(this Search search)
    {
        return $"{search.FASSearchId} | {search?.SearchesAcademicUnits?.Select(x => x.AcademicUnit).GetDepartmentDisplayString()} " +
               $"| {search.Level.GetSearchLevelCode()} | {search.FieldOfSpecialization} | {search.FallOfYear?.GetAcademicYear()} | {search.Status}";
    }

    public static string GetSearchByCandidateString(this Applicant applicant)
    {
        return $"{applicant.Person.GetSortName()} | {applicant.Person.Milestones.FirstOrDefault(x => x.SearchId == applicant.SearchId)?.OfferStatus ?? "No Offer"} | {applicant.Search.GetSearchString()}";
    }

    public static string GetSearchByCommitteeMemberString(this SearchCommitteeMember member)
    {
        return $"{member.Person.GetSortName()} | {member.Search.GetSearchString()}";
    }

    /// <summary>
    /// We want to order by 
    /// - IFOpenDate
    /// - Division, Department code
    /// - Level code
    /// - Field (alphabetical order)
    /// Within a given division, we want to orderBy(<<Primary department code>>, <<Department code>>) 
    /// The departments are listed alphabetically that have something checked for that division (even if it's not the primary one)
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<Search> SortSearches(this IEnumerable<Search> searches, bool includeIfOpenDate = false)
    {
        // Null or empty input is returned as given.
        if (searches == null || !searches.Any()) return searches;
        if (includeIfOpenDate)
        {
            return searches
                .OrderBy(x => x.IFOpenDate)
                .ThenBy(x => new List<int>() {9999, 8888, 7777}.Contains(x.FASSearchId.GetValueOrDefault()))
                .ThenBy(x => x.GetDivisionSortOrder())
                .ThenBy(y => string.Join("; ", y.SearchesAcademicUnits
                    .OrderByDescending(x => x.IsPrimary)
                    .ThenBy(x => x.AcademicUnit.AcademicUnitName)
                    .Select(x => x.AcademicUnit.GetCodeOrName())))
                .ThenBy(x => x.Level.GetSearchLevelSortOrder())
                .ThenBy(x => x.FieldOfSpecialization);
        }
        
        // Don't include the IFOpenDate
        return searches
            .OrderBy(x => new List<int>() {9999, 8888, 7777}.Contains(x.FASSearchId.GetValueOrDefault()))
            .ThenBy(x => x.GetDivisionSortOrder())
            .ThenBy(y => string.Join("; ", y.SearchesAcademicUnits
                .OrderByDescending(x => x.IsPrimary)
                .ThenBy(x => x.AcademicUnit.AcademicUnitName)
                .Select(x => x.AcademicUnit.GetCodeOrName())))
            .ThenBy(x => x.Level.GetSearchLevelSortOrder())
            .ThenBy(x => x.FieldOfSpecialization);
    }
    
    #endregion
}
