#pragma warning disable
namespace Porter.DataImporter.Workday.AcademicUnitService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.8.3761.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class Get_Academic_Units_Response {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manag" +
            "er", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Report_Data", IsNullable=true)]
        public Get_Academic_Units_ResponseReport_Entry[] Report_Data;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:com.workday.report/Custom_Report_1063_Get_Academic_Unit_Ref_to_Change_Manag" +
        "er")]
    public partial class Get_Academic_Units_ResponseReport_Entry {
        
        private string academic_Program_Types_For_Academic_UnitField;
        
        private string academic_Unit_IDField;
        
        private string effective_Datetime_PostingField;
        
        private string local_Academic_Unit_CodeField;
        
        private string local_Unit_NameField;
        
        private string organization_CodeField;
        
        private string organization_DescriptionField;
        
        private string organization_SubtypeField;

        /// <summary>
        /// Academic_Program_Types_for_Academic_Unit 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Academic_Program_Types_for_Academic_Unit")]
        public string Academic_Program_Types_For_Academic_Unit {
            get {
                return this.academic_Program_Types_For_Academic_UnitField;
            }
            set {
                this.academic_Program_Types_For_Academic_UnitField = value;
            }
        }
        
        /// <summary>
        /// Academic_Unit_ID 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Academic_Unit_ID")]
        public string Academic_Unit_ID {
            get {
                return this.academic_Unit_IDField;
            }
            set {
                this.academic_Unit_IDField = value;
            }
        }
        
        /// <summary>
        /// Effective_Datetime_Posting 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Effective_Datetime_Posting")]
        public string Effective_Datetime_Posting {
            get {
                return this.effective_Datetime_PostingField;
            }
            set {
                this.effective_Datetime_PostingField = value;
            }
        }
        
        /// <summary>
        /// Local_Academic_Unit_Code 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Local_Academic_Unit_Code")]
        public string Local_Academic_Unit_Code {
            get {
                return this.local_Academic_Unit_CodeField;
            }
            set {
                this.local_Academic_Unit_CodeField = value;
            }
        }
        
        /// <summary>
        /// Local_Unit_Name 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Local_Unit_Name")]
        public string Local_Unit_Name {
            get {
                return this.local_Unit_NameField;
            }
            set {
                this.local_Unit_NameField = value;
            }
        }
        
        /// <summary>
        /// Organization_Code 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Organization_Code")]
        public string Organization_Code {
            get {
                return this.organization_CodeField;
            }
            set {
                this.organization_CodeField = value;
            }
        }
        
        /// <summary>
        /// Organization_Description 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Organization_Description")]
        public string Organization_Description {
            get {
                return this.organization_DescriptionField;
            }
            set {
                this.organization_DescriptionField = value;
            }
        }
        
        /// <summary>
        /// Organization_Subtype 
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Organization_Subtype")]
        public string Organization_Subtype {
            get {
                return this.organization_SubtypeField;
            }
            set {
                this.organization_SubtypeField = value;
            }
        }
    }



    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:com.workday/bsvc", ConfigurationName="AcademicUnitService.ReportPort")]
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ReportPortClient : System.ServiceModel.ClientBase<ReportPort>, ReportPort {
        
        /// <remarks/>
        public ReportPortClient() {
        }

        /// <remarks/>
        public ReportPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        /// <remarks/>
        public ReportPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <remarks/>
        public ReportPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <remarks/>
        public ReportPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Execute_ReportOutput ReportPort.Execute_Report(Execute_ReportInput request) {
            return base.Channel.Execute_Report(request);
        }
        
        /// <remarks/>
        public Report_EntryType[] Execute_Report(Execute_ReportType Execute_Report1) {
            Execute_ReportInput inValue = new Execute_ReportInput();
            inValue.Execute_Report = Execute_Report1;
            Execute_ReportOutput retVal = ((ReportPort)(this)).Execute_Report(inValue);
            return retVal.Report_Data;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Execute_ReportOutput> ReportPort.Execute_ReportAsync(Execute_ReportInput request) {
            return base.Channel.Execute_ReportAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<Execute_ReportOutput> Execute_ReportAsync(Execute_ReportType Execute_Report) {
            Execute_ReportInput inValue = new Execute_ReportInput();
            inValue.Execute_Report = Execute_Report;
            return ((ReportPort)(this)).Execute_ReportAsync(inValue);
        }
    }
}
#pragma warning restore
