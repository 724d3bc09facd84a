/*
 * Shows ErrorText in a styled div when IsValid is false and hides it with d-none otherwise. The
 * div is always rendered, so only its class changes.
 */
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components
{
    public class QualedorValidator : QualedorComponentBase
    {
        [Parameter]
        public bool IsValid { get; set; }
        [Parameter]
        public string ErrorText { get; set; }
        [Parameter]
        public string Style { get; set; }
        [Parameter]
        public string FontSize { get; set; } = $"0.8rem";
        [Parameter]
        public string Color { get; set; } = $"red";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", !IsValid ? "wrapping-text" : "d-none");
                // Style comes before the font size and color, so those two declarations take
                // precedence over any font-size or color set inside Style.
                content.AddAttribute(5, "style", $"{Style}; font-size: {FontSize}; color: {Color};");
                content.AddContent(6, ErrorText);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
