/*
 * Renders a generic, editable, paged data table in Blazor, building its render tree by hand. Items
 * from the Data delegate are wrapped as GridRow objects in InitialData, narrowed by grid-wide and
 * per-column filters into the deferred FilteredData, ordered into SortedData and sliced into the
 * VisibleData list of the current page; ReloadData runs every stage, while ApplyFilters and
 * ApplySorting rerun from their own stage when called with reload true. Columns come in through
 * AddColumn while the grid cascades itself to ChildContent, and a ColumnsChanged flag makes the
 * next OnAfterRenderAsync reload. Per-cell state lives in Cells, keyed by row id then column id,
 * and Selection tracks the focused item, row, column and cell. Cell focus, mouse and keyboard
 * handlers move focus and switch edit mode, and column widths are computed in C# and applied
 * through JS calls when the wrapper resizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Components.Html;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Radzen.Blazor;

namespace Qualedor.Blazor.Components.QualedorDataGrid
{
    using Utils = Qualedor.Blazor.Extensions.Utils;

    /// <summary>
    /// Lets components placed in ChildContent take TItem from this grid without stating it; the
    /// grid passes itself to that content through the CascadingValue built in BuildGridContent.
    /// </summary>
    [CascadingTypeParameter(nameof(TItem))]
    public class QualedorDataGrid<TItem> : QualedorFormComponentBase, IDisposable
    {
        /// <summary>
        /// Set when Escape leaves edit mode in HandleCellKeyDown and cleared again by
        /// HandleCellFocusOut.
        /// </summary>
        private bool hasBeenCanceled;
        /// <summary>
        /// False until the first OnAfterRenderAsync pass; head and body are built only once it is
        /// true, and flipping it there forces the first ReloadData, so rows appear on the render
        /// that LoadPage requests.
        /// </summary>
        private bool gridLoaded;
        /// <summary>
        /// Guards the JSEventService subscriptions so they are added once, and tells Dispose
        /// whether there is anything to remove.
        /// </summary>
        private bool elementResizeAttached;
        /// <summary>
        /// Position in Columns of the column picked up by StartDrag or ClickItem; Drop reads it as
        /// the source index and then sets it to the target index.
        /// </summary>
        private int  currentIndex;
        /// <summary>
        /// Toggled by the gear button in the page bar; BuildGridContent turns it into both the
        /// hidden attribute and the display style of the column settings popup.
        /// </summary>
        private bool columnSettingsOpen;

        /// <summary>
        /// Captured at render; its MainElement is measured for column widths and is the element
        /// whose resize events OnElementResize reacts to.
        /// </summary>
        public                   Div       WrapperComponent   { get; set; }
        /// <summary>
        /// Element of the html table, handed to the JS calls that set up column resizers and the
        /// table width.
        /// </summary>
        public                   ElementReference Table { get; set; }
        /// <summary>
        /// Captured table component, re-rendered on its own when column visibility or order
        /// changes.
        /// </summary>
        public                   QualedorComponentBase       TableComponent     { get; set; }
        /// <summary>
        /// Page number input captured from the page bar; LoadPage pushes the new page number into
        /// it after each load.
        /// </summary>
        public                   QualedorInput                  PageChoiceInputComponent { get; set; }

        private bool _pagination = true;
        /// <summary>
        /// Changing the value re-renders the grid; while false, PageSizeInternal reads int.MaxValue
        /// so the whole sorted set fits on one page, and the page bar is not built.
        /// </summary>
        [Parameter] public bool Pagination
        {
            get => _pagination;
            set
            {
                if (_pagination != value)
                {
                    _pagination = value;
                    Render("Pagination");
                }
            }
        }
        [Parameter] public double  SearchBarTimerInterval { get; set; } = 200;
        [Parameter] public bool    LoadDataAutomatically   { get; set; }

        /// <summary>
        /// Captured search bar input; its change handler reads the text back from here.
        /// </summary>
        public QualedorInput SearchBar { get; set; }

        private bool   _hasSearchBar = true;
        /// <summary>
        /// Turning the search bar off clears the value of the first grid filter, the one the bar
        /// writes to, so a hidden search no longer narrows rows; filters are not re-applied here,
        /// so the change shows on the next ApplyFilters or ReloadData.
        /// </summary>
        [Parameter] public bool HasSearchBar
        {
            get => _hasSearchBar;
            set
            {
                _hasSearchBar = value;
                if (!_hasSearchBar && Filters.FirstOrDefault() is Filter searchFilter) searchFilter.CurrentValue = null;
            }
        }
        private bool _hasColumnSearchBars;
        /// <summary>
        /// Turning column search bars off clears the first filter of every column, the ones the
        /// header inputs write to; as with HasSearchBar, the filters are re-applied only by the
        /// next ApplyFilters or ReloadData.
        /// </summary>
        [Parameter] public bool HasColumnSearchBars
        {
            get => _hasColumnSearchBars;
            set
            {
                _hasColumnSearchBars = value;
                if (!_hasColumnSearchBars) foreach (Column column in Columns) if (column.Filters.FirstOrDefault() is Filter columnFilter) columnFilter.CurrentValue = null;
            }
        }
        /// <summary>
        /// Width is handed to the setTableWidth JS call on window resize; MaxHeight is written into
        /// the table's inline style.
        /// </summary>
        [Parameter] public string  Width    { get; set; }     = "100%";
        [Parameter] public string  MaxHeight { get; set; }    = "500px";

        private RenderFragment     _childContent;
        [Parameter] public RenderFragment ChildContent
        {
            get => _childContent;
            set => _childContent = value;
        } 

        /// <summary>
        /// Fallbacks used by ResizeVisibleColumns wherever a column's own MinWidth, Width or
        /// MaxWidth has type Default.
        /// </summary>
        [Parameter] public ColumnWidth DefaultColumnMinWidth { get; set; } = ColumnWidth.Default();
        [Parameter] public ColumnWidth DefaultColumnWidth    { get; set; } = ColumnWidth.Header();
        [Parameter] public ColumnWidth DefaultColumnMaxWidth { get; set; } = ColumnWidth.Default();

        private int?  _pageSizeInternal = 10;
        /// <summary>
        /// Page size actually used for paging. The getter returns int.MaxValue while Pagination is
        /// off, so Skip and Take return every row; the setter stores zero, negatives and null as
        /// null, which LoadPage and GetPageCount treat as one page with all rows. Example: setting
        /// 0 stores null, GetPageCount returns 1, and VisibleData becomes the full SortedData.
        /// </summary>
        public int? PageSizeInternal
        {
            get => Pagination ? _pageSizeInternal : int.MaxValue;
            set
            {
                if (value != null && value > 0) _pageSizeInternal = value.Value;
                else _pageSizeInternal = null;
            }
        }
        private int? _pageSize = 10;

        /// <summary>
        /// Parameter form of the page size. Non-positive values become null, and PageSizeInternal
        /// is overwritten only when the normalized value differs from the last parameter value, so
        /// a size picked in the page bar, which writes PageSizeInternal directly, stays until the
        /// parameter itself changes.
        /// </summary>
        [Parameter]
        public int? PageSize
        {
            get => _pageSize;
            set
            {
                int? newValue = null;
                if (value != null && value > 0) newValue = value.Value;

                if (newValue != _pageSize)
                {
                    _pageSize         = newValue;
                    PageSizeInternal = newValue;
                }
            }
        }
        /// <summary>
        /// Zero-based page index; LoadPage clamps it into the valid range.
        /// </summary>
        private int _currentPage;

        /// <summary>
        /// Invoked afresh by InitializeData, InitializeColumns and the initial selection, so the
        /// source is enumerated again each time; the default yields an empty list.
        /// </summary>
        private Func<IEnumerable<TItem>> _data = () => new List<TItem>();
        [Parameter] public Func<IEnumerable<TItem>> Data
        {
            get => _data;
            set => _data = value;
        }
        /// <summary>
        /// Rebuilt by InitializeData on every reload with a new GUID per row, so row ids, and with
        /// them the keys used in Cells and in render keys, are new after each reload.
        /// </summary>
        public List<GridRow> InitialData { get; private set; } = new ();

        /// <summary>
        /// Deferred Where chain over InitialData; its predicates run again every time it is
        /// enumerated, for example by GetPageCount, sorting and paging.
        /// </summary>
        public IEnumerable<GridRow> FilteredData { get; private set; }
        /// <summary>
        /// Ordered view over FilteredData, kept as IOrderedEnumerable so further keys can be
        /// chained with ThenBy; still deferred until LoadPage or Print materializes it.
        /// </summary>
        public IOrderedEnumerable< GridRow > SortedData { get; private set; }
        /// <summary>
        /// Materialized rows of the current page; its order drives arrow-key navigation, tab
        /// indexes and the virtualized body.
        /// </summary>
        public List<GridRow>                 VisibleData { get; private set; }

        /// <summary>
        /// Column id to header element, filled by the Ref callback in BuildColumnHeader;
        /// ResizeVisibleColumns looks columns up here, and a column without an entry gets no width
        /// applied.
        /// </summary>
        public Dictionary<string, ElementReference> Headers { get; private set; } = new ();

        /// <summary>
        /// Set by AddColumn and cleared in OnAfterRenderAsync, which then reloads data so the new
        /// column's values are captured.
        /// </summary>
        public bool                 ColumnsChanged { get; set; }
        /// <summary>
        /// Order here is the display order of columns, the settings list and the export; Drop
        /// reorders it.
        /// </summary>
        public List<Column>         Columns        { get; set; } = new ();
        /// <summary>
        /// Computed on every access, so each call filters Columns again and returns a new list in
        /// Columns order.
        /// </summary>
        public List<Column>         VisibleColumns => Columns.Where(c => c.IsAvailable && c.IsVisible).ToList();
        /// <summary>
        /// Row id, then column id, to the Cell holding edit state and element references; BuildRow
        /// adds entries the first time a row and column are rendered.
        /// </summary>
        public Dictionary<string, Dictionary<string, Cell>> Cells          { get; private set; } = new ();
        /// <summary>
        /// Keyed by column Property. OnColumnHeaderClick keeps at most one entry, while
        /// ApplySorting treats the first enumerated entry as the primary key and the rest as
        /// tie-breakers.
        /// </summary>
        public Dictionary<string, Sort> Sorting { get; set; } = new ();
        /// <summary>
        /// Grid-wide filters; ApplyFilters keeps a row when a filter's predicate holds for any
        /// column. The default one passes everything while its value is null, otherwise it matches
        /// the value as a case-insensitive substring of each column's ValueDefaultFormat output.
        /// The search bar writes to the first entry.
        /// </summary>
        public List<Filter> Filters { get; set; } = new List<Filter> {new () { Title = "Съдържа", Predicate = (cellInfo, value) => value == null || (cellInfo.Column.ValueDefaultFormat?.Invoke(cellInfo)?.ToString()?.Contains(value.ToString(), StringComparison.OrdinalIgnoreCase) ?? false) }};

        public int CurrentPage
        {
            get => _currentPage;
            set => _currentPage = value;
        }

        /// <summary>
        /// One-based form of CurrentPage for display. The setter clamps to the page count: with 5
        /// pages, 9 becomes page 5 (CurrentPage 4) and 0 becomes page 1; with no filtered rows
        /// GetPageCount is 0, so CurrentPage becomes -1 until LoadPage clamps it to 0.
        /// </summary>
        public int CurrentPageDisplayValue
        {
            get => CurrentPage + 1;
            set
            {
                CurrentPage = Math.Min(GetPageCount(), Math.Max(1, value)) - 1;
            }
        }
        /// <summary>
        /// Called on first render with the items from Data; the item it returns is selected without
        /// raising OnSelectionChanged.
        /// </summary>
        [Parameter] public Func<List<TItem>, TItem> InitialSelectedItem { get; set; }

        /// <summary>
        /// Current item, row, column and cell. Row is looked up again in LoadPage because each
        /// reload creates new GridRow objects for the same items.
        /// </summary>
        public SelectionReference Selection { get; set; }
        
        public void SelectRow()
        {
        }
        public void SelectItem()
        {
        }
        public void SelectCell()
        {
        }

        /// <summary>
        /// Receives the selection that was replaced; the new one is read from Selection.
        /// </summary>
        [Parameter] public Action<SelectionReference> OnSelectionChanged  { get; set; }

        /// <summary>
        /// Raised at the end of every LoadPage pass, after paging, selection and rendering are
        /// done.
        /// </summary>
        [Parameter] public Action OnPageLoaded  { get; set; }

        /// <summary>
        /// OnEditCancel fires on Escape while a cell is in edit mode; OnEditConfirm fires from
        /// CellInfo.ConfirmEdit with the value before the write, after the column's own
        /// OnEditConfirm.
        /// </summary>
        [Parameter] public Action                     OnEditCancel  { get; set; }
        [Parameter] public Action<CellInfo, object>   OnEditConfirm { get; set; }

        /// <summary>
        /// Row-level callbacks raised from the cell handlers with a CellInfo for the cell that
        /// received the event.
        /// </summary>
        [Parameter] public Action<CellInfo> OnRowDoubleClick  { get; set; }
        [Parameter] public Action<CellInfo> OnRowEnterKeyPress       { get; set; }

        [Parameter] public Action<CellInfo> OnRowShiftEnterKeyPress  { get; set; }
        [Parameter] public Action<CellInfo> OnRowDeleteKeyPress      { get; set; }

        /// <summary>
        /// Row style and class functions get a CellInfo with no column or cell; the Selected
        /// variants are added only for the row that Selection.Row points at.
        /// </summary>
        [Parameter] public Func<CellInfo, string> DetermineRowStyle { get; set; }
        [Parameter] public Func<CellInfo, string> DetermineSelectedRowStyle { get; set; }

        [Parameter] public Func<CellInfo, string> DetermineRowClass { get; set; }
        [Parameter] public Func<CellInfo, string> DetermineSelectedRowClass { get; set; }

        /// <summary>
        /// Cell-level style and class, applied to the inner div together with the column's own
        /// DetermineCellStyle and DetermineCellClass.
        /// </summary>
        [Parameter] public Func<CellInfo, string> DetermineCellStyle { get; set; }
        
        [Parameter] public Func<CellInfo, string> DetermineCellClass { get; set; }

        /// <summary>
        /// Runs after every render. On the first one it fills column values, sizes columns and
        /// applies InitialSelectedItem; then it subscribes to resize events once a layout page
        /// exists, sets up the JS column resizers, and reloads data when columns changed since an
        /// earlier render or the grid has not loaded yet.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            
            if (firstRender)
            {
                await InitializeColumns();
                
                if (InitialSelectedItem != null)
                {
                    // A selection made here has no Row yet because VisibleData is still empty;
                    // LoadPage fills Row in from Selection.Item once the first page is built.
                    TItem initialSelectedItem = InitialSelectedItem(Data?.Invoke()?.ToList());
                    SetSelectedItem(initialSelectedItem, false, false);
                }
            }
            
            if (!elementResizeAttached && LayoutPage != null)
            {
                LayoutPage.JSEventService.ElementResize += OnElementResize;
                LayoutPage.JSEventService.WindowResize += OnWindowResize;
                elementResizeAttached                    =  true;
            }

            // Called after every render, not only the first, so resizers are set up on whatever
            // table element the latest render produced.
            await JS.Call("initColumnResizers", Table);

            // Both triggers fold into one reload. ColumnsChanged is ignored on the first render,
            // where gridLoaded is still false and reloads anyway.
            bool searchNeededToBeRerendered = false;
            if (ColumnsChanged && !firstRender)
            {
                ColumnsChanged                       = false;
                searchNeededToBeRerendered = true;
            }

            if (!gridLoaded)
            {
                gridLoaded                 = true;
                searchNeededToBeRerendered = true;
            }

            // Passing false keeps the current selection instead of jumping to the first row;
            // LoadPage still rebinds Selection.Row to the new GridRow.
            if (searchNeededToBeRerendered) ReloadData(false);
        }

        /// <summary>
        /// Unsubscribes the resize handlers only when they were added and the layout page's event
        /// service is still reachable.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            if (elementResizeAttached && LayoutPage?.JSEventService != null)
            {
                LayoutPage.JSEventService.ElementResize -= OnElementResize;
                LayoutPage.JSEventService.WindowResize  -= OnWindowResize;
            }
        }
        
        /// <summary>
        /// Builds one GridRow per item from Data with a snapshot of each column's property value in
        /// DefaultValues. Escape restores a cell from this snapshot, and BuildRow renders a cell's
        /// content only when its Property has an entry here, so a column added later shows empty
        /// cells until the next reload.
        /// </summary>
        private void InitializeData()
        {
            InitialData.Clear();
            IEnumerator<TItem> enumerator = Data?.Invoke()?.GetEnumerator();
            while (enumerator != null && enumerator.MoveNext())
            {
                GridRow gridRow = new GridRow
                {
                    Id             = Guid.NewGuid().ToString(), 
                    DefaultValues  = new Dictionary<string, object>(), 
                    ItemReference = enumerator.Current
                };
                foreach (Column column in Columns) gridRow.DefaultValues[column.Property] = Utils.ValueOf(enumerator.Current, column.Property);

                InitialData.Add(gridRow);
            }
        }

        /// <summary>
        /// Filters run before sorting because ApplySorting reads FilteredData, and both skip their
        /// own reload so only the final LoadPage renders; CurrentPage is kept and clamped by
        /// LoadPage.
        /// </summary>
        public void ReloadData(bool updateSelection = true)
        {
            InitializeData();
            
            ApplyFilters(false);
            ApplySorting(false);
            
            LoadPage(CurrentPage, true, updateSelection);
        }
        
        /// <summary>
        /// Selects an item without a column or cell, returning early when the item is already
        /// selected unless force is set. Row is found by item equality within the current page, so
        /// an item on another page is selected with a null Row. Both the old and the new row
        /// re-render so the highlight moves.
        /// </summary>
        public void SetSelectedItem(TItem item, bool force = false, bool fireChangeEvent = true)
        {
            SelectionReference previousSelection = Selection;
            if (previousSelection?.Item.NullableEquals(item) == true && !force) return;
            
            if (!item.NullableEquals(null))
            {
                Selection = new SelectionReference
                {
                    Item = item,
                    Row  = VisibleData?.FirstOrDefault(x => x.ItemReference.NullableEquals(item))
                };
            }
            else
            {
                Selection = null;
            }

            previousSelection?.Row?.RowComponent?.Render();
            Selection?.Row?.RowComponent?.Render();
            
            if (fireChangeEvent) OnSelectionChanged?.Invoke(previousSelection);
        }

        /// <summary>
        /// Cycles the clicked column's sort: unsorted or Default goes to Ascending, Ascending to
        /// Descending, Descending back to Default, and Custom stays Custom. Clearing Sorting first
        /// means clicking a second column drops the first column's sort, so the grid sorts by one
        /// column at a time; ApplySorting then reloads the page.
        /// </summary>
        private async void OnColumnHeaderClick(Column column)
        {
            SortType currentSortType = SortType.Ascending;
            if (Sorting.ContainsKey(column.Property)) currentSortType = Sorting[column.Property].Type switch
            { 
                SortType.Default    => SortType.Ascending, 
                SortType.Ascending  => SortType.Descending, 
                SortType.Descending => SortType.Default, 
                SortType.Custom     => SortType.Custom,
                _ => throw new NotImplementedException()
            };

            Sorting.Clear();
            Sorting.Add(column.Property, new Sort {Column = column, Type = currentSortType});
            
            ApplySorting();
        }

        /// <summary>
        /// Wired to both OnFocus and OnFocusIn in BuildRow; the cell comparison keeps the second
        /// event from replacing the selection again. The new row renders before the old one, and
        /// OnSelectionChanged receives the replaced selection.
        /// </summary>
        private async void HandleCellFocusIn(GridRow item, Column column, Cell cell, JSEventInfo eventInfo = null)
        {
            SelectionReference previousSelection = Selection;
            
            if (cell != Selection?.Cell)
            {
                Selection = new SelectionReference
                {
                    Item   = item.ItemReference,
                    Row    = item,
                    Column = column,
                    Cell   = cell
                };

                Selection?.Row?.RowComponent?.Render();
                previousSelection?.Row?.RowComponent?.Render();

                OnSelectionChanged?.Invoke(previousSelection);
            }
        }

        /// <summary>
        /// A press asks for edit mode without moving focus and without the clean-up pass over other
        /// cells; ToggleCellEdit enters it only when the column's Editable returns true.
        /// </summary>
        private async void HandleCellMouseDown(GridRow item, Column column, Cell cell, JSMouseEventInfo eventInfo = null)
        {
            ToggleCellEdit(item, column, cell, true, false, false);
        }
        private async void HandleCellMouseUp(GridRow item, Column column, Cell cell, JSMouseEventInfo eventInfo = null)
        {
            
        }
        /// <summary>
        /// The column's own handler runs before the grid-wide row handler.
        /// </summary>
        private async void HandleCellDoubleClick(GridRow item, Column column, Cell cell, JSMouseEventInfo eventInfo = null)
        {
            column.OnCellDoubleClick?.Invoke(new CellInfo(this, item, column, cell));
            OnRowDoubleClick?.Invoke(new CellInfo(this, item, column, cell));
        }

        /// <summary>
        /// Key handling splits on edit mode. While editing, Escape leaves edit mode and returns
        /// focus to the selected cell, and Up and Down move to the same column on the neighbouring
        /// row; Left and Right are not handled. Outside edit mode, Escape restores the snapshot
        /// value, Delete calls the row callback, arrows move focus, and a single printable key
        /// starts editing.
        /// </summary>
        private async void HandleCellKeyDown(GridRow item, Column column, Cell cell, JSKeyboardEventInfo eventInfo = null)
        {
            var args = eventInfo.Args;

            if (cell.IsInEdit)
            {
                if (args.Key == KeyboardButtons.Escape)
                {
                    // Ends editing with shouldFocus true but without the clean-up pass, then
                    // focuses the selected cell's td so keyboard navigation continues from it.
                    ToggleCellEdit(item, column, cell, false, true, false);
                    if (Selection?.Cell?.WrapperComponent != null)
                    {
                        Selection.Cell.WrapperComponent.Focus();
                    }
                    OnEditCancel?.Invoke();
                    
                    hasBeenCanceled = true;
                    
                    Render("Escape Keypress");
                }
                else if (args.Key == KeyboardButtons.ArrowUp)
                {
                    // Row moves stay within the current page: on the first row, index 0, Up does
                    // nothing, and on the last row Down does nothing; moving between pages goes
                    // through the page bar.
                    int index = VisibleData.IndexOf(item);
                    if (index != -1 && index > 0)
                    {
                        Cells[VisibleData[index - 1].Id][column.Id].WrapperComponent.Focus();
                    }
                }
                else if (args.Key == KeyboardButtons.ArrowDown)
                {
                    int index = VisibleData.IndexOf(item);
                    if (index != -1 && index < VisibleData.Count - 1)
                    {
                        Cells[VisibleData[index + 1].Id][column.Id].WrapperComponent.Focus();
                    }
                }
            }
            else
            {
                if (args.Key == KeyboardButtons.Escape)
                {
                    // Restores the value captured in DefaultValues at the last reload: the cell is
                    // briefly flagged as editing while JS writes the value back into its element,
                    // then the item property is set by reflection. Because this bypasses
                    // CellInfo.Value, no OnEditConfirm callback fires. Afterwards IsInEdit is
                    // false and WasInEdit true.
                    if (column.Editable?.Invoke(new CellInfo(this, item, column, cell)) == true)
                    {
                        cell.IsInEdit = true;
                        await JS.ReturnElementDefaultValue(cell.Wrapper, item.DefaultValues[column.Property]);
                        cell.IsInEdit = false;
                        item.ItemReference.GetType().GetProperty(column.Property).SetValue(item.ItemReference, item.DefaultValues[column.Property]);
                        Render("Escape Keypress");
                    }
                }
                else if (args.Key == KeyboardButtons.Delete)
                {
                    OnRowDeleteKeyPress?.Invoke(new CellInfo(this, item, column, cell));
                    Render("Delete Keypress");
                }
                else if (args.Key == KeyboardButtons.ArrowLeft)
                {
                    // Left and Right move along VisibleColumns of the same row, stopping at the
                    // first and last visible column.
                    int columnIndex = VisibleColumns.IndexOf(column);
                    if (columnIndex != -1 && columnIndex > 0)
                    {
                        Cells[item.Id][VisibleColumns[columnIndex - 1].Id].WrapperComponent.Focus();
                    }
                }
                else if (args.Key == KeyboardButtons.ArrowRight)
                {
                    int columnIndex = VisibleColumns.IndexOf(column);
                    if (columnIndex != -1 && columnIndex < VisibleColumns.Count - 1)
                    {
                        Cells[item.Id][VisibleColumns[columnIndex + 1].Id].WrapperComponent.Focus();
                    }
                }
                else if (args.Key == KeyboardButtons.ArrowUp)
                {
                    int index = VisibleData.IndexOf(item);
                    if (index != -1 && index > 0)
                    {
                        Cells[VisibleData[index - 1].Id][column.Id].WrapperComponent.Focus();
                    }
                }
                else if (args.Key == KeyboardButtons.ArrowDown)
                {
                    int index = VisibleData.IndexOf(item);
                    if (index != -1 && index < VisibleData.Count - 1)
                    {
                        Cells[VisibleData[index + 1].Id][column.Id].WrapperComponent.Focus();
                    }
                }
                else if (!args.AltKey && !args.CtrlKey && args.Key.Length == 1)
                {
                    // Reached only for single-character keys such as "a" or "5" pressed without
                    // Alt or Ctrl; named keys such as "Tab" (length 3) never get here. Edit mode
                    // is requested with focus and with the clean-up pass that closes any other
                    // cell in edit.
                    ToggleCellEdit(item, column, cell, true, true);
                }
            }
        }

        /// <summary>
        /// Enter is handled on key up, after key down has run. While editing, Shift+Enter ends the
        /// edit and calls the shift callback; plain Enter blurs through JS and refocuses the
        /// selected cell's td, and a cell losing focus runs HandleCellFocusOut, which turns edit
        /// mode off. Outside edit mode both keys only call their callbacks and re-render.
        /// </summary>
        private async void HandleCellKeyUp(GridRow item, Column column, Cell cell, JSKeyboardEventInfo eventInfo = null)
        {
            var args = eventInfo.Args;
            
            if (cell.IsInEdit)
            {
                if (args.ShiftKey && args.Key == KeyboardButtons.Enter)
                {
                    ToggleCellEdit(item, column, cell, false, true, false);
                    OnRowShiftEnterKeyPress?.Invoke(new CellInfo(this, item, column, cell));
                    
                    Render("Shift+Enter Keypress");
                }
                else if (args.Key == KeyboardButtons.Enter)
                {
                    await JS.Blur(default);
                    if (Selection?.Cell?.Wrapper != null) await Selection.Cell.Wrapper.FocusAsync();
                    OnRowEnterKeyPress?.Invoke(new CellInfo(this, item, column, cell));
                }
            }
            else
            {
                if (args.ShiftKey && args.Key == KeyboardButtons.Enter)
                {
                    OnRowShiftEnterKeyPress?.Invoke(new CellInfo(this, item, column, cell));
                    
                    Render("Shift+Enter Keypress");
                }
                else if (args.Key == KeyboardButtons.Enter)
                {
                    OnRowEnterKeyPress?.Invoke(new CellInfo(this, item, column, cell));
                    Render("Enter Keypress");
                }
            }
        }

        /// <summary>
        /// Losing focus turns edit mode off, without refocusing and without the clean-up pass.
        /// </summary>
        private async void HandleCellFocusOut(GridRow item, Column column, Cell cell, JSEventInfo eventInfo = null)
        {
            ToggleCellEdit(item, column, cell, false, false, false);

            if (hasBeenCanceled)
            {
                hasBeenCanceled = false;
            }
        }

        /// <summary>
        /// Overload for template code holding a CellInfo; it keeps the clean-up pass over other
        /// cells.
        /// </summary>
        public void ToggleCellEdit(CellInfo cellInfo, bool isInEdit, bool shouldFocus = true)
        {
            ToggleCellEdit(cellInfo.Item, cellInfo.Column, cellInfo.Cell, isInEdit, shouldFocus);
        }

        /// <summary>
        /// Does nothing when the cell already is in the requested state. Entering edit also needs
        /// the column's Editable to return true, so for a non-editable cell a request for edit
        /// leaves IsInEdit false yet still re-renders the wrapper, runs the clean-up and fires
        /// OnCellIsInEditChange. ShouldFocus is set after IsInEdit because the IsInEdit setter
        /// overwrites it.
        /// </summary>
        public async void ToggleCellEdit(GridRow item, Column column, Cell cell, bool isInEdit, bool shouldFocus = true, bool callStateHasChanged = true)
        {
            if (cell.IsInEdit != isInEdit)
            {
                cell.IsInEdit      = (column.Editable?.Invoke(new CellInfo(this, item, column, cell)) == true) && isInEdit;
                cell.ShouldFocus = shouldFocus;

                if (cell.IsInEdit)
                {
                    cell.WrapperComponent.Focus();
                    // Moves focus into the editor once it exists: after the td's next render it
                    // takes the td's first child component, the div from BuildRow, then that div's
                    // first child, and registers Focus from inside that content's next
                    // after-render callback, so focus lands two after-render callbacks later, once
                    // the content has rendered in edit state.
                    if (cell.WrapperComponent != null) cell.WrapperComponent.AfterNextRender += () =>
                    {
                        var firstChild = cell.WrapperComponent.ChildComponents.Values.First();
                        QualedorComponentBase cellContent = firstChild.ChildComponents.Values.FirstOrDefault();

                        if (cellContent != null)
                        {
                            cellContent.AfterNextRender += () =>
                            {
                                cellContent.AfterNextRender += () =>
                                {
                                    cellContent.Focus();
                                };
                            };
                        }
                    };
                }

                cell.WrapperComponent.Render();
                
                // Clean-up pass: every other cell still flagged as editing is taken out of edit
                // mode and re-rendered, so after this call at most one cell is in edit mode.
                if (callStateHasChanged)
                {
                    foreach (Dictionary<string, Cell> rowCells in Cells.Values)
                    {
                        foreach (Cell cellReference in rowCells.Values)
                        {
                            if (cellReference.IsInEdit && cell.WrapperComponent != cellReference.WrapperComponent)
                            {
                                cellReference.IsInEdit = false;
                                cellReference.WrapperComponent?.Render("Clean up residue in-edit");
                            }
                        }
                    }
                }
                // Fires for every request that passed the first check, including a refused edit
                // request.
                column.OnCellIsInEditChange?.Invoke(new CellInfo(this, item, column, cell));
            }
        }

        /// <summary>
        /// Updates the checkbox's column, re-renders only the table, then recomputes widths because
        /// the set of visible columns changed.
        /// </summary>
        private async void OnColumnVisibleChanged(Column column, ChangeEventArgs args)
        {
            column.IsVisible = (bool)args.Value;
            TableComponent.Render("Column visibility changed");
            await ResizeVisibleColumns();
        }
        private async void OnWindowResize(double windowWidth, double windowHeight)
        {
            await ResizeTable();
        }

        private async Task ResizeTable()
        {
            await JS.Call("setTableWidth", Table, Width);
        }

        /// <summary>
        /// Resize events arrive for any observed element, so only the grid's own wrapper triggers a
        /// width pass; exceptions are logged as warnings instead of leaving this async void
        /// handler.
        /// </summary>
        private async void OnElementResize(string elementId)
        {
            if (elementId.NullableEquals(WrapperComponent.MainElement.Id))
            {
                try
                {
                    await ResizeVisibleColumns();
                }
                catch (Exception e)
                {
                    JS.LogWarning("ResizeVisibleColumns failed: " + e.GetFullMessage(" | "));
                }
            }
        }
        /// <summary>
        /// Computes min, max and width strings per visible column and sends each list to JS
        /// together with the header elements to apply them to; each value list uses the same column
        /// predicate as its header list, so both follow VisibleColumns order. A Default type is
        /// replaced by the grid default, and columns that resolve to Remaining are left out of the
        /// fixed lists and handled by setColumnsRemainingWidth.
        /// </summary>
        public async Task ResizeVisibleColumns()
        {
            if (VisibleColumns is {Count: > 0})
            {
                // Measured width of the wrapper, the basis for percent widths.
                double tableWidth = await JS.GetElementCalculatedWidth(WrapperComponent.MainElement);

                List<string> minWidths = VisibleColumns.Where(column => column.MinWidth.Type != ColumnWidthType.Remaining && (column.MinWidth.Type != ColumnWidthType.Default || DefaultColumnMinWidth.Type != ColumnWidthType.Remaining)).Select(column =>
                {
                    ColumnWidth correctColumnWidth = column.MinWidth;
                    if (correctColumnWidth.Type == ColumnWidthType.Default) correctColumnWidth = DefaultColumnMinWidth;
                    
                    // Default yields null, no value to apply; BasedOnHeader yields min-content;
                    // Specified passes the string through. PercentOfTable takes the measured width
                    // less 18 px, scales by the percentage and subtracts 2 px: a 1018 px wrapper
                    // at 25 gives (1018 - 18) / 100 * 25 - 2 = 248px. Without a percentage each of
                    // n visible columns gets 100 / n, so four columns give 25 each.
                    return correctColumnWidth.Type switch
                    {
                        ColumnWidthType.Default        => null,
                        ColumnWidthType.BasedOnHeader  => "min-content",
                        ColumnWidthType.PercentOfTable => $"{(tableWidth - 18d) / 100d * (double)(correctColumnWidth.Value ?? (100d / VisibleColumns.Count)) - 2d}px",
                        ColumnWidthType.Specified      => (string)correctColumnWidth.Value,
                        _                              => throw new NotImplementedException()
                    };
                }).ToList();

                List<string> maxWidths = VisibleColumns.Where(column => column.MaxWidth.Type != ColumnWidthType.Remaining && (column.MaxWidth.Type != ColumnWidthType.Default || DefaultColumnMaxWidth.Type != ColumnWidthType.Remaining)).Select(column =>
                {
                    ColumnWidth correctColumnWidth = column.MaxWidth;
                    if (correctColumnWidth.Type == ColumnWidthType.Default) correctColumnWidth = DefaultColumnMaxWidth;
                    
                    return correctColumnWidth.Type switch
                    {
                        ColumnWidthType.Default        => null,
                        ColumnWidthType.BasedOnHeader  => "min-content",
                        ColumnWidthType.PercentOfTable => $"{(tableWidth - 18d) / 100d * (double)(correctColumnWidth.Value ?? (100d / VisibleColumns.Count)) - 2d}px",
                        ColumnWidthType.Specified      => (string)correctColumnWidth.Value,
                        _                              => throw new NotImplementedException()
                    };
                }).ToList();

                List<string> widths = VisibleColumns.Where(column => column.Width.Type != ColumnWidthType.Remaining && (column.Width.Type != ColumnWidthType.Default || DefaultColumnWidth.Type != ColumnWidthType.Remaining)).Select(column =>
                {
                    ColumnWidth correctColumnWidth = column.Width;
                    if (correctColumnWidth.Type == ColumnWidthType.Default) correctColumnWidth = DefaultColumnWidth;

                    // Unlike the min and max lists there is no Default arm, because Default was
                    // already replaced by DefaultColumnWidth; a DefaultColumnWidth whose own type
                    // is Default reaches the discard arm and throws.
                    return correctColumnWidth.Type switch
                    {
                        ColumnWidthType.BasedOnHeader  => "min-content",
                        ColumnWidthType.PercentOfTable => $"{(tableWidth - 18d) / 100d * (double)(correctColumnWidth.Value ?? (100d / VisibleColumns.Count)) - 2d}px",
                        ColumnWidthType.Specified      => (string)correctColumnWidth.Value,
                        _                              => throw new NotImplementedException()
                    };
                }).ToList();

                // Header elements paired with each value list; columns whose header has not been
                // captured yet are dropped here.
                List<ElementReference> headersToSetWidth   = VisibleColumns.Where(column => column.Width.Type != ColumnWidthType.Remaining && (column.Width.Type != ColumnWidthType.Default || DefaultColumnWidth.Type != ColumnWidthType.Remaining)).Where(column => Headers.ContainsKey(column.Id)).Select(column => Headers[column.Id]).ToList();
                List<ElementReference> headersToSetMinWidth = VisibleColumns.Where(column => column.MinWidth.Type != ColumnWidthType.Remaining && (column.MinWidth.Type != ColumnWidthType.Default || DefaultColumnMinWidth.Type != ColumnWidthType.Remaining)).Where(column => Headers.ContainsKey(column.Id)).Select(column => Headers[column.Id]).ToList();
                List<ElementReference> headersToSetMaxWidth = VisibleColumns.Where(column => column.MaxWidth.Type != ColumnWidthType.Remaining && (column.MaxWidth.Type != ColumnWidthType.Default || DefaultColumnMaxWidth.Type != ColumnWidthType.Remaining)).Where(column => Headers.ContainsKey(column.Id)).Select(column => Headers[column.Id]).ToList();

                // Min, then max, then width are applied, and the Remaining pass runs last, after
                // the fixed widths are set.
                await JS.Call("setElementsMinWidth", headersToSetMinWidth, minWidths);
                await JS.Call("setElementsMaxWidth", headersToSetMaxWidth, maxWidths);
                await JS.Call("setElementsWidth", headersToSetWidth, widths);
                
                // Columns that take the leftover space, either directly or through a
                // DefaultColumnWidth of type Remaining; their values fall back to
                // DefaultColumnWidth.Value when the column's own type is Default.
                List<Column> visibleColumnsWithRemainingWidth = VisibleColumns.Where(column => column.Width.Type == ColumnWidthType.Remaining || (column.Width.Type == ColumnWidthType.Default && DefaultColumnWidth.Type == ColumnWidthType.Remaining)).ToList();

                List<ElementReference> headersWithRemainingWidth = visibleColumnsWithRemainingWidth.Where(column => Headers.ContainsKey(column.Id)).Select(column => Headers[column.Id]).ToList();
                IEnumerable<object>    remainingWidthValues      = visibleColumnsWithRemainingWidth.Select(column => column.Width.Type == ColumnWidthType.Default ? DefaultColumnWidth.Value : column.Width.Value);

                await JS.Call("setColumnsRemainingWidth", headersWithRemainingWidth, remainingWidthValues, WrapperComponent.MainElement, headersToSetWidth);
            }
        }

        /// <summary>
        /// Returns Font Awesome class names for the header icon: an unsorted column shows the
        /// neutral sort icon, Custom shows none, and an unknown sort type throws.
        /// </summary>
        private string GetIconClass(Column column)
        {
            if (Sorting.ContainsKey(column.Property))
            {
                switch(Sorting[column.Property].Type)
                {
                    case SortType.Default:
                        return "fas fa-sort";
                    case SortType.Ascending:
                        return "fas fa-sort-up";
                    case SortType.Descending:
                        return "fas fa-sort-down";
                    case SortType.Custom:
                        return "";
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                return "fas fa-sort";
            }
        }

        /// <summary>
        /// Orders rows by their Id strings, which InitializeData fills with new GUIDs, and reloads
        /// the current page when asked.
        /// </summary>
        public void ResetOrder(bool reload = true)
        {
            SortedData = FilteredData.OrderBy(i => i.Id);

            if (reload) LoadPage(CurrentPage, true, true);
        }

        /// <summary>
        /// Builds SortedData from FilteredData. Sorting by the constant key true keeps
        /// FilteredData's order, since LINQ's OrderBy is stable, while still giving an
        /// IOrderedEnumerable. Key selectors get a CellInfo without a cell; the default selector
        /// reads the property through CellInfo.Value, and a null selector gives every row the key
        /// null. Custom has no ordering and throws.
        /// </summary>
        public void ApplySorting(bool reload = true)
        {
            if (Sorting.Count > 0)
            {
                Sort firstSort = Sorting.Values.First();
                
                Func<CellInfo, object> firstKeySelector = firstSort.Column.SortingKeySelector;
                
                SortedData = firstSort.Type switch
                {
                    SortType.Default    => FilteredData.OrderBy(i => true),
                    SortType.Ascending  => FilteredData.OrderBy(i => firstKeySelector?.Invoke(new CellInfo(this, i, firstSort.Column, null))),
                    SortType.Descending => FilteredData.OrderByDescending(i => firstKeySelector?.Invoke(new CellInfo(this, i, firstSort.Column, null))),
                    SortType.Custom     => throw new NotImplementedException(),
                    _                   => throw new NotImplementedException()
                };
                
                // Further entries refine ties with ThenBy or ThenByDescending in dictionary order;
                // a Default entry adds no key.
                foreach (Sort sort in Sorting.Values.Skip(1))
                {
                    Func<CellInfo, object> keySelector   = sort.Column.SortingKeySelector;

                    SortedData = sort.Type switch
                    {
                        SortType.Default    => SortedData,
                        SortType.Ascending  => SortedData.ThenBy(i => keySelector?.Invoke(new CellInfo(this, i, sort.Column, null))),
                        SortType.Descending => SortedData.ThenByDescending(i => keySelector?.Invoke(new CellInfo(this, i, sort.Column, null))),
                        SortType.Custom     => throw new NotImplementedException(),
                        _ => throw new NotImplementedException()
                    };
                }
            }
            else
            {
                SortedData = FilteredData.OrderBy(i => true);
            }

            if (reload) LoadPage(CurrentPage, true, true);
        }
        /// <summary>
        /// Rebuilds FilteredData from InitialData as a deferred chain. Each grid filter keeps a row
        /// when its predicate holds for any column, hidden ones included; each active column filter
        /// must hold for its own column. Each foreach iteration captures its own filter and column,
        /// so the deferred lambdas keep the right pairs, and they read CurrentValue at enumeration
        /// time, so a later change to a filter value counts without calling this again. With no
        /// filters FilteredData is InitialData itself.
        /// </summary>
        public void ApplyFilters(bool reload = true)
        {
            FilteredData = InitialData;

            foreach (Filter filter in Filters)
            {
                FilteredData = FilteredData.Where(item => Columns.Any(column => filter.Predicate?.Invoke(new CellInfo(this, item, column, null), filter.CurrentValue) ?? false));
            }

            foreach (Column column in Columns)
            {
                foreach (Filter filter in column.Filters.Where(f => f.IsActive))
                {
                    FilteredData = FilteredData.Where(item => filter.Predicate?.Invoke(new CellInfo(this, item, column, null), filter.CurrentValue) ?? false);
                }
            }

            // With reload, ApplySorting follows, which itself reloads the page.
            if (reload)
            {
                ApplySorting();
            }
        }

        /// <summary>
        /// Clamps the page, slices SortedData into VisibleData, fixes up the selection, syncs the
        /// page input, renders and raises OnPageLoaded, all inside the base Load wrapper with a
        /// loading message. Example: with 3 pages a request for page 7 becomes 2 and -1 becomes 0;
        /// with 0 pages any request becomes 0.
        /// </summary>
        public void LoadPage(int page, bool renderPageChoiceInput = true, bool updateSelection = true)
        {
            Load(() =>
            {
                int pageCount = GetPageCount();
                if (page < 0)
                    page = 0;
                else if (page >= pageCount)
                    page = Math.Max(pageCount - 1, 0);

                _currentPage = page;

                if (PageSizeInternal == null)
                {
                    VisibleData = SortedData?.ToList();
                }
                else
                {
                    try
                    {
                        // Skip and Take pick the page: zero-based page 2 of size 10 takes rows 20
                        // to 29. With Pagination off the size is int.MaxValue and the page is 0,
                        // so everything is taken.
                        VisibleData = SortedData?.Skip(CurrentPage * PageSizeInternal.Value).Take(PageSizeInternal.Value).ToList();
                    }
                    catch (Exception e)
                    {
                        JS.LogWarning(e.GetFullMessage(" | "));
                    }
                }

                // If the selected row is not on the new page, the first row and first visible
                // column become the selection and OnSelectionChanged fires with the old one; an
                // empty page clears the selection. Otherwise the current item is reselected with
                // force, which re-renders its row and fires the event.
                if (updateSelection)
                {
                    if (VisibleData == null || !VisibleData.Any(x => x.ItemReference.NullableEquals(Selection?.Row == null ? null : Selection.Row.ItemReference)))
                    {
                        SelectionReference previousSelection = Selection;
                        if (VisibleData != null && VisibleData.Count > 0)
                        {
                            GridRow row = VisibleData.First();
                            Column       col = VisibleColumns.FirstOrDefault();

                            Selection = new SelectionReference
                            {
                                Item = row.ItemReference,
                                Row  = row,
                                Column = col,
                                Cell = Cells.FirstOrDefault(x => x.Key == row.Id).Value?.FirstOrDefault(x => x.Key == col?.Id).Value
                            };
                        }
                        else
                        {
                            Selection = null;

                        }
                        OnSelectionChanged?.Invoke(previousSelection);
                    }
                    else if (Selection?.Row != null)
                    {
                        SetSelectedItem(Selection.Row.ItemReference, true);
                    }
                }

                // Rebinds Row to this page's GridRow for the selected item, or null when it is on
                // another page; needed because each reload creates new GridRow objects.
                if (Selection != null) Selection.Row = VisibleData?.FirstOrDefault(x => x.ItemReference.NullableEquals(Selection.Item));

                // Resets and refreshes the page input so its display matches CurrentPage even when
                // the load was started elsewhere.
                if (PageChoiceInputComponent != null)
                {
                    PageChoiceInputComponent.ResetButtonTimer();
                    PageChoiceInputComponent.SetCurrentValue(CurrentPageDisplayValue, false);
                    PageChoiceInputComponent.UpdateDisplayValue(true);
                }

                // The page input's own change handler passes false, and then that input's parent
                // component id is handed to Render as the last argument.
                if (renderPageChoiceInput)
                {
                    Render("LoadPage");
                }
                else
                {
                    Render("LoadPage", null, null, new[] { PageChoiceInputComponent?.ParentComponent?.ComponentId });
                }
                
                OnPageLoaded?.Invoke();

            }, true, true, false, false, "Зарежда се...", "Зарежда се...", true);
        }

        /// <summary>
        /// Counts pages from the filtered rows, which enumerates the filter chain. Example: 23 rows
        /// at size 10 gives ceil(2.3) = 3; no rows gives 0; a null size gives 1; with Pagination
        /// off the size is int.MaxValue, giving 1 page, or 0 with no rows.
        /// </summary>
        public int GetPageCount()
        {
            if (FilteredData == null) return 0;
            if (!PageSizeInternal.HasValue) return 1;
            
            return (int)Math.Ceiling(FilteredData.Count() / (float)PageSizeInternal);
        }

        /// <summary>
        /// Columns are added without an immediate reload; the flag makes the next
        /// OnAfterRenderAsync reload data so DefaultValues include the new column.
        /// </summary>
        public void AddColumn(Column newColumn)
        {
            Columns.Add(newColumn);
            ColumnsChanged = true;
        }

        /// <summary>
        /// Re-reads Data and overwrites DefaultValues of the existing InitialData rows position by
        /// position, then sizes the visible columns. It expects InitialData to hold a row at each
        /// position the fresh enumeration reaches, in the same order as Data.
        /// </summary>
        public async Task InitializeColumns()
        {
            IEnumerator<TItem> enumerator = Data?.Invoke()?.GetEnumerator();
            int itemCounter = 0;
            while (enumerator != null && enumerator.MoveNext())
            {
                foreach (Column column in Columns)
                {
                    InitialData[itemCounter].DefaultValues[column.Property] = Utils.ValueOf(enumerator.Current, column.Property);
                }

                itemCounter++;
            }

            await ResizeVisibleColumns();
        }

        private void StartDrag(Column column)
        {
            currentIndex = GetIndex(column);
        }

        private void ClickItem(Column item)
        {
            currentIndex = GetIndex(item);
        }

        /// <summary>
        /// Matches by Id, giving -1 when the column is not in Columns.
        /// </summary>
        private int GetIndex(Column column)
        {
            return Columns.FindIndex(c => c.Id == column.Id);
        }

        /// <summary>
        /// Moves the dragged column from currentIndex to the drop target's index and re-renders the
        /// table. Example: with columns A, B, C, D and A dropped onto C, A is removed from 0 giving
        /// B, C, D, then inserted at 2 giving B, C, A, D. A null column is only written to the
        /// console.
        /// </summary>
        private void Drop(Column column)
        {
            if (column != null)
            {
                int index = GetIndex(column);
                if (index != currentIndex)
                {
                    Load(() =>
                    {
                        Column movedColumn = Columns[currentIndex];
                        Columns.RemoveAt(currentIndex);
                        Columns.Insert(index, movedColumn);
                        currentIndex = index;
                        TableComponent.Render("Columns reordered");
                    }, true, true, false, false, "Зарежда се...", "Зарежда се...", true);
                }
            }
            else
            {
                Console.WriteLine("Drop - null");
            }
        }

        private void OpenColumnSettings()
        {
            columnSettingsOpen = !columnSettingsOpen;
        }

        /// <summary>
        /// Exports every row of SortedData, so all pages after filtering and sorting, with the
        /// currently visible columns in their order. Each value comes from ValuePrintFormat when
        /// set, otherwise ValueDefaultFormat, and each header name from CSUtils.GetDisplayName.
        /// Only PrintType.Excel produces output, and the first failed export returns false. Calling
        /// with no print types passes an empty array, not null, so nothing is exported and true is
        /// returned. Any exception is logged and gives false.
        /// </summary>
        public bool Print(string fileName, string path, string sheetName = null, ExcelExportHeaderProperties headerProperties = null, ExcelExportFooterProperties footerProperties = null, params PrintType[] printTypes)
        {
            try
            {
                List<List<ExportColumnInfo>> exportRows = new List<List<ExportColumnInfo>>();
                GridRow[] rows    = SortedData?.ToArray();
                Column[]  columns = VisibleColumns?.ToArray();

                foreach (GridRow row in rows)
                {
                    List<ExportColumnInfo> exportRow = new List<ExportColumnInfo>();
                    foreach (Column column in columns)
                    {
                        CellInfo cellInfo = new CellInfo(this, row, column, null);
                        object   value    = column.ValuePrintFormat != null ? column.ValuePrintFormat(cellInfo) : column.ValueDefaultFormat?.Invoke(cellInfo);
                        // The property must exist on the item's runtime type; otherwise
                        // property.Name throws and the whole export returns false.
                        PropertyInfo property = row.ItemReference.GetType().GetProperty(column.Property);

                        exportRow.Add(new ExportColumnInfo
                        {
                            Property    = property.Name,
                            DisplayName = CSUtils.GetDisplayName(row.ItemReference, property.Name),
                            Value       = value
                        });
                    }
                    exportRows.Add(exportRow);
                }

                if (printTypes != null)
                {
                    foreach (PrintType printType in printTypes)
                    {
                        if (printType == PrintType.Excel && !Export.ExportCollectionToExcel(exportRows, fileName, sheetName, path, headerProperties, footerProperties)) return false;
                    }
                }
                else
                {
                    throw new ArgumentNullException(nameof(printTypes), "Print type was not specified.");
                }

                return true;
            }
            catch (Exception e)
            {
                JS.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Runs Print inside the base Load wrapper and hands back its result through the captured
        /// variable.
        /// </summary>
        public async Task<bool> PrintAsync(string fileName, string path, string sheetName = null, ExcelExportHeaderProperties headerProperties = null, ExcelExportFooterProperties footerProperties = null, params PrintType[] printTypes)
        {
            bool result = false;
            await Load(() =>
            {
                result = Print(fileName, path, sheetName, headerProperties, footerProperties, printTypes);
            }, true, true, false, false, "Зарежда се...", "Зарежда се...", true);
            return result;
        }

        /// <summary>
        /// Wraps the grid in ComponentWrapper, giving it this component and the grid content as its
        /// child.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ComponentWrapper>(0);
            builder.AddComponentParameter(1, "Component", this);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildGridContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the column settings popup, the cascading value for ChildContent, and the main
        /// wrapper div. The popup lists every column in Columns order, hidden ones included.
        /// </summary>
        private void BuildGridContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            if (!columnSettingsOpen) builder.AddAttribute(1, "hidden");
            builder.AddAttribute(2, "style", "position: fixed; top: 50%; left: 50%; background-color: white; z-index: 1002; overflow: auto; width: 400px; height: 400px; margin-left: -200px; margin-top: -200px; display: " + (columnSettingsOpen ? "block" : "none"));
            builder.OpenElement(3, "ul");
            // Browsers allow a drop only where dragover is cancelled, so this inline handler lets
            // the list items accept drops.
            builder.AddAttribute(4, "ondragover", "event.preventDefault();");
            builder.AddAttribute(5, "style", "margin:20px");
            foreach (Column column in Columns)
            {
                builder.OpenElement(6, "li");
                builder.AddAttribute(7, "draggable", "true");
                builder.AddAttribute(8, "style", "list-style-type:none; height:30px");
                builder.AddAttribute(9, "tabindex", "1");
                // Dropping on an item moves the dragged column to this item's position; the key on
                // column id keeps each list item tied to its column when the order changes.
                builder.AddAttribute(10, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => Drop(column)));
                builder.AddAttribute(11, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => StartDrag(column)));
                builder.SetKey(column.Id);
                builder.OpenElement(12, "input");
                // The checkbox id is the column id, which the label's for attribute points at, so
                // clicking the title toggles the box.
                builder.AddAttribute(13, "id", column.Id);
                builder.AddAttribute(14, "type", "checkbox");
                builder.AddAttribute(15, "checked", column.IsVisible);
                builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, value => OnColumnVisibleChanged(column, value)));
                builder.CloseElement();
                builder.AddMarkupContent(17, " ");
                builder.OpenElement(18, "label");
                builder.AddAttribute(19, "for", column.Id);
                builder.AddContent(20, column.Title);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Gives components in ChildContent this grid as a cascading value of the grid's own
            // type.
            builder.OpenComponent<CascadingValue<QualedorDataGrid<TItem>>>(21);
            builder.AddComponentParameter(22, "Value", this);
            builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(content => content.AddContent(0, ChildContent)));
            builder.CloseComponent();

            builder.OpenComponent<Div>(24);
            builder.AddComponentParameter(25, "Class", "qualedor-data-grid");
            // Asks JS to observe the wrapper element for size changes once it has rendered;
            // OnElementResize matches events against this element's id.
            builder.AddComponentParameter(26, "AfterFirstRender", new Action<QualedorComponentBase>(wrapper => JS.AttachElementResizeListener(((Div)wrapper).MainElement)));
            builder.AddComponentParameter(27, "ChildContent", (RenderFragment)BuildWrapperContent);
            builder.AddComponentReferenceCapture(28, value => WrapperComponent = (Div)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Stacks the loading overlay, the optional search bar, the horizontally scrolling table
        /// and, when paging, the page bar.
        /// </summary>
        private void BuildWrapperContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<LoadingOverlay>(0);
            builder.AddComponentParameter(1, "ForComponent", this);
            builder.CloseComponent();

            if (HasSearchBar)
            {
                builder.OpenComponent<QualedorInput>(2);
                builder.AddComponentParameter(3, "DetermineInputStyle", new Func<QualedorInput, string>(input => "width: 100% !important; border: 0; border-bottom: 1px solid #DEE2E6;"));
                builder.AddComponentParameter(4, "Placeholder", "Търсене в таблицата...");
                builder.AddComponentParameter(5, "InputDelay", 250d);
                // The search text is trimmed and written to the first grid filter only when it
                // differs from the current value, so repeated change events with the same text
                // don't re-filter; ApplyFilters then re-sorts and reloads the page.
                builder.AddComponentParameter(6, "OnCurrentValueChange", new Action<QualedorInput, ChangeEventArgs>((input, args) =>
                {
                    string searchText = SearchBar.CurrentValue?.ToString().Trim();
                    Filter filter     = Filters.FirstOrDefault();
                    if (filter != null && !CSUtils.NullableEquals(filter.CurrentValue?.ToString(), searchText))
                    {
                        filter.CurrentValue = searchText;
                        ApplyFilters();
                    }
                }));
                builder.AddComponentReferenceCapture(7, value => SearchBar = (QualedorInput)value);
                builder.CloseComponent();
            }

            builder.OpenComponent<Div>(8);
            builder.AddComponentParameter(9, "Class", "w-100");
            builder.AddComponentParameter(10, "Style", "overflow-x: scroll;");
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)BuildTable);
            builder.CloseComponent();

            if (Pagination)
            {
                builder.OpenComponent<Div>(12);
                builder.AddComponentParameter(13, "Class", "d-flex justify-content-between page-bar");
                builder.AddComponentParameter(14, "Style", "border-top: 1px solid #DEE2E6");
                builder.AddComponentParameter(15, "ChildContent", (RenderFragment)BuildPageBar);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// The Ref callback stores the table element for JS, and the captured component lets other
        /// code re-render the table alone.
        /// </summary>
        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Html.Table>(0);
            builder.AddComponentParameter(1, "Ref", new Action<ElementReference>(elementReference => Table = elementReference));
            builder.AddComponentParameter(2, "Class", "table table-bordered table-hover");
            builder.AddComponentParameter(3, "Style", "background-color: white; max-height: " + MaxHeight + "; width: max-content;");
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenComponent<Thead>(0);
                table.AddComponentParameter(1, "ChildContent", (RenderFragment)BuildTableHead);
                table.CloseComponent();
                table.OpenComponent<Tbody>(2);
                table.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildTableBody);
                table.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(5, value => TableComponent = (Html.Table)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds nothing until the grid has loaded, has visible columns and a page of data. The
        /// header row has one keyed cell per visible column; the placeholder cell is built only if
        /// the visible set is empty by the time the row fragment itself renders.
        /// </summary>
        private void BuildTableHead(RenderTreeBuilder builder)
        {
            if (gridLoaded && VisibleColumns.Count > 0 && VisibleData != null)
            {
                builder.OpenComponent<Tr>(0);
                builder.AddComponentParameter(1, "Style", "margin: 20px; user-select: none;");
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(row =>
                {
                    if (VisibleColumns.Count > 0)
                    {
                        foreach (Column column in VisibleColumns)
                        {
                            row.OpenComponent<Th>(0);
                            row.AddComponentParameter(1, "Class", "qualedor-grid-header");
                            row.AddComponentParameter(2, "Style", "user-select: none;");
                            row.AddComponentParameter(3, "Scope", "col");
                            row.AddComponentParameter(4, "ChildContent", (RenderFragment)(header => BuildColumnHeader(header, column)));
                            row.SetKey(column.Id);
                            row.CloseComponent();
                        }
                    }
                    else
                    {
                        row.OpenComponent<Th>(5);
                        row.AddComponentParameter(6, "Class", "qualedor-grid-header");
                        row.AddComponentParameter(7, "Scope", "col");
                        row.AddComponentParameter(8, "ChildContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<Div>(0);
                            header.AddComponentParameter(1, "ChildContent", (RenderFragment)(outer =>
                            {
                                outer.OpenComponent<Div>(0);
                                outer.AddComponentParameter(1, "Class", "d-flex justify-content-between pl-1 pr-2");
                                outer.AddComponentParameter(2, "ChildContent", (RenderFragment)(inner =>
                                {
                                    inner.OpenComponent<Span>(0);
                                    inner.AddComponentParameter(1, "Style", "user-select: none");
                                    inner.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, " ")));
                                    inner.CloseComponent();
                                }));
                                outer.CloseComponent();
                            }));
                            header.CloseComponent();
                        }));
                        row.CloseComponent();
                    }
                }));
                builder.CloseComponent();

                // Optional second header row with a text input per visible column, prefilled from
                // the column's first filter.
                if (HasColumnSearchBars)
                {
                    builder.OpenComponent<Tr>(3);
                    builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(row =>
                    {
                        foreach (Column column in VisibleColumns)
                        {
                            row.OpenComponent<Th>(0);
                            row.AddComponentParameter(1, "Class", "p-0");
                            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(header =>
                            {
                                header.OpenComponent<InputCell<string>>(0);
                                header.AddComponentParameter(1, "InputDelay", 250d);
                                header.AddComponentParameter(2, "InitialValue", column.Filters.FirstOrDefault()?.CurrentValue?.ToString());
                                header.AddComponentParameter(3, "TooltipDefaultFormat", new Func<object, object>(value => column.SearchBarPlaceholder));
                                // Writes the raw input value into the column's first filter and
                                // re-applies all filters; the default column predicate trims the
                                // value when it compares.
                                header.AddComponentParameter(4, "OnCurrentValueChange", new Action<QualedorInput, ChangeEventArgs>((input, args) =>
                                {
                                    Filter filter = column.Filters.FirstOrDefault();
                                    if (filter != null) filter.CurrentValue = args.Value;
                                    ApplyFilters();
                                }));
                                header.AddComponentParameter(5, "Placeholder", column.SearchBarPlaceholder);
                                header.CloseComponent();
                            }));
                            // Prefixed so these keys differ from the column-id keys of the title
                            // row.
                            row.SetKey("Header_" + column.Id);
                            row.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                }
            }
        }

        /// <summary>
        /// Records the header's element under the column id for width calls and builds the
        /// clickable, draggable title: a click cycles this column's sort, and drag start and drop
        /// reorder columns the same way as the settings list.
        /// </summary>
        private void BuildColumnHeader(RenderTreeBuilder builder, Column column)
        {
            builder.OpenComponent<Div>(0);
            builder.AddComponentParameter(1, "Ref", new Action<ElementReference>(elementReference => Headers[column.Id] = elementReference));
            builder.AddComponentParameter(2, "Class", column.HeaderClass + " ");
            builder.AddComponentParameter(3, "Style", "user-select: none;overflow: visible;" + column.HeaderStyle + ";");
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<Div>(0);
                title.AddComponentParameter(1, "Class", "d-flex justify-content-between pl-1 pr-2");
                title.AddComponentParameter(2, "Style", "cursor: pointer; user-select: none;");
                title.AddComponentParameter(3, "Title", column.Tooltip);
                title.AddComponentParameter(4, "OnClick", new Action<JSMouseEventInfo>(e => OnColumnHeaderClick(column)));
                title.AddComponentParameter(5, "Draggable", true);
                title.AddComponentParameter(6, "OnDragStart", new Action<JSEventInfo>(e => StartDrag(column)));
                title.AddComponentParameter(7, "OnDrop", new Action<JSEventInfo>(e => Drop(column)));
                title.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Span>(0);
                    content.AddComponentParameter(1, "Style", "user-select: none");
                    content.AddComponentParameter(2, "ChildContent", (RenderFragment)(text =>
                    {
                        // A non-breaking space separates the title from the sort icon.
                        text.AddContent(0, column.Title);
                        text.AddContent(1, "\u00A0");
                    }));
                    content.CloseComponent();
                    content.OpenComponent<TableRow>(3);
                    content.AddComponentParameter(4, "Style", "vertical-align: central; line-height: 2em; user-select: none;");
                    content.AddComponentParameter(5, "Class", GetIconClass(column));
                    content.CloseComponent();
                }));
                title.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the page through Virtualize, which builds only rows near the viewport plus up to
        /// 200 extra on each side, then pads with empty rows. Example: page size 10 with 3 rows
        /// gives 7 empty rows. With Pagination off PageSizeInternal is int.MaxValue, so padding
        /// uses the PageSize parameter instead; a null size compares as false and adds no padding.
        /// </summary>
        private void BuildTableBody(RenderTreeBuilder builder)
        {
            if (gridLoaded && VisibleColumns.Count > 0 && VisibleData != null)
            {
                builder.OpenComponent<Virtualize<GridRow>>(0);
                builder.AddComponentParameter(1, "Items", VisibleData);
                builder.AddComponentParameter(2, "OverscanCount", 200);
                builder.AddComponentParameter(3, "ChildContent", (RenderFragment<GridRow>)(item => row => BuildRow(row, item)));
                builder.CloseComponent();

                if (VisibleData.Count < PageSizeInternal && Pagination)
                {
                    for (int i = 0; i < PageSizeInternal - VisibleData.Count; i++) BuildEmptyRow(builder);
                }
                else if (!Pagination && VisibleData.Count < PageSize)
                {
                    for (int i = 0; i < PageSize - VisibleData.Count; i++) BuildEmptyRow(builder);
                }
            }
        }

        /// <summary>
        /// Filler row with one fixed-height cell per visible column, so a short page keeps the
        /// table's height.
        /// </summary>
        private void BuildEmptyRow(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Tr>(4);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
            {
                foreach (Column column in VisibleColumns)
                {
                    row.OpenComponent<Td>(0);
                    row.AddComponentParameter(1, "Class", "qualedor-grid-cell text-nowrap");
                    row.AddComponentParameter(2, "Style", "outline: none; padding: 0 !important; max-width: 0px; height: 2.1875rem; overflow: hidden; white-space: nowrap; text-overflow: ellipsis;");
                    row.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one table row for a GridRow, creating its Cell entries on first render and wiring
        /// every cell's focus, mouse and keyboard events to the handlers above.
        /// </summary>
        private void BuildRow(RenderTreeBuilder builder, GridRow item)
        {
            CellInfo trCellInfo = new CellInfo(this, item, null, null);

            builder.OpenComponent<Tr>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(row =>
            {
                if (!Cells.ContainsKey(item.Id)) Cells[item.Id] = new Dictionary<string, Cell>();

                for (int columnIndex = 0; columnIndex < VisibleColumns.Count; columnIndex++)
                {
                    Column column = VisibleColumns[columnIndex];
                    if (!Cells[item.Id].ContainsKey(column.Id)) Cells[item.Id][column.Id] = new Cell();

                    Cell cell = Cells[item.Id][column.Id];
                    // Tab order number: position on the page times the total column count, plus
                    // column position, plus 1. The row at index 2 of a grid with 5 columns, second
                    // visible column, gives 2 * 5 + 1 + 1 = 12. Columns.Count counts hidden
                    // columns too, so numbers can skip but still grow row by row.
                    cell.Index = VisibleData.IndexOf(item) * Columns.Count + columnIndex + 1;

                    CellInfo tdCellInfo = new CellInfo(this, item, column, cell);
                    // Compared by reference: the row is highlighted only when Selection.Row is
                    // this exact GridRow, which LoadPage keeps current.
                    bool     isSelected = Selection?.Row == item;

                    row.OpenComponent<Td>(0);
                    row.AddComponentParameter(1, "Ref", new Action<ElementReference>(elementReference => Cells[item.Id][column.Id].Wrapper = elementReference));
                    row.AddComponentParameter(2, "TabIndex", (int?)cell.Index);
                    row.AddComponentParameter(3, "Class", $"{DetermineRowClass?.Invoke(trCellInfo)} {(isSelected ? DetermineSelectedRowClass?.Invoke(trCellInfo) : "")} qualedor-grid-cell text-nowrap {column.CellWrapperClass} ");
                    row.AddComponentParameter(4, "Style", $"{(isSelected ? "background-color: lightgray" : "")};{DetermineRowStyle?.Invoke(trCellInfo)};{(isSelected ? DetermineSelectedRowStyle?.Invoke(trCellInfo) : "")};outline: none; padding: 0 !important; max-width: 0px; white-space: nowrap; text-overflow: ellipsis;{column.CellWrapperStyle};");
                    // The handlers look the Cell up in Cells when the event fires rather than
                    // capturing the local, so they act on the entry stored at that moment.
                    row.AddComponentParameter(5, "OnFocus", new Action<JSEventInfo>(e => HandleCellFocusIn(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(6, "OnFocusIn", new Action<JSEventInfo>(e => HandleCellFocusIn(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(7, "OnMouseDown", new Action<JSMouseEventInfo>(e => HandleCellMouseDown(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(8, "OnMouseUp", new Action<JSMouseEventInfo>(e => HandleCellMouseUp(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(9, "OnDoubleClick", new Action<JSMouseEventInfo>(e => HandleCellDoubleClick(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(10, "OnKeyDown", new Action<JSKeyboardEventInfo>(e => HandleCellKeyDown(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(11, "OnKeyUp", new Action<JSKeyboardEventInfo>(e => HandleCellKeyUp(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(12, "OnFocusOut", new Action<JSEventInfo>(e => HandleCellFocusOut(item, column, Cells[item.Id][column.Id], e)));
                    row.AddComponentParameter(13, "ChildContent", (RenderFragment)(content =>
                    {
                        // Content is built only for properties captured in DefaultValues at the
                        // last reload; editClass marks the div as in-edit, editable or neither.
                        if (item.DefaultValues.ContainsKey(column.Property))
                        {
                            string editClass = Cells[item.Id][column.Id].IsInEdit ? "in-edit" : column.Editable?.Invoke(tdCellInfo) == true ? "editable" : "";

                            content.OpenComponent<Div>(0);
                            content.AddComponentParameter(1, "TabIndex", (int?)-1);
                            content.AddComponentParameter(2, "Class", $"{editClass} {DetermineCellClass?.Invoke(tdCellInfo)} {column.DetermineCellClass?.Invoke(tdCellInfo)} ");
                            content.AddComponentParameter(3, "Style", $"{(column.Editable?.Invoke(tdCellInfo) == true ? "cursor: pointer" : "cursor: default")};{DetermineCellStyle?.Invoke(tdCellInfo)};{column.DetermineCellStyle?.Invoke(tdCellInfo)};");
                            // GetCell picks the template; a null result renders nothing.
                            content.AddComponentParameter(4, "ChildContent", (RenderFragment)(value => value.AddContent(0, GetCell(tdCellInfo)?.Invoke(tdCellInfo))));
                            content.CloseComponent();
                        }
                    }));
                    row.SetKey("Cell_" + item.Id + "_" + column.Id);
                    // The td component stored here is what ToggleCellEdit renders and focuses and
                    // what Escape refocuses.
                    row.AddComponentReferenceCapture(14, value => Cells[item.Id][column.Id].WrapperComponent = (Td)value);
                    row.CloseComponent();
                }
            }));
            builder.SetKey("Item_" + item.Id);
            // The row component is stored on the GridRow so selection changes can re-render just
            // the old and new rows.
            builder.AddComponentReferenceCapture(2, value => item.RowComponent = (Tr)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the page-size box, the navigation buttons around a window of page numbers, and
        /// the page-number input with the column settings button.
        /// </summary>
        private void BuildPageBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Div>(0);
            builder.AddComponentParameter(1, "Style", "display: inline-block; padding-left: 7px");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(pageSize =>
            {
                pageSize.OpenComponent<RadzenLabel>(0);
                pageSize.AddAttribute(1, "style", "width: 9em; height: auto; overflow: visible; white-space: nowrap;");
                pageSize.AddAttribute(2, "Text", "Брой на страница:");
                pageSize.CloseComponent();
                pageSize.AddMarkupContent(3, " ");
                pageSize.OpenComponent<RadzenNumeric<int?>>(4);
                pageSize.AddAttribute(5, "style", "width: 6em; overflow: visible;");
                pageSize.AddAttribute(6, "Placeholder", "Всички");
                pageSize.AddAttribute(8, "Value", PageSizeInternal);
                // Negative values and an empty box become null; 0 passes this check but the
                // PageSizeInternal setter also stores it as null, so both show all rows. The
                // current page is reloaded and clamped to the new page count.
                pageSize.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, args => { PageSizeInternal = (args.HasValue && args.Value >= 0) ? args.Value : null; LoadPage(CurrentPage); }));
                pageSize.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Div>(3);
            builder.AddComponentParameter(4, "Style", "text-align: center; display: inline-block");
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(pages =>
            {
                pages.OpenComponent<Div>(0);
                pages.AddComponentParameter(1, "Style", "display: inline-block");
                pages.AddComponentParameter(2, "ChildContent", (RenderFragment)(buttons =>
                {
                    AddPageButton(buttons, 0, CurrentPage <= 0, () => LoadPage(0, true, true), "<<");
                    buttons.AddMarkupContent(5, " ");
                    AddPageButton(buttons, 6, CurrentPage <= 0, () => LoadPage(CurrentPage - 1, true, true), "<");
                }));
                pages.CloseComponent();

                // Shows up to five page buttons around the current page, shifting the window left
                // near the end. Example with 10 pages: current 7 gives minPage 5 and maxPage 9,
                // buttons 6 to 10; current 9 gives 7 to 9, only 2 apart, so minPage moves to 5 and
                // buttons 6 to 10 remain. With 2 pages buttons 1 and 2 show; with 0 pages one
                // button, 1.
                int pageCount = GetPageCount();
                int minPage   = Math.Max(0, CurrentPage - 2);
                int maxPage   = Math.Max(0, Math.Min(pageCount - 1, minPage + 4));
                if (maxPage - minPage < 4) minPage = Math.Max(0, minPage - (4 - (maxPage - minPage)));

                pages.OpenComponent<Div>(3);
                pages.AddComponentParameter(4, "Style", "display: inline-block; white-space: nowrap;");
                pages.AddComponentParameter(5, "Class", "mx-4");
                pages.AddComponentParameter(6, "ChildContent", (RenderFragment)(buttons =>
                {
                    for (int page = minPage; page <= maxPage; page++)
                    {
                        // Copied per iteration because the loop variable is shared, so each
                        // button's lambda loads its own page.
                        int pageIndex = page;
                        AddPageButton(buttons, 0, pageIndex == CurrentPage, () => LoadPage(pageIndex, true, true), pageIndex + 1);
                    }
                }));
                pages.CloseComponent();

                pages.OpenComponent<Div>(7);
                pages.AddComponentParameter(8, "Style", "display: inline-block");
                pages.AddComponentParameter(9, "ChildContent", (RenderFragment)(buttons =>
                {
                    // Next and last are disabled on the last page; with 0 pages, CurrentPage 0 is
                    // already past pageCount - 1, so both are disabled too.
                    AddPageButton(buttons, 0, CurrentPage >= pageCount - 1, () => LoadPage(CurrentPage + 1, true, true), ">");
                    buttons.AddMarkupContent(5, " ");
                    AddPageButton(buttons, 6, CurrentPage >= pageCount - 1, () => LoadPage(pageCount - 1, true, true), ">>");
                }));
                pages.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Div>(6);
            builder.AddComponentParameter(7, "Style", "display: inline-block");
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(pageChoice =>
            {
                pageChoice.OpenComponent<RadzenLabel>(0);
                pageChoice.AddAttribute(1, "style", "width: 6em; height: auto; overflow: visible;");
                pageChoice.AddAttribute(2, "Text", "Страница:");
                pageChoice.CloseComponent();
                pageChoice.AddMarkupContent(3, " ");
                pageChoice.OpenComponent<Div>(4);
                pageChoice.AddComponentParameter(5, "Style", "display: inline-block");
                pageChoice.AddComponentParameter(6, "ChildContent", (RenderFragment)(input =>
                {
                    input.OpenComponent<QualedorInput>(0);
                    input.AddComponentParameter(1, "Type", InputType.Number);
                    input.AddComponentParameter(2, "DetermineInputStyle", new Func<QualedorInput, string>(qualedorInput => "width: 5em; overflow: visible;"));
                    // Shows the one-based page, formatted as page over page count, with at least 1
                    // as the count.
                    input.AddComponentParameter(3, "InitialValue", CurrentPage + 1);
                    input.AddComponentParameter(4, "ValueDefaultFormat", new Func<object, object>(value => $"{value} / {Math.Max(GetPageCount(), 1)}"));
                    input.AddComponentParameter(5, "ValueEditFormat", new Func<object, object>(value => value));
                    input.AddComponentParameter(6, "InputDelay", 500d);
                    input.AddComponentParameter(7, "MinValue", 1);
                    input.AddComponentParameter(8, "MaxValue", Math.Max(GetPageCount(), 1));
                    input.AddComponentParameter(9, "OnCurrentValueChange", new Action<QualedorInput, ChangeEventArgs>((qualedorInput, args) =>
                    {
                        // The cast expects the value boxed as decimal; it is turned back into a
                        // zero-based page, an empty input loads the first page, and LoadPage
                        // clamps anything out of range.
                        LoadPage(args.Value != null ? (int)(decimal)args.Value - 1 : 0, false, true);
                    }));
                    input.AddComponentReferenceCapture(10, value => PageChoiceInputComponent = (QualedorInput)value);
                    input.CloseComponent();
                }));
                pageChoice.CloseComponent();
                // Same button builder as the page buttons, never disabled, toggling the settings
                // popup.
                AddPageButton(pageChoice, 11, false, OpenColumnSettings, "⚙");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence numbers sequence to sequence + 4, so callers space consecutive buttons at
        /// least five apart; the page-number loop reuses 0 for every button, which Blazor accepts
        /// inside a loop.
        /// </summary>
        private void AddPageButton(RenderTreeBuilder builder, int sequence, bool disabled, Action onButtonPress, object content)
        {
            builder.OpenComponent<QualedorButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "Disabled", disabled);
            builder.AddComponentParameter(sequence + 2, "ButtonClass", new Func<QualedorButton, string>(button => "page-button"));
            builder.AddComponentParameter(sequence + 3, "OnButtonPress", onButtonPress);
            builder.AddComponentParameter(sequence + 4, "ChildContent", (RenderFragment)(text => text.AddContent(0, content)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Chooses how to render a cell: outside edit mode the column's CellTemplate, in edit mode
        /// CellEditTemplate then CellTemplate, and the built-in editor when none is set or the item
        /// is null. Exceptions are logged and give null, so the cell renders empty.
        /// </summary>
        private RenderFragment<CellInfo> GetCell(CellInfo tdCellInfo)
        {
            try
            {
                if (tdCellInfo.Item.ItemReference != null)
                {
                    if (!tdCellInfo.Cell.IsInEdit)
                    {
                        if (tdCellInfo.Column.CellTemplate != null) return tdCellInfo.Column.CellTemplate;
                    }
                    else
                    {
                        if (tdCellInfo.Column.CellEditTemplate != null) return tdCellInfo.Column.CellEditTemplate;
                        if (tdCellInfo.Column.CellTemplate != null) return tdCellInfo.Column.CellTemplate;
                    }
                }

                return GetDefaultCellTemplate(tdCellInfo);
            }
            catch (Exception err)
            {
                JS?.LogError(err);
                return null;
            }
        }

        /// <summary>
        /// Builds the built-in cell editor, chosen from the property's type with Nullable
        /// unwrapped: String and DateTime get a text input, Integer a number input stepping by 1,
        /// Decimal a number input stepping by 0.1, and any other type a span showing
        /// ValueEditFormat. The column's formats are wrapped so they see the value in the input,
        /// and the render key from row and column id keeps the input's identity across renders.
        /// </summary>
        public RenderFragment<CellInfo> GetDefaultCellTemplate(CellInfo tdCellInfo)
        {
            Type          propertyType   = tdCellInfo.Item.ItemReference.GetType().GetProperty(tdCellInfo.Column.Property)?.PropertyType;
            Type          underlyingType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            CellValueType cellValueType  = Utils.GetCellValueType(underlyingType);
            string        key            = "InputCell_" + tdCellInfo.Item.Id + "_" + tdCellInfo.Column.Id;

            // Builds a CellInfo whose CurrentValue is the given value instead of the stored
            // property value.
            CellInfo WithValue(object newValue) => new CellInfo(this, tdCellInfo.Item, tdCellInfo.Column, tdCellInfo.Cell, newValue);

            // Cursor for InputCell<TItem> editors: default when the column isn't editable, auto
            // while editing, pointer otherwise; other inputs get no style.
            Func<QualedorInput, string> getCellStyle = qualedorInput =>
            {
                if (qualedorInput is InputCell<TItem> inputCell)
                {
                    if (!(inputCell.CellInfo?.Column?.Editable?.Invoke(inputCell.CellInfo) ?? false)) return "cursor: default !important;";

                    return "cursor: " + (tdCellInfo.Cell.IsInEdit ? "auto" : "pointer") + " !important;";
                }
                return null;
            };

            Func<object, object> valueDefaultFormat   = newValue => tdCellInfo.Column.ValueDefaultFormat?.Invoke(WithValue(newValue));
            Func<object, object> valueEditFormat      = newValue => tdCellInfo.Column.ValueEditFormat?.Invoke(WithValue(newValue));
            Func<object, object> tooltipDefaultFormat = newValue => tdCellInfo.Column.TooltipDefaultFormat?.Invoke(WithValue(newValue));
            Func<object, object> tooltipEditFormat    = newValue => tdCellInfo.Column.TooltipEditFormat?.Invoke(WithValue(newValue));

            // When the editor first renders while its cell already is in edit mode, focus is
            // deferred two after-render callbacks deep, as in ToggleCellEdit.
            Action<QualedorComponentBase> afterFirstRender = cell =>
            {
                if (tdCellInfo.Cell.IsInEdit)
                {
                    cell.AfterNextRender += () =>
                    {
                        cell.AfterNextRender += () => cell.Focus();
                    };
                }
            };

            // Turns number input text into the property's type. Blank text gives the type's
            // default for value types, 0 for int and null for int? because
            // Activator.CreateInstance returns null for a Nullable type, and null for reference
            // types; other text goes through Convert.ChangeType, so "12" becomes 12 for an int
            // property. The value is written, which raises the edit confirmation, only when it
            // differs.
            Action<QualedorInput, ChangeEventArgs> onNumberChange = (inputCell, args) =>
            {
                object newValue;
                if (string.IsNullOrWhiteSpace(args.Value?.ToString()))
                    newValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
                else
                    newValue = Convert.ChangeType(args.Value, underlyingType);

                if (!CSUtils.NullableEquals(tdCellInfo.Value, newValue)) tdCellInfo.Value = newValue;
            };

            // Parameters shared by all InputCell variants under sequence numbers 1 to 12; each
            // variant continues from 13. The input is read-only unless the cell is in edit mode.
            void AddInputCellParameters(RenderTreeBuilder builder)
            {
                builder.AddComponentParameter(1, "AfterFirstRender", afterFirstRender);
                builder.AddComponentParameter(2, "CellInfo", tdCellInfo);
                builder.AddComponentParameter(3, "Readonly", !tdCellInfo.Cell.IsInEdit);
                builder.AddComponentParameter(4, "IsInEdit", tdCellInfo.Cell.IsInEdit);
                builder.AddComponentParameter(5, "InitialValue", tdCellInfo.CurrentValue);
                builder.AddComponentParameter(6, "ValueDefaultFormat", valueDefaultFormat);
                builder.AddComponentParameter(7, "ValueEditFormat", valueEditFormat);
                builder.AddComponentParameter(8, "TooltipDefaultFormat", tooltipDefaultFormat);
                builder.AddComponentParameter(9, "TooltipEditFormat", tooltipEditFormat);
                builder.AddComponentParameter(10, "DetermineInputStyle", getCellStyle);
                builder.AddComponentParameter(11, "InvokeDefaultOnKeyDown", false);
                builder.AddComponentParameter(12, "InvokeDefaultOnKeyUp", false);
            }

            // The returned template ignores its own argument and renders from the captured
            // tdCellInfo.
            return cellInfo =>
            {
                switch (cellValueType)
                {
                    case CellValueType.String:
                    case CellValueType.DateTime:
                        return builder =>
                        {
                            builder.OpenComponent<InputCell<TItem>>(0);
                            AddInputCellParameters(builder);
                            builder.AddComponentParameter(13, "Type", InputType.Text);
                            builder.AddComponentParameter(14, "OnValueChange", new Action<QualedorInput, ChangeEventArgs>((inputCell, args) =>
                            {
                                object newValue = args.Value;
                                // Text values are written as they arrive, without conversion, and
                                // only when they differ from the stored value.
                                if (!CSUtils.NullableEquals(tdCellInfo.Value, newValue)) tdCellInfo.Value = newValue;
                            }));
                            builder.SetKey(key);
                            builder.CloseComponent();
                        };
                    case CellValueType.Integer:
                        return builder =>
                        {
                            builder.OpenComponent<InputCell<TItem>>(0);
                            AddInputCellParameters(builder);
                            builder.AddComponentParameter(13, "Type", InputType.Number);
                            builder.AddComponentParameter(14, "MinValue", tdCellInfo.Column.MinValue);
                            builder.AddComponentParameter(15, "MaxValue", tdCellInfo.Column.MaxValue);
                            // Step sizes come from the column, with 1 as fallback when its
                            // function is null.
                            builder.AddComponentParameter(16, "DetermineStepUp", new Func<object, object>(newValue => tdCellInfo.Column.DetermineStepUp?.Invoke(WithValue(newValue)) ?? 1m));
                            builder.AddComponentParameter(17, "DetermineStepDown", new Func<object, object>(newValue => tdCellInfo.Column.DetermineStepDown?.Invoke(WithValue(newValue)) ?? 1m));
                            builder.AddComponentParameter(18, "StepOnArrowKeys", false);
                            builder.AddComponentParameter(19, "OnValueChange", onNumberChange);
                            builder.SetKey(key);
                            builder.CloseComponent();
                        };
                    case CellValueType.Decimal:
                        return builder =>
                        {
                            builder.OpenComponent<InputCell<TItem>>(0);
                            AddInputCellParameters(builder);
                            builder.AddComponentParameter(13, "MinValue", tdCellInfo.Column.MinValue);
                            builder.AddComponentParameter(14, "MaxValue", tdCellInfo.Column.MaxValue);
                            builder.AddComponentParameter(15, "DetermineStepDown", new Func<object, object>(newValue => tdCellInfo.Column.DetermineStepDown?.Invoke(WithValue(newValue)) ?? 0.1m));
                            builder.AddComponentParameter(16, "DetermineStepUp", new Func<object, object>(newValue => tdCellInfo.Column.DetermineStepUp?.Invoke(WithValue(newValue)) ?? 0.1m));
                            builder.AddComponentParameter(17, "Type", InputType.Number);
                            builder.AddComponentParameter(18, "OnValueChange", onNumberChange);
                            builder.SetKey(key);
                            builder.CloseComponent();
                        };
                    default:
                        return builder =>
                        {
                            builder.OpenElement(0, "span");
                            builder.AddAttribute(1, "title", tdCellInfo.Column.TooltipEditFormat?.Invoke(tdCellInfo));
                            // For other types the span ends edit mode when it loses focus.
                            builder.AddAttribute(2, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, () => ToggleCellEdit(tdCellInfo, false, true)));
                            builder.AddAttribute(3, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => ToggleCellEdit(tdCellInfo, false, true)));
                            builder.SetKey(key);
                            builder.AddContent(4, tdCellInfo.Column.ValueEditFormat?.Invoke(tdCellInfo));
                            builder.CloseElement();
                        };
                }
            };
        }

        /// <summary>
        /// Column and Cell are set only by cell focus and by LoadPage's fallback to the first cell;
        /// SetSelectedItem leaves them null.
        /// </summary>
        public class SelectionReference
        {
            public TItem Item { get; set; }
            public GridRow Row { get; set; }
            public Column Column { get; set; }
            public Cell Cell { get; set; }
        }
        
        /// <summary>
        /// Row wrapper: Id is a new GUID per reload, DefaultValues holds the property values
        /// captured at that reload keyed by column Property, and RowComponent is the rendered row.
        /// </summary>
        public class GridRow
        {
            public string            Id            { get; set; }
            public QualedorComponentBase RowComponent  { get; set; }
            
            public Dictionary<string, object> DefaultValues { get; set; }

            public TItem ItemReference { get; set; }

            public override string ToString()
            {
                return "Item " + Id;
            }
        }
        /// <summary>
        /// Column settings. Title falls back to Property, Tooltip to Title, and the search
        /// placeholder is built from Title.
        /// </summary>
        public class Column
        {
            public string           Id                 { get; set; }
            public string           ReferenceName      { get; set; }
            
            public bool                     IsAvailable        { get; set; } = true;

            private string _title;
            public string Title
            {
                get => _title ?? Property;
                set => _title = value;
            }

            private string _tooltip;

            public string Tooltip
            {
                get => _tooltip ?? Title;
                set => _tooltip = value;
            }
            private string _searchBarPlaceholder;

            public string SearchBarPlaceholder
            {
                get => _searchBarPlaceholder ?? ("Търсене по " + Title + "...");
                set => _searchBarPlaceholder = value;
            }

            public string           Property           { get; set; }
            public bool             IsVisible          { get; set; }

            public string           HeaderClass        { get; set; }
            public string           CellWrapperClass   { get; set; }

            public string           HeaderStyle        { get; set; }
            public string           CellWrapperStyle   { get; set; }

            public ColumnWidth      MinWidth           { get; set; }
            public ColumnWidth      Width              { get; set; }
            public ColumnWidth      MaxWidth           { get; set; }
            
            public Func<CellInfo, object> ValueDefaultFormat { get; set; } = (CellInfo cellInfo) => GetDefaultFormat(cellInfo);
            public Func<CellInfo, object> ValueEditFormat    { get; set; } = (CellInfo cellInfo) => GetDefaultFormat(cellInfo);
            public Func<CellInfo, object> ValuePrintFormat   { get; set; }

            /// <summary>
            /// Falls back to 0 for integer columns and 0.00m for decimal ones when CurrentValue is
            /// null; other types show CurrentValue as a string, or null.
            /// </summary>
            public static object GetDefaultFormat(CellInfo cellInfo)
            {
                CellValueType valueType = Utils.GetCellValueType(cellInfo.Item.ItemReference.GetType().GetProperty(cellInfo.Column.Property)?.PropertyType);
                
                return valueType switch
                {
                    CellValueType.Integer => cellInfo.CurrentValue ?? 0, 
                    CellValueType.Decimal => cellInfo.CurrentValue ?? 0.00m,                     
                    _                     => cellInfo.CurrentValue?.ToString()
                };
            }
            public Func<CellInfo, object> TooltipDefaultFormat { get; set; } = (CellInfo cellInfo) => GetDefaultFormat(cellInfo);
            public Func<CellInfo, object> TooltipEditFormat    { get; set; } = (CellInfo cellInfo) => GetDefaultFormat(cellInfo);

            public bool IsResizable { get; set; } = true;
            /// <summary>
            /// By default no cell is editable, so edit requests are refused until a column sets
            /// this.
            /// </summary>
            public Func<CellInfo, bool> Editable { get; set; } = (cellInfo) => false;
            public Func<CellInfo, decimal> DetermineStepUp { get; set; } = (cellInfo) => 1;
            public Func<CellInfo, decimal> DetermineStepDown { get; set; } = (cellInfo) => 1;
            /// <summary>
            /// Default column filter: a null value lets every row pass; otherwise the trimmed value
            /// must be a case-insensitive substring of the cell's stored value, so rows whose value
            /// is null fail.
            /// </summary>
            public List<Filter> Filters { get; set; } = new List<Filter> { new () { Title = "Съдържа", Predicate = (cellInfo, value) => value == null || (cellInfo.Value?.ToString().Contains(value.ToString().Trim(), StringComparison.OrdinalIgnoreCase) ?? false) } };

            /// <summary>
            /// Sorts by the property value read through CellInfo.Value.
            /// </summary>
            public Func<CellInfo, object> SortingKeySelector { get; set; } = (CellInfo cellInfo) => cellInfo.Value;

            public object MinValue { get; set; }
            public object MaxValue { get; set; }
            public RenderFragment<CellInfo> CellTemplate { get; set; }
            public RenderFragment<CellInfo> CellEditTemplate { get; set; }
            public Func<CellInfo, string> DetermineCellStyle { get; set; }
            public Func<CellInfo, string> DetermineCellClass { get; set; }
            public Action<CellInfo> OnCellIsInEditChange { get; set; }
            public Action<CellInfo, object> OnEditConfirm { get; set; }
            public Action<CellInfo> OnCellDoubleClick { get; set; }
            
            public override string ToString()
            {
                return $"Column {Title} ({Property})";
            }
            /// <summary>
            /// Two columns are equal when each compared setting, delegates and templates included,
            /// matches through NullableEquals; Filters, SortingKeySelector and IsAvailable are not
            /// compared.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is Column column)) return false;

                if (!Id.NullableEquals(column.Id)) return false;

                if (!ReferenceName.NullableEquals(column.ReferenceName)) return false;

                if (!Title.NullableEquals(column.Title)) return false;

                if (!Tooltip.NullableEquals(column.Tooltip)) return false;

                if (!SearchBarPlaceholder.NullableEquals(column.SearchBarPlaceholder)) return false;

                if (!Property.NullableEquals(column.Property)) return false;

                if (!IsVisible.NullableEquals(column.IsVisible)) return false;

                if (!HeaderStyle.NullableEquals(column.HeaderStyle)) return false;

                if (!CellWrapperStyle.NullableEquals(column.CellWrapperStyle)) return false;

                if (!HeaderClass.NullableEquals(column.HeaderClass)) return false;

                if (!CellWrapperClass.NullableEquals(column.CellWrapperClass)) return false;

                if (!MinWidth.NullableEquals(column.MinWidth)) return false;

                if (!Width.NullableEquals(column.Width)) return false;

                if (!MaxWidth.NullableEquals(column.MaxWidth)) return false;

                if (!ValueDefaultFormat.NullableEquals(column.ValueDefaultFormat)) return false;

                if (!ValueEditFormat.NullableEquals(column.ValueEditFormat)) return false;

                if (!TooltipDefaultFormat.NullableEquals(column.TooltipDefaultFormat)) return false;

                if (!TooltipEditFormat.NullableEquals(column.TooltipEditFormat)) return false;

                if (!ValuePrintFormat.NullableEquals(column.ValuePrintFormat)) return false;

                if (!IsResizable.NullableEquals(column.IsResizable)) return false;
                if (!Editable.NullableEquals(column.Editable)) return false;

                if (!DetermineStepUp.NullableEquals(column.DetermineStepUp)) return false;
                if (!DetermineStepDown.NullableEquals(column.DetermineStepDown)) return false;

                if (!MinValue.NullableEquals(column.MinValue)) return false;
                if (!MaxValue.NullableEquals(column.MaxValue)) return false;
                if (!CellTemplate.NullableEquals(column.CellTemplate)) return false;
                if (!CellEditTemplate.NullableEquals(column.CellEditTemplate)) return false;
                if (!DetermineCellStyle.NullableEquals(column.DetermineCellStyle)) return false;
                if (!DetermineCellClass.NullableEquals(column.DetermineCellClass)) return false;

                if (!OnCellIsInEditChange.NullableEquals(column.OnCellIsInEditChange)) return false;
                if (!OnEditConfirm.NullableEquals(column.OnEditConfirm)) return false;
                if (!OnCellDoubleClick.NullableEquals(column.OnCellDoubleClick)) return false;

                return true;
            }
        }
        /// <summary>
        /// A null CurrentValue lets every row pass in both default predicates. IsActive is checked
        /// only for column filters; grid-wide filters always apply.
        /// </summary>
        public class Filter
        {
            public string                                 Title        { get; set; }
            public object CurrentValue { get; set; }
            public Func<CellInfo, object, bool>                     Predicate    { get; set; }
            public bool IsActive { get; set; } = true;
        }
        /// <summary>
        /// Binds a row, column and cell to the grid. Value reads and writes the item's property
        /// named by the column, while CurrentValue is a separate value: the property value at
        /// construction, or the value passed to the second constructor.
        /// </summary>
        public class CellInfo
        {
            public QualedorDataGrid<TItem>         Grid        { get; set; }
            public GridRow           Item        { get; set; }
            public Column       Column      { get; set; }
            public Cell         Cell        { get; set; }
        
            public object Value
            {
                get
                {
                    if (Column?.Property == null) return null;
                    
                    return Utils.ValueOf(Item.ItemReference, Column.Property);
                }
                // Writing captures the old value, sets the property, refreshes CurrentValue from
                // it and confirms the edit; with no column Property nothing happens.
                set
                {
                    if (Column?.Property != null)
                    {
                        object oldValue = Value;
                        Utils.SetValueOf(Item.ItemReference, Column.Property, value);
                        CurrentValue = Value;
                        
                        ConfirmEdit(oldValue);
                    }
                }
            }
            public object CurrentValue { get; set; }

            public CellInfo(QualedorDataGrid<TItem> grid, GridRow item, Column column, Cell cell)
            {
                Grid        = grid;
                Item        = item;
                this.Column = column;
                this.Cell   = cell;
                CurrentValue = Value;
            }
            public CellInfo(QualedorDataGrid<TItem> grid, GridRow item, Column column, Cell cell, object currentValue)
            {
                Grid        = grid;
                Item        = item;
                this.Column = column;
                this.Cell   = cell;
                CurrentValue = currentValue;
            }

            /// <summary>
            /// Calls the column's handler, then the grid's, then re-renders the component around
            /// the cell's td. It reads Cell.WrapperComponent, so it expects a CellInfo for a
            /// rendered cell; the ones built for sorting, filtering and printing have no Cell.
            /// </summary>
            public void ConfirmEdit(object oldValue)
            {
                Column.OnEditConfirm?.Invoke(this, oldValue);
                Grid?.OnEditConfirm?.Invoke(this, oldValue);
                Cell.WrapperComponent.ParentComponent.Render();
            }
            
            /// <summary>
            /// Equal when grid, row, column and cell all match; Value and CurrentValue are not
            /// compared.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is CellInfo ci)) return false;
                
                return ci.Grid.NullableEquals(Grid) && ci.Item.NullableEquals(Item) && ci.Column.NullableEquals(Column) && ci.Cell.NullableEquals(Cell);
            }
        }
        /// <summary>
        /// Per-cell state kept in Cells across renders of the same row id.
        /// </summary>
        public class Cell
        {
            public ElementReference Wrapper { get; set; }
            
            public QualedorComponentBase WrapperComponent { get; set; }
            
            private bool _isInEdit;
            /// <summary>
            /// Each write records the previous state in WasInEdit and sets ShouldFocus to the new
            /// state, so a different ShouldFocus must be set after IsInEdit, as ToggleCellEdit
            /// does.
            /// </summary>
            public bool IsInEdit
            {
                get => _isInEdit;
                set
                {
                    WasInEdit = _isInEdit;
                    _isInEdit = value;
                    ShouldFocus = value;
                }
            }
            public bool WasInEdit { get; set; }
            public bool ShouldFocus { get; set; }
            
            public int Index { get; set; }

            /// <summary>
            /// Derived from the tab index, so it changes when the row's position on the page
            /// changes.
            /// </summary>
            public string Id => "cell" + Index;
            
            public bool ShouldEdit  { get; set; } = true;
        }
        public class Sort
        {
            public SortType Type { get; set; }
            public Column Column { get; set; }
        }
        /// <summary>
        /// Custom is accepted by the header click, which leaves it unchanged, but ApplySorting
        /// throws for it.
        /// </summary>
        public enum SortType
        {
            Default,
            Ascending,
            Descending,
            Custom
        }
    }
}
