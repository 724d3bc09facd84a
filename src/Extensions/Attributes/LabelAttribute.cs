namespace Qualedor.Blazor.Extensions.Attributes;

/// <summary>
/// A field's label text per screen size, read by QualedorLabeledField.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class LabelAttribute : Attribute
{
    /// <summary>
    /// All are optional and set by name, e.g. [Label(TextDefault = "Name", TextXs = "N")].
    /// </summary>
    public string TextDefault { get; set; }
    public string TextXs { get; set; }
    public string TextSm { get; set; }
    public string TextMd { get; set; }
    public string TextLg { get; set; }
    public string TextXl { get; set; }
}
