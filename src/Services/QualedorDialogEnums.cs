/*
 * Enums naming the standard dialog buttons, the button combinations a dialog can show, button
 * alignment and the dialog's state.
 */
namespace Qualedor.Blazor.Services;

public enum QualedorDialogStandardButton
{
    Ok,
    Cancel,
    Yes,
    No
}

public enum QualedorDialogButtonSet
{
    Empty,
    Ok,
    OkCancel,
    YesNo,
    YesNoCancel
}

public enum ButtonAlignment
{
    Left,
    Center,
    Right
}

public enum DialogState
{
    Default,
    Minimized,
    Maximized,
    Confirmed,
    Cancelled
}
