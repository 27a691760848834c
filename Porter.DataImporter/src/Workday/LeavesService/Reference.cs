// Workday report client types that WorkdayImporter reads (the generated code beside this file lacked them),
// written in that code's style: only the members the importer uses.
#pragma warning disable
namespace Porter.DataImporter.Workday.LeavesService {
    public partial class Report_EntryType {
        
        private WorkerGroupType workerGroupField;
        
        private System.DateTime firstDayOfLeaveField;
        
        private bool firstDayOfLeaveSpecifiedField;
        
        private System.DateTime lastDayOfLeaveField;
        
        private bool lastDayOfLeaveSpecifiedField;
        
        private System.DateTime estLastDayOfLeaveField;
        
        private bool estLastDayOfLeaveSpecifiedField;
        
        private string leaveReqStatusField;
        
        private InstanceObjectType leaveTypeInclFamilyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WorkerGroup")]
        public WorkerGroupType WorkerGroup {
            get {
                return this.workerGroupField;
            }
            set {
                this.workerGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FirstDayOfLeave", DataType="date")]
        public System.DateTime FirstDayOfLeave {
            get {
                return this.firstDayOfLeaveField;
            }
            set {
                this.firstDayOfLeaveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstDayOfLeaveSpecified {
            get {
                return this.firstDayOfLeaveSpecifiedField;
            }
            set {
                this.firstDayOfLeaveSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LastDayOfLeave", DataType="date")]
        public System.DateTime LastDayOfLeave {
            get {
                return this.lastDayOfLeaveField;
            }
            set {
                this.lastDayOfLeaveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LastDayOfLeaveSpecified {
            get {
                return this.lastDayOfLeaveSpecifiedField;
            }
            set {
                this.lastDayOfLeaveSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EstLastDayOfLeave", DataType="date")]
        public System.DateTime EstLastDayOfLeave {
            get {
                return this.estLastDayOfLeaveField;
            }
            set {
                this.estLastDayOfLeaveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EstLastDayOfLeaveSpecified {
            get {
                return this.estLastDayOfLeaveSpecifiedField;
            }
            set {
                this.estLastDayOfLeaveSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LeaveReqStatus")]
        public string LeaveReqStatus {
            get {
                return this.leaveReqStatusField;
            }
            set {
                this.leaveReqStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LeaveTypeInclFamily")]
        public InstanceObjectType LeaveTypeInclFamily {
            get {
                return this.leaveTypeInclFamilyField;
            }
            set {
                this.leaveTypeInclFamilyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/No_Academic_Department_Leaves")]
    public partial class WorkerGroupType {
        
        private InstanceObjectType uPIField;
        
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
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/No_Academic_Department_Leaves")]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday.report/No_Academic_Department_Leaves")]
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
