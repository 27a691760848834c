/*
 * Pulls entries from several report web services through their WCF clients and copies each entry
 * into a staging table row. Each row gets status "N" and a CreatedOn stamp truncated to the minute
 * that every row of the run shares. Unless an import-only run was requested, a stored procedure
 * then merges the staged rows, receiving that stamp. ImportAll and ImportSelect call the per-type
 * import methods in order, each inside its own try, so a failing type is logged and the next one
 * still runs. Each import method sets credentials from app settings, fetches all entries, saves
 * each with its own context, logs counts and then merges. The private helpers turn the service's
 * "Specified" flags, typed ID lists and numeric strings into nullable column values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using NLog;
using Porter.DataImporter.Data;
using Porter.DataImporter.Models;
using Porter.DataImporter.Workday;
using AcademicUnitService = Porter.DataImporter.Workday.AcademicUnitService;
using LeavesService = Porter.DataImporter.Workday.LeavesService;
using NonFasPersonService = Porter.DataImporter.Workday.NonFasPersonService;
using PersonService = Porter.DataImporter.Workday.PersonService;
using SchoolsService = Porter.DataImporter.Workday.SchoolsService;

namespace Porter.DataImporter
{
    public class WorkdayImporter
    {
        /// <summary>
        /// Shared by all instances. NLog names it after this class, so logging rules can single out
        /// importer output.
        /// </summary>
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Splits a "Category &gt; Type" descriptor at its first " &gt; ". Group 1 holds the text
        /// before it, which cannot contain '&gt;', and group 2 holds everything after it, so "A
        /// &gt; B &gt; C" gives "A" and "B &gt; C". The pattern needs whitespace on both sides of
        /// '&gt;', so "A&gt;B" does not match.
        /// </summary>
        private Regex DelimitedStringsRx = new Regex(@"([^>]*)\s>\s(.*)"); //at the time of writing, used for leave types

        /// <summary>
        /// Holds no state besides the regex. Settings are read from app config or the database each
        /// time an import runs.
        /// </summary>
        public WorkdayImporter()
        {
        }

        #region settings

        #endregion

        #region Workday Imports

        /// <summary>
        /// Runs every type with merging. The purge runs first, so staged rows older than the
        /// configured age are removed before this run adds new ones. Academic units, FAS persons,
        /// non-FAS persons, leaves and schools follow in that order.
        /// </summary>
        public void ImportAll()
        {
            var objectsToImport = new List<ImportType>()
            {
                ImportType.PurgeWorkdayStagingData,
                ImportType.AcademicUnits,
                ImportType.PersonsFAS,
                ImportType.PersonsNonFAS,
                ImportType.Leaves,
                ImportType.Schools
            };
            // ImportSelect already catches per type, so this handler only logs what escapes
            // ImportSelect itself.
            try
            {
                // '2' is not '1', so every type is merged after it is staged.
                ImportSelect(objectsToImport, '2');
            }
            catch (Exception ex)
            {
                _log.Error(ex, "An error occurred while running Import All that was not caught by the inner loops. See exception for details.");
            }
        }

        /// <summary>
        /// Runs the requested types in the order given. Duplicates run again, and enum values with
        /// no case below are skipped without a log entry. actionNum '1' stages without merging, and
        /// any other character, including the default '2', also runs each type's merge stored
        /// procedure.
        /// </summary>
        public void ImportSelect(IEnumerable<ImportType> objects, char actionNum = '2')
        {
            // A null list returns at once, and an empty list loops zero times, so neither logs
            // anything.
            if (objects == null)
                return;

            var importOnly = actionNum == '1';
            foreach (var obj in objects)
            {
                // Each type has its own try, so a service fault, a parse exception or a failed
                // stored procedure is logged with the type name and the loop moves on to the next
                // type.
                try
                {
                    switch (obj)
                    {
                        case ImportType.PurgeWorkdayStagingData:
                            PurgeWorkdayStagingData();
                            break;
                        case ImportType.PersonsFAS:
                            ImportPersonsFAS(importOnly);
                            break;
                        case ImportType.PersonsNonFAS:
                            ImportPersonsNonFAS(importOnly);
                            break;
                        case ImportType.AcademicUnits:
                            ImportAcademicUnits(importOnly);
                            break;
                        case ImportType.Leaves:
                            ImportLeaves(importOnly);
                            break;
                        case ImportType.Schools:
                            ImportSchools(importOnly);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "An error occurred while running {0}, with message: {1}", obj.ToString(), ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes old staged rows through a stored procedure. It throws when the procedure reports
        /// failure, and ImportSelect then logs the message.
        /// </summary>
        public void PurgeWorkdayStagingData()
        {
            _log.Info("STARTING PURGE: Old Workday Staging Data");
            var timer = new Stopwatch();
            timer.Start();

            // If the setting is missing the value falls back to 7, and a non-numeric value makes
            // int.Parse throw before any database work. Zero sets the cut-off to now, and a
            // negative value moves it into the future.
            var daysToKeep = int.Parse(ConfigurationManager.AppSettings["DaysToKeepWorkdayStagingData"] ?? "7");
            
            _log.Debug("Purging Workday staging data older than {0} days.", daysToKeep);
            using (var db = new PorterDbContext())
            {
                // The cut-off keeps the time of day: with 7 days, a run at 14:05 on the 10th
                // passes 14:05 on the 3rd.
                var expDate = new SqlParameter("@ExpirationDate", DateTime.Now.AddDays(daysToKeep*-1));

                // First() needs at least one row shaped like WorkdayProcResult. An empty result
                // throws InvalidOperationException before the success check is reached.
                var result = db.Database.SqlQuery<WorkdayProcResult>("EXEC workday.spPurgeWorkdayStagingData @ExpirationDate", expDate).First();

                if (result.IsSuccess == false)
                    throw new Exception("Purge Workday Staging Data Stored Proc Failed With Message: " + result.Message);
            }

            timer.Stop();
            _log.Info("PURGE COMPLETE: Old Workday Staging Data. Run Time: {0}", GetStopWatchValue(timer));
        }

        /// <summary>
        /// Stages one row per academic unit from the report, then merges them by this run's
        /// CreatedOn stamp unless importOnly is true.
        /// </summary>
        public void ImportAcademicUnits(bool importOnly = false)
        {
            var objName = "Academic Units";
            _log.Info("STARTING IMPORT: {0}", objName);
            var timer = new Stopwatch();
            timer.Start();
            // Every row staged in this run carries this value, and the merge receives it as
            // @CreatedOn, so it stays fixed for the whole method. A start at 10:42:37 gives
            // 10:42:00, and two runs started within the same minute get the same stamp.
            DateTime importTime = ZeroOutSecondsFromDate(DateTime.Now);
            int importCount = 0;
            

            // All entries come back in one array, so the client is closed straight after the call
            // and the rest of the method only touches the database.
            var port = new AcademicUnitService.ReportPortClient();
            var args = new AcademicUnitService.Execute_ReportType();

            // Credentials must be set before Execute_Report, and args is sent with none of its
            // fields set.
            PopulateServiceCreds(port.ClientCredentials);
            AcademicUnitService.Report_EntryType[] data = port.Execute_Report(args);
            port.Close();
            // A null array counts as 0 for the log lines, but it is then treated as an error
            // below.
            var dataCount = data?.Count() ?? 0;

            // The stopwatch started before the service call, so this Run Time mostly measures the
            // fetch.
            _log.Info("{2} - Processing {0} items returned from web service. Run Time: {1}", dataCount, GetStopWatchValue(timer), objName);

            // A null array throws after the log and skips the merge. An empty array does not
            // throw, stages nothing and still runs the merge.
            if (data != null)
            {
                foreach (var item in data)
                {
                    // A new context per entry keeps each SaveChanges to one record. A failure
                    // partway through leaves the earlier entries of this run saved with status
                    // "N", and the exception skips the merge.
                    using (var db = new PorterDbContext())
                    {
                        var au = new Models.WorkdayAcademicUnit();

                        // This class only ever writes "N" to the status of staged rows.
                        au.StatusCode = "N";
                        au.CreatedOn = importTime;
                        au.AcademicUnitName = item.AcadUnitName;
                        au.Subtype = item.AcadUnitSubtype?.Descriptor;
                        // GetIDValue picks the ID with the named type out of the entry's ID list.
                        // A missing subtype, or one with no ID of that type, gives null.
                        au.SubtypeId = GetIDValue(item.AcadUnitSubtype?.ID, "Academic_Unit_Subtype_ID");

                        if (item.Related_Supervisory_Organizations_group != null)
                        {
                            // Joins the supervisory org names with commas, so "Org A" and "Org B"
                            // give "Org A,Org B". A null group leaves the column unset, and null
                            // names join as empty strings.
                            au.SupervisoryOrgs = String.Join(",", item.Related_Supervisory_Organizations_group.Select(i => i.SuperiorOrgName));
                        }

                        //must be changed from Workday_Reference_ID, because IDs are order bound when passed, and ref_id versus Organization_Reference_ID can flip
                        au.WorkdayReferenceId = item.ReferenceID1; 

                        // Each hierarchy level keeps its display name plus its
                        // "Academic_Unit_Hierarchy_ID" value. A level that is absent from the
                        // entry leaves both columns null.
                        au.SectName = item.SectName?.Descriptor;
                        au.SectId = GetIDValue(item.SectName?.ID, "Academic_Unit_Hierarchy_ID");
                        au.ProgName = item.ProgName?.Descriptor;
                        au.ProgId = GetIDValue(item.ProgName?.ID, "Academic_Unit_Hierarchy_ID");
                        au.DeptName = item.DeptName?.Descriptor;
                        au.DeptId = GetIDValue(item.DeptName?.ID, "Academic_Unit_Hierarchy_ID");
                        au.DivnName = item.DivnName?.Descriptor;
                        au.DivnId = GetIDValue(item.DivnName?.ID, "Academic_Unit_Hierarchy_ID");
                        au.SchoolName = item.SchlName?.Descriptor;
                        au.SchoolId= GetIDValue(item.SchlName?.ID, "Academic_Unit_Hierarchy_ID");
                        au.FasName = item.FASName?.Descriptor;
                        au.FasId = GetIDValue(item.FASName?.ID, "Academic_Unit_Hierarchy_ID");
                        au.Office1Name = item.Office1?.Descriptor;
                        au.Office1Id = GetIDValue(item.Office1?.ID, "Academic_Unit_Hierarchy_ID");
                        au.Office2Name = item.Office2?.Descriptor;
                        au.Office2Id = GetIDValue(item.Office2?.ID, "Academic_Unit_Hierarchy_ID");
                        au.AcadInstitute = item.AcadInstitute?.Descriptor;
                        au.AcadInstituteId = GetIDValue(item.AcadInstitute?.ID, "Academic_Unit_Hierarchy_ID");
                        au.AcadCenter = item.AcadCenter?.Descriptor;
                        au.AcadCenterId = GetIDValue(item.AcadCenter?.ID, "Academic_Unit_Hierarchy_ID");
                        
                        // Inactive is copied as sent, with no Specified check.
                        au.Inactive = item.Inactive;

                        // EffDate is stored only when EffDateSpecified is true. Otherwise the
                        // default DateTime held by the proxy is dropped and the column is null.
                        au.EffDate = GetDateValue(item.EffDateSpecified, item.EffDate);

                        db.WorkdayAcademicUnits.Add(au);
                        db.SaveChanges();
                        importCount++;  
                    }

                }
            }
            else
                throw new Exception(string.Format("{0} - No records returned from the web service.", objName));

            // This line runs only when no save threw, so importCount equals dataCount at this
            // point.
            _log.Info("{0} - Saved {1} of {2} items to Workday staging tables. Run Time: {3}", objName, importCount,
                dataCount, GetStopWatchValue(timer));

            //start merge
            if (importOnly == false)
            {
                // The merge uses its own context after every entry is saved, so it runs once all
                // rows stamped with importTime are in the table.
                _log.Info("{0} - Running Merge Stored Proc. Run Time: {1}", objName, GetStopWatchValue(timer));
                using (var db = new PorterDbContext())
                {
                    var createdOn = new SqlParameter("@CreatedOn", importTime);

                    var result = db.Database
                        .SqlQuery<WorkdayProcResult>("EXEC workday.spMergeWorkdayAcademicUnits @CreatedOn", createdOn)
                        .First();

                    // A failed merge throws, which skips the FINISHED log line and hands the
                    // message to ImportSelect's log.
                    if (result.IsSuccess == false)
                        throw new Exception(objName + " Stored Proc Failed With Message: " + result.Message);
                }
            }
            else
                _log.Info("{0} - Skipping data merge. Run Time: {1}", objName, GetStopWatchValue(timer));

            timer.Stop();
            _log.Info("FINISHED IMPORT: {0}. Run Time: {1}", objName, GetStopWatchValue(timer));
        }

        /// <summary>
        /// Stages FAS person entries together with their degree and appointment rows, tagged with
        /// Source "FAS". It then calls the persons merge procedure with both the stamp and the
        /// source.
        /// </summary>
        public void ImportPersonsFAS(bool importOnly = false)
        {
            var objName = "Persons Extract - FAS";
            // Written to every staged person and passed as @Source, so FAS and non-FAS persons
            // share the staging tables but each import calls the merge separately.
            var recordSource = "FAS";
            _log.Info("STARTING IMPORT: {0}", objName);
            var timer = new Stopwatch();
            timer.Start();
            DateTime importTime = ZeroOutSecondsFromDate(DateTime.Now);
            int importCount = 0;
            

            var port = new PersonService.ReportPortClient();
            var args = new PersonService.Execute_ReportType();

            PopulateServiceCreds(port.ClientCredentials);
            PersonService.Report_EntryType[] data = port.Execute_Report(args);
            port.Close();
            // As in the other imports, a null array counts as 0 here and throws below.
            var dataCount = data?.Count() ?? 0;

            _log.Info("{2} - Processing {0} items returned from web service. Run Time: {1}", dataCount, GetStopWatchValue(timer), objName);

            if (data != null)
            {
                foreach (var item in data)
                {
                    using (var db = new PorterDbContext())
                    {
                        var p = new Models.WorkdayPerson();

                        p.StatusCode = "N";
                        p.CreatedOn = importTime;
                        p.Source = recordSource;
                        // A missing UPI becomes -1 rather than null. A non-numeric UPI makes
                        // int.Parse throw, which ends the whole FAS import at that entry and skips
                        // the merge.
                        p.Upi = GetIntValue(item.UPI?.Descriptor);
                        // The last UPI in the debug log shows which entry was being processed when
                        // a later step such as SaveChanges fails.
                        _log.Debug("Processing UPI: {0}", p.Upi);
                        p.NetId = item.Netid?.Descriptor;
                        // Unlike UPI, a blank or non-numeric employee ID becomes null instead of
                        // throwing: "00123" gives 123 and "E123" gives null.
                        p.EmployeeId = GetNullableIntValue(item.EmployeeID);
                        p.PrimaryWorkEmail = item.EmailPrimaryWork;
                        p.LegalLastName = item.LegalLastName;
                        p.LegalFirstName = item.LegalFirstName;
                        p.LegalMiddleName = item.LegalMiddleName;
                        p.LegalNamePrefix = item.LegalNamePrefix;
                        p.LegalNameSuffix = item.LegalNameSuffix;
                        p.LegalFullName = item.LegalFullName;
                        p.PreferredLastName = item.PrefLastName;
                        p.PreferredFirstName = item.PrefFirstName;
                        p.PreferredMiddleName = item.PrefMiddleName;
                        p.PreferredNamePrefix = item.PrefNamePrefix;
                        p.PreferredNameSuffix = item.PrefNameSuffix;
                        // Null unless WorkerActiveStatusSpecified is true and a value is present,
                        // so an unspecified status is never stored as false.
                        p.IsCurrent = GetBoolValue(item.WorkerActiveStatusSpecified, item.WorkerActiveStatus);
                        p.Gender = item.Gender?.Descriptor;
                        // Takes the Value of the first ID whose type is "Gender_Code", the same
                        // lookup GetIDValue does, written inline. The result is null when the
                        // gender, its ID list or that type is missing.
                        p.GenderCode = item.Gender?.ID?.FirstOrDefault( i => i.type == "Gender_Code")?.Value;
                        p.AcademicTenureDate = GetDateValue(item.AcadTenureDateSpecified, item.AcadTenureDate);
                        p.BusinessTitle = item.BusinessTitle;
                        p.AppointmentTitle = item.AppointmentTitle;
                        // Multi-valued fields are flattened to comma-joined descriptors, so two
                        // countries "X" and "Y" give "X,Y". A null list stays null, while an empty
                        // list becomes an empty string.
                        p.CitizenshipCountries = item.CitizenshipCountries == null ? null : string.Join(",", item.CitizenshipCountries?.Select(c => c.Descriptor)) ;
                        p.CitizenshipStatus = item.CitizenshipStatus == null ? null : string.Join(",", item.CitizenshipStatus?.Select(c => c.Descriptor));
                        // The ID columns paired with flattened lists are set to null on every FAS
                        // row, so only the descriptor text is staged.
                        p.CitizenshipStatusId = null;
                        p.ContinuousServiceDate = GetDateValue(item.ContServiceDateSpecified, item.ContServiceDate);
                        p.DateOfBirth = GetDateValue(item.DateOfBirthSpecified, item.DateOfBirth);
                        p.EmployeeType = item.EmployeeType == null ? null : string.Join(",", item.EmployeeType?.Select(i => i.Descriptor));  //changed to string.
                        p.EmployeeTypeId = null;
                        p.Ethnicities = item.Ethnicities == null ? null : string.Join(",",item.Ethnicities?.Select(c => c.Descriptor));
                        p.EthnicitiesIds = null;
                        // FTE is kept only when FtePercentSpecified is true. Otherwise it is null,
                        // even if FtePercent holds 0.
                        p.Fte = item.FtePercentSpecified ? item.FtePercent : (Decimal?)null;
                        p.HasTenure = GetBoolValue(item.HasTenureSpecified, item.HasTenure);
                        p.HireDate = GetDateValue(item.HireDateSpecified, item.HireDate);
                        p.IsHispanicOrLatino = GetBoolValue(item.HispOrLatinoSpecified, item.HispOrLatino);
                        p.MaritalStatus = item.MaritalStatus?.Descriptor;
                        p.MaritalStatusId = GetIDValue(item.MaritalStatus?.ID, "Marital_Status_ID");
                        p.OriginalHireDate = GetDateValue(item.OrigHireDateSpecified, item.OrigHireDate);
                        p.PrimaryNationality = item.PrimaryNationality?.Descriptor;
                        p.RetirementDate = GetDateValue(item.RetirementDateSpecified, item.RetirementDate);
                        p.TerminationDate = GetDateValue(item.TerminationDateSpecified, item.TerminationDate);
                        p.TerminationReason = item.TerminationReason;
                        p.SupervisoryOrg = item.SupervisoryOrg?.Descriptor;
                        // Uses the "Organization_Reference_ID" type. An org whose ID list lacks
                        // that type gets a null ID, but its descriptor is still kept.
                        p.SupervisoryOrgId = GetIDValue(item.SupervisoryOrg?.ID, "Organization_Reference_ID");
                        p.TtcEnd = GetDateValue(item.TTC_EndSpecified, item.TTC_End);

                        // Demographis
                        p.Address = item.PrimHomeAddr?.Descriptor;
                        p.City = item.PrimHomeAddrCity;
                        p.State = item.PrimHomeAddrState?.Descriptor;
                        // State holds the display name, and StateCode holds the "ISO_3166-2_Code"
                        // ID, or null when that type is absent.
                        p.StateCode = GetIDValue(item.PrimHomeAddrState?.ID, "ISO_3166-2_Code");
                        p.Zip = item.PrimHomeAddrPostalCode;
                        // Home phone is null on every FAS row.
                        p.HomePhone = null;

                        // Position data
                        p.WDIFPositionId = GetNullableIntValue(item.Position_ID);

                        #region Degrees

                        // A null EducationRow stages no degrees. Each degree points back to the
                        // person and is also added to the person's collection, so both sides of
                        // the link are set before saving.
                        if (item.EducationRow != null)
                        {
                            _log.Debug("Starting Degrees");
                            foreach (var degree in item.EducationRow)
                            {
                                var workdayDegree = new WorkdayDegree();

                                // Child rows carry the same status and importTime as their person,
                                // so the merge finds the person and its children under one stamp.
                                workdayDegree.StatusCode = "N";
                                workdayDegree.CreatedOn = importTime;
                                workdayDegree.WorkdayPerson = p;

                                workdayDegree.Name = degree.DegreeName?.Descriptor;
                                // SortOrder and YearReceived fall back to null when their
                                // Specified flag is false.
                                workdayDegree.SortOrder = degree.DegreeSortOrderSpecified ? (int?)degree.DegreeSortOrder : null;
                                workdayDegree.FieldOfStudy = degree.FieldOfStudy?.Descriptor;
                                workdayDegree.SchoolLocation = degree.SchoolLocation;
                                workdayDegree.SchoolName = degree.SchoolName;
                                // Only the Year of the received date is stored, so any date in
                                // 1998 gives 1998.
                                workdayDegree.YearReceived = degree.YearDegreeRcvdSpecified ? (int?)degree.YearDegreeRcvd.Year : null;
                                workdayDegree.DegreeCode = degree.DegreeCode;

                                p.WorkdayDegrees.Add(workdayDegree);
                            }
                        }

                        #endregion

                        #region Appointments

                        // A null AppointmentRow stages no appointments. Each appointment is linked
                        // to the person the same way as the degrees.
                        if (item.AppointmentRow != null)
                        {
                            _log.Debug("Starting Appointments");
                            foreach (var appt in item.AppointmentRow)
                            {
                                var workdayAppt = new WorkdayAppointment();

                                workdayAppt.StatusCode = "N";
                                workdayAppt.CreatedOn = importTime;
                                workdayAppt.WorkdayPerson = p;

                                // TimeInRank is a decimal number of years, null when unspecified.
                                workdayAppt.TimeInRank = appt.TimeInRankYearsSpecified ? (decimal?)appt.TimeInRankYears : null;
                                workdayAppt.ReviewDeadline = GetDateValue(appt.ReviewDeadlineSpecified, appt.ReviewDeadline);
                                workdayAppt.HighestTermEndDate = GetDateValue(appt.HighestTermEndDateSpecified, appt.HighestTermEndDate);
                                workdayAppt.FastapDecision = appt.FASTAP_Decision?.Descriptor;
                                workdayAppt.FastapDecisionDate = GetDateValue(appt.FASTAP_DecisionDateSpecified, appt.FASTAP_DecisionDate);
                                // CurrentApptStatus is null, not false, when the service leaves it
                                // unspecified.
                                workdayAppt.CurrentApptStatus = appt.CurrentApptStatusSpecified ? (bool?)appt.CurrentApptStatus : null;
                                workdayAppt.ApptAcademicUnit = appt.ApptAcadUnit?.Descriptor;
                                // The appointment's own unit uses the "Academic_Unit_ID" type,
                                // while levels 3 to 5 below use "Academic_Unit_Hierarchy_ID".
                                // Asking for a type the list lacks gives null.
                                workdayAppt.ApptAcademicUnitId = GetIDValue(appt.ApptAcadUnit?.ID, "Academic_Unit_ID");
                                workdayAppt.AuhLevel3 = appt.AUH_Level3?.Descriptor;
                                workdayAppt.AuhLevel3Id = GetIDValue(appt.AUH_Level3?.ID, "Academic_Unit_Hierarchy_ID");
                                workdayAppt.AuhLevel4 = appt.AUH_Level4?.Descriptor;
                                workdayAppt.AuhLevel4Id = GetIDValue(appt.AUH_Level4?.ID, "Academic_Unit_Hierarchy_ID");
                                workdayAppt.AuhLevel5 = appt.AUH_Level5?.Descriptor;
                                workdayAppt.AuhLevel5Id = GetIDValue(appt.AUH_Level5?.ID, "Academic_Unit_Hierarchy_ID");
                                workdayAppt.ApptStartDate = GetDateValue(appt.ApptStartDateSpecified, appt.ApptStartDate);
                                workdayAppt.ApptEndDate = GetDateValue(appt.ApptEndDateSpecified, appt.ApptEndDate);
                                workdayAppt.AcademicRank = appt.AcadRank?.Descriptor;
                                workdayAppt.AcademicRankId = GetIDValue(appt.AcadRank?.ID, "Academic_Rank_ID");
                                workdayAppt.AcademicTenureStatus = appt.AcadTenureStatus?.Descriptor;
                                workdayAppt.AcademicTenureStatusId = GetIDValue(appt.AcadTenureStatus?.ID, "Academic_Tenure_Status_ID");
                                workdayAppt.TrackType = appt.AcadTrackType?.Descriptor;
                                workdayAppt.TrackTypeId = GetIDValue(appt.AcadTrackType?.ID, "Academic_Track_Type_ID");
                                workdayAppt.TrackTypeCategory = appt.AcadTrackTypeCat?.Descriptor;
                                workdayAppt.TrackTypeCategoryId = GetIDValue(appt.AcadTrackTypeCat?.ID, "Academic_Track_Type_Category_ID");
                                workdayAppt.ApptIdentifier = appt.ApptIdentifier?.Descriptor;
                                workdayAppt.ApptIdentifierId = GetIDValue(appt.ApptIdentifier?.ID, "Academic_Appointment_Identifier_ID");
                                workdayAppt.ApptIdentifierType = appt.ApptIdentifierType?.Descriptor;
                                workdayAppt.ApptIdentifierTypeId = GetIDValue(appt.ApptIdentifierType?.ID, "Academic_Appointment_Identifier_Type_ID");
                                workdayAppt.TrackStartDate = GetDateValue(appt.TrackStartDateSpecified, appt.TrackStartDate);
                                workdayAppt.TrackEndDate = GetDateValue(appt.TrackEndDateSpecified, appt.TrackEndDate);
                                workdayAppt.TrackEndReason = appt.TrackEndReason?.Descriptor;
                                workdayAppt.TenureProbationaryEndDate = GetDateValue(appt.TenureProbEndDateSpecified, appt.TenureProbEndDate);

                                p.WorkdayAppointments.Add(workdayAppt);
                            }
                        }

                        #endregion 

                        // Adding the person also adds its attached degrees and appointments, and
                        // this single SaveChanges writes all of them for the entry.
                        db.WorkdayPersons.Add(p);
                        db.SaveChanges();

                        importCount++;
                    }
                }
            }
            else
                throw new Exception(string.Format("{0} - No records returned from the web service.", objName));

            _log.Info("{0} - Saved {1} of {2} items to Workday staging tables. Run Time: {3}", objName, importCount,
                dataCount, GetStopWatchValue(timer));

            //start merge
            if (importOnly == false)
            {
                _log.Info("{0} - Running Merge Stored Proc. Run Time: {1}", objName, GetStopWatchValue(timer));
                // Calls the same persons merge procedure as the non-FAS import, here with @Source
                // "FAS".
                using (var db = new PorterDbContext())
                {
                    var createdOn = new SqlParameter("@CreatedOn", importTime);
                    var source = new SqlParameter("@Source", recordSource);

                    var result = db.Database
                        .SqlQuery<WorkdayProcResult>("EXEC workday.spMergeWorkdayPersons @CreatedOn, @Source",
                            createdOn, source)
                        .First();

                    if (result.IsSuccess == false)
                        throw new Exception(objName + " Stored Proc Failed With Message: " + result.Message);
                }
            }
            else
                _log.Info("{0} - Skipping data merge. Run Time: {1}", objName, GetStopWatchValue(timer));

            timer.Stop();
            _log.Info("FINISHED IMPORT: {0}. Run Time: {1}", objName, GetStopWatchValue(timer));
        }

        /// <summary>
        /// Stages non-FAS person entries into the same person, degree and appointment tables as the
        /// FAS import. This report supplies fewer fields, so several person columns come from
        /// preferred names or are left unset.
        /// </summary>
        public void ImportPersonsNonFAS(bool importOnly = false)
        {
            var objName = "People Non-FAS";
            // Marks these rows apart from the FAS rows in the shared staging tables and is passed
            // as @Source to the merge.
            var recordSource = "NonFAS";
            _log.Info("STARTING IMPORT: {0}", objName);
            var timer = new Stopwatch();
            timer.Start();
            DateTime importTime = ZeroOutSecondsFromDate(DateTime.Now);
            int importCount = 0;
            

            var port = new NonFasPersonService.ReportPortClient();
            var args = new NonFasPersonService.Execute_ReportType();

            PopulateServiceCreds(port.ClientCredentials);
            NonFasPersonService.Report_EntryType[] data = port.Execute_Report(args);
            port.Close();
            var dataCount = data?.Count() ?? 0;

            _log.Info("{2} - Processing {0} items returned from web service. Run Time: {1}", dataCount, GetStopWatchValue(timer), objName);

            if (data != null)
            {
                foreach (var item in data)
                {
                    using (var db = new PorterDbContext())
                    {
                        var p = new Models.WorkdayPerson();

                        p.StatusCode = "N";
                        p.CreatedOn = importTime;
                        p.Source = recordSource;

                        //Common fields - These fields have low null pk values - the data won't load if they are NULL, so we set them to -1
                        p.Upi = GetIntValue(item.UPI?.Descriptor);
                        _log.Debug("Processing UPI: {0}", p.Upi);
                        p.NetId = item.Netid?.Descriptor;
                        p.EmployeeId = GetNullableIntValue(item.EmployeeID);
                        p.PrimaryWorkEmail = item.EmailPrimaryWork;
                        // The legal name columns take the preferred name values, so on NonFAS rows
                        // the legal and preferred names are equal.
                        p.LegalLastName = item.PrefLastName;
                        p.LegalFirstName = item.PrefFirstName;
                        p.LegalMiddleName = item.PrefMiddleName;
                        p.LegalNamePrefix = item.PrefNamePrefix;
                        p.LegalNameSuffix = item.PrefNameSuffix;
                        // Built as "Last, First", so "Smith" and "Ann" give "Smith, Ann". When
                        // both are missing, nulls concatenate as empty strings and the result is
                        // ", ".
                        p.LegalFullName = item.PrefLastName + ", " + item.PrefFirstName;
                        p.PreferredLastName = item.PrefLastName;
                        p.PreferredFirstName = item.PrefFirstName;
                        p.PreferredMiddleName = item.PrefMiddleName;
                        p.PreferredNamePrefix = item.PrefNamePrefix;
                        p.PreferredNameSuffix = item.PrefNameSuffix;
                        p.IsCurrent = GetBoolValue(item.WorkerActiveStatusSpecified, item.WorkerActiveStatus);
                        p.AcademicTenureDate = GetDateValue(item.AcadTenureDateSpecified, item.AcadTenureDate);
                        p.BusinessTitle = item.BusinessTitle;
                        p.AppointmentTitle = item.AppointmentTitle;

                        // Gender, citizenship, ethnicity, birth date, FTE, marital status,
                        // nationality, Hispanic or Latino flag, termination reason, home address,
                        // phone and position ID are never set on NonFAS rows. They keep whatever
                        // the model object starts with.
                        p.ContinuousServiceDate = GetDateValue(item.ContServiceDateSpecified, item.ContServiceDate);
                        
                        // EmployeeType and its ID are assigned only when the list is present. A
                        // null list leaves both untouched, where the FAS import sets them to null
                        // explicitly.
                        if (item.EmployeeType != null) //can't seem to populate id descriptor and med_id
                        {
                            p.EmployeeType = string.Join(",", item.EmployeeType?.Select(i => i.Descriptor));  //changed to string.
                            p.EmployeeTypeId = null;
                        }

                        p.HasTenure = GetBoolValue(item.HasTenureSpecified, item.HasTenure);
                        p.HireDate = GetDateValue(item.HireDateSpecified, item.HireDate);
                        p.OriginalHireDate = GetDateValue(item.OrigHireDateSpecified, item.OrigHireDate);

                        p.RetirementDate = GetDateValue(item.RetirementDateSpecified, item.RetirementDate);
                        p.TerminationDate = GetDateValue(item.TerminationDateSpecified, item.TerminationDate);
                        p.SupervisoryOrg = item.SupervisoryOrg?.Descriptor;
                        p.SupervisoryOrgId = GetIDValue(item.SupervisoryOrg?.ID, "Organization_Reference_ID");
                        // TtcEnd follows the same Specified rule as the other dates: null when
                        // TTC_EndSpecified is false.
                        p.TtcEnd = GetDateValue(item.TTC_EndSpecified, item.TTC_End);

                        #region Degrees

                        // The degree mapping matches the FAS import field for field, including the
                        // null fallbacks and keeping only the Year.
                        if (item.EducationRow != null)
                        {
                            _log.Debug("Starting Degrees");
                            foreach (var degree in item.EducationRow)
                            {
                                var workdayDegree = new WorkdayDegree();

                                workdayDegree.StatusCode = "N";
                                workdayDegree.CreatedOn = importTime;
                                workdayDegree.WorkdayPerson = p;

                                workdayDegree.Name = degree.DegreeName?.Descriptor;
                                workdayDegree.SortOrder = degree.DegreeSortOrderSpecified ? (int?)degree.DegreeSortOrder : null;
                                workdayDegree.FieldOfStudy = degree.FieldOfStudy?.Descriptor;
                                workdayDegree.SchoolLocation = degree.SchoolLocation;
                                workdayDegree.SchoolName = degree.SchoolName;
                                workdayDegree.YearReceived = degree.YearDegreeRcvdSpecified ? (int?)degree.YearDegreeRcvd.Year : null;
                                workdayDegree.DegreeCode = degree.DegreeCode;

                                p.WorkdayDegrees.Add(workdayDegree);
                            }
                        }

                        #endregion

                        #region Appointments

                        // Appointments map exactly as in the FAS import except TrackEndReason,
                        // which is always null here.
                        if (item.AppointmentRow != null)
                        {
                            _log.Debug("Starting Appointments");
                            foreach (var appt in item.AppointmentRow)
                            {
                                var workdayAppt = new WorkdayAppointment();

                                workdayAppt.StatusCode = "N";
                                workdayAppt.CreatedOn = importTime;
                                workdayAppt.WorkdayPerson = p;

                                workdayAppt.TimeInRank = appt.TimeInRankYearsSpecified ? (decimal?)appt.TimeInRankYears : null;
                                workdayAppt.ReviewDeadline = GetDateValue(appt.ReviewDeadlineSpecified, appt.ReviewDeadline);
                                workdayAppt.HighestTermEndDate = GetDateValue(appt.HighestTermEndDateSpecified, appt.HighestTermEndDate);
                                workdayAppt.FastapDecision = appt.FASTAP_Decision?.Descriptor;
                                workdayAppt.FastapDecisionDate = GetDateValue(appt.FASTAP_DecisionDateSpecified, appt.FASTAP_DecisionDate);
                                workdayAppt.CurrentApptStatus = appt.CurrentApptStatusSpecified ? (bool?)appt.CurrentApptStatus : null;
                                workdayAppt.ApptAcademicUnit = appt.ApptAcadUnit?.Descriptor;
                                workdayAppt.ApptAcademicUnitId = GetIDValue(appt.ApptAcadUnit?.ID, "Academic_Unit_ID");
                                workdayAppt.AuhLevel3 = appt.AUH_Level3?.Descriptor;
                                workdayAppt.AuhLevel3Id = GetIDValue(appt.AUH_Level3?.ID, "Academic_Unit_Hierarchy_ID");
                                workdayAppt.AuhLevel4 = appt.AUH_Level4?.Descriptor;
                                workdayAppt.AuhLevel4Id = GetIDValue(appt.AUH_Level4?.ID, "Academic_Unit_Hierarchy_ID");
                                workdayAppt.AuhLevel5 = appt.AUH_Level5?.Descriptor;
                                workdayAppt.AuhLevel5Id = GetIDValue(appt.AUH_Level5?.ID, "Academic_Unit_Hierarchy_ID");
                                workdayAppt.ApptStartDate = GetDateValue(appt.ApptStartDateSpecified, appt.ApptStartDate);
                                workdayAppt.ApptEndDate = GetDateValue(appt.ApptEndDateSpecified, appt.ApptEndDate);
                                workdayAppt.AcademicRank = appt.AcadRank?.Descriptor;
                                workdayAppt.AcademicRankId = GetIDValue(appt.AcadRank?.ID, "Academic_Rank_ID");
                                workdayAppt.AcademicTenureStatus = appt.AcadTenureStatus?.Descriptor;
                                workdayAppt.AcademicTenureStatusId = GetIDValue(appt.AcadTenureStatus?.ID, "Academic_Tenure_Status_ID");
                                workdayAppt.TrackType = appt.AcadTrackType?.Descriptor;
                                workdayAppt.TrackTypeId = GetIDValue(appt.AcadTrackType?.ID, "Academic_Track_Type_ID");
                                workdayAppt.TrackTypeCategory = appt.AcadTrackTypeCat?.Descriptor;
                                workdayAppt.TrackTypeCategoryId = GetIDValue(appt.AcadTrackTypeCat?.ID, "Academic_Track_Type_Category_ID");
                                workdayAppt.ApptIdentifier = appt.ApptIdentifier?.Descriptor;
                                workdayAppt.ApptIdentifierId = GetIDValue(appt.ApptIdentifier?.ID, "Academic_Appointment_Identifier_ID");
                                workdayAppt.ApptIdentifierType = appt.ApptIdentifierType?.Descriptor;
                                workdayAppt.ApptIdentifierTypeId = GetIDValue(appt.ApptIdentifierType?.ID, "Academic_Appointment_Identifier_Type_ID");
                                workdayAppt.TrackStartDate = GetDateValue(appt.TrackStartDateSpecified, appt.TrackStartDate);
                                workdayAppt.TrackEndDate = GetDateValue(appt.TrackEndDateSpecified, appt.TrackEndDate);
                                workdayAppt.TrackEndReason = null; //type is available in workday but not the non fas report.
                                workdayAppt.TenureProbationaryEndDate = GetDateValue(appt.TenureProbEndDateSpecified, appt.TenureProbEndDate);

                                p.WorkdayAppointments.Add(workdayAppt);
                            }
                        }

                        #endregion 

                        _log.Trace("Saving");
                        db.WorkdayPersons.Add(p);
                        // As in the FAS import, one SaveChanges writes the person with its degrees
                        // and appointments, using one context per entry.
                        db.SaveChanges();

                        importCount++;
                    }
                }
            }
            else
                throw new Exception(string.Format("{0} - No records returned from the web service.", objName));

            _log.Info("{0} - Saved {1} of {2} items to Workday staging tables. Run Time: {3}", objName, importCount,
                dataCount, GetStopWatchValue(timer));

            //start merge
            if (importOnly == false)
            {
                _log.Info("{0} - Running Merge Stored Proc. Run Time: {1}", objName, GetStopWatchValue(timer));
                using (var db = new PorterDbContext())
                {
                    var createdOn = new SqlParameter("@CreatedOn", importTime);
                    var source = new SqlParameter("@Source", recordSource);

                    // The same procedure the FAS import calls, here given @Source "NonFAS".
                    var result = db.Database
                        .SqlQuery<WorkdayProcResult>("EXEC workday.spMergeWorkdayPersons @CreatedOn, @Source",
                            createdOn, source)
                        .First();

                    if (result.IsSuccess == false)
                        throw new Exception(objName + " Stored Proc Failed With Message: " + result.Message);
                }
            }
            else
                _log.Info("{0} - Skipping data merge. Run Time: {1}", objName, GetStopWatchValue(timer));

            timer.Stop();
            _log.Info("FINISHED IMPORT: {0}. Run Time: {1}", objName, GetStopWatchValue(timer));
        }
        #endregion

        #region Additional Workday Imports

        /// <summary>
        /// Stages leave entries keyed by the worker's UPI. It splits the combined leave descriptor
        /// into category and type, then merges by the run's stamp.
        /// </summary>
        public void ImportLeaves(bool importOnly = false)
        {
            var objName = "Leaves";
            _log.Info("STARTING IMPORT: {0}", objName);
            var timer = new Stopwatch();
            timer.Start();
            DateTime importTime = ZeroOutSecondsFromDate(DateTime.Now);
            int importCount = 0;
            

            var port = new LeavesService.ReportPortClient();
            var args = new LeavesService.Execute_ReportType();
            
            PopulateServiceCreds(port.ClientCredentials);
            LeavesService.Report_EntryType[] data = port.Execute_Report(args);
            port.Close();
            // A null array counts as 0 for the log and then throws below without merging.
            var dataCount = data?.Count() ?? 0;

            _log.Info("{2} - Processing {0} items returned from web service. Run Time: {1}", dataCount, GetStopWatchValue(timer), objName);

            if (data != null)
            {
                foreach (var item in data)
                {
                    using (var db = new PorterDbContext())
                    {
                        var leave = new Models.WorkdayLeave();

                        leave.StatusCode = "N";
                        leave.CreatedOn = importTime;
                        // UPI comes from the nested worker group. A missing group or UPI gives -1,
                        // and a non-numeric value throws, which ends the leave import at that
                        // entry.
                        leave.UPI = GetIntValue(item.WorkerGroup?.UPI?.Descriptor);
                        // LastDayOfWork is null on every staged leave.
                        leave.LastDayOfWork = null;
                        leave.FirstDayOfLeave = GetDateValue(item.FirstDayOfLeaveSpecified, item.FirstDayOfLeave);
                        leave.LastDayOfLeave = GetDateValue(item.LastDayOfLeaveSpecified, item.LastDayOfLeave);
                        // The actual and estimated last days are stored separately, each null when
                        // its Specified flag is false.
                        leave.EstLastDayOfLeave = GetDateValue(item.EstLastDayOfLeaveSpecified, item.EstLastDayOfLeave);
                        leave.LeaveRequestStatus = item.LeaveReqStatus;

                        //Split individial category and type into leave category and type.
                        var leaveCatType = item.LeaveTypeInclFamily?.Descriptor; //at the time of writing, this seemed to be the only way to get the data we need (other than has FMLA boolean)
                        // When the descriptor is null or has no whitespace-surrounded '>',
                        // category and type are left unset. "Paid > Sabbatical" gives category
                        // "Paid" and type "Sabbatical".
                        if (leaveCatType != null && DelimitedStringsRx.IsMatch(leaveCatType))
                        {
                            var match = DelimitedStringsRx.Match(leaveCatType);
                            // With several separators only the first one splits. A descriptor with
                            // two spaces before '>', such as "A  > B", leaves one trailing space
                            // in the category ("A ").
                            leave.LeaveCategory = match.Groups[1].Value;
                            leave.LeaveType = match.Groups[2].Value;
                        }

                        db.WorkdayLeaves.Add(leave);
                        db.SaveChanges();

                        importCount++;
                    }

                }
            }
            else
                throw new Exception(string.Format("{0} - No records returned from the web service.", objName));

            _log.Info("{0} - Saved {1} of {2} items to Workday staging tables. Run Time: {3}", objName, importCount,
                dataCount, GetStopWatchValue(timer));

            //start merge
            if (importOnly == false)
            {
                _log.Info("{0} - Running Merge Stored Proc. Run Time: {1}", objName, GetStopWatchValue(timer));
                using (var db = new PorterDbContext())
                {
                    var createdOn = new SqlParameter("@CreatedOn", importTime);

                    // The leaves merge takes only the stamp, not a source.
                    var result = db.Database.SqlQuery<WorkdayProcResult>("EXEC workday.spMergeWorkdayLeaves @CreatedOn", createdOn).First();

                    if (result.IsSuccess == false)
                    {
                        throw new Exception(objName + " Stored Proc Failed With Message: " + result.Message);
                    }
                }
            }
            else
                _log.Info("{0} - Skipping data merge. Run Time: {1}", objName, GetStopWatchValue(timer));

            timer.Stop();
            _log.Info("FINISHED IMPORT: {0}. Run Time: {1}", objName, GetStopWatchValue(timer));
        }

        /// <summary>
        /// Stages school entries with their type, state or province and country codes, then merges
        /// them by the run's stamp unless importOnly is true.
        /// </summary>
        public void ImportSchools(bool importOnly = false)
        {
            var objName = "Schools";
            _log.Info("STARTING IMPORT: {0}", objName);
            var timer = new Stopwatch();
            timer.Start();
            DateTime importTime = ZeroOutSecondsFromDate(DateTime.Now);
            int importCount = 0;
            

            var port = new SchoolsService.ReportPortClient();
            var args = new SchoolsService.Execute_ReportType();
            
            PopulateServiceCreds(port.ClientCredentials);
            SchoolsService.Report_EntryType[] data = port.Execute_Report(args);
            port.Close();
            var dataCount = data?.Count() ?? 0;

            _log.Info("{2} - Processing {0} items returned from web service. Run Time: {1}", dataCount, GetStopWatchValue(timer), objName);

            if (data != null)
            {
                foreach (var item in data)
                {
                    using (var db = new PorterDbContext())
                    {
                        var school = new Models.WorkdaySchool();

                        school.StatusCode = "N";
                        school.CreatedOn = importTime;
                        school.SchoolName = item.SchoolName;
                        // SchoolRefID is a plain string on the entry, so it is copied directly
                        // instead of being picked from an ID list.
                        school.SchoolWorkdayId = item.SchoolRefID;
                        school.SchoolType = item.SchoolType?.Descriptor;
                        school.SchoolTypeWorkdayId = GetIDValue(item.SchoolType?.ID, "School_Type_ID");
                        school.StateProvinceName = item.StateProvince?.Descriptor;
                        // State or province uses the ISO 3166-2 subdivision code type and country
                        // uses the ISO 3166-1 alpha-3 type. A missing type gives null while the
                        // name is kept.
                        school.StateProvinceCode = GetIDValue(item.StateProvince?.ID, "ISO_3166-2_Code");
                        school.CountryName = item.Country?.Descriptor;
                        school.CountryCode = GetIDValue(item.Country?.ID, "ISO_3166-1_Alpha-3_Code");
                        // IsInactive copies the flag as sent, with no Specified check.
                        school.IsInactive = item.Inactive;

                        db.WorkdaySchools.Add(school);
                        db.SaveChanges();

                        importCount++;
                    }

                }
            }
            else
                throw new Exception(string.Format("{0} - No records returned from the web service.", objName));

            _log.Info("{0} - Saved {1} of {2} items to Workday staging tables. Run Time: {3}", objName, importCount,
                dataCount, GetStopWatchValue(timer));

            //start merge
            if (importOnly == false)
            {
                _log.Info("{0} - Running Merge Stored Proc. Run Time: {1}", objName, GetStopWatchValue(timer));
                using (var db = new PorterDbContext())
                {
                    var createdOn = new SqlParameter("@CreatedOn", importTime);

                    // Same pattern as the other merges: it is passed the stamp, and it throws when
                    // the returned row reports failure.
                    var result = db.Database.SqlQuery<WorkdayProcResult>("EXEC workday.spMergeWorkdaySchools @CreatedOn", createdOn).First();

                    if (result.IsSuccess == false)
                    {
                        throw new Exception(objName + " Stored Proc Failed With Message: " + result.Message);
                    }
                }
            }
            else
                _log.Info("{0} - Skipping data merge. Run Time: {1}", objName, GetStopWatchValue(timer));

            timer.Stop();
            _log.Info("FINISHED IMPORT: {0}. Run Time: {1}", objName, GetStopWatchValue(timer));
        }

        #endregion

        #region Supporting Functions
        /// <summary>
        /// Remove the seconds and milliseconds from a DateTime.  In our imports we must track each import job as a whole using a "CreatedOn" datetime.
        /// The creted on date is populated from the EF Workday tables when doing an import.  Since the db query doesn't include the seconds, so we should
        /// set the report start time to match that by zeroing out the seconds.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private DateTime ZeroOutSecondsFromDate(DateTime dt) => new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);

        /// <summary>
        /// Null when no setting row has this name. Otherwise it is the row's IntValue.
        /// </summary>
        private int? GetIntSetting(string settingName) => GetImportSetting(settingName)?.IntValue;

        /// <summary>
        /// Null when no setting row has this name. Otherwise it is the row's StringValue.
        /// </summary>
        private string GetStringSetting(string settingName) => GetImportSetting(settingName)?.StringValue;
        
        /// <summary>
        /// Matches Name exactly with FirstOrDefault, so a missing name gives null and duplicate
        /// names give whichever row the query returns first.
        /// </summary>
        private WorkdayImportSetting GetImportSetting(string settingName)
        {
            var db = new PorterDbContext();
            return db.WorkdayImportSettings.FirstOrDefault(i => i.Name == settingName);
        }

        /// <summary>
        /// Formats elapsed time as hours:minutes:seconds.hundredths, so 1 h 2 min 3.456 s gives
        /// "01:02:03.45" because milliseconds are divided by 10 and truncated. Only the Hours
        /// component is used, so any whole days in a run over 24 hours are dropped from the text.
        /// </summary>
        private string GetStopWatchValue(Stopwatch watch)
        {
            TimeSpan ts = watch.Elapsed;
            return String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                                        ts.Hours, ts.Minutes, ts.Seconds,
                                        ts.Milliseconds / 10);
        }

        /// <summary>
        /// Sets user name credentials on a service client from two app settings. Every import calls
        /// it before Execute_Report, and a missing setting is assigned as null.
        /// </summary>
        private void PopulateServiceCreds(ClientCredentials creds)
        {
            creds.UserName.UserName = ConfigurationManager.AppSettings["WorkdayUser"];
            creds.UserName.Password = ConfigurationManager.AppSettings["WorkdayPass"];
        }
        
        /// <summary>
        /// Builds a one-line description of a FAS person: full name, UPI, employee ID, NetId, birth
        /// date as yyyy-MM-dd or "none" when unspecified, and business title. A null UPI or NetId
        /// prints as empty.
        /// </summary>
        private string GetPersonString(PersonService.Report_EntryType person) => $"{person.LegalFullName} ({person.UPI?.Descriptor}) EmpId: {person.EmployeeID} NetId: {person.Netid?.Descriptor} DoB: {(person.DateOfBirthSpecified ? person.DateOfBirth.ToString("yyyy-MM-dd") : "none")} BusinessTitle: {person.BusinessTitle}";

        /// <summary>
        /// Variant for non-FAS persons. The name is "First Last" from the preferred names, and no
        /// birth date is shown.
        /// </summary>
        private string GetPersonString(NonFasPersonService.Report_EntryType person) => $"{person.PrefFirstName + " " + person.PrefLastName} ({person.UPI?.Descriptor}) EmpId: {person.EmployeeID} NetId: {person.Netid?.Descriptor} BusinessTitle: {person.BusinessTitle}";

        /// <summary>
        /// Walks the ID collection at run time through dynamic, so the ID array type of any report
        /// client works. With IDs typed "A" and "B", a request for "B" returns the second element's
        /// Value. The result is null when the collection is null or has no element of that type.
        /// </summary>
        private string GetIDValue(dynamic idCollection, string idTypeName)
        {
            //ID's are passed inside a collection, and identified by a "type".  You must specifiy a type name to retrieve the value.
            if (idCollection != null)
            {
                foreach (var item in idCollection)
                {
                    // Null elements are skipped by the ?. check. Both sides are strings at run
                    // time, so the comparison is exact and case-sensitive. Value is converted to
                    // string on return, so a non-string Value would throw a binder exception.
                    if (item?.type == idTypeName)
                        return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the value only when the Specified flag is true and a value is present. Any other
        /// combination gives null, so an unset flag never becomes false.
        /// </summary>
        private bool? GetBoolValue(bool boolSpecified, bool? value)
        {
            if (boolSpecified && value.HasValue)
                return value.Value;

            return null;
        }

        /// <summary>
        /// If the date is not specified, returns null, otherwise returns the date.
        /// </summary>
        /// <param name="dateSpecified"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        private DateTime? GetDateValue(bool? dateSpecified, DateTime date)
        {
            // A null flag counts as unspecified. Callers pass plain bools, which convert to bool?
            // and are never null.
            if (dateSpecified.HasValue == false || dateSpecified.Value == false)
            {
                return null;
            }

            return date;
        }

        /// <summary>
        /// Returns "-1" if the value is empty.  This is so inserts won't break on a table with an id
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private int GetIntValue(string value)
        {
            // Only null or "" map to -1. " 42" parses to 42, while "abc" or " " throws
            // FormatException out of the calling import.
            if (string.IsNullOrEmpty(value))
                return -1;
            else
                return int.Parse(value);
        }

        /// <summary>
        /// Works like GetIntValue except tries to parse a nullable value.  Returns null if not populated.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private int? GetNullableIntValue(string value)
        {
            // TryParse never throws: "42" gives 42, while "", "x1" or a number too large for int
            // give null.
            if (string.IsNullOrEmpty(value) == false && int.TryParse(value, out var parsed))
                return parsed;
            else
                return null;
        }

        /// <summary>
        /// Maps lowercase ID codes to single letters: male M, female F, non-binary X, no answer N.
        /// Matching is case-sensitive, and any other code gives null.
        /// </summary>
        private string GetGenderLetterFromId(string genderId)
        {
            switch (genderId)
            {
                case "male":
                    return "M";
                case "female":
                    return "F";
                case "non_binary_third_gender":
                    return "X";
                case "i_do_not_wish_to_answer":
                    return "N";
                default:
                    return null;
            }

        }

        /// <summary>
        /// The same letters keyed by display names. Comparison is exact, so any spelling or letter
        /// case other than the listed strings gives null.
        /// </summary>
        private string GetGenderLetterFromName(string genderName)
        {
            switch (genderName)
            {
                case "Male":
                    return "M";
                case "Female":
                    return "F";
                case "Non-binary":
                    return "X";
                case "I do not wish to answerr":
                    return "N";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Removes every occurrence of " (United States of America)", so "New York (United States
        /// of America)" becomes "New York". Null stays null, and strings without that text pass
        /// through unchanged.
        /// </summary>
        private string CleanDemoValue(string val)
        {
            if (val == null) return null;
            return val.Replace(" (United States of America)", "");
        }
        #endregion


    }

}
