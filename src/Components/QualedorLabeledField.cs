/*
 * Lays out a form row with a label column and the child content in the remaining column. The label
 * is rendered as five spans, one per Bootstrap breakpoint, each shown only at its own screen size,
 * so the visible label text can change with the viewport. Each breakpoint's text comes from a
 * fallback chain over the explicit parameters and the LabelAttribute.
 */
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Extensions.Attributes;
using Qualedor.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Web;

namespace Qualedor.Blazor.Components
{
    public class QualedorLabeledField : QualedorFormComponentBase
    {
        [Parameter]
        public LabelAttribute Label { get; set; }
        [Parameter]
        public string Class { get; set; }
        [Parameter]
        public string Style { get; set; }
        [Parameter]
        public string LabelDefault { get; set; }
        [Parameter]
        public string LabelXs { get; set; }
        [Parameter]
        public string LabelSm { get; set; }
        [Parameter]
        public string LabelMd { get; set; }
        [Parameter]
        public string LabelLg { get; set; }
        [Parameter]
        public string LabelXl { get; set; }
        /// <summary>
        /// This is the grid column span of the label at lg and xl. The field column takes the
        /// remaining width through col-lg and col-xl.
        /// </summary>
        [Parameter]
        public int LabelSize { get; set; } = 4;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Each size uses its explicit parameter, then the attribute's text for that size, then the
        /// next larger size. Xl ends the chain with the attribute's default text and finally
        /// LabelDefault. For example, with no Label and only LabelMd set, Xs, Sm and Md show
        /// LabelMd, while Lg and Xl show LabelDefault.
        /// </summary>
        private string GetLabelXs() => LabelXs ?? Label?.TextXs ?? GetLabelSm();
        private string GetLabelSm() => LabelSm ?? Label?.TextSm ?? GetLabelMd();
        private string GetLabelMd() => LabelMd ?? Label?.TextMd ?? GetLabelLg();
        private string GetLabelLg() => LabelLg ?? Label?.TextLg ?? GetLabelXl();
        private string GetLabelXl() => LabelXl ?? Label?.TextXl ?? Label?.TextDefault ?? LabelDefault;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "row " + Class);
                content.AddAttribute(5, "style", Style);

                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "col-lg-" + LabelSize.ToString() + " col-xl-" + LabelSize.ToString() + " d-flex");

                content.OpenElement(8, "label");
                content.AddAttribute(9, "class", "w-100 d-flex align-items-center text-left text-lg-right wrapping-text");
                // The title always holds the default text, so the full label remains available as
                // a tooltip when a shorter breakpoint text is shown.
                content.AddAttribute(10, "title", Label?.TextDefault ?? LabelDefault);

                content.OpenElement(11, "span");
                // Only one of these spans is displayed at a time, because each hides itself with
                // d-none except at its own breakpoint.
                content.AddAttribute(12, "class", "w-100 d-block d-sm-none d-md-none d-lg-none d-xl-none");
                content.AddContent(13, GetLabelXs());
                content.CloseElement();
                content.AddMarkupContent(14, "\r\n                ");

                content.OpenElement(15, "span");
                content.AddAttribute(16, "class", "w-100 d-none d-sm-block d-md-none d-lg-none d-xl-none");
                content.AddContent(17, GetLabelSm());
                content.CloseElement();
                content.AddMarkupContent(18, "\r\n                ");

                content.OpenElement(19, "span");
                content.AddAttribute(20, "class", "w-100 d-none d-sm-none d-md-block d-lg-none d-xl-none");
                content.AddContent(21, GetLabelMd());
                content.CloseElement();
                content.AddMarkupContent(22, "\r\n                ");

                content.OpenElement(23, "span");
                content.AddAttribute(24, "class", "w-100 d-none d-sm-none d-md-none d-lg-block d-xl-none");
                content.AddContent(25, GetLabelLg());
                content.CloseElement();
                content.AddMarkupContent(26, "\r\n                ");

                content.OpenElement(27, "span");
                content.AddAttribute(28, "class", "w-100 d-none d-sm-none d-md-none d-lg-none d-xl-block");
                content.AddContent(29, GetLabelXl());
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(30, "\r\n        ");

                content.OpenElement(31, "div");
                content.AddAttribute(32, "class", "col-lg col-xl d-flex align-items-center");
                content.AddContent(33, ChildContent);
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
