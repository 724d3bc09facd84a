/*
 * Draws a dim backdrop and a centered spinner over a component or the layout while that target's
 * Loading flag is set, and renders nothing otherwise. It wraps itself in ComponentWrapper so that
 * it also cascades as a parent. On initialization it registers itself as the
 * LoadingOverlayComponent of its target component.
 */
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components
{
    public class LoadingOverlay : QualedorComponentBase
    {
        [Parameter]
        public bool IsForLayout { get; set; } = false;
        [Parameter]
        public QualedorComponentBase ForComponent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildOverlay);
            builder.CloseComponent();
        }

        private void BuildOverlay(RenderTreeBuilder builder)
        {
            // The target is the layout when IsForLayout is set. Otherwise it is ForComponent,
            // falling back to the cascaded ParentComponent. A missing target counts as not
            // loading.
            var loading = IsForLayout
                ? Layout?.Loading ?? false
                : (ForComponent ?? ParentComponent)?.Loading ?? false;

            if (!loading) return;

            // Layout overlays use 1001 so they sit above a component overlay, which uses 1000.
            var zIndex = IsForLayout ? "1001" : "1000";

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style",
                "position: absolute; width: 100%; height: 100%; background: black !important; opacity: 0.075; z-index: " + zIndex + ";");
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n        ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", IsForLayout ? "page-loading-overlay" : "");
            builder.AddAttribute(8, "style",
                "position: absolute; left: 50%; top: 50%; transform: translate(-50%, -50%); background: transparent !important; z-index: " + zIndex + ";");
            builder.AddMarkupContent(9, "<div class=\"loading-icon lds-ring\"><div></div><div></div><div></div><div></div></div>");
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // There is no null check here, so a non-layout overlay needs ForComponent or a
            // cascaded ParentComponent by the time it initializes.
            if (!IsForLayout)
                (ForComponent ?? ParentComponent).LoadingOverlayComponent = this;

            base.OnInitialized();
        }
    }
}
