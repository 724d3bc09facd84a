using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Services;
using Radzen;

namespace Qualedor.Blazor.Tests;

/// <summary>
/// Renders pages under a layout that cascades itself and sends browser events the way qualedor.js sends them.
/// </summary>
public abstract class QualedorTestContext : BunitContext
{
    protected QualedorTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSEventService.Instances.Clear();
        Services.AddRadzenComponents();
    }

    protected IRenderedComponent<TestLayout> RenderPage(RenderFragment<TestPage> content, out TestPage page)
    {
        var cut = Render<TestLayout>(p => p.Add(l => l.ChildContent, builder =>
        {
            builder.OpenComponent<TestPage>(0);
            builder.AddComponentParameter(1, nameof(TestPage.Content), content);
            builder.CloseComponent();
        }));
        page = cut.FindComponent<TestPage>().Instance;
        return cut;
    }

    /// <summary>Runs the callback as the browser's call would, on the renderer, and surfaces its exceptions.</summary>
    protected static void Dispatch(IRenderedComponent<TestLayout> cut, Action callback) => cut.InvokeAsync(callback).GetAwaiter().GetResult();

    /// <summary>Retries the assertion for up to two seconds, for what happens on a timer without rendering.</summary>
    protected static void Eventually(Action assertion)
    {
        for (var tries = 0; ; tries++)
        {
            try
            {
                assertion();
                return;
            }
            catch (Xunit.Sdk.XunitException) when (tries < 100)
            {
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>The rendered Html component whose element matches the selector.</summary>
    protected static T Html<T>(IRenderedComponent<TestLayout> cut, string selector) where T : QualedorHtmlComponentBase =>
        cut.FindComponents<T>().First(c => c.Nodes.OfType<IElement>().FirstOrDefault()?.Matches(selector) == true).Instance;

    /// <summary>The element ids from the component's element outward, innermost first, "body" last.</summary>
    protected static string[] Ids(QualedorComponentBase component)
    {
        var ids = new List<string>();
        for (var current = component; current != null; current = current.ParentComponent)
        {
            if (current is QualedorHtmlComponentBase html) ids.Add(html.MainElement.Id);
        }
        ids.Add("body");
        return ids.ToArray();
    }

    protected void Mouse(IRenderedComponent<TestLayout> cut, QualedorComponentBase target, string type, int button = 0) =>
        Dispatch(cut, () => JSEventService.OnElementMouseEventCallback(Ids(target), ["type", "button", "buttons"], [type, button.ToString(), type == "mousedown" ? "1" : "0"]));

    protected void Key(IRenderedComponent<TestLayout> cut, QualedorComponentBase target, string type, string key, bool shift = false) =>
        Dispatch(cut, () => JSEventService.OnElementKeyboardEventCallback(Ids(target), ["type", "key", "shiftKey", "altKey", "ctrlKey"], [type, key, shift ? "true" : "false", "false", "false"]));

    protected void Change(IRenderedComponent<TestLayout> cut, QualedorComponentBase target, string type, string value) =>
        Dispatch(cut, () => JSEventService.OnElementChangeEventCallback(Ids(target), ["type", "value"], [type, value]));

    /// <summary>focus or blur; the related target's id and the index of the innermost element that holds it too.</summary>
    protected void Focus(IRenderedComponent<TestLayout> cut, QualedorComponentBase target, string type, QualedorComponentBase related = null)
    {
        var ids = Ids(target);
        var keys = new List<string> { "type" };
        var values = new List<string> { type };
        if (related != null)
        {
            var relatedIds = Ids(related);
            keys.AddRange(["relatedTarget", "relatedTargetCallbackQueueIndex"]);
            values.AddRange([relatedIds[0], Array.FindIndex(ids, relatedIds.Contains).ToString()]);
        }
        Dispatch(cut, () => JSEventService.OnElementEventCallback(ids, keys.ToArray(), values.ToArray()));
    }
}
