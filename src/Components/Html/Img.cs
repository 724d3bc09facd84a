/*
 * Renders a void img element inside a ComponentWrapper given this component, and maps the Src and
 * Alt parameters onto its src and alt attributes.
 */
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components.Html;

public class Img : QualedorHtmlComponentBase
{
    [Parameter] public string Src { get; set; }
    [Parameter] public string Alt { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ComponentWrapper>(0);
        builder.AddComponentParameter(1, "Component", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "img");
            // No AddContent follows, so ChildContent is never rendered for an img even if a caller
            // supplies it.
            content.AddMultipleAttributes(4, evaluatedAttributes);
            content.AddElementReferenceCapture(5, element => Elements[ELEMENT_KEY] = element);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void AddPropertiesToAttributes()
    {
        base.AddPropertiesToAttributes();
        // Each entry delays reading its parameter until the attributes are evaluated.
        attributes.Add("src", () => Src);
        attributes.Add("alt", () => Alt);
    }
}
