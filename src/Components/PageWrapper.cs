/*
 * Builds the outer shell of a page. It cascades the page as "ParentPage" and wraps it in
 * ComponentWrapper so it also cascades as "ParentComponent". Inside, a relatively positioned Div
 * holds a loading overlay, the page's child content and QualedorDialogs. The Div's DOM element and
 * component instance are captured into Element and ElementComponent. After the Div's first render,
 * the page's JSEventService is created and set up. During initialization the wrapper registers
 * itself on the page.
 */
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Components.Html;
using Qualedor.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components
{
    public class PageWrapper : ComponentBase
    {
        [Parameter]
        public QualedorPageBase Page { get; set; }
        [Parameter]
        public bool ShowBottomBar { get; set; } = true;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Set by the component reference capture on the Div, and null until that Div has rendered.
        /// </summary>
        public QualedorComponentBase ElementComponent { get; set; }
        public ElementReference Element { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<QualedorPageBase>>(0);
            builder.AddComponentParameter(1, "Name", "ParentPage");
            builder.AddComponentParameter(2, "Value", Page);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(pageContent =>
            {
                pageContent.OpenComponent<ComponentWrapper>(4);
                pageContent.AddComponentParameter(5, "Component", Page);
                pageContent.AddAttribute(6, "ChildContent", (RenderFragment)(wrapperContent =>
                {
                    wrapperContent.OpenComponent<Div>(7);
                    // The Ref callback stores the DOM element so the AfterFirstRender handler can
                    // read its Id.
                    wrapperContent.AddComponentParameter(8, "Ref", new Action<ElementReference>(elemRef => Element = elemRef));
                    wrapperContent.AddComponentParameter(9, "AfterFirstRender", new Action<QualedorComponentBase>(div =>
                    {
                        // Dialog pages scope their JS event service to this Div's element id, and
                        // all other pages to "body".
                        Page.JSEventService = new JSEventService(Page, Page.IsDialog ? Element.Id : "body");
                        Page.SetupJSEventService(true);
                    }));
                    wrapperContent.AddComponentParameter(10, "Class", "position-relative");
                    // Print mode pins the Div over the whole viewport on a white background.
                    // Otherwise, or with a null Page, the style is empty.
                    wrapperContent.AddComponentParameter(11, "Style",
                        Page?.PrintMode ?? false
                            ? "position: fixed !important;width: 100vw !important;height: 100vh !important;background: white !important;top: 0 !important;left: 0 !important;"
                            : "");
                    wrapperContent.AddAttribute(12, "ChildContent", (RenderFragment)(divContent =>
                    {
                        // The overlay targets the page explicitly and positions itself absolutely
                        // against this relatively positioned Div.
                        divContent.OpenComponent<LoadingOverlay>(13);
                        divContent.AddComponentParameter(14, "ForComponent", Page);
                        divContent.CloseComponent();
                        divContent.AddMarkupContent(15, "\r\n            ");
                        divContent.AddContent(16, ChildContent);
                        divContent.AddMarkupContent(17, "\r\n            ");
                        divContent.OpenComponent<QualedorDialogs>(18);
                        divContent.AddComponentParameter(19, "ShowBottomBar", ShowBottomBar);
                        divContent.CloseComponent();
                    }));
                    wrapperContent.AddComponentReferenceCapture(20, value => ElementComponent = (Div)value);
                    wrapperContent.CloseComponent();
                }));
                pageContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            if (Page != null)
                Page.PageWrapperComponent = this;

            base.OnInitialized();
        }
    }
}
