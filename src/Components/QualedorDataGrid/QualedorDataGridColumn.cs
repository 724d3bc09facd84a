using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Qualedor.Blazor.Components.QualedorDataGrid;

/// <summary>
/// Base DataGrid column component.
/// </summary>
/// <typeparam name="TItem">Generic type parameter.</typeparam>
public class QualedorDataGridColumn<TItem> : ComponentBase, IDisposable
{
    #region injects
    [Inject] public IJSRuntime JS { get; private set; }
    #endregion

    /// <inheritdoc cref="Title" select="summary" />
    [Parameter] public string ReferenceName { get; set; }
    /// <summary>
    /// Column unique Id.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString();
    /// <summary>
    /// Column title.
    /// </summary>
    [Parameter] public string Title { get; set; }
    /// <summary>
    /// Column tooltip.
    /// </summary>
    [Parameter] public string Tooltip { get; set; }
    /// <summary>
    /// Placeholder text shown on column search bar.
    /// </summary>
    [Parameter] public string SearchBarPlaceholder { get; set; }
    /// <summary>
    /// Column item object property.
    /// </summary>
    [Parameter] public string Property { get; set; }
    /// <summary>
    /// Column header string style.
    /// </summary>
    [Parameter] public string HeaderStyle { get; set; }
    /// <summary>
    /// Column cell wrapper string style.
    /// </summary>
    [Parameter] public string CellWrapperStyle { get; set; }
    /// <summary>
    /// Column header string class.
    /// </summary>
    [Parameter] public string HeaderClass { get; set; }
    /// <summary>
    /// Column cell wrapper string class.
    /// </summary>
    [Parameter] public string CellWrapperClass { get; set; }
    private ColumnWidth _minWidth = ColumnWidth.Default();
    /// <summary>
    /// Column minimum width.
    /// </summary>
    [Parameter] public ColumnWidth MinWidth
    {
        get => _minWidth;
        set
        {
            if (_minWidth != value)
            {
                _minWidth = value;
            }
        }
    }
    private ColumnWidth _width = ColumnWidth.Default();
    /// <summary>
    /// Column width.
    /// </summary>
    [Parameter] public ColumnWidth Width
    {
        get => _width;
        set
        {
            if (_width != value)
            {
                _width = value;
            }
        }
    }
    private ColumnWidth _maxWidth = ColumnWidth.Default();
    /// <summary>
    /// Column maxiumum width.
    /// </summary>
    [Parameter] public ColumnWidth MaxWidth
    {
        get => _maxWidth;
        set
        {
            if (_maxWidth != value)
            {
                _maxWidth = value;
            }
        }
    }
    /// <summary>
    /// Flag.<br/>
    /// False: column won't be rendered.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; } = true;
    /// <summary>
    /// Flag.<br/>
    /// True: column will have grip on header.
    /// </summary>
    [Parameter] public bool IsResizable { get; set; } = true;
    private Func<QualedorDataGrid<TItem>.CellInfo, object> _valueDefaultFormat;
    /// <summary>
    /// Function to be executed when value object is created and/or currentValue is changed.<br/>
    /// Return the value of cellInfo.CurrentValue formatted to string.<br/>
    /// Used also as Tooltip default if different (see Tooltip).
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, object> ValueDefaultFormat
    {
        get => _valueDefaultFormat;
        set
        {
            if (_valueDefaultFormat != value)
            {
                _valueDefaultFormat = value;
            }
        }
    }
    private Func<QualedorDataGrid<TItem>.CellInfo, object> _valueEditFormat;
    /// <summary>
    /// Function to be executed when editing.<br/>
    /// Return the value of cellInfo.CurrentValue formatted in editable form<br/>
    /// Used also as Tooltip during edit if different (see TooltipEditFormat).
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, object> ValueEditFormat
    {
        get => _valueEditFormat;
        set
        {
            if (_valueEditFormat != value)
            {
                _valueEditFormat = value;
            }
        }
    }
    private Func<QualedorDataGrid<TItem>.CellInfo, object> _valuePrintFormat;
    /// <summary>
    /// Function to be executed when printing rows.<br/>
    /// Return the value of cellInfo.CurrentValue formatted for exporting in Excel or PDF.
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, object> ValuePrintFormat
    {
        get => _valuePrintFormat;
        set
        {
            if (_valuePrintFormat != value)
            {
                _valuePrintFormat = value;
            }
        }
    }
    private Func<QualedorDataGrid<TItem>.CellInfo, object> _tooltipDefaultFormat;
    /// <summary>
    /// Function to be executed when value object is created and/or currentValue is changed.<br/>
    /// Return the value of cellInfo.CurrentValue formatted to string.
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, object> TooltipDefaultFormat
    {
        get => _tooltipDefaultFormat;
        set
        {
            if (_tooltipDefaultFormat != value)
            {
                _tooltipDefaultFormat = value;
            }
        }
    }
    private Func<QualedorDataGrid<TItem>.CellInfo, object> _tooltipEditFormat;
    /// <summary>
    /// Function to be executed when editing.<br/>
    /// Return the value of cellInfo.CurrentValue formatted in editable form
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, object> TooltipEditFormat
    {
        get => _tooltipEditFormat;
        set
        {
            if (_tooltipEditFormat != value)
            {
                _tooltipEditFormat = value;
            }
        }
    }
    /// <summary>
    /// By default no cell is editable until a function is supplied.
    /// </summary>
    private Func<QualedorDataGrid<TItem>.CellInfo, bool> _editable = (_) => false;
    /// <summary>
    /// Function executed every copy created from item object to determine either if the cell value is editable or not<br/>
    /// Display default format if false, edit format if true<br/>
    /// Return true if it is editable, false if not
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, bool> Editable
    {
        get => _editable;
        set
        {
            if (_editable != value)
            {
                _editable = value;
            }
        }
    }
    /// <summary>
    /// The step defaults to 1 in each direction.
    /// </summary>
    private Func<QualedorDataGrid<TItem>.CellInfo, decimal> _determineStepUp = (_) => 1;
    /// <summary>
    /// Function to be executed when the integer value is increased by pressing the up button.<br/>
    /// Return the value of the increment by which integer value is increseased.
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, decimal> DetermineStepUp
    {
        get => _determineStepUp;
        set
        {
            if (_determineStepUp != value)
            {
                _determineStepUp = value;
            }
        }
    }
    private Func<QualedorDataGrid<TItem>.CellInfo, decimal> _determineStepDown = (_) => 1;
    /// <summary>
    /// Function to be executed when the integer value is decreased by pressing the down button.<br/>
    /// Return the value of the decrement by which integer value is decreased.
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, decimal> DetermineStepDown
    {
        get => _determineStepDown;
        set
        {
            if (_determineStepDown != value)
            {
                _determineStepDown = value;
            }
        }
    }
    protected object _minValue;
    /// <summary>
    /// The minimum value allowed, applies to integer values only, ignored for strings and dates.
    /// </summary>
    [Parameter] public object MinValue
    {
        get => _minValue;
        set
        {
            if (!CSUtils.NullableEquals(value, _minValue))
            {
                _minValue = value;
            }
        }
    }
    protected object _maxValue;
    /// <summary>
    /// The maximum value allowed, applies to integer values only, ignored for strings and dates.
    /// </summary>
    [Parameter] public object MaxValue
    {
        get => _maxValue;
        set
        {
            if (!CSUtils.NullableEquals(value, _maxValue))
            {
                _maxValue = value;
            }
        }
    }
    private RenderFragment<QualedorDataGrid<TItem>.CellInfo> _cellTemplate;
    /// <summary>
    /// Fragment to be used as template for the display cell.<br/>
    /// Available through CellInfo parameter.
    /// </summary>
    [Parameter] public RenderFragment<QualedorDataGrid<TItem>.CellInfo> CellTemplate
    {
        get => _cellTemplate;
        set
        {
            if (_cellTemplate != value)
            {
                _cellTemplate = value;
            }
        }
    }
    private RenderFragment<QualedorDataGrid<TItem>.CellInfo> _cellEditTemplate;
    /// <summary>
    /// Fragment to be used as template for the edit cell.<br/>
    /// Available through CellInfo parameter.
    /// </summary>
    [Parameter] public RenderFragment<QualedorDataGrid<TItem>.CellInfo> CellEditTemplate
    {
        get => _cellEditTemplate;
        set
        {
            if (_cellEditTemplate != value)
            {
                _cellEditTemplate = value;
            }
        }
    }
    private Func<QualedorDataGrid<TItem>.CellInfo, string> _determineCellStyle;
    /// <summary>
    /// Function to be executed when determining cell style.<br/>
    /// Return the string to be added as an additional style of the cell component.
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, string> DetermineCellStyle
    {
        get => _determineCellStyle;
        set
        {
            if (_determineCellStyle != value)
            {
                _determineCellStyle = value;
            }
        }
    }
    private Func<QualedorDataGrid<TItem>.CellInfo, string> _determineCellClass;
    /// <summary>
    /// Function to be executed when determining cell class.<br/>
    /// Return the string to be added as an additional class of the cell component.
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, string> DetermineCellClass
    {
        get => _determineCellClass;
        set
        {
            if (_determineCellClass != value)
            {
                _determineCellClass = value;
            }
        }
    }
    private List<QualedorDataGrid<TItem>.Filter> _filters = new()
        {
            new()
            {
                Title = "Съдържа",
                Predicate = (cellInfo, value) =>
                {
                    // A null search value matches every row. Otherwise it is a case-insensitive
                    // substring test on both values' ToString(), and a null cell value never
                    // matches. For example, "ab" matches "xABy".
                    return value == null || cellInfo.Value?.ToString()?.Contains(value.ToString(), StringComparison.OrdinalIgnoreCase) == true;
                }
            }
        };
    /// <summary>
    /// Filters list for the column search bar.
    /// </summary>
    [Parameter]
    public List<QualedorDataGrid<TItem>.Filter> Filters
    {
        get => _filters;
        set
        {
            if (_filters != value)
            {
                _filters = value;
            }
        }
    }
    /// <summary>
    /// By default rows sort on the cell's own value.
    /// </summary>
    private Func<QualedorDataGrid<TItem>.CellInfo, object> _sortingKeySelector = (cellInfo) => cellInfo.Value;
    /// <summary>
    /// Function to be executed when sorting.<br/>
    /// Return the object to be used as a sorting key.<br/>
    /// char, string, datetime and common numeric types are supported.
    /// </summary>
    [Parameter] public Func<QualedorDataGrid<TItem>.CellInfo, object> SortingKeySelector
    {
        get => _sortingKeySelector;
        set
        {
            if (_sortingKeySelector != value)
            {
                _sortingKeySelector = value;
            }
        }
    }
    private Action<QualedorDataGrid<TItem>.CellInfo> _onCellIsInEditChange;
    /// <summary>
    /// Action to be executed when CellInfo.IsInEdit change.<br/>
    /// Input parameter is basically the cell info object.
    /// </summary>
    [Parameter]
    public Action<QualedorDataGrid<TItem>.CellInfo> OnCellIsInEditChange
    {
        get => _onCellIsInEditChange;
        set
        {
            if (_onCellIsInEditChange != value)
            {
                _onCellIsInEditChange = value;
            }
        }
    }
    private Action<QualedorDataGrid<TItem>.CellInfo, object> _onEditConfirm;
    /// <summary>
    /// Action to be executed when editing is confirmed.<br/>
    /// Input parameters are basically the cell info object, and the confirmed edit value.
    /// </summary>
    [Parameter]
    public Action<QualedorDataGrid<TItem>.CellInfo, object> OnEditConfirm
    {
        get => _onEditConfirm;
        set
        {
            if (_onEditConfirm != value)
            {
                _onEditConfirm = value;
            }
        }
    }
    private Action<QualedorDataGrid<TItem>.CellInfo> _onCellDoubleClick;
    /// <summary>
    /// Action to be executed when the cell is double clicked.<br/>
    /// Input parameter is basically the cell info object.
    /// </summary>
    [Parameter]
    public Action<QualedorDataGrid<TItem>.CellInfo> OnCellDoubleClick
    {
        get => _onCellDoubleClick;
        set
        {
            if (_onCellDoubleClick != value)
            {
                _onCellDoubleClick = value;
            }
        }
    }
    private QualedorDataGrid<TItem> _dataGrid = null;
    /// <summary>
    /// Parent data grid.
    /// </summary>
    [CascadingParameter]
    public QualedorDataGrid<TItem> DataGrid {
        get => _dataGrid;
        set
        {
            if (_dataGrid != value)
            {
                _dataGrid = value;
            }
        }
    }
    /// <summary>
    /// Column item object property type.
    /// </summary>
    public Type TProperty => typeof(TItem).GetProperty(Property).PropertyType;
    /// <summary>
    /// Re-render the component visually.
    /// </summary>
    public void Render() => InvokeAsync(StateHasChanged);

    protected override void OnInitialized()
    {
        // The column only works as a child of a QualedorDataGrid<TItem> that cascades itself.
        // Without that grid there is nothing to register with, so it fails right away instead of
        // at the first render.
        if (DataGrid == null)
            throw new InvalidOperationException("QualedorDataGridColumn must be used within QualedorDataGrid with the same TItem type.");

        var columnReference = new QualedorDataGrid<TItem>.Column();
        SetColumnReferenceValues(columnReference);

        // Set here because SetParametersAsync calls OnInitialized itself. The flag keeps that call
        // to the first parameter set only.
        initiallized = true;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The SetParametersAsync override does not call base, so the framework's lifecycle calls are
    /// not made for this component. This flag stands in for its "already initialized" state.
    /// </summary>
    public bool initiallized = false;
    /// <summary>
    /// Only requests a re-render when at least one parameter really changed. A parent render that
    /// passes equal values does not redraw the column, and neither do lambdas that
    /// ActionOrFuncEquals treats as equal.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        bool changingParameters = false;
        foreach (var parameter in parameters)
        {
            // Parameter names are matched case-insensitively. Names with no public instance
            // property here are skipped by the change check, but they are still assigned below.
            var property = GetType().GetProperty(parameter.Name, BindingFlags.Public  | BindingFlags.Instance | BindingFlags.IgnoreCase);

            if (property != null)
            {
                var currentValue = property.GetValue(this);
                var newValue = parameter.Value;

                // ChildContent is ignored, so a new child fragment alone never counts as a change.
                // The loop stops at the first real difference.
                if (!CSUtils.NullableEquals(currentValue, newValue) && !Extensions.Utils.ActionOrFuncEquals(currentValue, newValue) && parameter.Name != "ChildContent")
                {
                    changingParameters = true;
                    break;
                }
            }
        }

        // Must come after the comparison, because the comparison reads the old property values.
        parameters.SetParameterProperties(this);

        if (!initiallized)
        {
            OnInitialized();
            // The async lifecycle tasks are started without being awaited, so this method does not
            // wait for them.
            _ = OnInitializedAsync();
        }

        OnParametersSet();
        _ = OnParametersSetAsync();
        if (changingParameters)
        {
            // Only parameter changes trigger this render. OnAfterRenderAsync then copies the new
            // values into the grid's column.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Runs after every render and keeps the grid's Column entry in step with this component's
    /// parameters.
    /// </summary>
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        QualedorDataGrid<TItem>.Column column = DataGrid.Columns.FirstOrDefault(c => c.Id == Id);
        if (column == null && ReferenceName != null)
        {
            // Fallback when the Id is not found. It reclaims a column that a disposed component
            // marked unavailable and that has the same ReferenceName. A null ReferenceName never
            // reclaims.
            column = DataGrid.Columns.FirstOrDefault(c => !c.IsAvailable && c.ReferenceName == ReferenceName);
        }

        // First registration. The resize is queued for the grid's next render, so it runs after
        // the grid has rendered with the added column.
        if (column == null)
        {
            var columnReference = new QualedorDataGrid<TItem>.Column();
            SetColumnReferenceValues(columnReference);
            DataGrid.AddColumn(columnReference);

            void GridResize() => DataGrid.ResizeVisibleColumns();
            DataGrid.AfterNextRender += GridResize;

            DataGrid.Render();
        }
        else
        {
            var columnReference = new QualedorDataGrid<TItem>.Column();
            SetColumnReferenceValues(columnReference);

            // Comparing a fresh snapshot first means the grid is only flagged and re-rendered when
            // a value differs. Without this check, every column render would re-render the grid.
            if (!column.Equals(columnReference))
            {
                // Values are copied into the existing instance rather than replacing it, so the
                // grid keeps the same Column object.
                SetColumnReferenceValues(column);
                DataGrid.ColumnsChanged = true;

                void GridResize() => DataGrid.ResizeVisibleColumns();
                DataGrid.AfterNextRender += GridResize;

                DataGrid.Render();
            }
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Copies every parameter onto the grid-side column. IsAvailable is set to true, which also
    /// reactivates a reclaimed column.
    /// </summary>
    private void SetColumnReferenceValues(QualedorDataGrid<TItem>.Column columnReference)
    {
        columnReference.IsAvailable = true;
        columnReference.ReferenceName = ReferenceName;
        columnReference.Id = Id;
        // With no Title, the header falls back to the display name of Property on TItem.
        columnReference.Title = Title ?? CSUtils.GetDisplayName(typeof(TItem), Property);
        columnReference.Tooltip = Tooltip;
        columnReference.SearchBarPlaceholder = SearchBarPlaceholder;
        columnReference.Property = Property;
        columnReference.HeaderStyle = HeaderStyle;
        columnReference.CellWrapperStyle = CellWrapperStyle;
        columnReference.HeaderClass = HeaderClass;
        columnReference.CellWrapperClass = CellWrapperClass;
        // Null widths become new ColumnWidth instances, so the grid always receives non-null
        // widths.
        columnReference.MinWidth = MinWidth ?? new();
        columnReference.Width = Width ?? new();
        columnReference.MaxWidth = MaxWidth ?? new();
        columnReference.IsVisible = IsVisible;
        columnReference.IsResizable = IsResizable;
        columnReference.Editable = Editable;
        columnReference.DetermineStepUp = DetermineStepUp;
        columnReference.DetermineStepDown = DetermineStepDown;
        columnReference.MinValue = MinValue;
        columnReference.MaxValue = MaxValue;
        columnReference.CellTemplate = CellTemplate;
        columnReference.CellEditTemplate = CellEditTemplate;
        columnReference.DetermineCellStyle = DetermineCellStyle;
        columnReference.DetermineCellClass = DetermineCellClass;
        columnReference.Filters = Filters;
        columnReference.SortingKeySelector = SortingKeySelector;
        columnReference.OnCellIsInEditChange = OnCellIsInEditChange;
        columnReference.OnEditConfirm = OnEditConfirm;
        columnReference.OnCellDoubleClick = OnCellDoubleClick;

        // A null format leaves whatever the column already holds, so clearing a format parameter
        // does not clear it on an existing column.
        if (ValueDefaultFormat != null)
        {
            columnReference.ValueDefaultFormat = ValueDefaultFormat;
            // The value format doubles as the tooltip format. An explicit TooltipDefaultFormat
            // further down overrides it, so this order must stay.
            columnReference.TooltipDefaultFormat = ValueDefaultFormat;
        }
        if (ValueEditFormat != null)
        {
            columnReference.ValueEditFormat = ValueEditFormat;
            columnReference.TooltipEditFormat = ValueEditFormat;
        }
        if (ValuePrintFormat != null)
        {
            columnReference.ValuePrintFormat = ValuePrintFormat;
        }
        // Applied after the value formats so an explicit tooltip format always wins over the
        // copied one.
        if (TooltipDefaultFormat != null)
        {
            columnReference.TooltipDefaultFormat = TooltipDefaultFormat;
        }
        if (TooltipEditFormat != null)
        {
            columnReference.TooltipEditFormat = TooltipEditFormat;
        }
    }

    /// <summary>
    /// The column is marked unavailable instead of being removed. This lets a new component with
    /// the same ReferenceName reclaim it in OnAfterRenderAsync.
    /// </summary>
    public void Dispose()
    {
        // Mark the column as unavailable in the parent DataGrid if it exists
        if (this.DataGrid?.Columns != null)
        {
            var column = this.DataGrid?.Columns?.FirstOrDefault(c => c.Id == Id);
            if (column != null)
            {
                column.IsAvailable = false;
                // Data is not reloaded while the page is closing.
                if (!DataGrid.ParentPage.IsClosed)
                {
                    DataGrid.ReloadData(true);
                }
            }
        }
    }
}
