/*
 * Renders a clickable, focusable button as a ComponentWrapper holding a wrapper Div around an
 * inner button Div, with the label and child content inside. Clicks and Enter key-ups stop
 * propagating within the component, go through the base handlers and then reach Press. Press skips
 * disabled buttons unless forced, runs OnButtonPress and can re-render the parent page. Ref
 * callbacks store the rendered element references in Elements, where the focus methods read them,
 * so focusing depends on a completed render.
 */
using System;
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Components.Html;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components
{
    public class QualedorButton : QualedorFormComponentBase
    {
        [Parameter]
        public string Text { get; set; } = "";

        [Parameter]
        public bool RenderPageOnButtonPress { get; set; } = true;

        /// <summary>
        /// Not a parameter, so each instance keeps its generated Guid string unless code assigns
        /// another.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        private string _disabledText;

        [Parameter]
        public string DisabledText
        {
            // With no DisabledText set, a disabled button keeps showing its normal Text.
            get => _disabledText ?? Text;
            set => _disabledText = value;
        }

        public override void Focus()
        {
            // ButtonElement comes from the entry the inner Div's Ref callback stores during
            // rendering.
            JS.Focus(ButtonElement);
        }

        public void FocusWrapper()
        {
            JS.Focus(WrapperElement);
        }

        /// <summary>
        /// The keys are nameof strings that match the ones the Ref callbacks in BuildRenderTree
        /// write.
        /// </summary>
        public ElementReference WrapperElement => Elements[nameof(WrapperElement)];

        public ElementReference ButtonElement => Elements[nameof(ButtonElement)];

        /// <summary>
        /// The class and style callbacks receive the button, so their output can depend on state
        /// such as Disabled; a null callback adds nothing.
        /// </summary>
        [Parameter]
        public Func<QualedorButton, string> WrapperClass { get; set; }

        [Parameter]
        public Func<QualedorButton, string> WrapperStyle { get; set; }

        [Parameter]
        public Func<QualedorButton, string> ButtonClass { get; set; }

        [Parameter]
        public Func<QualedorButton, string> ButtonStyle { get; set; }

        [Parameter]
        public Action OnButtonPress { get; set; }

        public override void HandleKeyUpEvent(JSKeyboardEventInfo eventInfo)
        {
            // Propagation stops first so enclosing components inside this one do not also react to
            // the same key.
            eventInfo.StopPropagationWithinComponent(this);
            base.HandleKeyUpEvent(eventInfo);
            // Only Enter presses the button; other keys get base handling alone.
            if (eventInfo.Args.Key == KeyboardButtons.Enter) Press();
        }

        public override void HandleClickEvent(JSMouseEventInfo eventInfo)
        {
            eventInfo.StopPropagationWithinComponent(this);
            base.HandleClickEvent(eventInfo);
            Press();
        }

        public void Press(bool force = false)
        {
            // UI presses never pass force, so Disabled blocks them, while code can force a press.
            if (Disabled && !force) return;
            OnButtonPress?.Invoke();
            // The parent re-renders after the callback, so changes made in OnButtonPress become
            // visible.
            if (RenderPageOnButtonPress && ParentPage != null) ParentPage.Render("Button press");
        }

        [Parameter]
        public bool Disabled { get; set; }

        private string _tooltip;

        [Parameter]
        public string Tooltip
        {
            get => _tooltip ?? Text;
            set => _tooltip = value;
        }

        private string _disabledTooltip;

        [Parameter]
        public string DisabledTooltip
        {
            // Fallback chain is DisabledTooltip, then Tooltip, then Text; with only Text "Save"
            // set, a disabled button's title is "Save".
            get => _disabledTooltip ?? Tooltip;
            set => _disabledTooltip = value;
        }

        private RenderFragment _childContent;

        [Parameter]
        public RenderFragment ChildContent {
            get => _childContent;
            set => _childContent = value;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            void ButtonContent(RenderTreeBuilder content)
            {
                // Child content renders before the label text.
                content.AddContent(17, ChildContent);
                content.AddMarkupContent(18, "\r\n            ");
                content.AddContent(19, Disabled ? DisabledText : Text);
            }

            void ButtonDiv(RenderTreeBuilder button)
            {
                button.OpenComponent<Div>(8);
                button.AddComponentParameter(9, "Ref", new Action<ElementReference>(reference => Elements[nameof(ButtonElement)] = reference));
                // Disabled with ButtonClass returning "big" yields "qualedor-button readonly big";
                // a null callback concatenates as empty.
                button.AddComponentParameter(10, "Class", "qualedor-button " + (Disabled ? "readonly " : "") + ButtonClass?.Invoke(this));
                button.AddComponentParameter(11, "Style", ButtonStyle?.Invoke(this));
                button.AddComponentParameter(12, "Title", Disabled ? DisabledTooltip : Tooltip);
                button.AddComponentParameter(13, "OnClick", new Action<JSMouseEventInfo>(e => HandleClickEvent(e)));
                button.AddComponentParameter(14, "OnKeyUp", new Action<JSKeyboardEventInfo>(e => HandleKeyUpEvent(e)));
                // TabIndex 0 puts the div in the tab order, so it can take focus and receive the
                // Enter key-up.
                button.AddComponentParameter(15, "TabIndex", (int?)0);
                button.AddAttribute(16, "ChildContent", (RenderFragment)ButtonContent);
                button.CloseComponent();
            }

            void WrapperDiv(RenderTreeBuilder wrapper)
            {
                wrapper.OpenComponent<Div>(3);
                wrapper.AddComponentParameter(4, "Ref", new Action<ElementReference>(reference => Elements[nameof(WrapperElement)] = reference));
                wrapper.AddComponentParameter(5, "Class", "qualedor-button-wrapper " + WrapperClass?.Invoke(this));
                wrapper.AddComponentParameter(6, "Style", WrapperStyle?.Invoke(this));
                wrapper.AddAttribute(7, "ChildContent", (RenderFragment)ButtonDiv);
                wrapper.CloseComponent();
            }

            // Sequence numbers stay unique across the nested fragments so the renderer can match
            // frames between renders.
            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)WrapperDiv);
            builder.CloseComponent();
        }
    }
}
