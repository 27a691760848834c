using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
namespace Porter.DataImporter.Workday.PersonService
{
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ReportPortClient : System.ServiceModel.ClientBase<Porter.DataImporter.Workday.PersonService.ReportPort>, Porter.DataImporter.Workday.PersonService.ReportPort
    {

        public ReportPortClient()
        {
        }

        public ReportPortClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public ReportPortClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ReportPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ReportPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Porter.DataImporter.Workday.PersonService.Execute_ReportOutput Porter.DataImporter.Workday.PersonService.ReportPort.Execute_Report(Execute_ReportInput request)
        {
            return base.Channel.Execute_Report(request);
        }

        public Report_EntryType[] Execute_Report(Execute_ReportType Execute_Report1)
        {
            Execute_ReportInput inValue = new Execute_ReportInput();
            inValue.Execute_Report = Execute_Report1;
            Execute_ReportOutput retVal = ((Porter.DataImporter.Workday.PersonService.ReportPort)(this)).Execute_Report(inValue);
            return retVal.Report_Data;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Porter.DataImporter.Workday.PersonService.Execute_ReportOutput> Porter.DataImporter.Workday.PersonService.ReportPort.Execute_ReportAsync(Execute_ReportInput request)
        {
            return base.Channel.Execute_ReportAsync(request);
        }

        public System.Threading.Tasks.Task<Porter.DataImporter.Workday.PersonService.Execute_ReportOutput> Execute_ReportAsync(Execute_ReportType Execute_Report)
        {
            Execute_ReportInput inValue = new Execute_ReportInput();
            inValue.Execute_Report = Execute_Report;
            return ((Porter.DataImporter.Workday.PersonService.ReportPort)(this)).Execute_ReportAsync(inValue);
        }

    }
}
