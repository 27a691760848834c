// Workday report client types that WorkdayImporter reads (the generated code beside this file lacked them),
// written in that code's style: only the members the importer uses.
#pragma warning disable
namespace Porter.DataImporter.Workday.PersonService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday/bsvc")]
    public partial class Execute_ReportType {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.8.3761.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class Execute_ReportInput {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:com.workday/bsvc", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Execute_Report", Namespace="urn:com.workday/bsvc", IsNullable=true)]
        public Execute_ReportType Execute_Report;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.8.3761.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class Execute_ReportOutput {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:com.workday.report/Persons_Extract_FAS", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="urn:com.workday.report/Persons_Extract_FAS")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Report_Entry", Namespace="urn:com.workday.report/Persons_Extract_FAS", IsNullable=false)]
        public Report_EntryType[] Report_Data;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:com.workday.report/Persons_Extract_FAS")]
    public partial class Report_EntryType {
        
        private InstanceObjectType uPIField;
        
        private InstanceObjectType netidField;
        
        private string employeeIDField;
        
        private string emailPrimaryWorkField;
        
        private string legalLastNameField;
        
        private string legalFirstNameField;
        
        private string legalMiddleNameField;
        
        private string legalNamePrefixField;
        
        private string legalNameSuffixField;
        
        private string legalFullNameField;
        
        private string prefLastNameField;
        
        private string prefFirstNameField;
        
        private string prefMiddleNameField;
        
        private string prefNamePrefixField;
        
        private string prefNameSuffixField;
        
        private bool workerActiveStatusField;
        
        private bool workerActiveStatusSpecifiedField;
        
        private InstanceObjectType genderField;
        
        private System.DateTime acadTenureDateField;
        
        private bool acadTenureDateSpecifiedField;
        
        private string businessTitleField;
        
        private string appointmentTitleField;
        
        private InstanceObjectType[] citizenshipCountriesField;
        
        private InstanceObjectType[] citizenshipStatusField;
        
        private System.DateTime contServiceDateField;
        
        private bool contServiceDateSpecifiedField;
        
        private System.DateTime dateOfBirthField;
        
        private bool dateOfBirthSpecifiedField;
        
        private InstanceObjectType[] employeeTypeField;
        
        private InstanceObjectType[] ethnicitiesField;
        
        private decimal ftePercentField;
        
        private bool ftePercentSpecifiedField;
        
        private bool hasTenureField;
        
        private bool hasTenureSpecifiedField;
        
        private System.DateTime hireDateField;
        
        private bool hireDateSpecifiedField;
        
        private bool hispOrLatinoField;
        
        private bool hispOrLatinoSpecifiedField;
        
        private InstanceObjectType maritalStatusField;
        
        private System.DateTime origHireDateField;
        
        private bool origHireDateSpecifiedField;
        
        private InstanceObjectType primaryNationalityField;
        
        private System.DateTime retirementDateField;
        
        private bool retirementDateSpecifiedField;
        
        private System.DateTime terminationDateField;
        
        private bool terminationDateSpecifiedField;
        
        private string terminationReasonField;
        
        private InstanceObjectType supervisoryOrgField;
        
        private System.DateTime tTC_EndField;
        
        private bool tTC_EndSpecifiedField;
        
        private InstanceObjectType primHomeAddrField;
        
        private string primHomeAddrCityField;
        
        private InstanceObjectType primHomeAddrStateField;
        
        private string primHomeAddrPostalCodeField;
        
        private string position_IDField;
        
        private EducationRowType[] educationRowField;
        
        private AppointmentRowType[] appointmentRowField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UPI")]
        public InstanceObjectType UPI {
            get {
                return this.uPIField;
            }
            set {
                this.uPIField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Netid")]
        public InstanceObjectType Netid {
            get {
                return this.netidField;
            }
            set {
                this.netidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EmployeeID")]
        public string EmployeeID {
            get {
                return this.employeeIDField;
            }
            set {
                this.employeeIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EmailPrimaryWork")]
        public string EmailPrimaryWork {
            get {
                return this.emailPrimaryWorkField;
            }
            set {
                this.emailPrimaryWorkField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LegalLastName")]
        public string LegalLastName {
            get {
                return this.legalLastNameField;
            }
            set {
                this.legalLastNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LegalFirstName")]
        public string LegalFirstName {
            get {
                return this.legalFirstNameField;
            }
            set {
                this.legalFirstNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LegalMiddleName")]
        public string LegalMiddleName {
            get {
                return this.legalMiddleNameField;
            }
            set {
                this.legalMiddleNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LegalNamePrefix")]
        public string LegalNamePrefix {
            get {
                return this.legalNamePrefixField;
            }
            set {
                this.legalNamePrefixField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LegalNameSuffix")]
        public string LegalNameSuffix {
            get {
                return this.legalNameSuffixField;
            }
            set {
                this.legalNameSuffixField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LegalFullName")]
        public string LegalFullName {
            get {
                return this.legalFullNameField;
            }
            set {
                this.legalFullNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrefLastName")]
        public string PrefLastName {
            get {
                return this.prefLastNameField;
            }
            set {
                this.prefLastNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrefFirstName")]
        public string PrefFirstName {
            get {
                return this.prefFirstNameField;
            }
            set {
                this.prefFirstNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrefMiddleName")]
        public string PrefMiddleName {
            get {
                return this.prefMiddleNameField;
            }
            set {
                this.prefMiddleNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrefNamePrefix")]
        public string PrefNamePrefix {
            get {
                return this.prefNamePrefixField;
            }
            set {
                this.prefNamePrefixField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrefNameSuffix")]
        public string PrefNameSuffix {
            get {
                return this.prefNameSuffixField;
            }
            set {
                this.prefNameSuffixField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WorkerActiveStatus")]
        public bool WorkerActiveStatus {
            get {
                return this.workerActiveStatusField;
            }
            set {
                this.workerActiveStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkerActiveStatusSpecified {
            get {
                return this.workerActiveStatusSpecifiedField;
            }
            set {
                this.workerActiveStatusSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Gender")]
        public InstanceObjectType Gender {
            get {
                return this.genderField;
            }
            set {
                this.genderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadTenureDate", DataType="date")]
        public System.DateTime AcadTenureDate {
            get {
                return this.acadTenureDateField;
            }
            set {
                this.acadTenureDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AcadTenureDateSpecified {
            get {
                return this.acadTenureDateSpecifiedField;
            }
            set {
                this.acadTenureDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BusinessTitle")]
        public string BusinessTitle {
            get {
                return this.businessTitleField;
            }
            set {
                this.businessTitleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AppointmentTitle")]
        public string AppointmentTitle {
            get {
                return this.appointmentTitleField;
            }
            set {
                this.appointmentTitleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CitizenshipCountries")]
        public InstanceObjectType[] CitizenshipCountries {
            get {
                return this.citizenshipCountriesField;
            }
            set {
                this.citizenshipCountriesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CitizenshipStatus")]
        public InstanceObjectType[] CitizenshipStatus {
            get {
                return this.citizenshipStatusField;
            }
            set {
                this.citizenshipStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ContServiceDate", DataType="date")]
        public System.DateTime ContServiceDate {
            get {
                return this.contServiceDateField;
            }
            set {
                this.contServiceDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContServiceDateSpecified {
            get {
                return this.contServiceDateSpecifiedField;
            }
            set {
                this.contServiceDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DateOfBirth", DataType="date")]
        public System.DateTime DateOfBirth {
            get {
                return this.dateOfBirthField;
            }
            set {
                this.dateOfBirthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateOfBirthSpecified {
            get {
                return this.dateOfBirthSpecifiedField;
            }
            set {
                this.dateOfBirthSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EmployeeType")]
        public InstanceObjectType[] EmployeeType {
            get {
                return this.employeeTypeField;
            }
            set {
                this.employeeTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Ethnicities")]
        public InstanceObjectType[] Ethnicities {
            get {
                return this.ethnicitiesField;
            }
            set {
                this.ethnicitiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FtePercent")]
        public decimal FtePercent {
            get {
                return this.ftePercentField;
            }
            set {
                this.ftePercentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FtePercentSpecified {
            get {
                return this.ftePercentSpecifiedField;
            }
            set {
                this.ftePercentSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HasTenure")]
        public bool HasTenure {
            get {
                return this.hasTenureField;
            }
            set {
                this.hasTenureField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasTenureSpecified {
            get {
                return this.hasTenureSpecifiedField;
            }
            set {
                this.hasTenureSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HireDate", DataType="date")]
        public System.DateTime HireDate {
            get {
                return this.hireDateField;
            }
            set {
                this.hireDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HireDateSpecified {
            get {
                return this.hireDateSpecifiedField;
            }
            set {
                this.hireDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HispOrLatino")]
        public bool HispOrLatino {
            get {
                return this.hispOrLatinoField;
            }
            set {
                this.hispOrLatinoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HispOrLatinoSpecified {
            get {
                return this.hispOrLatinoSpecifiedField;
            }
            set {
                this.hispOrLatinoSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MaritalStatus")]
        public InstanceObjectType MaritalStatus {
            get {
                return this.maritalStatusField;
            }
            set {
                this.maritalStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrigHireDate", DataType="date")]
        public System.DateTime OrigHireDate {
            get {
                return this.origHireDateField;
            }
            set {
                this.origHireDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OrigHireDateSpecified {
            get {
                return this.origHireDateSpecifiedField;
            }
            set {
                this.origHireDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrimaryNationality")]
        public InstanceObjectType PrimaryNationality {
            get {
                return this.primaryNationalityField;
            }
            set {
                this.primaryNationalityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RetirementDate", DataType="date")]
        public System.DateTime RetirementDate {
            get {
                return this.retirementDateField;
            }
            set {
                this.retirementDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetirementDateSpecified {
            get {
                return this.retirementDateSpecifiedField;
            }
            set {
                this.retirementDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TerminationDate", DataType="date")]
        public System.DateTime TerminationDate {
            get {
                return this.terminationDateField;
            }
            set {
                this.terminationDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TerminationDateSpecified {
            get {
                return this.terminationDateSpecifiedField;
            }
            set {
                this.terminationDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TerminationReason")]
        public string TerminationReason {
            get {
                return this.terminationReasonField;
            }
            set {
                this.terminationReasonField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SupervisoryOrg")]
        public InstanceObjectType SupervisoryOrg {
            get {
                return this.supervisoryOrgField;
            }
            set {
                this.supervisoryOrgField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TTC_End", DataType="date")]
        public System.DateTime TTC_End {
            get {
                return this.tTC_EndField;
            }
            set {
                this.tTC_EndField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TTC_EndSpecified {
            get {
                return this.tTC_EndSpecifiedField;
            }
            set {
                this.tTC_EndSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrimHomeAddr")]
        public InstanceObjectType PrimHomeAddr {
            get {
                return this.primHomeAddrField;
            }
            set {
                this.primHomeAddrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrimHomeAddrCity")]
        public string PrimHomeAddrCity {
            get {
                return this.primHomeAddrCityField;
            }
            set {
                this.primHomeAddrCityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrimHomeAddrState")]
        public InstanceObjectType PrimHomeAddrState {
            get {
                return this.primHomeAddrStateField;
            }
            set {
                this.primHomeAddrStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PrimHomeAddrPostalCode")]
        public string PrimHomeAddrPostalCode {
            get {
                return this.primHomeAddrPostalCodeField;
            }
            set {
                this.primHomeAddrPostalCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Position_ID")]
        public string Position_ID {
            get {
                return this.position_IDField;
            }
            set {
                this.position_IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EducationRow")]
        public EducationRowType[] EducationRow {
            get {
                return this.educationRowField;
            }
            set {
                this.educationRowField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AppointmentRow")]
        public AppointmentRowType[] AppointmentRow {
            get {
                return this.appointmentRowField;
            }
            set {
                this.appointmentRowField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/Persons_Extract_FAS")]
    public partial class EducationRowType {
        
        private InstanceObjectType degreeNameField;
        
        private decimal degreeSortOrderField;
        
        private bool degreeSortOrderSpecifiedField;
        
        private InstanceObjectType fieldOfStudyField;
        
        private string schoolLocationField;
        
        private string schoolNameField;
        
        private System.DateTime yearDegreeRcvdField;
        
        private bool yearDegreeRcvdSpecifiedField;
        
        private string degreeCodeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DegreeName")]
        public InstanceObjectType DegreeName {
            get {
                return this.degreeNameField;
            }
            set {
                this.degreeNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DegreeSortOrder")]
        public decimal DegreeSortOrder {
            get {
                return this.degreeSortOrderField;
            }
            set {
                this.degreeSortOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DegreeSortOrderSpecified {
            get {
                return this.degreeSortOrderSpecifiedField;
            }
            set {
                this.degreeSortOrderSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FieldOfStudy")]
        public InstanceObjectType FieldOfStudy {
            get {
                return this.fieldOfStudyField;
            }
            set {
                this.fieldOfStudyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SchoolLocation")]
        public string SchoolLocation {
            get {
                return this.schoolLocationField;
            }
            set {
                this.schoolLocationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SchoolName")]
        public string SchoolName {
            get {
                return this.schoolNameField;
            }
            set {
                this.schoolNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("YearDegreeRcvd", DataType="date")]
        public System.DateTime YearDegreeRcvd {
            get {
                return this.yearDegreeRcvdField;
            }
            set {
                this.yearDegreeRcvdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool YearDegreeRcvdSpecified {
            get {
                return this.yearDegreeRcvdSpecifiedField;
            }
            set {
                this.yearDegreeRcvdSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DegreeCode")]
        public string DegreeCode {
            get {
                return this.degreeCodeField;
            }
            set {
                this.degreeCodeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/Persons_Extract_FAS")]
    public partial class AppointmentRowType {
        
        private decimal timeInRankYearsField;
        
        private bool timeInRankYearsSpecifiedField;
        
        private System.DateTime reviewDeadlineField;
        
        private bool reviewDeadlineSpecifiedField;
        
        private System.DateTime highestTermEndDateField;
        
        private bool highestTermEndDateSpecifiedField;
        
        private InstanceObjectType fASTAP_DecisionField;
        
        private System.DateTime fASTAP_DecisionDateField;
        
        private bool fASTAP_DecisionDateSpecifiedField;
        
        private bool currentApptStatusField;
        
        private bool currentApptStatusSpecifiedField;
        
        private InstanceObjectType apptAcadUnitField;
        
        private InstanceObjectType aUH_Level3Field;
        
        private InstanceObjectType aUH_Level4Field;
        
        private InstanceObjectType aUH_Level5Field;
        
        private System.DateTime apptStartDateField;
        
        private bool apptStartDateSpecifiedField;
        
        private System.DateTime apptEndDateField;
        
        private bool apptEndDateSpecifiedField;
        
        private InstanceObjectType acadRankField;
        
        private InstanceObjectType acadTenureStatusField;
        
        private InstanceObjectType acadTrackTypeField;
        
        private InstanceObjectType acadTrackTypeCatField;
        
        private InstanceObjectType apptIdentifierField;
        
        private InstanceObjectType apptIdentifierTypeField;
        
        private System.DateTime trackStartDateField;
        
        private bool trackStartDateSpecifiedField;
        
        private System.DateTime trackEndDateField;
        
        private bool trackEndDateSpecifiedField;
        
        private InstanceObjectType trackEndReasonField;
        
        private System.DateTime tenureProbEndDateField;
        
        private bool tenureProbEndDateSpecifiedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TimeInRankYears")]
        public decimal TimeInRankYears {
            get {
                return this.timeInRankYearsField;
            }
            set {
                this.timeInRankYearsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeInRankYearsSpecified {
            get {
                return this.timeInRankYearsSpecifiedField;
            }
            set {
                this.timeInRankYearsSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReviewDeadline", DataType="date")]
        public System.DateTime ReviewDeadline {
            get {
                return this.reviewDeadlineField;
            }
            set {
                this.reviewDeadlineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReviewDeadlineSpecified {
            get {
                return this.reviewDeadlineSpecifiedField;
            }
            set {
                this.reviewDeadlineSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HighestTermEndDate", DataType="date")]
        public System.DateTime HighestTermEndDate {
            get {
                return this.highestTermEndDateField;
            }
            set {
                this.highestTermEndDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HighestTermEndDateSpecified {
            get {
                return this.highestTermEndDateSpecifiedField;
            }
            set {
                this.highestTermEndDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FASTAP_Decision")]
        public InstanceObjectType FASTAP_Decision {
            get {
                return this.fASTAP_DecisionField;
            }
            set {
                this.fASTAP_DecisionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FASTAP_DecisionDate", DataType="date")]
        public System.DateTime FASTAP_DecisionDate {
            get {
                return this.fASTAP_DecisionDateField;
            }
            set {
                this.fASTAP_DecisionDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FASTAP_DecisionDateSpecified {
            get {
                return this.fASTAP_DecisionDateSpecifiedField;
            }
            set {
                this.fASTAP_DecisionDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CurrentApptStatus")]
        public bool CurrentApptStatus {
            get {
                return this.currentApptStatusField;
            }
            set {
                this.currentApptStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurrentApptStatusSpecified {
            get {
                return this.currentApptStatusSpecifiedField;
            }
            set {
                this.currentApptStatusSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ApptAcadUnit")]
        public InstanceObjectType ApptAcadUnit {
            get {
                return this.apptAcadUnitField;
            }
            set {
                this.apptAcadUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AUH_Level3")]
        public InstanceObjectType AUH_Level3 {
            get {
                return this.aUH_Level3Field;
            }
            set {
                this.aUH_Level3Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AUH_Level4")]
        public InstanceObjectType AUH_Level4 {
            get {
                return this.aUH_Level4Field;
            }
            set {
                this.aUH_Level4Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AUH_Level5")]
        public InstanceObjectType AUH_Level5 {
            get {
                return this.aUH_Level5Field;
            }
            set {
                this.aUH_Level5Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ApptStartDate", DataType="date")]
        public System.DateTime ApptStartDate {
            get {
                return this.apptStartDateField;
            }
            set {
                this.apptStartDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ApptStartDateSpecified {
            get {
                return this.apptStartDateSpecifiedField;
            }
            set {
                this.apptStartDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ApptEndDate", DataType="date")]
        public System.DateTime ApptEndDate {
            get {
                return this.apptEndDateField;
            }
            set {
                this.apptEndDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ApptEndDateSpecified {
            get {
                return this.apptEndDateSpecifiedField;
            }
            set {
                this.apptEndDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadRank")]
        public InstanceObjectType AcadRank {
            get {
                return this.acadRankField;
            }
            set {
                this.acadRankField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadTenureStatus")]
        public InstanceObjectType AcadTenureStatus {
            get {
                return this.acadTenureStatusField;
            }
            set {
                this.acadTenureStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadTrackType")]
        public InstanceObjectType AcadTrackType {
            get {
                return this.acadTrackTypeField;
            }
            set {
                this.acadTrackTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadTrackTypeCat")]
        public InstanceObjectType AcadTrackTypeCat {
            get {
                return this.acadTrackTypeCatField;
            }
            set {
                this.acadTrackTypeCatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ApptIdentifier")]
        public InstanceObjectType ApptIdentifier {
            get {
                return this.apptIdentifierField;
            }
            set {
                this.apptIdentifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ApptIdentifierType")]
        public InstanceObjectType ApptIdentifierType {
            get {
                return this.apptIdentifierTypeField;
            }
            set {
                this.apptIdentifierTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TrackStartDate", DataType="date")]
        public System.DateTime TrackStartDate {
            get {
                return this.trackStartDateField;
            }
            set {
                this.trackStartDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TrackStartDateSpecified {
            get {
                return this.trackStartDateSpecifiedField;
            }
            set {
                this.trackStartDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TrackEndDate", DataType="date")]
        public System.DateTime TrackEndDate {
            get {
                return this.trackEndDateField;
            }
            set {
                this.trackEndDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TrackEndDateSpecified {
            get {
                return this.trackEndDateSpecifiedField;
            }
            set {
                this.trackEndDateSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TrackEndReason")]
        public InstanceObjectType TrackEndReason {
            get {
                return this.trackEndReasonField;
            }
            set {
                this.trackEndReasonField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TenureProbEndDate", DataType="date")]
        public System.DateTime TenureProbEndDate {
            get {
                return this.tenureProbEndDateField;
            }
            set {
                this.tenureProbEndDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TenureProbEndDateSpecified {
            get {
                return this.tenureProbEndDateSpecifiedField;
            }
            set {
                this.tenureProbEndDateSpecifiedField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/Persons_Extract_FAS")]
    public partial class InstanceObjectType {
        
        private InstanceObjectIDType[] idField;
        
        private string descriptorField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ID")]
        public InstanceObjectIDType[] ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Descriptor {
            get {
                return this.descriptorField;
            }
            set {
                this.descriptorField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/Persons_Extract_FAS")]
    public partial class InstanceObjectIDType {
        
        private string typeField;
        
        private string valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:com.workday/bsvc", ConfigurationName="PersonService.ReportPort")]
    public interface ReportPort {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="Execute_Report", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Use=System.ServiceModel.OperationFormatUse.Literal)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Execute_Report_Response")]
        Execute_ReportOutput Execute_Report(Execute_ReportInput request);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="Execute_Report", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Use=System.ServiceModel.OperationFormatUse.Literal)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Execute_Report_Response")]
        System.Threading.Tasks.Task<Execute_ReportOutput> Execute_ReportAsync(Execute_ReportInput request);
    }
}
#pragma warning restore
