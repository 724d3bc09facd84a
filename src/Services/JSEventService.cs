/*
 * Relays browser events that script code reports through JS interop to live service instances, one
 * per component, held in a static registry keyed by component id. Window and element resize calls
 * are debounced with 250 ms timers that all instances share, so only the last call in a burst is
 * passed on; focus changes are passed on at once. Element event callbacks turn parallel key and
 * value arrays into typed argument objects by reflection, and reach only instances whose handler
 * element id is in the reported id list. Constructing an instance registers it and Dispose
 * unregisters it.
 */
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Microsoft.JSInterop;
using System.Collections.Concurrent;

namespace Qualedor.Blazor.Services;
public class JSEventService : IDisposable
{
    /// <summary>
    /// Static registry read by every invokable method below; there is one entry per component id,
    /// so a second service built for the same component replaces the first.
    /// </summary>
    public static ConcurrentDictionary<string, JSEventService> Instances { get; private set; } = new();

    private readonly string _componentId;
    private readonly string _elementId;

    public QualedorComponentBase Component { get; }
    public string HandlerElementId => _elementId;

    public JSEventService(QualedorComponentBase component, string elementId)
    {
        Component = component;
        _componentId = Component.ComponentId;
        _elementId = elementId;
        // Registers the instance as soon as it is built, so it can receive broadcasts before any
        // handler is attached; the null-conditional invokes below allow for that.
        Instances[_componentId] = this;
    }

    #region Events

    /// <summary>
    /// Raised with the window width and height from the last resize call in a burst.
    /// </summary>
    public event Action<double, double> WindowResize;
    /// <summary>
    /// Raised on every instance for every resized element id; subscribers compare the id
    /// themselves.
    /// </summary>
    public event Action<string> ElementResize;
    public event Action<string, bool> ElementFocusChanged;

    /// <summary>
    /// Raised with a JSEventInfo or its mouse, keyboard or change form, and only when this
    /// instance's handler element is among the reported ids.
    /// </summary>
    public event Action<JSEventInfo> ElementEventCallback;

    #endregion


    /// <summary>
    /// Both timer fields are static, so debouncing is shared by all instances: one window timer
    /// overall and one timer per element id.
    /// </summary>
    private static System.Timers.Timer windowResizeTimer = null;
    private static ConcurrentDictionary<string, System.Timers.Timer> elementResizeTimers = new ConcurrentDictionary<string, System.Timers.Timer>();

    [JSInvokable("JSEvents.OnWindowResize")]
    public static void OnWindowResize(double windowWidth, double windowHeight)
    {
        // Replacing the pending timer is the debounce: resize calls at 0 ms and 100 ms leave only
        // the second timer, which fires at 350 ms with the second sizes.
        if (windowResizeTimer != null)
        {
            windowResizeTimer.Stop();
            windowResizeTimer.Dispose();
        }

        windowResizeTimer = new System.Timers.Timer(250);
        // The lambda captures this call's sizes. Elapsed runs on a thread-pool thread, and because
        // AutoReset defaults to true, the handler must stop the timer or the broadcast would
        // repeat every 250 ms.
        windowResizeTimer.Elapsed += (sender, e) => OnWindowResizeTimerElapsed((System.Timers.Timer)sender, windowWidth, windowHeight);
        windowResizeTimer.Start();
    }

    public static void OnWindowResizeTimerElapsed(System.Timers.Timer timer, double windowWidth, double windowHeight)
    {
        // Its own timer: a newer resize may have replaced the static one already
        timer.Stop();

        // The keys are copied first so that instances created or disposed by a handler do not
        // disturb the loop; TryGetValue then skips any key removed in the meantime.
        var instanceKeys = new List<string>(Instances.Keys);
        foreach (var key in instanceKeys)
        {
            if (Instances.TryGetValue(key, out var instance))
            {
                instance.WindowResize?.Invoke(windowWidth, windowHeight);
            }
        }
    }

    [JSInvokable("JSEvents.OnElementResize")]
    public static void OnElementResize(string id)
    {
        // Same debounce as the window, kept per element id so that resizes of different elements
        // do not cancel each other.
        if (elementResizeTimers.ContainsKey(id))
        {
            elementResizeTimers[id].Stop();
            elementResizeTimers[id].Dispose();
        }

        elementResizeTimers[id] = new System.Timers.Timer(250);
        elementResizeTimers[id].Elapsed += (sender, e) => OnElementResizeTimerElapsed((System.Timers.Timer)sender, id);
        elementResizeTimers[id].Start();
    }

    public static void OnElementResizeTimerElapsed(System.Timers.Timer timer, string id)
    {
        // Stopping here makes the timer fire only once.
        timer.Stop();

        var instanceKeys = new List<string>(Instances.Keys);
        foreach (var key in instanceKeys)
        {
            if (Instances.TryGetValue(key, out var instance))
            {
                instance.ElementResize?.Invoke(id);
            }
        }
    }

    /// <summary>
    /// Not debounced: every focus change goes to every instance, which filters on the id.
    /// </summary>
    [JSInvokable("JSEvents.OnElementFocusChanged")]
    public static void OnElementFocusChanged(string id, bool gotFocus)
    {
        var instanceKeys = new List<string>(Instances.Keys);
        foreach (var key in instanceKeys)
        {
            if (Instances.TryGetValue(key, out var instance))
            {
                instance.ElementFocusChanged?.Invoke(id, gotFocus);
            }
        }
    }

    /// <summary>
    /// An instance handles the event when its handler element id is among ids, so one event can
    /// reach several instances. Each of those instances gets its own parsed arguments.
    /// </summary>
    [JSInvokable("JSEvents.OnElementEventCallback")]
    public static void OnElementEventCallback(string[] ids, string[] argKeys, string[] argValues)
    {
        var instanceKeys = new List<string>(Instances.Keys);
        foreach (var key in instanceKeys)
        {
            if (Instances.TryGetValue(key, out var instance))
            {
                if (instance.HandlerElementId != null && ids.Contains(instance.HandlerElementId))
                {
                    // Each handler gets its own arguments: handling takes the related target out of them
                    var args = new JSEventArgs();
                    ParseArgs(args, argKeys, argValues);

                    // An event type that ParseEventType does not know becomes JSEvent.Unknown
                    // instead of failing.
                    var info = new JSEventInfo 
                    {
                        InitialEvent = ParseEventType(args.Type),
                        Args = args,
                        OriginalCallStackElementIds = ids
                    };

                    instance.ElementEventCallback?.Invoke(info);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OnElementEventCallback, but with mouse argument and info types; subscribers
    /// still receive it through ElementEventCallback.
    /// </summary>
    [JSInvokable("JSEvents.OnElementMouseEventCallback")]
    public static void OnElementMouseEventCallback(string[] ids, string[] argKeys, string[] argValues)
    {
        var instanceKeys = new List<string>(Instances.Keys);
        foreach (var key in instanceKeys)
        {
            if (Instances.TryGetValue(key, out var instance))
            {
                if (instance.HandlerElementId != null && ids.Contains(instance.HandlerElementId))
                {
                    var args = new JSMouseEventArgs();
                    ParseArgs(args, argKeys, argValues);

                    var info = new JSMouseEventInfo
                    {
                        InitialEvent = ParseEventType(args.Type),
                        Args = args,
                        OriginalCallStackElementIds = ids
                    };

                    instance.ElementEventCallback?.Invoke(info);
                }
            }
        }
    }

    /// <summary>
    /// Keyboard form of the same flow, delivered through ElementEventCallback.
    /// </summary>
    [JSInvokable("JSEvents.OnElementKeyboardEventCallback")]
    public static void OnElementKeyboardEventCallback(string[] ids, string[] argKeys, string[] argValues)
    {
        var instanceKeys = new List<string>(Instances.Keys);
        foreach (var key in instanceKeys)
        {
            if (Instances.TryGetValue(key, out var instance))
            {
                if (instance.HandlerElementId != null && ids.Contains(instance.HandlerElementId))
                {
                    var args = new JSKeyboardEventArgs();
                    ParseArgs(args, argKeys, argValues);

                    var info = new JSKeyboardEventInfo
                    {
                        InitialEvent = ParseEventType(args.Type),
                        Args = args,
                        OriginalCallStackElementIds = ids
                    };

                    instance.ElementEventCallback?.Invoke(info);
                }
            }
        }
    }

    /// <summary>
    /// Change-event form of the same flow, delivered through ElementEventCallback.
    /// </summary>
    [JSInvokable("JSEvents.OnElementChangeEventCallback")]
    public static void OnElementChangeEventCallback(string[] ids, string[] argKeys, string[] argValues)
    {
        var instanceKeys = new List<string>(Instances.Keys);
        foreach (var key in instanceKeys)
        {
            if (Instances.TryGetValue(key, out var instance))
            {
                if (instance.HandlerElementId != null && ids.Contains(instance.HandlerElementId))
                {
                    var args = new JSChangeEventArgs();
                    ParseArgs(args, argKeys, argValues);

                    var info = new JSChangeEventInfo
                    {
                        InitialEvent = ParseEventType(args.Type),
                        Args = args,
                        OriginalCallStackElementIds = ids
                    };

                    instance.ElementEventCallback?.Invoke(info);
                }
            }
        }
    }


    /// <summary>
    /// Fills target from parallel arrays, with argKeys[ix] paired to argValues[ix], so argValues
    /// must be at least as long as argKeys and each key must be non-empty. Properties are found on
    /// the runtime type, so derived argument classes get their own properties set as well as the
    /// base ones.
    /// </summary>
    private static void ParseArgs(JSEventArgs target, string[] argKeys, string[] argValues)
    {
        for (var ix = 0; ix < argKeys.Length; ix += 1)
        {
            // Upper-cases only the first letter: key "clientX" becomes "ClientX" and matches a
            // property of that name if the type declares one.
            var propertyName = argKeys[ix][0].ToString().ToUpper() + argKeys[ix].Substring(1);
            var property = target.GetType().GetProperty(propertyName);
            if (property != null)
            {
                // Convert.ChangeType turns the string into the property type; for example, "12"
                // set on an int property becomes 12. A value that cannot be converted throws and
                // ends the parse.
                property.SetValue(target, Convert.ChangeType(argValues[ix], property.PropertyType));
            }
            else
            {
                // Keys with no matching property are kept as strings under the capitalized name,
                // so key "foo" with value "1" is stored as UnhandledArgs["Foo"] = "1".
                target.UnhandledArgs[propertyName] = argValues[ix];
            }
        }
    }

    /// <summary>
    /// Matches DOM event names exactly as written, in lower case; any other name, including null,
    /// yields JSEvent.Unknown.
    /// </summary>
    private static JSEvent ParseEventType(string eventType)
    {
        return eventType switch
        {
            "mousedown" => JSEvent.MouseDown,
            "mouseup" => JSEvent.MouseUp,
            "click" => JSEvent.Click,
            "dblclick" => JSEvent.DoubleClick,
            "keydown" => JSEvent.KeyDown,
            "keyup" => JSEvent.KeyUp,
            "keypress" => JSEvent.KeyPress,
            "focus" => JSEvent.Focus,
            "focusin" => JSEvent.FocusIn,
            "focusout" => JSEvent.FocusOut,
            "blur" => JSEvent.Blur,
            "input" => JSEvent.Input,
            "change" => JSEvent.Change,
            "dragstart" => JSEvent.DragStart,
            "dragend" => JSEvent.DragEnd,
            "dragover" => JSEvent.DragOver,
            "drop" => JSEvent.Drop,
            "mouseover" => JSEvent.MouseOver,
            "mouseout" => JSEvent.MouseOut,
            _ => JSEvent.Unknown
        };
    }

    /// <summary>
    /// Clears only the two resize events; focus and element event subscribers stay attached.
    /// </summary>
    public void ClearEvents()
    {
        ClearWindowResize();
        ClearElementResize();
    }

    public void ClearWindowResize()
    {
        WindowResize = null;
    }

    public void ClearElementResize()
    {
        ElementResize = null;
    }

    /// <summary>
    /// Removes the registry entry for this component id, after which broadcasts stop reaching the
    /// instance; its event subscribers are not cleared.
    /// </summary>
    public void Dispose()
    {
        if(Instances != null)
        {
            Instances.TryRemove(_componentId, out _);
        }
    }
}
