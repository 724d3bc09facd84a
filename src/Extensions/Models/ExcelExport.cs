/*
 * Plain data holders for an Excel export: text, a bold flag and a ClosedXML horizontal alignment
 * for a header and a footer, plus a column's property, display name and value.
 */
using ClosedXML.Excel;

namespace Qualedor.Blazor.Extensions.Models;

public class ExcelExportHeaderProperties
{
    public string Text { get; set; }
    public bool BoldText { get; set; }
    public XLAlignmentHorizontalValues HorizontalAlignment { get; set; }
}

public class ExcelExportFooterProperties
{
    public string Text { get; set; }
    public bool BoldText { get; set; }
    public XLAlignmentHorizontalValues HorizontalAlignment { get; set; }
}

public class ExportColumnInfo
{
    public string Property { get; set; }
    public string DisplayName { get; set; }
    public object Value { get; set; }
}
