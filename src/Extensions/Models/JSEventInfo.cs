using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Extensions.Enums;
using Microsoft.AspNetCore.Components;

namespace Qualedor.Blazor.Extensions.Models;

/// <summary>
/// A browser event on its way along the call stack: the components of the elements from the event's target outward.
/// </summary>
public class JSEventInfo
{
    public JSEvent InitialEvent { get; set; }
    public JSEventArgs Args { get; set; }
    public string[] OriginalCallStackElementIds { get; set; }

    private List<JSEventCallStackItem> _callStack = new();
    public List<JSEventCallStackItem> CallStack
    {
        get => _callStack;
        // A null assignment becomes an empty list, so CallStack is never null.
        set => _callStack = value ?? new();
    }
    public int CallStackIndex { get; set; }
    /// <summary>
    /// Throws when CallStack is empty or the index is past its end.
    /// </summary>
    public JSEventCallStackItem CurrentItem => CallStack[CallStackIndex];
    public QualedorComponentBase Sender { get; set; }

    /// <summary>
    /// Ends the walk: no component further out gets the event (the current item stays).
    /// </summary>
    public void StopPropagation()
    {
        // Keeps items 0 to CallStackIndex: with 5 items and index 1, three are removed.
        if (CallStackIndex < CallStack.Count)
            CallStack.RemoveRange(CallStackIndex + 1, CallStack.Count - CallStackIndex - 1);
    }

    /// <summary>
    /// Passes over the rest of the call stack that belongs to the component or to its children.
    /// </summary>
    public void StopPropagationWithinComponent(QualedorComponentBase component)
    {
        var components = component.GetFullChildComponentList();
        components.Add(component);

        // Advances over null items and items of the component or its children, stopping before the
        // first other one. For [A, A-child, null, B] from index 0 with A, it ends at 2.
        while (CallStackIndex + 1 < CallStack.Count
               && (CallStack[CallStackIndex + 1] == null || components.Contains(CallStack[CallStackIndex + 1].Component)))
        {
            CallStackIndex++;
        }
    }
}

public class JSMouseEventInfo : JSEventInfo
{
    public new JSMouseEventArgs Args
    {
        get => (JSMouseEventArgs)base.Args;
        set => base.Args = value;
    }
}

public class JSKeyboardEventInfo : JSEventInfo
{
    public new JSKeyboardEventArgs Args
    {
        get => (JSKeyboardEventArgs)base.Args;
        set => base.Args = value;
    }

    public JSKeyboardEventInfo()
    {
    }

    /// <summary>
    /// An event raised by .NET itself for one component and its element.
    /// </summary>
    public JSKeyboardEventInfo(JSEvent jsEvent, QualedorComponentBase component, ElementReference element)
    {
        // CallStackIndex stays 0, so CurrentItem is the one item added here. Args is left for the
        // caller to set.
        InitialEvent = jsEvent;
        OriginalCallStackElementIds = new[] { element.Id };
        CallStack.Add(new JSEventCallStackItem { Component = component, Element = element, Event = jsEvent });
        Sender = component;
    }
}

public class JSChangeEventInfo : JSEventInfo
{
    public new JSChangeEventArgs Args
    {
        get => (JSChangeEventArgs)base.Args;
        set => base.Args = value;
    }
}

public class JSEventCallStackItem
{
    public QualedorComponentBase Component { get; set; }
    public ElementReference Element { get; set; }
    public JSEvent Event { get; set; }
}
