namespace Qualedor.Blazor.Components.Html;

/// <summary>
/// The same <c>tr</c> element as <see cref="Tr"/>, under its longer name.
/// </summary>
public class TableRow : Tr
{
}
