namespace Porter.DataImporter.Workday.NonFasPersonService {
    using System.ComponentModel;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ReportPortClient : System.ServiceModel.ClientBase<ReportPort>, ReportPort {
        
        public ReportPortClient() {
        }
        
        public ReportPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ReportPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Execute_ReportOutput ReportPort.Execute_Report(Execute_ReportInput request) {
            return base.Channel.Execute_Report(request);
        }
        
        public Report_EntryType[] Execute_Report(Execute_ReportType Execute_Report1) {
            Execute_ReportInput inValue = new Execute_ReportInput();
            inValue.Execute_Report = Execute_Report1;
            Execute_ReportOutput retVal = ((ReportPort)(this)).Execute_Report(inValue);
            return retVal.Report_Data;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Execute_ReportOutput> ReportPort.Execute_ReportAsync(Execute_ReportInput request) {
            return base.Channel.Execute_ReportAsync(request);
        }
        
        public System.Threading.Tasks.Task<Execute_ReportOutput> Execute_ReportAsync(Execute_ReportType Execute_Report) {
            Execute_ReportInput inValue = new Execute_ReportInput();
            inValue.Execute_Report = Execute_Report;
            return ((ReportPort)(this)).Execute_ReportAsync(inValue);
        }
    }
}
