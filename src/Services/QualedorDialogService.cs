/*
 * Manages a stack of on-screen dialogs for one page: it builds each dialog with its options, adds
 * it to a list, keeps z-order and asks the dialogs component to re-render. Callers either keep the
 * returned dialog or await Prompt, which polls the dialog's state until a button or Close sets it
 * to Confirmed or Cancelled. Button factories connect clicks back into Confirm and Close, so a
 * result flows from the clicked button into the dialog and then out of Prompt. Browser clicks
 * arrive through a static JS-invokable method and a static event that every live service instance
 * subscribes to. Dispose must be called to detach an instance from that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Qualedor.Blazor.Components;
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Qualedor.Blazor.Services;

public class QualedorDialogService : IDisposable
{
    /// <summary>
    /// Used only by MessageBox; dialogs opened through Open&lt;TComponent&gt; or Create use the
    /// other two defaults.
    /// </summary>
    public const string MessageBoxDefaultHeight = "auto";
    public const string DialogDefaultWidth = "40vw";
    public const string DialogDefaultHeight = "auto";

    /// <summary>
    /// Owning page; its LayoutPage's service is re-rendered whenever this service opens or closes a
    /// dialog.
    /// </summary>
    public QualedorPageBase Page { get; set; }

    /// <summary>
    /// Static, so a click raised from the browser reaches every instance that has subscribed and
    /// not yet been disposed; each instance checks whether the id belongs to it.
    /// </summary>
    public static event Action<string> DialogClicked;

    /// <summary>
    /// Entry point called from JavaScript with the clicked dialog's id; the identifier combines the
    /// class and method names.
    /// </summary>
    [JSInvokable(nameof(QualedorDialogService) + "." + nameof(OnDialogClicked))]
    public static void OnDialogClicked(string guid) => DialogClicked?.Invoke(guid);

    /// <summary>
    /// Holds only this page's top-level dialogs, in insertion order; stacking order is kept
    /// separately in each dialog's ZIndex.
    /// </summary>
    public List<QualedorDialog> Dialogs { get; set; } = [];

    /// <summary>
    /// Every constructor subscribes to the static click event; without a matching Dispose the
    /// instance stays referenced by that event.
    /// </summary>
    public QualedorDialogService() => DialogClicked += QualedorDialogService_DialogClicked;

    public QualedorDialogService(QualedorPageBase page)
    {
        Page = page;
        DialogClicked += QualedorDialogService_DialogClicked;
    }

    public void Dispose() => DialogClicked -= QualedorDialogService_DialogClicked;

    /// <summary>
    /// Ignores ids of other services' dialogs, and does nothing while any dialog in this list still
    /// reports it is not initialized, so clicks during setup do not reorder the stack.
    /// </summary>
    private void QualedorDialogService_DialogClicked(string guid)
    {
        if (Dialogs.Find(d => d.Id == guid) is { } dialog && !Dialogs.Any(d => !d.InitializationInfo.DialogInitialized))
        {
            BringDialogToFront(dialog);
        }
    }

    /// <summary>
    /// Returns null when no dialog in this service has the id; nested services are not searched.
    /// </summary>
    public QualedorDialog GetDialog(string guid) => Dialogs.Find(d => d.Id == guid);

    /// <summary>
    /// Gives the dialog one more than the highest ZIndex and then renumbers all of them. Example:
    /// indexes 1, 2, 3 and the dialog at 1 is raised: it gets 4, the sort gives 2, 3, 4, and
    /// renumbering yields 1, 2, 3 with that dialog on top. The render skips each dialog's content
    /// wrapper so that only the frames restack.
    /// </summary>
    public void BringDialogToFront(QualedorDialog dialog)
    {
        var max = Dialogs.Count > 0 ? Dialogs.Select(d => d.ZIndex).OrderByDescending(i => i).First() + 1 : 1;
        dialog.ZIndex = max;
        NormalizeZIndexes();
        DialogComponent?.Render(skipComponentsAndTheirChildren: Dialogs.Select(d => d?.ContentWrapper?.ComponentId).ToArray());
    }

    /// <summary>
    /// Renumbers the dialogs as 1..n in their current z-order so values stay small after repeated
    /// raises and removals. OrderBy is stable, so tied values keep list order.
    /// </summary>
    private void NormalizeZIndexes()
    {
        var dialogsOrdered = Dialogs.OrderBy(d => d.ZIndex).ToList();
        for (var i = 0; i < dialogsOrdered.Count; i++)
        {
            dialogsOrdered[i].ZIndex = i + 1;
        }
    }

    /// <summary>
    /// Copies the top-level list so that the walk does not enumerate the live Dialogs collection
    /// itself.
    /// </summary>
    public List<QualedorDialog> GetFullDialogList()
    {
        var dialogs = new List<QualedorDialog>();

        GetFullDialogList(new List<QualedorDialog>(Dialogs), dialogs);

        return dialogs;
    }

    /// <summary>
    /// Depth-first walk: each dialog is added before the dialogs owned by the page it contains, and
    /// so on through any depth of nesting.
    /// </summary>
    private static void GetFullDialogList(ICollection<QualedorDialog> parentDialogs, List<QualedorDialog> childDialogs)
    {
        foreach (var dialog in parentDialogs)
        {
            childDialogs.Add(dialog);

            if (dialog.ContainedPage is { QualedorDialogService: not null } containedPage)
            {
                GetFullDialogList(containedPage.QualedorDialogService.Dialogs, childDialogs);
            }
        }
    }

    /// <summary>
    /// Component that draws the dialogs; when it is null, opening, closing and raising change state
    /// but do not trigger a render.
    /// </summary>
    public QualedorDialogs? DialogComponent { get; set; }

    /// <summary>
    /// Opens a dialog whose body is a TComponent instance. The options are copied, so the caller's
    /// object is never changed by the defaults set below.
    /// </summary>
    public QualedorDialog Open<TComponent>(string? title = null, string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = null,
        Dictionary<string, object>? attributes = null)
        where TComponent : ComponentBase
    {
        var dialog = new QualedorDialog
        {
            Service = this,
            ParentId = parentId,
            Options = options?.Copy() ?? new(),
            ButtonsFunc = buttonsFunc,
            FocusedButtonIndex = focusedButtonIndex
        };

        // Title precedence: a title already in the options, then the argument, then a static title
        // read from TComponent when it is a page type.
        dialog.Options.TitleString ??= title ?? GetPageDialogTitle(typeof(TComponent));

        // Always replaces any Content in the options. The component receives the dialog's id as
        // DialogId, followed by each extra attribute.
        dialog.Options.Content = builder =>
        {
            builder.OpenComponent<TComponent>(0);
            builder.AddAttribute(1, "DialogId", dialog.Id);
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    builder.AddAttribute(1, attribute.Key, attribute.Value);
                }
            }

            builder.CloseComponent();
        };

        dialog.Options.InitialWidth ??= DialogDefaultWidth;
        dialog.Options.InitialHeight ??= DialogDefaultHeight;

        // Only this overload defaults InitialState; Create and MessageBox leave it as given.
        dialog.Options.InitialState ??= DialogState.Default;

        // Blocking defaults to true, cause most dialogs are blocking.
        dialog.Options.Blocking ??= true;

        // Destroy dialogs on close by default.
        dialog.Options.Persistent ??= false;

        dialog.Options.ShowTitlebar ??= true;
        dialog.Options.HasCloseButton ??= true;
        dialog.Options.CloseButtonEnabled ??= true;
        dialog.Options.HasMaximizeButton ??= true;
        dialog.Options.MaximizeButtonEnabled ??= true;
        dialog.Options.HasMinimizeButton ??= true;
        dialog.Options.MinimizeButtonEnabled ??= true;

        // ZIndex is not set here; Open gives one to blocking dialogs by raising them.
        return Open(dialog);
    }

    /// <summary>
    /// Builds and configures a dialog without adding it to Dialogs or rendering; pass the result to
    /// Open(dialog) to show it. It takes a ZIndex one above the current highest, or 1 if the list
    /// is empty.
    /// </summary>
    public QualedorDialog Create(string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = null)
    {
        var max = Dialogs.Count > 0 ? Dialogs.Select(d => d.ZIndex).OrderByDescending(i => i).First() + 1 : 1;
        var dialog = new QualedorDialog
        {
            Service = this,
            ParentId = parentId,
            Options = options?.Copy() ?? new(),
            ZIndex = max,
            ButtonsFunc = buttonsFunc,
            FocusedButtonIndex = focusedButtonIndex
        };

        dialog.Options.InitialWidth ??= DialogDefaultWidth;
        dialog.Options.InitialHeight ??= DialogDefaultHeight;

        // Blocking defaults to true, cause most dialogs are blocking.
        dialog.Options.Blocking ??= true;

        // Destroy dialogs on close by default.
        dialog.Options.Persistent ??= false;

        dialog.Options.ShowTitlebar ??= true;
        dialog.Options.HasCloseButton ??= true;
        dialog.Options.CloseButtonEnabled ??= true;
        dialog.Options.HasMaximizeButton ??= true;
        dialog.Options.MaximizeButtonEnabled ??= true;
        dialog.Options.HasMinimizeButton ??= true;
        dialog.Options.MinimizeButtonEnabled ??= true;

        return dialog;
    }

    /// <summary>
    /// Creates and opens new <see cref="QualedorDialog"/> from options specified.
    /// </summary>
    public QualedorDialog Open(string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = null)
    {
        // Create applies the defaults and Open(dialog) adds and renders, so this is the same as
        // calling both in turn.
        var dialog = Create(parentId: parentId, options: options, buttonsFunc: buttonsFunc, focusedButtonIndex: focusedButtonIndex);

        return Open(dialog);
    }

    /// <summary>
    /// Opens provided dialog.
    /// </summary>
    public QualedorDialog Open(QualedorDialog dialog)
    {
        // Add new dialog to the list of all dialogs that need to be rendered.
        Dialogs.Add(dialog);

        // Put blocking dialogs on top.
        if (dialog.Options.Blocking ?? false)
        {
            // A null Blocking counts as non-blocking here. Dialogs from the builders in this class
            // always have it set, because they default it to true.
            BringDialogToFront(dialog);
        }

        // Re-render page.
        RenderLayoutPage();

        // Rerender dialogs to show the new one.
        DialogComponent?.Render();

        return dialog;
    }

    /// <summary>
    /// Re-renders the dialogs of the layout page's service, skipping their content components, so
    /// that the layout's dialog layer reflects a change on this page. When Page or its layout is
    /// missing, nothing happens.
    /// </summary>
    private void RenderLayoutPage()
    {
        var layoutService = Page?.LayoutPage?.QualedorDialogService;

        if (layoutService?.DialogComponent is { } dialogs)
        {
            dialogs.Render(
                skipComponentsAndTheirChildren: layoutService.Dialogs.Select(d => d?.ContentWrapper?.ComponentId).ToArray());
        }
    }

    /// <summary>
    /// Error, Warning, Info and Question differ only in their icon path and, for Question, the
    /// default button set. They focus the first button unless told otherwise.
    /// </summary>
    public QualedorDialog Error(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        return MessageBox("_content/Qualedor.Blazor/images/error.svg", title, text, parentId, options, buttonsFunc, focusedButtonIndex);
    }

    /// <summary>
    /// Each Prompt variant opens the message box at once and then waits until it is confirmed or
    /// cancelled.
    /// </summary>
    public async Task<QualedorDialogResult?> ErrorPrompt(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        return await Prompt(Error(title, text, parentId, options, buttonsFunc, focusedButtonIndex));
    }

    public QualedorDialog Warning(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        return MessageBox("_content/Qualedor.Blazor/images/warning.svg", title, text, parentId, options, buttonsFunc, focusedButtonIndex);
    }

    public async Task<QualedorDialogResult?> WarningPrompt(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        return await Prompt(Warning(title, text, parentId, options, buttonsFunc, focusedButtonIndex));
    }

    public QualedorDialog Info(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        return MessageBox("_content/Qualedor.Blazor/images/info.svg", title, text, parentId, options, buttonsFunc, focusedButtonIndex);
    }

    public async Task<QualedorDialogResult?> InfoPrompt(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        return await Prompt(Info(title, text, parentId, options, buttonsFunc, focusedButtonIndex));
    }

    public QualedorDialog Question(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        // Defaults to Yes and No buttons; an explicit buttonsFunc replaces them.
        return MessageBox("_content/Qualedor.Blazor/images/question.svg", title, text, parentId, options,
            buttonsFunc ?? GetButtonSetFunc(QualedorDialogButtonSet.YesNo), focusedButtonIndex);
    }

    public async Task<QualedorDialogResult?> QuestionPrompt(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        return await Prompt(Question(title, text, parentId, options, buttonsFunc, focusedButtonIndex));
    }

    /// <summary>
    /// Shows an optional icon beside text. The body is built lazily, when the dialog renders, and
    /// is used only if the options carry no Content of their own.
    /// </summary>
    public QualedorDialog MessageBox(string icon, string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        RenderFragment content = builder =>
        {
            // With no text argument, the caller's original options ContentString is shown. It is
            // HTML-encoded before being inserted as markup, and line feeds become line breaks so
            // multi-line messages keep their layout.
            var safeText = text ?? options?.ContentString;
            var htmlText = safeText == null ? null : WebUtility.HtmlEncode(safeText).Replace("\n", "<br>");
            // The icon path is encoded too, because it is placed inside an attribute of raw
            // markup.
            var iconSrc = WebUtility.HtmlEncode(icon);

            // An empty or whitespace icon gives a centred text-only layout.
            if (!string.IsNullOrWhiteSpace(icon))
            {
                builder.AddContent(0, (MarkupString)(
                    $"<div style=\"display:flex; align-items:center;\">" +
                    $"<img draggable=\"false\" class=\"rz-button-icon-left rzi\" style=\"font-size:3rem;\" src=\"{iconSrc}\">" +
                    $"<span style=\"margin-left:1rem; font-size:1.25rem;\">{htmlText}</span>" +
                    $"</div>"));
            }
            else
            {
                builder.AddContent(0, (MarkupString)(
                    $"<div style=\"display:flex; align-items:center;\">" +
                    $"<span style=\"font-size:1.25rem; margin-left:auto; margin-right:auto;\">{htmlText}</span>" +
                    $"</div>"));
            }
        };

        var dialog = new QualedorDialog
        {
            Service = this,
            ParentId = parentId,
            Options = options?.Copy() ?? new()
        };

        dialog.Options.TitleString ??= title;
        dialog.Options.Content ??= content;

        // Picks a width in wide-character units from the length of the text argument only, so
        // ContentString fallback text always gets the smallest width. Example: 100 characters
        // falls in the <= 150 band, giving 22 and a width of calc(22 * 1.25rem + 3rem + 40px).
        int optimalWideCharCount = (text?.Length ?? 0) switch
        {
            <= 20 => 10,
            <= 30 => 15,
            <= 70 => 18,
            <= 150 => 22,
            <= 250 => 25,
            <= 350 => 30,
            <= 450 => 35,
            <= 650 => 40,
            <= 850 => 45,
            _ => 50
        };

        dialog.Options.InitialWidth ??= $"calc({optimalWideCharCount} * 1.25rem + 3rem + 40px)";
        dialog.Options.InitialHeight ??= MessageBoxDefaultHeight;

        // Blocking defaults to true, cause message box's are blocking.
        dialog.Options.Blocking ??= true;

        // Destroy dialogs on close by default.
        dialog.Options.Persistent ??= false;

        dialog.Options.ShowTitlebar ??= true;
        dialog.Options.HasCloseButton ??= true;
        dialog.Options.CloseButtonEnabled ??= true;
        // Message boxes hide maximize and minimize by default, unlike dialogs from
        // Open<TComponent> and Create.
        dialog.Options.HasMaximizeButton ??= false;
        dialog.Options.MaximizeButtonEnabled ??= true;
        dialog.Options.HasMinimizeButton ??= false;
        dialog.Options.MinimizeButtonEnabled ??= true;

        // Without a buttonsFunc, a single OK button confirms with true.
        dialog.ButtonsFunc = buttonsFunc ?? GetButtonSetFunc(QualedorDialogButtonSet.Ok);
        dialog.FocusedButtonIndex = focusedButtonIndex;

        return Open(dialog);
    }

    /// <summary>
    /// Combines Open&lt;TComponent&gt; and Prompt(dialog); the component closes or confirms the
    /// dialog through this service, using the DialogId it receives.
    /// </summary>
    public async Task<QualedorDialogResult?> Prompt<TComponent>(string? title = null,
        string? parentId = null,
        QualedorDialogOptions? options = null, Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = null,
        Dictionary<string, object>? attributes = null)
        where TComponent : ComponentBase
    {
        var dialog = Open<TComponent>(title, parentId, options, buttonsFunc, focusedButtonIndex, attributes);

        return await Prompt(dialog);
    }

    /// <summary>
    /// Opens new dialog with options specified and pauses execution until it's confirmed or cancelled by user.
    /// Returns <see cref="QualedorDialogResult"/> object that can return different kind of information from user like strings or checkboxes, etc.
    /// </summary>
    public async Task<QualedorDialogResult?> Prompt(string? title = null, string? text = null,
        string? parentId = null,
        QualedorDialogOptions? options = null,
        Func<QualedorDialog, List<QualedorDialogButton>>? buttonsFunc = null, int? focusedButtonIndex = 0)
    {
        // This copies the options before filling in title and text; Open then copies them again
        // inside Create.
        options = options?.Copy() ?? new();

        options.TitleString ??= title;
        options.ContentString ??= text;

        // Defaults to OK and Cancel, so the awaited result is non-null on OK and null on Cancel.
        var dialog = Open(parentId, options, buttonsFunc ?? GetButtonSetFunc(QualedorDialogButtonSet.OkCancel), focusedButtonIndex);

        return await Prompt(dialog);
    }

    /// <summary>
    /// Pauses execution until dialog is confirmed or cancelled by user.
    /// Returns <see cref="QualedorDialogResult"/> object that can return different kind of information from user like strings or checkboxes, etc.
    /// </summary>
    public async Task<QualedorDialogResult?> Prompt(QualedorDialog dialog)
    {
        // Renders first so the dialog is on screen before waiting starts.
        DialogComponent?.Render();

        // Polls every 25 ms and returns only after a button, Confirm or Close has settled the
        // state. A dialog that is never closed leaves the awaiting caller suspended.
        while (dialog.State is not DialogState.Confirmed and not DialogState.Cancelled)
        {
            await Task.Delay(25);
        }

        // Cancelled gives null; Confirmed wraps whatever Result was set, including false from a No
        // button.
        return dialog.State == DialogState.Cancelled ? null : new QualedorDialogResult(dialog.Result);
    }

    /// <summary>
    /// An unknown id, or one that belongs to a nested service, is silently ignored; the same
    /// applies to Close(string).
    /// </summary>
    public void Confirm(string guid, object? result = null)
    {
        if (Dialogs.Find(d => d.Id == guid) is { } dialog)
        {
            Confirm(dialog, result);
        }
    }

    public void Confirm(QualedorDialog dialog, object? result = null)
    {
        // The state is set before Close, so Close keeps Confirmed instead of marking the dialog
        // Cancelled. Children are always closed.
        dialog.State = DialogState.Confirmed;
        dialog.Result = result;
        Close(dialog, true);
    }

    public void Close(string guid, bool closeChildren = true)
    {
        if (Dialogs.Find(d => d.Id == guid) is { } dialog)
        {
            Close(dialog, closeChildren);
        }
    }

    /// <summary>
    /// Closes dialog and puts it in cancelled state if not confirmed earlier.
    /// </summary>
    public void Close(QualedorDialog dialog, bool closeChildren = true)
    {
        // Children go first, and each one is closed through this same method, so whole subtrees
        // are removed before their parent.
        if (closeChildren)
        {
            CloseChildDialogs(dialog.Id);
        }

        // A dialog closed without being confirmed counts as cancelled, which ends any Prompt that
        // is waiting on it.
        if (dialog.State is not DialogState.Confirmed and not DialogState.Cancelled)
        {
            dialog.State = DialogState.Cancelled;
        }

        // Marks a page hosted inside the dialog as closed, so that page can tell it is no longer
        // shown.
        if (dialog.ContainedPage != null)
        {
            dialog.ContainedPage.IsClosed = true;
        }

        Dialogs.Remove(dialog);

        // The remaining dialogs are renumbered 1..n so that no gap is left by the removal.
        NormalizeZIndexes();

        DialogComponent?.Render(skipComponentsAndTheirChildren: Dialogs.Select(d => d?.ContentWrapper?.ComponentId).ToArray());

        RenderLayoutPage();

        // The dialog's own close callback runs last, after it has left the list and both renders
        // have been requested.
        dialog.OnDialogClosed();
    }

    public void CloseNonPersistentDialogs()
    {
        // Only dialogs with Persistent explicitly false are closed; null does not match. Each loop
        // here iterates over a snapshot because Close removes items from Dialogs.
        foreach (var dialog in new List<QualedorDialog>(Dialogs.Where(d => d.Options.Persistent == false)))
        {
            Close(dialog, false);
        }
    }

    public void CloseAllDialogs()
    {
        // Children are not closed separately because every dialog in this list is closed anyway.
        foreach (var dialog in new List<QualedorDialog>(Dialogs))
        {
            Close(dialog, false);
        }
    }

    /// <summary>
    /// Matches only dialogs in this service whose ParentId equals the given id; recursive is passed
    /// on as each child's closeChildren.
    /// </summary>
    public void CloseChildDialogs(string parentGuid, bool recursive = true)
    {
        foreach (var dialog in new List<QualedorDialog>(Dialogs.Where(d => d.ParentId == parentGuid)))
        {
            Close(dialog, recursive);
        }
    }

    /// <summary>
    /// Builds one standard button bound to a dialog. OK and Yes confirm with true, No confirms with
    /// false, and Cancel closes the dialog so that it ends as Cancelled. Any other value returns
    /// null.
    /// </summary>
    public QualedorDialogButton? GetButton(QualedorDialogStandardButton button, QualedorDialog dialog, ButtonAlignment buttonAlignment = ButtonAlignment.Center, string? contentStringOverride = null)
    {
        if (button == QualedorDialogStandardButton.Ok)
        {
            return new QualedorDialogButton()
            {
                Alignment = buttonAlignment,
                ContentString = contentStringOverride ?? "ОК",
                Click = () => Confirm(dialog, true)
            };
        }

        if (button == QualedorDialogStandardButton.Cancel)
        {
            return new QualedorDialogButton()
            {
                Alignment = buttonAlignment,
                ContentString = contentStringOverride ?? "Отказ",
                Click = () => Close(dialog, true)
            };
        }

        if (button == QualedorDialogStandardButton.Yes)
        {
            return new QualedorDialogButton()
            {
                Alignment = buttonAlignment,
                ContentString = contentStringOverride ?? "Да",
                Click = () => Confirm(dialog, true)
            };
        }

        if (button == QualedorDialogStandardButton.No)
        {
            return new QualedorDialogButton()
            {
                Alignment = buttonAlignment,
                ContentString = contentStringOverride ?? "Не",
                Click = () => Confirm(dialog, false)
            };
        }

        return null;
    }

    /// <summary>
    /// Returns a factory, so buttons are created per dialog when the func is called. Label
    /// overrides apply by position, and missing entries keep the defaults. Example: YesNoCancel
    /// with one override labels only Yes.
    /// </summary>
    public Func<QualedorDialog, List<QualedorDialogButton>> GetButtonSetFunc(QualedorDialogButtonSet buttonSet, ButtonAlignment buttonAlignment = ButtonAlignment.Center, string[]? contentStringOverrides = null)
    {
        if (buttonSet == QualedorDialogButtonSet.Empty)
        {
            return dialog => [];
        }

        if (buttonSet == QualedorDialogButtonSet.Ok)
        {
            return dialog =>
            [
                GetButton(QualedorDialogStandardButton.Ok, dialog, buttonAlignment, contentStringOverrides is { Length: >= 1 } ? contentStringOverrides[0] : null),
            ];
        }

        if (buttonSet == QualedorDialogButtonSet.OkCancel)
        {
            return dialog =>
            [
                GetButton(QualedorDialogStandardButton.Ok, dialog, buttonAlignment, contentStringOverrides is { Length: >= 1 } ? contentStringOverrides[0] : null),
                GetButton(QualedorDialogStandardButton.Cancel, dialog, buttonAlignment, contentStringOverrides is { Length: >= 2 } ? contentStringOverrides[1] : null)
            ];
        }

        if (buttonSet == QualedorDialogButtonSet.YesNo)
        {
            return dialog =>
            [
                GetButton(QualedorDialogStandardButton.Yes, dialog, buttonAlignment, contentStringOverrides is { Length: >= 1 } ? contentStringOverrides[0] : null),
                GetButton(QualedorDialogStandardButton.No, dialog, buttonAlignment, contentStringOverrides is { Length: >= 2 } ? contentStringOverrides[1] : null)
            ];
        }

        if (buttonSet == QualedorDialogButtonSet.YesNoCancel)
        {
            return dialog =>
            [
                GetButton(QualedorDialogStandardButton.Yes, dialog, buttonAlignment, contentStringOverrides is { Length: >= 1 } ? contentStringOverrides[0] : null),
                GetButton(QualedorDialogStandardButton.No, dialog, buttonAlignment, contentStringOverrides is { Length: >= 2 } ? contentStringOverrides[1] : null),
                GetButton(QualedorDialogStandardButton.Cancel, dialog, buttonAlignment, contentStringOverrides is { Length: >= 3 } ? contentStringOverrides[2] : null)
            ];
        }

        // Any set not handled above is rejected here.
        throw new ArgumentOutOfRangeException(nameof(buttonSet));
    }
    /// <summary>
    /// Reads the static PageDialogTitle property through reflection and falls back to MenuName.
    /// Types that do not derive from QualedorPageBase always give null.
    /// </summary>
    public string? GetPageDialogTitle(Type page)
    {
        if (!page.IsSubclassOf(typeof(QualedorPageBase)))
            return null;

        return page.GetProperty("PageDialogTitle")?.GetValue(null)?.ToString() ?? page.GetProperty("MenuName")?.GetValue(null)?.ToString();
    }
}
