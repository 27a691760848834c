// Stand-in for Workday's report web services ("Reports as a Service", SOAP operation Execute_Report),
// which can't be had here. It plays the five report endpoints that Porter.DataImporter calls and
// answers each Execute_Report with the Report_Entry rows of the matching report in a data file that
// the tester gives it; it has no rows of its own.
//
//   dotnet run --project stubs/WorkdayReports -- --data path/to/reports.xml [--urls http://127.0.0.1:5190]
//
// The data file holds one wd:Report_Data element per report, each in Workday's report namespace
// "urn:com.workday.report/<ReportName>", with its wd:Report_Entry rows, e.g.
//   <Reports>
//     <wd:Report_Data xmlns:wd="urn:com.workday.report/Schools">
//       <wd:Report_Entry><wd:SchoolName>...</wd:SchoolName>...</wd:Report_Entry>
//     </wd:Report_Data>
//   </Reports>
// A request to .../<ReportName> (the last segment of the path, as in Workday's
// /ccx/service/customreport2/<tenant>/<owner>/<ReportName>) gets that report's rows. The file is
// read on every request. Credentials are not checked. It listens on 127.0.0.1 only.
using System.Xml.Linq;

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace bsvc = "urn:com.workday/bsvc";
const string reportNsPrefix = "urn:com.workday.report/";

var builder = WebApplication.CreateBuilder(args);
var dataFile = builder.Configuration["data"];
if (string.IsNullOrEmpty(dataFile) || !File.Exists(dataFile))
{
    Console.Error.WriteLine("Usage: WorkdayReports --data <reports.xml> [--urls http://127.0.0.1:PORT]  (data file not given or not found)");
    return 2;
}
dataFile = Path.GetFullPath(dataFile);
var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5190";
if (urls.Split(';').Any(u => new Uri(u).Host != "127.0.0.1"))
{
    Console.Error.WriteLine("Listens on 127.0.0.1 only.");
    return 2;
}
builder.WebHost.UseUrls(urls);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var log = app.Logger;

static IResult Soap(XElement body, int status = 200) =>
    Results.Content(new XDocument(new XElement(XName.Get("Envelope", "http://schemas.xmlsoap.org/soap/envelope/"),
        new XAttribute(XNamespace.Xmlns + "env", "http://schemas.xmlsoap.org/soap/envelope/"),
        new XElement(XName.Get("Body", "http://schemas.xmlsoap.org/soap/envelope/"), body))).ToString(SaveOptions.DisableFormatting),
        "text/xml; charset=utf-8", statusCode: status);

IResult Fault(string message)
{
    log.LogWarning("Fault: {Message}", message);
    return Soap(new XElement(soap + "Fault", new XElement("faultcode", "env:Client"), new XElement("faultstring", message)), 500);
}

app.MapPost("/{**path}", async (HttpRequest request, string path) =>
{
    var reportName = path.TrimEnd('/').Split('/').Last();
    XDocument envelope;
    try { envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted); }
    catch (Exception ex) { return Fault("Request is not XML: " + ex.Message); }

    var operation = envelope.Root?.Element(soap + "Body")?.Elements().FirstOrDefault();
    if (operation?.Name != bsvc + "Execute_Report")
        return Fault($"Expected a SOAP 1.1 Execute_Report request, got {operation?.Name.ToString() ?? "no body"}");

    XNamespace wd = reportNsPrefix + reportName;
    var data = XDocument.Load(dataFile).Descendants(wd + "Report_Data").FirstOrDefault();
    if (data == null)
        return Fault($"The data file {dataFile} has no Report_Data for report '{reportName}' (namespace {wd}).");

    var rows = data.Elements(wd + "Report_Entry").ToList();
    log.LogInformation("Execute_Report {Report}: {Count} Report_Entry rows from {File}", reportName, rows.Count, dataFile);
    return Soap(new XElement(wd + "Report_Data", new XAttribute(XNamespace.Xmlns + "wd", wd.NamespaceName), rows));
});

log.LogInformation("Workday report stand-in serving {File}", dataFile);
app.Run();
return 0;
