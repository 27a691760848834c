#pragma warning disable
namespace Porter.DataImporter.Workday.LeavesService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:com.workday/bsvc")]
    public partial class Execute_ReportType {
        
        private Execute_ReportPrismFilter prismFilterField;
        
        /// <remarks/>
        public Execute_ReportPrismFilter PrismFilter {
            get {
                return this.prismFilterField;
            }
            set {
                this.prismFilterField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:com.workday/bsvc")]
    public partial class Execute_ReportPrismFilter {
        
        private object reportParametersField;
        
        /// <remarks/>
        public object Report_Parameters {
            get {
                return this.reportParametersField;
            }
            set {
                this.reportParametersField = value;
            }
        }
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
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:com.workday.report/No_Academic_Department_Leaves", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="urn:com.workday.report/No_Academic_Department_Leaves")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Report_Entry", Namespace="urn:com.workday.report/No_Academic_Department_Leaves", IsNullable=false)]
        public Report_EntryType[] Report_Data;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:com.workday.report/No_Academic_Department_Leaves")]
    public partial class Report_EntryType {
        
        private string affiliationField;
        
        private string leave_TypeField;
        
        private string primary_Work_EmailField;
        
        private string suffix_NameField;
        
        private string text_TaxpayerIDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Affiliation")]
        public string Affiliation {
            get {
                return this.affiliationField;
            }
            set {
                this.affiliationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Leave_Type")]
        public string Leave_Type {
            get {
                return this.leave_TypeField;
            }
            set {
                this.leave_TypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Primary_Work_Email")]
        public string Primary_Work_Email {
            get {
                return this.primary_Work_EmailField;
            }
            set {
                this.primary_Work_EmailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Suffix_Name")]
        public string Suffix_Name {
            get {
                return this.suffix_NameField;
            }
            set {
                this.suffix_NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Text_TaxpayerID")]
        public string Text_TaxpayerID {
            get {
                return this.text_TaxpayerIDField;
            }
            set {
                this.text_TaxpayerIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:com.workday/bsvc", ConfigurationName="LeavesService.ReportPort")]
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
