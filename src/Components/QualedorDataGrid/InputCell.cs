/*
 * Edits one grid cell with the shared input control, without spin buttons and with the cell class;
 * each value set is copied into the bound CellInfo, and wrapper focus events go to the plain focus
 * handlers.
 */
using System.Runtime.CompilerServices;
using Qualedor.Blazor.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Qualedor.Blazor.Components.QualedorDataGrid;

public class InputCell<TItem> : QualedorInput
{
    [Parameter] public QualedorDataGrid<TItem>.CellInfo CellInfo { get; set; }
    public override object Value
    {
        get => _value;
        set
        {
            // The base setter runs first, so CellInfo gets _value as the base stored it, not the
            // raw argument.
            base.Value = value;
            if(CellInfo != null)
            {
                CellInfo.CurrentValue = _value;
            }
        }
    }

    public InputCell() 
    {
        inputDefaultClass = "qualedor-input cell";
        ShowButtons = false;
    }

    protected override void HandleOnWrapperFocusIn(Extensions.Models.JSEventInfo e)
    {
        HandleFocusInEvent(e);
    }

    protected override void HandleOnWrapperFocusOut(Extensions.Models.JSEventInfo e)
    {
        HandleFocusOutEvent(e);
    }

    protected override void HandleOnWrapperBlur(Extensions.Models.JSEventInfo e)
    {
        base.HandleOnWrapperBlur(e);
    }
}
