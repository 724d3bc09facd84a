/*
 * Shared enums for cell value kinds, mouse buttons, sizes, column width modes, cascading, input
 * kinds and print targets.
 */
namespace Qualedor.Blazor.Extensions.Enums;

public enum CellValueType
{
    String,
    Integer,
    Decimal,
    DateTime,
    Other
}

/// <summary>
/// Powers of two, matching the browser's buttons bitmask, so pressed buttons can be tested bitwise.
/// </summary>
public enum MouseButton { Left = 1, Right = 2, Middle = 4, Fourth = 8, Fifth = 16 };

public enum ResponsiveSize { XS, SM, MD, LG, XL }

public enum ColumnWidthType
{
    Default,
    BasedOnHeader,
    PercentOfTable,
    Specified,
    Remaining
}

public enum CascadingMode { None, Down, Up }

public enum InputType
{
    Text,
    Number,
    Password,
    DateTime
}

/// <summary>
/// Numbering starts at 1, so the default zero matches no member.
/// </summary>
public enum PrintType
{
    Excel = 1,
    PDF = 2
}
