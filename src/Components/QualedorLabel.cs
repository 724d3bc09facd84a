/*
 * Shows one of several candidate texts, choosing the widest one that fits the available width, and
 * cuts off the rest with an ellipsis after Lines lines. After the first render it shows Text and
 * subscribes to the layout page's JS element-resize event, while the Div's first render attaches a
 * resize listener to its element. Each resize of that element measures the wrapper and all
 * candidates through JS, recomputes Lines and CurrentText, and calls Render. Dispose unsubscribes
 * from the resize event.
 */
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Components.Html;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Web;

namespace Qualedor.Blazor.Components
{
    public class QualedorLabel : QualedorFormComponentBase, IDisposable
    {
        [Parameter]
        public string Text
        {
            // Text is the first entry of Texts, and setting it replaces the whole list with that
            // single entry.
            get => Texts.FirstOrDefault();
            set => Texts = new List<string>() { value };
        }

        private string _tooltipText;
        [Parameter]
        public string TooltipText
        {
            // Without an explicit tooltip, the longest candidate is used; for example, Texts
            // {"Qty", "Quantity"} gives "Quantity". When ShowTooltip is false the result is null.
            get
            {
                if (!ShowTooltip) return null;

                return _tooltipText
                       ?? Texts?.OrderByDescending(t => t?.Length).FirstOrDefault();
            }
            set => _tooltipText = value;
        }

        [Parameter]
        public List<string> Texts { get; set; } = new List<string>();
        [Parameter]
        public bool ShowTooltip { get; set; } = true;

        public string CurrentText { get; private set; }
        public Div Wrapper { get; set; }

        [Parameter]
        public bool AllowWrap { get; set; } = false;
        [Parameter]
        public int? MaxLines { get; set; } = null;

        private int _lines = 1;
        public int Lines
        {
            // Lines is forced to 1 unless AllowWrap is set, and is then capped by MaxLines; for
            // example, _lines 3 with MaxLines 2 reads as 2.
            get => AllowWrap
                   ? MaxLines != null
                    ? Math.Min(_lines, (int)MaxLines)
                    : _lines
                   : 1;
            set => _lines = value;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Div>(3);
                // One line uses nowrap, while more lines clamp the box to that count; both end
                // with an ellipsis.
                content.AddComponentParameter(4, "Style",
                    $"width: 100%;" +
                    $"white-space: {(Lines == 1 ? "nowrap" : "normal")};" +
                    $"line-clamp: {Lines};" +
                    $"-webkit-line-clamp: {Lines};" +
                    $"overflow: hidden;" +
                    $"text-overflow: ellipsis;" +
                    $"display: -webkit-box;" +
                    $"-webkit-box-orient: vertical;");
                content.AddComponentParameter(5, "AfterFirstRender", new Action<QualedorComponentBase>(wrapper =>
                {
                    JS.AttachElementResizeListener(Wrapper.MainElement);
                }));
                content.AddComponentParameter(6, "Title", TooltipText);
                content.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, CurrentText)));
                content.AddComponentReferenceCapture(9, value => Wrapper = (Div)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (!firstRender) return;

            // CurrentText starts as Text, and the resize handler later replaces it with the
            // best-fitting candidate.
            CurrentText = Text;

            LayoutPage.JSEventService.ElementResize += OnElementResize;

            Render();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // Texts changed by the parent after the first render are fitted again
            if (Wrapper != null && !Texts.Contains(CurrentText)) OnElementResize(Wrapper.MainElement.Id);
        }

        public new void Dispose()
        {
            base.Dispose();
            if (LayoutPage?.JSEventService != null)
            {
                LayoutPage.JSEventService.ElementResize -= OnElementResize;
            }
        }

        private async void OnElementResize(string elementId)
        {
            // Resize events for other elements are ignored.
            if (elementId != Wrapper.MainElement.Id) return;

            var currentText = Text;
            var currentTextWidth = 0.0;

            var wrapperWidth = await JS.GetElementCalculatedWidth(Wrapper.MainElement);
            double[] textWidths = await JS.GetTextWidths(Texts.ToArray(), Wrapper.MainElement);

            // Lines restarts at 1 and grows until some text fits within the wrapper width when
            // split over Lines lines. When AllowWrap is off or MaxLines is reached, Lines stops
            // changing, and the previousLines check ends the loop.
            Lines = 1;

            // If no widths come back, Text is shown unchanged.
            if (textWidths != null && textWidths.Length > 0)
            {
                while (wrapperWidth > 0 && !textWidths.Any(w => w / Lines < wrapperWidth))
                {
                    var previousLines = Lines;
                    Lines++;
                    if (Lines == previousLines) break;
                }

                // The narrowest text is the fallback, then the widest text that fits wins. For
                // example, widths {120, 60, 90} with a wrapper of 100 on one line pick the 90
                // entry.
                var minTextWidth = textWidths.OrderBy(w => w).First();
                currentText = Texts[textWidths.ToList().IndexOf(minTextWidth)];
                currentTextWidth = minTextWidth;

                for (int i = 0; i < textWidths.Length; i++)
                {
                    if (textWidths[i] / Lines < wrapperWidth && textWidths[i] > currentTextWidth)
                    {
                        currentText = Texts[i];
                        currentTextWidth = textWidths[i];
                    }
                }
            }

            JS.LogWarning(wrapperWidth);
            JS.LogWarning(currentTextWidth);

            CurrentText = currentText;

            Render();
        }
    }
}
