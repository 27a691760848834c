namespace Porter.DataImporter.Workday.SchoolsService
{
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  public class ReportPortClient : System.ServiceModel.ClientBase<ReportPort>, ReportPort
  {
    
    public ReportPortClient()
    {
    }
    
    public ReportPortClient(string endpointConfigurationName) : 
            base(endpointConfigurationName)
    {
    }
    
    public ReportPortClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }
    
    public ReportPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }
    
    public ReportPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    Execute_ReportOutput ReportPort.Execute_Report(Execute_ReportInput request)
    {
      return this.Channel.Execute_Report(request);
    }

    public Report_EntryType[] Execute_Report(Execute_ReportType Execute_Report1)
    {
      var inValue = new Execute_ReportInput();
      inValue.Execute_Report = Execute_Report1;
      var retVal = ((ReportPort)(this)).Execute_Report(inValue);
      return retVal.Report_Data;
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<Execute_ReportOutput> ReportPort.Execute_ReportAsync(Execute_ReportInput request)
    {
      return this.Channel.Execute_ReportAsync(request);
    }

    public System.Threading.Tasks.Task<Execute_ReportOutput> Execute_ReportAsync(Execute_ReportType Execute_Report)
    {
      var inValue = new Execute_ReportInput();
      inValue.Execute_Report = Execute_Report;
      return ((ReportPort)(this)).Execute_ReportAsync(inValue);
    }
  }
}
