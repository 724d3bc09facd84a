/*
 * Writes tabular data to spreadsheet files with ClosedXML. ExportReportToFile builds a report
 * header (title plus an optional date-range line) and a footer, passes them to the grid's Print,
 * and when that succeeds opens the produced file with the shell. The two row-based exporters build
 * a DataTable whose columns come from the first row, put an optional merged header above the table
 * and an optional merged footer below it, auto-fit the columns and save to path + fileName +
 * ".xlsx". Exceptions are caught and logged, and the bool-returning methods then return false.
 */
using Qualedor.Blazor.Components.QualedorDataGrid;
using System;
using System.IO;
using Models = Qualedor.Blazor.Extensions.Models;
using Enums = Qualedor.Blazor.Extensions.Enums;
using System.Data;
using System.Collections.Generic;
using ClosedXML.Excel;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using Qualedor.Utils;
using System.Dynamic;

namespace Qualedor.Blazor.Extensions
{
    public static class Export
    {
        /// <summary>
        /// Exceptions are logged and not rethrown, so callers cannot tell whether the export or the
        /// opening of the file failed.
        /// </summary>
        public static async Task ExportReportToFile<T>(
            Enums.PrintType printType, 
            string reportName, 
            QualedorDataGrid<T> grid, 
            string reportTitle,
            string baseDirectory, 
            DateTime? startDate = null, 
            DateTime? endDate = null, 
            string reportFooter = null,
            string dateFormatVisualization = "dd-MM-yyyy")
        {
            try
            {
                // The value is discarded, so this read matters only for what the SortedData getter
                // does.
                _ = grid.SortedData; // prenareja da se zacueva ako ima edna od komitnatite editabilni

                // baseDirectory is joined without a separator, so it must end with one: "C:/app/"
                // gives "C:/app/Exports".
                Directory.CreateDirectory($"{baseDirectory}Exports");
                string tempDataDirectory = $"{baseDirectory}Exports/";
                // The time uses dots instead of colons because Windows does not allow colons in
                // file names.
                string fileName = $"{reportName}-{DateTime.Now:dd-MM-yyyy HH.mm.ss}";

                // The date line appears when either date is set, and a missing date prints as
                // empty text; a null footer becomes an empty string.
                bool printSuccessful = grid.Print(fileName: fileName, path: tempDataDirectory, sheetName: "report",
                    headerProperties: new Models.ExcelExportHeaderProperties()
                    {
                        Text = $"{reportTitle} \n" +
                               ((startDate.HasValue || endDate.HasValue) ?
                                   $"за периода от {startDate?.ToString(dateFormatVisualization)} до" +
                                   $" {endDate?.ToString(dateFormatVisualization)} \n" : ""),
                        BoldText = true
                    },
                    footerProperties: new Models.ExcelExportFooterProperties
                    {
                        Text = $"{reportFooter ?? ""}",
                        BoldText = true,
                        HorizontalAlignment = XLAlignmentHorizontalValues.Left
                    },
                    printTypes: printType);
                if (printSuccessful)
                {
                    string fileExtension = ".xlsx";

                    // Every print type other than PDF is assumed to have produced an .xlsx file.
                    if (printType == Enums.PrintType.PDF)
                        fileExtension = ".pdf";

                    using var p = new Process();
                    // UseShellExecute lets the operating system open the file with the application
                    // associated with its extension.
                    p.StartInfo = new ProcessStartInfo($"{tempDataDirectory + fileName + fileExtension}") { UseShellExecute = true };
                    p.Start();
                }

            } catch (Exception ex) { LoggingUtils.LogError(ex); }
        }

        public static bool ExportCollectionToExcel(
            List<List<Models.ExportColumnInfo>> rows, 
            string fileName, string sheetName, 
            string path, 
            Models.ExcelExportHeaderProperties headerProperties = null,
            Models.ExcelExportFooterProperties footerProperties = null)
        {
            try
            {
                // Null or empty input returns false without creating a workbook or file.
                if (rows is null || rows.Count is 0)
                    return false;

                using (IXLWorkbook wb = new XLWorkbook())
                {
                    DataTable dt = new();
                    // Column names come from the first row's DisplayName and column types from its
                    // values; a null value gives an object column. That first row is also added as
                    // data below.
                    List<Models.ExportColumnInfo> headers = rows[0];

                    foreach (Models.ExportColumnInfo col in headers)
                    {
                        var columnName = col.DisplayName;
                        // DataTable column names must be unique, ignoring case, so a space is
                        // appended until Add succeeds: "Name", "Name", "Name" become "Name", "Name
                        // ", "Name  ".
                        while (true)
                        {
                            try
                            {
                                dt.Columns.Add(columnName, col.Value?.GetType() ?? typeof(object));
                                break;
                            }
                            catch (DuplicateNameException) { columnName += " "; }
                        }
                    }

                    foreach (List<Models.ExportColumnInfo> row in rows)
                        dt.Rows.Add(row.Select(x => x.Value).ToArray());

                    IXLWorksheet ws = wb.AddWorksheet(sheetName);
                    // Split only to count header lines. "Title \nperiod \n" yields three parts,
                    // counting the empty text after the last newline, so the merged header spans
                    // rows 1 to 3.
                    string[] headerRows = headerProperties?.Text?.Split("\n");
                    if (!string.IsNullOrWhiteSpace(headerProperties?.Text))
                    {
                        // The header is merged across every column, one sheet row per header line.
                        ws.Range(ws.Cell(1, 1), ws.Cell(headerRows.Length, headers.Count)).Merge();
                        var cell = ws.FirstCell();
                        cell.Value = headerProperties?.Text;
                        cell.Style.Font.Bold = headerProperties.BoldText;
                        cell.Style.Alignment.Horizontal = headerProperties.HorizontalAlignment;
                        cell.Style.Alignment.WrapText = true;
                    }


                    // With a header, the table starts on the row after it; without one, it starts
                    // at row 1.
                    var tbl = ws.Cell(!string.IsNullOrWhiteSpace(headerProperties?.Text) ? headerRows.Length + 1 : 1, 1).InsertTable(dt, true);
                    tbl.Theme = XLTableTheme.TableStyleDark1;
                    // This counts the table rows (the table's own header row included) plus the
                    // header lines plus 2 spacer rows. With a 3-line header and an 11-row table at
                    // rows 4 to 14, it is 16, so the footer starts at row 17 and rows 15 and 16
                    // stay empty.
                    int rowCountOfTable = tbl.RowCount() + (headerRows?.Length ?? 0) + 2;
                    if (!string.IsNullOrWhiteSpace(footerProperties?.Text))
                    {
                        // The footer merge is one row per footer line, across all columns.
                        var footerRows = footerProperties?.Text.Split("\n");
                        ws.Range(ws.Cell(rowCountOfTable + 1, 1),
                            ws.Cell(rowCountOfTable + footerRows.Length, headers.Count)).Merge();


                        var cell = ws.Cell(rowCountOfTable + 1, 1);
                        cell.Value = footerProperties?.Text;
                        cell.Style.Font.Bold = footerProperties.BoldText;
                        cell.Style.Alignment.Horizontal = footerProperties.HorizontalAlignment;
                        cell.Style.Alignment.WrapText = true;
                    }


                    // Column widths are adjusted last, after every cell has been filled.
                    wb.Worksheet(sheetName).Columns().AdjustToContents();

                    // path is joined without a separator, so it must end with one.
                    wb.SaveAs(path + fileName + ".xlsx");
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingUtils.LogError(ex);
                return false;
            }
        }


        /// <summary>
        /// Works the same way as the overload above, but the table has no theme, the text does not
        /// wrap and the footer follows the table without spacer rows.
        /// </summary>
        public static bool ExportCollectionToExcelNoTheme(List<List<Models.ExportColumnInfo>> rows, string fileName, string sheetName, string path,
            Models.ExcelExportHeaderProperties headerProperties = null,
                Models.ExcelExportFooterProperties footerProperties = null)
            {
                try
                {
                    if (rows is null || rows.Count is 0)
                        return false;

                    using (IXLWorkbook wb = new XLWorkbook())
                    {
                        DataTable dt = new();
                        List<Models.ExportColumnInfo> headers = rows[0];

                        foreach (Models.ExportColumnInfo col in headers)
                        {
                            var columnName = col.DisplayName;
                            while (true)
                            {
                                try
                                {
                                    dt.Columns.Add(columnName, col.Value?.GetType() ?? typeof(object));
                                    break;
                                }
                                catch (DuplicateNameException) { columnName += " "; }
                            }
                        }

                        foreach (List<Models.ExportColumnInfo> row in rows)
                            dt.Rows.Add(row.Select(x => x.Value).ToArray());

                        IXLWorksheet ws = wb.AddWorksheet(sheetName);

                        string[] headerRows = headerProperties?.Text?.Split("\n");
                        if (!string.IsNullOrWhiteSpace(headerProperties?.Text))
                        {
                            ws.Range(ws.Cell(1, 1), ws.Cell(headerRows.Length, headers.Count)).Merge();
                            ws.FirstCell().Value = headerProperties?.Text;
                            ws.FirstCell().Style.Font.Bold = headerProperties.BoldText;
                            ws.FirstCell().Style.Alignment.Horizontal = headerProperties.HorizontalAlignment;
                        }

                        var tbl = ws.Cell(!string.IsNullOrWhiteSpace(headerProperties?.Text) ? headerRows.Length + 1 : 1, 1).InsertTable(dt, true);
                        tbl.Theme = XLTableTheme.None;
                        // There is no spacer here. A 3-line header plus an 11-row table gives 14,
                        // so the footer starts at row 15, right under the last table row.
                        int rowCountOfTable = tbl.RowCount() + (headerRows?.Length ?? 0);
                        if (!string.IsNullOrWhiteSpace(footerProperties?.Text))
                        {
                            var footerRows = footerProperties?.Text.Split("\n");
                            ws.Range(ws.Cell(rowCountOfTable + 1, 1),
                                ws.Cell(rowCountOfTable + footerRows.Length, headers.Count)).Merge();
                            ws.Cell(rowCountOfTable + 1, 1).Value = footerProperties?.Text;
                            ws.Cell(rowCountOfTable + 1, 1).Style.Font.Bold = footerProperties.BoldText;
                            ws.Cell(rowCountOfTable + 1, 1).Style.Alignment.Horizontal = footerProperties.HorizontalAlignment;
                        }

                        wb.Worksheet(sheetName).Columns().AdjustToContents();

                        wb.SaveAs(path + fileName + ".xlsx");
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    LoggingUtils.LogError(ex);
                    return false;
                }
            }


        /// <summary>
        /// InsertTable turns each item into a row and the public members of T into columns,
        /// starting at cell A1 with no header or footer.
        /// </summary>
        public static bool ExportCollectionToExcel<T>(ICollection<T> collection, string fileName, string sheetName, string path)
        {
            try
            {
                using (IXLWorkbook wb = new XLWorkbook())
                {
                    //Add your data to the worksheet. ClosedXML also supports inserting an IEnumerable<T>.
                    wb.AddWorksheet(sheetName).FirstCell().InsertTable(collection);

                    wb.Worksheet(sheetName).Columns().AdjustToContents();



                    wb.SaveAs(path + fileName + ".xlsx");

                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingUtils.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Only the ASCII digits 0 to 9 pass, and an empty string returns true because the loop
        /// never runs.
        /// </summary>
        private static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
    }
}
