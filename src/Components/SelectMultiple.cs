/*
 * Renders a select element whose options come from child content, and hands selection handling to
 * a JavaScript dropdown script. After each render it calls "dropdown.custom_select" with the id,
 * the current values joined by commas, and the multiple flag. A change event asks the script to
 * report the selection back through the JS-invokable onOptionSelect. That method converts the
 * strings to TItem, replaces values, notifies valuesChanged and update, and calls Render. Key-up
 * events record the selected index for SelectNextOption and pass the key event to
 * HandleKeyUpEvent.
 */
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Blazor.Services;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Web;

namespace Qualedor.Blazor.Components
{
    public class SelectMultiple<TItem> : QualedorFormComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public List<TItem> values { get; set; }
        [Parameter]
        public Action<List<TItem>> valuesChanged { get; set; }

        [Parameter]
        public EventCallback<string> update { get; set; }

        [Parameter]
        public string title { get; set; }
        [Parameter]
        public bool multiple { get; set; }
        [Parameter]
        public string classNames { get; set; }
        [Parameter]
        public string uniqueID { get; set; }

        public ElementReference SelectElement { get; set; }
        /// <summary>
        /// Updated on each key-up from the script's getSelectedIndex, and passed to "selectOption"
        /// by SelectNextOption.
        /// </summary>
        public int LastSelectedIndex { get; set; } = 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "select");
                content.AddAttribute(4, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, async args =>
                {
                    // The index is read before the key event is dispatched, so HandleKeyUpEvent
                    // and SelectNextOption see the current position.
                    LastSelectedIndex = await JS.InvokeAsync<int>("getSelectedIndex", SelectElement);

                    var eventInfo = new JSKeyboardEventInfo(JSEvent.KeyUp, this, SelectElement);
                    var eventArgs = new JSKeyboardEventArgs();
                    CSUtils.CopyPropertiesTo(args, eventArgs, false);
                    eventInfo.Args = eventArgs;

                    HandleKeyUpEvent(eventInfo);
                }));
                content.AddAttribute(5, "id", uniqueID);
                content.AddAttribute(6, "class", classNames);
                content.AddAttribute(7, "multiple", multiple);
                content.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
                content.AddAttribute(9, "style", "height: 145px;");
                content.AddElementReferenceCapture(10, value => SelectElement = value);

                // With a title, a disabled placeholder option with value "null" is added first and
                // shown selected.
                if (title != null)
                {
                    content.OpenElement(11, "option");
                    content.AddAttribute(12, "selected");
                    content.AddAttribute(13, "disabled");
                    content.AddAttribute(14, "value", "null");
                    content.AddContent(15, title);
                    content.CloseElement();
                }

                // Child options receive this component as the cascading value named "Dropdown".
                content.OpenComponent<CascadingValue<SelectMultiple<TItem>>>(16);
                content.AddComponentParameter(17, "Name", "Dropdown");
                content.AddComponentParameter(18, "Value", this);
                content.AddComponentParameter(19, "ChildContent", (RenderFragment)(options => options.AddContent(20, ChildContent)));
                content.CloseComponent();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns obj unchanged when it is already a T. Otherwise it tries Convert.ChangeType and
        /// returns default(T) on InvalidCastException. Other conversion errors, such as a
        /// FormatException for "abc" to int, propagate.
        /// </summary>
        private static T ConvertByType<T>(object obj)
        {
            if (obj is T)
                return (T)obj;

            try
            {
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default(T);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // This runs after every render, not only the first, so the script always receives the
            // latest values. A null values list is sent as an empty string.
            await JS.InvokeAsync<object>("dropdown.custom_select", uniqueID, string.Join(",", values ?? []), multiple);
        }

        private DotNetObjectReference<SelectMultiple<TItem>> dotNetReference;

        public void OnChange(ChangeEventArgs e)
        {
            // One DotNetObjectReference is created on the first change and reused afterwards.
            JS.Call("dropdown.onOptionSelect", dotNetReference ??= DotNetObjectReference.Create(this), uniqueID);
        }

        [JSInvokable("onOptionSelect")]
        public async Task<bool> onOptionSelect(string selectId, List<string> selectedValues)
        {
            // Any exception, including conversion errors and failures in the callbacks, makes this
            // method return false to the script instead of throwing.
            try
            {
                // A null selection clears the existing list in place rather than replacing it.
                if (selectedValues != null)
                    values = selectedValues.Select(x => ConvertByType<TItem>(x)).ToList();
                else
                    values?.Clear();

                valuesChanged?.Invoke(values);

                Render();

                await update.InvokeAsync("Hello from ChildComponent");

                return true;
            }
            catch
            {
                return false;
            }
        }

        public async void SelectNextOption()
        {
            await JS.Call("selectOption", SelectElement, LastSelectedIndex);

            Render();
        }
    }
}
