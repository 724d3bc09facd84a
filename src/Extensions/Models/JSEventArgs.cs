namespace Qualedor.Blazor.Extensions.Models;

/// <summary>
/// The arguments of a browser event, filled by name from the strings that the script sends.
/// </summary>
public class JSEventArgs
{
    public string Type { get; set; }
    /// <summary>
    /// Keys are stored capitalized by ParseArgs, e.g. "code" as "Code".
    /// </summary>
    public Dictionary<string, string> UnhandledArgs { get; set; } = new();
    public JSEventCallStackItem RelatedTargetItem { get; set; }
}

public class JSMouseEventArgs : JSEventArgs
{
    /// <summary>
    /// Parsed from the script's string by Convert.ChangeType, so "0" becomes 0.
    /// </summary>
    public int Button { get; set; }
    public int Buttons { get; set; }
}

public class JSKeyboardEventArgs : JSEventArgs
{
    public string Key { get; set; }
    public bool AltKey { get; set; }
    public bool CtrlKey { get; set; }
    public bool ShiftKey { get; set; }
}

public class JSChangeEventArgs : JSEventArgs
{
    public string Value { get; set; }
}
