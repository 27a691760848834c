using System.Data;
using ClosedXML.Excel;

namespace Porter.Reports
{
    /// <summary>
    /// Writes a DataSet to an Excel workbook: one worksheet for each table, named after it (cut to
    /// the 31 characters Excel allows), with the column names as the header row.
    /// </summary>
    public static class ExcelExport
    {
        public static MemoryStream ExportDataSetAsExcel(DataSet ds)
        {
            using (var workbook = new XLWorkbook())
            {
                foreach (DataTable table in ds.Tables)
                    workbook.Worksheets.Add(table, table.TableName.Length > 31 ? table.TableName.Substring(0, 31) : table.TableName);

                var stream = new MemoryStream();
                workbook.SaveAs(stream);
                return stream;
            }
        }
    }
}
