using Qualedor.Blazor.Extensions.Enums;

namespace Qualedor.Blazor.Extensions.Models;

/// <summary>
/// A grid column's width, compared by value: Value is a percent (double) for PercentOfTable and Remaining, a CSS width (string) for Specified.
/// </summary>
public record ColumnWidth
{
    public ColumnWidthType Type { get; set; }
    public object Value { get; set; }

    /// <summary>
    /// Default and Header leave Value null. As records, two results of the same factory compare
    /// equal.
    /// </summary>
    public static ColumnWidth Default() => new() { Type = ColumnWidthType.Default };
    public static ColumnWidth Header() => new() { Type = ColumnWidthType.BasedOnHeader };
}
