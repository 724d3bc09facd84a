/*
 * Exposes a component to its descendants as the cascading value named "ParentComponent". During
 * initialization it registers itself on that component, so the wrapped component and its wrapper
 * can reach one another.
 */
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components
{
    public class ComponentWrapper : ComponentBase
    {
        [Parameter]
        public QualedorComponentBase Component { get; set; }
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<QualedorComponentBase>>(0);
            builder.AddComponentParameter(1, "Name", "ParentComponent");
            builder.AddComponentParameter(2, "Value", Component);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, ChildContent)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // A null Component is still cascaded, as null, but nothing is registered back.
            if (Component != null)
                Component.ComponentWrapperComponent = this;

            base.OnInitialized();
        }
    }
}
