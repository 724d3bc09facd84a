/*
 * Browser event names, and in KeyboardButtons the key strings that QualedorInput compares with
 * incoming key events.
 */
namespace Qualedor.Blazor.Extensions.Enums;

public enum JSEvent
{
    /// <summary>
    /// As the first member, Unknown is the enum's default value.
    /// </summary>
    Unknown,
    MouseDown,
    MouseUp,
    Click,
    DoubleClick,
    KeyDown,
    KeyUp,
    KeyPress,
    Focus,
    FocusIn,
    FocusInsideChanged,
    FocusOut,
    Blur,
    Input,
    Change,
    DragStart,
    DragEnd,
    DragOver,
    Drop,
    MouseOver,
    MouseOut
}

/// <summary>
/// Values of the DOM's KeyboardEvent.key.
/// </summary>
public static class KeyboardButtons
{
    public const string Enter = "Enter";
    public const string Escape = "Escape";
    public const string Delete = "Delete";
    public const string ArrowUp = "ArrowUp";
    public const string ArrowDown = "ArrowDown";
    public const string ArrowLeft = "ArrowLeft";
    public const string ArrowRight = "ArrowRight";
}
