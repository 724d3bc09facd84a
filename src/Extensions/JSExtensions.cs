using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Qualedor.Blazor.Extensions
{
    /// <summary>
    /// Wrappers around IJSRuntime. Calls routed through Call never throw: failures become a console
    /// warning and, where a value is expected, the type's default.
    /// </summary>
    public static class JSExtensions
    {
        /// <summary>
        /// Definitely invokes a JavaScript method with the specified arguments and returns no result.
        /// </summary>
        /// <param name="jSRuntime">An <see cref="IJSRuntime"/> instance.</param>
        /// <param name="functionName">The name of the called Javascript function</param>
        /// <param name="args">The arguments with which the Javascript function will be called.</param>
        public static async Task Call(this IJSRuntime jSRuntime, string functionName, params object[] args)
        {
            try
            {
                await jSRuntime.InvokeVoidAsync(functionName, args);
            }
            catch (Exception ex)
            {
                // LogWarning is fire-and-forget, so the caller returns before the warning reaches
                // the console and never learns the call failed.
                LogWarning(jSRuntime, ex.GetFullMessage(" | "));
            }

        }
        /// <summary>
        /// Definitely invokes a JavaScript method with the specified arguments and returns the result.
        /// </summary>
        /// <typeparam name="TResult">The JSON-serializable return type.</typeparam>
        /// <param name="jSRuntime">An <see cref="IJSRuntime"/> instance.</param>
        /// <param name="functionName">The name of the called Javascript function</param>
        /// <param name="args">The arguments with which the Javascript function will be called.</param>
        public static async Task<TResult> Call<TResult>(this IJSRuntime jSRuntime, string functionName, params object[] args)
        {
            try
            {
                return await jSRuntime.InvokeAsync<TResult>(functionName, args);
            }
            catch (Exception ex)
            {
                LogWarning(jSRuntime, ex.GetFullMessage(" | "));
                // A failed call yields default(TResult): 0 for numbers and null for arrays and
                // strings. Callers cannot tell this from a genuine 0 or null result.
                return default;
            }
        }

        public static async Task AttachElementResizeListener(this IJSRuntime jSRuntime, ElementReference element)
        {
            // The JS call is skipped when the reference equals default(ElementReference), as it
            // does before @ref has been captured. The same guard is used throughout this class.
            if (!element.NullableEquals(default(ElementReference)))
            {
                await jSRuntime.Call("addElementResize", element, element.Id);
            }
        }

        public static async Task ReturnElementDefaultValue(this IJSRuntime jSRuntime, ElementReference element, object defaultValue, bool moveCursor = false)
        {
            if (!element.NullableEquals(default(ElementReference)))
            {
                await jSRuntime.Call("returnElementDefaultValue", element, defaultValue, moveCursor);
            }
        }

        public static async Task Blur(this IJSRuntime jSRuntime, ElementReference element = default)
        {
            //Invokes a JavaScript method that blurs a focused native element
            if (!element.NullableEquals(default(ElementReference)))
            {
                await jSRuntime.Call("blurElement", element);
            }
            else
            {
                // With no element given, null is passed on and the JS function decides what to
                // blur.
                await jSRuntime.Call("blurElement", null);
            }
        }

        /// <summary>
        /// This calls InvokeVoidAsync directly rather than Call, so JS errors reach the caller
        /// instead of being logged.
        /// </summary>
        public static async Task Print(this IJSRuntime jSRuntime, ElementReference element)
        {
            //Invokes a JavaScript method that prints native element

            await jSRuntime.InvokeVoidAsync("printElement", element);
        }

        public static async Task Focus(this IJSRuntime jSRuntime, ElementReference element)
        {
            //Invokes a JavaScript method that focuses a native element

            if (!element.NullableEquals(default(ElementReference)))
            {
                await jSRuntime.Call("focusElement", element);
            }
        }

        public static async Task FocusFirstFound(this IJSRuntime jSRuntime, ElementReference element, string typeOfElement = null)
        {
            //Invokes a JavaScript method that focuses a specific native element if it contains one

            if (!element.NullableEquals(default(ElementReference)))
            {
                await jSRuntime.Call("focusFirstFound", element, typeOfElement);
            }
        }

        public static async Task<int> GetInputCursorPositionStart(this IJSRuntime jSRuntime, ElementReference input)
        {
            //Invokes JavaScript method that returns the starting position of the input text where the text selection begins

            if (!input.NullableEquals(default(ElementReference)))
            {
                return await jSRuntime.Call<int>("getInputCursorPositionStart", input);
            }
            // A default reference reports position 0, the same value Call returns when the JS call
            // fails.
            return 0;
        }

        public static async Task<int> GetInputCursorPositionEnd(this IJSRuntime jSRuntime, ElementReference input)
        {
            //Invokes JavaScript method that returns the ending position of the input text where the text selection ends

            if (!input.NullableEquals(default(ElementReference)))
            {
                return await jSRuntime.Call<int>("getInputCursorPositionEnd", input);
            }
            return 0;
        }

        public static async Task SetInputCursorPosition(this IJSRuntime jSRuntime, ElementReference input, int startIndex, int? endIndex)
        {
            //Invokes JavaScript method that sets input text selection from starting position (startIndex) to ending position (endIndex)

            if (!input.NullableEquals(default(ElementReference)))
            {
                // endIndex may be null and is passed to the JS function as null.
                await jSRuntime.Call("setInputCursorPosition", input, startIndex, endIndex);
            }
        }

        public static void Log(this IJSRuntime jSRuntime, object obj)
        {
            // The object is converted to a string on the .NET side, so a null obj sends null. The
            // returned task is discarded, so logging never blocks the caller.
            _ = jSRuntime.InvokeVoidAsync("console.log", obj?.ToString());
        }

        public static void LogWarning(this IJSRuntime jSRuntime, object obj)
        {
            _ = jSRuntime.InvokeVoidAsync("console.warn", obj?.ToString());
        }

        public static void LogError(this IJSRuntime jSRuntime, object obj)
        {
            _ = jSRuntime.InvokeVoidAsync("console.error", obj?.ToString());
        }

        public static async void OpenUrl(this IJSRuntime jSRuntime, string url, bool newTab = false)
        {
            // Passes the JS "open" function a window target: "_blank" for a new tab and "_self"
            // for the current one.
            await jSRuntime.Call("open", url, newTab ? "_blank" : "_self");
        }

        public static async Task<ResponsiveSize> GetResponsiveSizeModifier(this IJSRuntime jSRuntime, ElementReference basedOn)
        {
            try
            {
                var width = await jSRuntime.GetElementCalculatedWidth(basedOn);

                return jSRuntime.GetResponsiveSizeModifier(width);
            }
            catch (Exception ex)
            {
                LogWarning(jSRuntime, ex.GetFullMessage(" | "));
                // Any failure while measuring falls back to the smallest size, the same result a
                // zero width gives.
                return ResponsiveSize.XS;
            }
        }

        public static async Task<double> GetElementCalculatedWidth(this IJSRuntime jSRuntime, ElementReference? element)
        {
            // A null or default reference reports 0 without calling JS.
            if (element is null || element.Value.NullableEquals(default(ElementReference)))
            {
                return 0;
            }
            return await jSRuntime.Call<double>("getElementCalculatedWidth", element);
        }
        public static async Task<double> GetElementCalculatedHeight(this IJSRuntime jSRuntime, ElementReference? element)
        {
            if (element is null || element.Value.NullableEquals(default(ElementReference)))
            {
                return 0;
            }
            return await jSRuntime.Call<double>("getElementCalculatedHeight", element);
        }
        public static async Task<double> GetElementVisibleHeight(this IJSRuntime jSRuntime, ElementReference? element)
        {
            if (element is null || element.Value.NullableEquals(default(ElementReference)))
            {
                return 0;
            }
            return await jSRuntime.Call<double>("getElementVisibleHeight", element);
        }
        public static async Task<double> GetTextWidth(this IJSRuntime jSRuntime, string text, string font = null)
        {
            // A null font is forwarded as is to the JS function.
            return await jSRuntime.Call<double>("getTextWidth", text, font);
        }
        public static async Task<double[]> GetTextWidths(this IJSRuntime jSRuntime, string[] texts, ElementReference element)
        {
            return await jSRuntime.Call<double[]>("getTextWidths", texts, element);
        }
        public static async Task<string> GetFont(this IJSRuntime jSRuntime, ElementReference element)
        {
            return await jSRuntime.Call<string>("getFont", element);
        }
        public static async Task ScrollToBottom(this IJSRuntime jSRuntime, ElementReference element)
        {
            await jSRuntime.Call("scrollToBottom", element);
        }

        /// <summary>
        /// The width is mapped with lower bounds inclusive. For example, 575.9 gives XS, 576 gives
        /// SM, 800 gives MD, 992 gives LG and 1200 gives XL. A width of 0 from a default reference
        /// or a failed lookup lands in XS.
        /// </summary>
        public static ResponsiveSize GetResponsiveSizeModifier(this IJSRuntime jSRuntime, double width)
        {
            if (width < 576)
                return ResponsiveSize.XS;
            else if (width < 768)
                return ResponsiveSize.SM;
            else if (width < 992)
                return ResponsiveSize.MD;
            else if (width < 1200)
                return ResponsiveSize.LG;
            else
                return ResponsiveSize.XL;
        }
    }
}
