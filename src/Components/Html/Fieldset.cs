/*
 * Renders a fieldset element inside a ComponentWrapper given this component, carrying the
 * evaluated attributes and wrapping ChildContent.
 */
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components.Html;

public class Fieldset : QualedorHtmlComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ComponentWrapper>(0);
        builder.AddComponentParameter(1, "Component", this);
        // The element is built inside a RenderFragment handed to the wrapper as its ChildContent,
        // so the fieldset is emitted only when that fragment is invoked, not directly here.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "fieldset");
            content.AddMultipleAttributes(4, evaluatedAttributes);
            content.AddElementReferenceCapture(5, element => Elements[ELEMENT_KEY] = element);
            content.AddContent(6, ChildContent);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
