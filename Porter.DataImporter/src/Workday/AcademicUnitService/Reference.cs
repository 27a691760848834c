// Workday report client types that WorkdayImporter reads (the generated code beside this file lacked them),
// written in that code's style: only the members the importer uses.
#pragma warning disable
namespace Porter.DataImporter.Workday.AcademicUnitService {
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
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manager", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manager")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Report_Entry", Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manager", IsNullable=false)]
        public Report_EntryType[] Report_Data;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manager")]
    public partial class Report_EntryType {
        
        private string acadUnitNameField;
        
        private InstanceObjectType acadUnitSubtypeField;
        
        private Related_Supervisory_Organizations_groupType[] related_Supervisory_Organizations_groupField;
        
        private string referenceID1Field;
        
        private InstanceObjectType sectNameField;
        
        private InstanceObjectType progNameField;
        
        private InstanceObjectType deptNameField;
        
        private InstanceObjectType divnNameField;
        
        private InstanceObjectType schlNameField;
        
        private InstanceObjectType fASNameField;
        
        private InstanceObjectType office1Field;
        
        private InstanceObjectType office2Field;
        
        private InstanceObjectType acadInstituteField;
        
        private InstanceObjectType acadCenterField;
        
        private string inactiveField;
        
        private System.DateTime effDateField;
        
        private bool effDateSpecifiedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadUnitName")]
        public string AcadUnitName {
            get {
                return this.acadUnitNameField;
            }
            set {
                this.acadUnitNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadUnitSubtype")]
        public InstanceObjectType AcadUnitSubtype {
            get {
                return this.acadUnitSubtypeField;
            }
            set {
                this.acadUnitSubtypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Related_Supervisory_Organizations_group")]
        public Related_Supervisory_Organizations_groupType[] Related_Supervisory_Organizations_group {
            get {
                return this.related_Supervisory_Organizations_groupField;
            }
            set {
                this.related_Supervisory_Organizations_groupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReferenceID1")]
        public string ReferenceID1 {
            get {
                return this.referenceID1Field;
            }
            set {
                this.referenceID1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SectName")]
        public InstanceObjectType SectName {
            get {
                return this.sectNameField;
            }
            set {
                this.sectNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ProgName")]
        public InstanceObjectType ProgName {
            get {
                return this.progNameField;
            }
            set {
                this.progNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeptName")]
        public InstanceObjectType DeptName {
            get {
                return this.deptNameField;
            }
            set {
                this.deptNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DivnName")]
        public InstanceObjectType DivnName {
            get {
                return this.divnNameField;
            }
            set {
                this.divnNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SchlName")]
        public InstanceObjectType SchlName {
            get {
                return this.schlNameField;
            }
            set {
                this.schlNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FASName")]
        public InstanceObjectType FASName {
            get {
                return this.fASNameField;
            }
            set {
                this.fASNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Office1")]
        public InstanceObjectType Office1 {
            get {
                return this.office1Field;
            }
            set {
                this.office1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Office2")]
        public InstanceObjectType Office2 {
            get {
                return this.office2Field;
            }
            set {
                this.office2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadInstitute")]
        public InstanceObjectType AcadInstitute {
            get {
                return this.acadInstituteField;
            }
            set {
                this.acadInstituteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AcadCenter")]
        public InstanceObjectType AcadCenter {
            get {
                return this.acadCenterField;
            }
            set {
                this.acadCenterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Inactive")]
        public string Inactive {
            get {
                return this.inactiveField;
            }
            set {
                this.inactiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EffDate", DataType="date")]
        public System.DateTime EffDate {
            get {
                return this.effDateField;
            }
            set {
                this.effDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EffDateSpecified {
            get {
                return this.effDateSpecifiedField;
            }
            set {
                this.effDateSpecifiedField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manager")]
    public partial class Related_Supervisory_Organizations_groupType {
        
        private string superiorOrgNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuperiorOrgName")]
        public string SuperiorOrgName {
            get {
                return this.superiorOrgNameField;
            }
            set {
                this.superiorOrgNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manager")]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manager")]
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
}
#pragma warning restore
