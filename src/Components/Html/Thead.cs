using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components.Html
{
    public class Thead : QualedorHtmlComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<ComponentWrapper>(0);
            __builder.AddComponentParameter(1, "Component", (object)this);
            __builder.AddAttribute(
                2,
                "ChildContent",
                (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenElement(3, "thead");
                    __builder2.AddMultipleAttributes(4, (global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, object>>)evaluatedAttributes);
                    __builder2.AddElementReferenceCapture(
                        5,
                        (__value) =>
                        {
                            Elements[""] = __value;
                        }
                    );
                    __builder2.AddContent(6, ChildContent);
                    __builder2.CloseElement();
                })
            );
            __builder.CloseComponent();
        }
    }
}
