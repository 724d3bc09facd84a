/*
 * Holds the state of one dialog, together with the plain option, style, button and result types
 * that go with it. A dialog gets a fresh GUID id, creates its options and initialization flags
 * lazily on first read, and records its previous state on each state change. Its button list is
 * rebuilt from ButtonsFunc whenever that function is set, and its three events are raised only
 * through the matching On methods.
 */
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Components.Html;
using Microsoft.AspNetCore.Components;

namespace Qualedor.Blazor.Services;

public class QualedorDialog
{
    /// <summary>
    /// A new GUID per instance; it is init-only, so it stays fixed after construction.
    /// </summary>
    public string Id { get ; init; } = Guid.NewGuid().ToString();
    public ElementReference Element { get; set; }
    public string ParentId { get; init; }
    public Div ContentWrapper { get; set; }
    public QualedorPageBase ContainedPage { get; set; }
    public QualedorDialogService Service { get; set; }

    private QualedorDialogOptions _options;
    /// <summary>
    /// Reading never returns null: if null was assigned, the next read creates a fresh empty
    /// instance.
    /// </summary>
    public QualedorDialogOptions Options
    {
        get
        {
            if (_options == null)
            {
                _options = new QualedorDialogOptions();
            }

            return _options;
        }
        set
        {
            _options = value;
        }
    }

    private QualedorDialogInitializationInfo _initializationInfo;
    /// <summary>
    /// Same lazy pattern as Options, so flags can be set without a null check.
    /// </summary>
    public QualedorDialogInitializationInfo InitializationInfo
    {
        get
        {
            if (_initializationInfo == null)
            {
                _initializationInfo = new QualedorDialogInitializationInfo();
            }

            return _initializationInfo;
        }

        set
        {
            _initializationInfo = value;
        }
    }

    private DialogState _previousState = default(DialogState);
    public DialogState PreviousState 
    {
        get
        {
            return _previousState;
        }
    }


    private DialogState _state = default(DialogState);
    /// <summary>
    /// Every assignment moves the old value into PreviousState, even if the same value is assigned
    /// again; after setting Default and then Maximized, PreviousState is Default.
    /// </summary>
    public DialogState State
    {
        get
        {
            return _state;
        }
        set
        {
            _previousState = _state;
            _state = value;
        }
    }

    public int ZIndex {  get; set; } = 1;

    /// <summary>
    /// Any other state counts as not shown.
    /// </summary>
    public bool IsShown => State == DialogState.Default || State == DialogState.Maximized;

    public object Result { get; set; }

    public event Action DialogInitialized;
    public void OnDialogInitialized() => DialogInitialized?.Invoke();
    
    public event Action DialogClosed;
    public void OnDialogClosed() => DialogClosed?.Invoke();
    
    public event Action DialogFocused;
    public void OnDialogFocused() => DialogFocused?.Invoke();
    

    private Func<QualedorDialog, List<QualedorDialogButton>> _buttonsFunc;
    public Func<QualedorDialog, List<QualedorDialogButton>> ButtonsFunc 
    {
        get 
        {
            return _buttonsFunc;
        }
        // Setting the function rebuilds Buttons at once and passes this dialog to it, so the
        // function can read the dialog's current properties.
        set 
        {
            _buttonsFunc = value;
            InitButtons();
        }
    }
    public List<QualedorDialogButton> Buttons { get; set; } = new List<QualedorDialogButton>();

    public bool HasButtons => Buttons != null && Buttons.Count > 0;

    public int? FocusedButtonIndex { get; set; }

    /// <summary>
    /// With no ButtonsFunc set yet, InitButtons sets Buttons to null, overriding the empty-list
    /// initializer; this is why HasButtons checks for null.
    /// </summary>
    public QualedorDialog()
    {
        InitButtons();
    }

    public void InitButtons()
    {
        // Replaces the whole list; FocusedButtonIndex is left unchanged even if the new list is
        // shorter.
        Buttons = ButtonsFunc?.Invoke(this);
    }
}

public class QualedorDialogOptions
{
    public string TitleString { get; set; }
    public RenderFragment Title { get; set; }
    public string ContentString { get; set; }
    public RenderFragment Content { get; set; }
    public string InitialWidth { get; set; }
    public string InitialHeight { get; set; }
    /// <summary>
    /// The nullable members let null mean "not set", as distinct from false or an explicit state.
    /// </summary>
    public DialogState? InitialState { get; set; }

    public QualedorDialogStyles Styles { get; set; }

    public bool? Blocking { get; set; }
    public bool? Persistent { get; set; }
    public bool? ShowTitlebar { get; set; }

    public bool? HasCloseButton { get; set; }
    public bool? CloseButtonEnabled { get; set; }

    public bool? HasMaximizeButton { get; set; }
    public bool? MaximizeButtonEnabled { get; set; }

    public bool? HasMinimizeButton { get; set; }
    public bool? MinimizeButtonEnabled { get; set; }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the nullable values are copied, but the copy shares
    /// the same Styles object and render fragments.
    /// </summary>
    public QualedorDialogOptions Copy() => (QualedorDialogOptions)MemberwiseClone();
}

/// <summary>
/// Flags that record which setup steps of a dialog are done; each starts false.
/// </summary>
public class QualedorDialogInitializationInfo
{
    public bool PositionInitialized { get; set; }
    public bool DragInitialized { get; set; }
    public bool ResizeInitialized { get; set; }
    public bool ClickInitialized { get; set; }
    public bool DialogFocused { get; set; }
    public bool DialogInitialized { get; set; }
    public bool ButtonFocused { get; set; }
}

public class QualedorDialogStyles
{
    public string OverlayClass { get; set; }
    public string OverlayStyle { get; set; }

    public string DialogClass { get; set; }
    public string DialogStyle { get; set; }

    public string TitleBarClass { get; set; }
    public string TitleBarStyle { get; set; }

    public string ButtonBarClass { get; set; }
    public string ButtonBarStyle { get; set; }
}

public class QualedorDialogButton
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public ElementReference Element { get; set; }
    public string ContentString { get; set; }
    public RenderFragment Content { get; set; }
    public ButtonAlignment Alignment { get; set; }
    public Action Click { get; set; }
}

/// <summary>
/// Wraps any value, including null, as the dialog's outcome.
/// </summary>
public class QualedorDialogResult
{
    public QualedorDialogResult(object value)
    {
        Value = value;
    }

    public object Value { get; set; }
}
