/*
 * A Blazor input for text, passwords, numbers or date-times that keeps two values: CurrentValue,
 * which is what is being typed, and Value, which is what has been committed. Browser events come
 * in through the Handle* overrides. An input event parses the text into CurrentValue. A change
 * event, an Enter key-up, focus leaving the wrapper, or IsInEdit turning false commits
 * CurrentValue into Value, and OnValueChange is raised only if Value actually changed. Escape puts
 * Value back into CurrentValue, and the arrow keys or step buttons add a step to numbers.
 * OnCurrentValueChange can be held back by InputDelay, and each new change cancels the one still
 * waiting.
 */
using System.Globalization;
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Components.Html;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Qualedor.Blazor.Components
{
    public class QualedorInput : QualedorFormComponentBase
    {
        [Parameter] public Action<ElementReference> Ref { get; set; }
        [Parameter] public InputType Type { get; set; } = InputType.Text;
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public bool Readonly { get; set; }
        [Parameter] public bool IsInEdit { get; set; }
        [Parameter] public object InitialValue { get; set; }
        /// <summary>
        /// Milliseconds to wait after a change before OnCurrentValueChange is raised; zero or less
        /// raises it at once.
        /// </summary>
        [Parameter] public double InputDelay { get; set; }
        [Parameter] public Action<QualedorInput, ChangeEventArgs> OnCurrentValueChange { get; set; }
        [Parameter] public Action<QualedorInput, ChangeEventArgs> OnValueChange { get; set; }
        /// <summary>
        /// Applied to Value when not editing; ValueEditFormat is applied to CurrentValue while
        /// editing, but only when no typed text is held.
        /// </summary>
        [Parameter] public Func<object, object> ValueDefaultFormat { get; set; }
        [Parameter] public Func<object, object> ValueEditFormat { get; set; }
        [Parameter] public Func<object, object> TooltipDefaultFormat { get; set; }
        [Parameter] public Func<object, object> TooltipEditFormat { get; set; }
        /// <summary>
        /// Number bounds, converted with Convert.ToDecimal inside Parse; null leaves that side
        /// open.
        /// </summary>
        [Parameter] public object MinValue { get; set; }
        [Parameter] public object MaxValue { get; set; }
        /// <summary>
        /// Given CurrentValue, returns the amount Step adds or subtracts; if there is no function
        /// or it returns null, the step is 1.
        /// </summary>
        [Parameter] public Func<object, object> DetermineStepUp { get; set; }
        [Parameter] public Func<object, object> DetermineStepDown { get; set; }
        [Parameter] public bool StepOnArrowKeys { get; set; } = true;
        [Parameter] public bool ShowButtons { get; set; } = true;
        /// <summary>
        /// False turns off arrow-key stepping; InvokeDefaultOnKeyUp false turns off the Enter
        /// commit, while Escape is handled either way.
        /// </summary>
        [Parameter] public bool InvokeDefaultOnKeyDown { get; set; } = true;
        [Parameter] public bool InvokeDefaultOnKeyUp { get; set; } = true;
        [Parameter] public Func<QualedorInput, string> DetermineInputStyle { get; set; }

        /// <summary>
        /// CSS class of the inner input; " readonly" is appended when Readonly is set.
        /// </summary>
        protected string inputDefaultClass = "qualedor-input";
        protected object _value;
        public virtual object Value
        {
            get => _value;
            set => _value = value;
        }

        /// <summary>
        /// What is typed, before it is committed into <see cref="Value"/>.
        /// </summary>
        public object CurrentValue { get; protected set; }
        public ElementReference InputElement { get; private set; }

        /// <summary>
        /// Set by the wrapper's focusin and focusout; it makes Editing true even when IsInEdit is
        /// false.
        /// </summary>
        private bool _focused;
        /// <summary>
        /// IsInEdit from the previous parameter set, so OnParametersSet can detect the change from
        /// true to false.
        /// </summary>
        private bool _wasInEdit;
        /// <summary>
        /// InitialValue is re-parsed only when it differs from this, so re-renders that pass the
        /// same InitialValue leave typed and committed values alone.
        /// </summary>
        private object _appliedInitialValue;
        /// <summary>
        /// Raw text from the last input event, shown as-is while editing instead of the parsed
        /// number. Example: with MinValue 5, typing "1" on the way to "12" makes CurrentValue 5,
        /// yet the box still shows "1".
        /// </summary>
        private string _typedText;
        /// <summary>
        /// Cancellation source of the pending delayed OnCurrentValueChange; it is replaced on every
        /// change.
        /// </summary>
        private CancellationTokenSource _currentValueChangeDelay;

        public bool Editing => IsInEdit || _focused;

        /// <summary>
        /// While editing, the held typed text wins; otherwise CurrentValue with the edit format.
        /// Outside editing, Value with the default format.
        /// </summary>
        public string DisplayValue => Editing
            ? _typedText ?? ToText(ValueEditFormat != null ? ValueEditFormat(CurrentValue) : CurrentValue)
            : ToText(ValueDefaultFormat != null ? ValueDefaultFormat(Value) : Value);

        /// <summary>
        /// Null when the matching tooltip format is not set.
        /// </summary>
        public string Tooltip => Editing
            ? ToText(TooltipEditFormat?.Invoke(CurrentValue))
            : ToText(TooltipDefaultFormat?.Invoke(Value));

        public override void Focus()
        {
            JS.Focus(InputElement);
        }

        /// <summary>
        /// Sets what is typed (a number kept within MinValue/MaxValue); outside editing it is the value too.
        /// </summary>
        public void SetCurrentValue(object value, bool invokeCurrentValueChange = true)
        {
            // Cleared so DisplayValue shows the parsed value; HandleInputEvent sets it again after
            // this call.
            _typedText = null;
            CurrentValue = Parse(value);
            // Outside editing, for example when set from code, Value follows without raising
            // OnValueChange.
            if (!Editing) Value = CurrentValue;
            if (!invokeCurrentValueChange) return;

            // Cancels any pending fire, so only the latest change is reported.
            ResetButtonTimer();
            if (InputDelay <= 0)
            {
                FireCurrentValueChange();
                return;
            }

            // The continuation runs only if the delay completes; cancelling the token skips it.
            // InvokeAsync raises the event on the renderer. Example: with InputDelay 300 and
            // keystrokes 100 ms apart, the event fires once, 300 ms after the last keystroke.
            var delay = _currentValueChangeDelay = new CancellationTokenSource();
            _ = Task.Delay(TimeSpan.FromMilliseconds(InputDelay), delay.Token)
                .ContinueWith(task => InvokeAsync(FireCurrentValueChange), delay.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        /// <summary>
        /// Cancels a pending <see cref="OnCurrentValueChange"/>.
        /// </summary>
        public void ResetButtonTimer()
        {
            _currentValueChangeDelay?.Cancel();
            _currentValueChangeDelay = null;
        }

        /// <summary>
        /// Writes the shown text into the input element.
        /// </summary>
        public void UpdateDisplayValue(bool render)
        {
            // The JS call's task is discarded, so this returns without waiting for the element to
            // be written.
            _ = JS.ReturnElementDefaultValue(InputElement, DisplayValue);
            if (render) Render("UpdateDisplayValue");
        }

        private void FireCurrentValueChange()
        {
            OnCurrentValueChange?.Invoke(this, new ChangeEventArgs { Value = CurrentValue });
        }

        private void Commit()
        {
            _typedText = null;
            // OnValueChange is raised only on a real change, with null equal to null.
            if (!CSUtils.NullableEquals(Value, CurrentValue))
            {
                Value = CurrentValue;
                OnValueChange?.Invoke(this, new ChangeEventArgs { Value = Value });
            }
            // Runs even when nothing changed, so the formatted value replaces the typed text.
            UpdateDisplayValue(true);
        }

        private void Step(bool up)
        {
            // Stepping applies only to editable number inputs.
            if (Readonly || Type != InputType.Number) return;

            // The function's result goes through Convert.ToDecimal. Example: CurrentValue 4, step
            // 2 and MaxValue 5 give 6 going up, which Parse clamps to 5.
            var step = Convert.ToDecimal((up ? DetermineStepUp : DetermineStepDown)?.Invoke(CurrentValue) ?? 1m);
            // A null CurrentValue counts as 0; going through SetCurrentValue clamps the result and
            // raises OnCurrentValueChange.
            SetCurrentValue(((decimal?)CurrentValue ?? 0m) + (up ? step : -step));
            UpdateDisplayValue(true);
        }

        private object Parse(object value)
        {
            var text = value as string;
            // Strings are parsed with the invariant culture, and an unparseable string becomes
            // null; values that are not strings pass through unchanged.
            if (Type == InputType.DateTime)
                return value is string ? (DateTime.TryParse(text, CultureInfo.InvariantCulture, out var date) ? date : null) : value;
            // Every other non-number type is stored as its string form.
            if (Type != InputType.Number)
                return value?.ToString();
            var number = 0m;
            // Commas become points before the invariant parse, so "1,5" gives 1.5; null or
            // unparseable text gives null.
            if (value == null || text != null && !decimal.TryParse(text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return null;
            // Values that are not strings go through Convert.ToDecimal, which throws for types it
            // cannot convert.
            if (text == null) number = Convert.ToDecimal(value);

            // Minimum first, then maximum. Example: with bounds 0 and 10, "-3" becomes 0 and "12"
            // becomes 10.
            if (MinValue != null) number = Math.Max(number, Convert.ToDecimal(MinValue));
            if (MaxValue != null) number = Math.Min(number, Convert.ToDecimal(MaxValue));
            return number;
        }

        /// <summary>
        /// Uses the invariant culture, so 1.5m always shows as "1.5". Dates use the datetime-local
        /// format, which drops the seconds.
        /// </summary>
        private static string ToText(object value) => value switch
        {
            null => null,
            DateTime date => date.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        protected override void OnParametersSet()
        {
            // Sets both Value and CurrentValue directly, without raising either change event.
            if (!CSUtils.NullableEquals(InitialValue, _appliedInitialValue))
            {
                _appliedInitialValue = InitialValue;
                _typedText = null;
                Value = CurrentValue = Parse(InitialValue);
            }

            // Leaving edit mode (the grid's cells) commits what is typed
            if (_wasInEdit && !IsInEdit) Commit();
            // Recorded after the check so the next parameter set compares against this one.
            _wasInEdit = IsInEdit;

            base.OnParametersSet();
        }

        public override void HandleInputEvent(JSChangeEventInfo eventInfo)
        {
            base.HandleInputEvent(eventInfo);
            // The base handler still runs for read-only inputs; only the value update is skipped.
            if (Readonly) return;

            SetCurrentValue(eventInfo.Args.Value);
            // Assigned after SetCurrentValue because that call clears _typedText.
            _typedText = eventInfo.Args.Value;
        }

        public override void HandleChangeEvent(JSChangeEventInfo eventInfo)
        {
            base.HandleChangeEvent(eventInfo);
            if (!Readonly) Commit();
        }

        public override void HandleKeyDownEvent(JSKeyboardEventInfo eventInfo)
        {
            base.HandleKeyDownEvent(eventInfo);

            if (eventInfo.Args.Key == KeyboardButtons.Escape)
            {
                _typedText = null;
                // Restores only if they differ; SetCurrentValue then raises OnCurrentValueChange,
                // and Value itself stays the same.
                if (!CSUtils.NullableEquals(CurrentValue, Value)) SetCurrentValue(Value);
                UpdateDisplayValue(true);
            }
            else if (InvokeDefaultOnKeyDown && StepOnArrowKeys && eventInfo.Args.Key is KeyboardButtons.ArrowUp or KeyboardButtons.ArrowDown)
            {
                Step(eventInfo.Args.Key == KeyboardButtons.ArrowUp);
            }
        }

        public override void HandleKeyUpEvent(JSKeyboardEventInfo eventInfo)
        {
            base.HandleKeyUpEvent(eventInfo);
            if (InvokeDefaultOnKeyUp && eventInfo.Args.Key == KeyboardButtons.Enter) Commit();
        }

        protected virtual void HandleOnWrapperFocusIn(JSEventInfo e)
        {
            _focused = true;
            // Re-renders so that Editing switches the display to the edit format.
            Render("Focus in");
            HandleFocusInEvent(e);
        }

        protected virtual void HandleOnWrapperFocusOut(JSEventInfo e)
        {
            // Cleared before Commit so that Commit's display update shows Value in the default
            // format.
            _focused = false;
            Commit();
            HandleFocusOutEvent(e);
        }

        protected virtual void HandleOnWrapperBlur(JSEventInfo e)
        {
            HandleBlurEvent(e);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            void StepButton(RenderTreeBuilder button, bool up)
            {
                button.OpenComponent<Div>(24);
                button.AddComponentParameter(25, "Class", "qualedor-input-step");
                button.AddComponentParameter(26, "TabIndex", (int?)-1);
                // A click goes through Step, which applies the Readonly and bounds rules.
                button.AddComponentParameter(27, "OnClick", new Action<JSMouseEventInfo>(e => Step(up)));
                button.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, up ? "▴" : "▾")));
                button.CloseComponent();
            }

            void WrapperContent(RenderTreeBuilder content)
            {
                content.OpenComponent<Input>(7);
                // Keeps the element for Focus and UpdateDisplayValue, then passes it on to the
                // caller's Ref.
                content.AddComponentParameter(8, "Ref", new Action<ElementReference>(element =>
                {
                    InputElement = element;
                    Ref?.Invoke(element);
                }));
                // Number inputs render as plain text, so stepping and parsing are done here rather
                // than by the browser.
                content.AddComponentParameter(9, "Type", Type switch { InputType.Password => "password", InputType.DateTime => "datetime-local", _ => "text" });
                content.AddComponentParameter(10, "Class", inputDefaultClass + (Readonly ? " readonly" : ""));
                content.AddComponentParameter(11, "Style", DetermineInputStyle?.Invoke(this));
                content.AddComponentParameter(12, "Placeholder", Placeholder);
                content.AddComponentParameter(13, "Readonly", Readonly);
                content.AddComponentParameter(14, "Value", DisplayValue);
                content.AddComponentParameter(15, "Title", Tooltip);
                content.AddComponentParameter(16, "OnFocus", new Action<JSEventInfo>(HandleFocusEvent));
                content.AddComponentParameter(17, "OnBlur", new Action<JSEventInfo>(HandleBlurEvent));
                content.AddComponentParameter(18, "OnKeyDown", new Action<JSKeyboardEventInfo>(HandleKeyDownEvent));
                content.AddComponentParameter(19, "OnKeyUp", new Action<JSKeyboardEventInfo>(HandleKeyUpEvent));
                content.AddComponentParameter(20, "OnInput", new Action<JSChangeEventInfo>(HandleInputEvent));
                content.AddComponentParameter(21, "OnChange", new Action<JSChangeEventInfo>(HandleChangeEvent));
                content.CloseComponent();

                // Step buttons appear only for number inputs.
                if (ShowButtons && Type == InputType.Number)
                {
                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "qualedor-input-buttons");
                    StepButton(content, true);
                    StepButton(content, false);
                    content.CloseElement();
                }
            }

            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(wrapper =>
            {
                wrapper.OpenComponent<Div>(3);
                wrapper.AddComponentParameter(4, "Class", "qualedor-input-wrapper d-flex");
                // Focus tracking for Editing hangs on the wrapper's focusin and focusout; the
                // input's own focus and blur go to HandleFocusEvent and HandleBlurEvent.
                wrapper.AddComponentParameter(5, "OnFocusIn", new Action<JSEventInfo>(HandleOnWrapperFocusIn));
                wrapper.AddComponentParameter(6, "OnFocusOut", new Action<JSEventInfo>(HandleOnWrapperFocusOut));
                wrapper.AddComponentParameter(7, "OnBlur", new Action<JSEventInfo>(HandleOnWrapperBlur));
                wrapper.AddAttribute(8, "ChildContent", (RenderFragment)WrapperContent);
                wrapper.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
