/*
 * Renders a void input element inside a ComponentWrapper given this component, and registers its
 * parameters as lambdas that are read whenever the attribute list is evaluated. ChildContent is
 * never rendered.
 */
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components.Html;

public class Input : QualedorHtmlComponentBase
{
    [Parameter] public string Type { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string Name { get; set; }
    [Parameter] public bool Readonly { get; set; }
    [Parameter] public bool Checked { get; set; }
    [Parameter] public object Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ComponentWrapper>(0);
        builder.AddComponentParameter(1, "Component", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "input");
            content.AddMultipleAttributes(4, evaluatedAttributes);
            content.AddElementReferenceCapture(5, element => Elements[ELEMENT_KEY] = element);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void AddPropertiesToAttributes()
    {
        base.AddPropertiesToAttributes();
        attributes.Add("type", () => Type);
        attributes.Add("placeholder", () => Placeholder);
        attributes.Add("name", () => Name);
        // Unlike checked, readonly passes the bool itself. If the value reaches the render tree as
        // is, Blazor renders true as a bare attribute and leaves false out.
        attributes.Add("readonly", () => Readonly);
        attributes.Add("checked", () => Checked ? "true" : null);
        // Value may be any object and is turned into its ToString text. A null Value gives a null
        // attribute value rather than throwing.
        attributes.Add("value", () => Value?.ToString());
    }
}
