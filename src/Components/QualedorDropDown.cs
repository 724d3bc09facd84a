/*
 * Base class for dropdown form components that holds the shared parameters, element references,
 * open state and filter text, while filtering, selection and item focus are left to empty virtual
 * hooks that derived classes override. Setting DropDownOpen checks the Readonly and
 * AllowOpenOnReadonly flags before opening, queues a scroll of the list into view for after the
 * next render, and re-renders. Setting Filter calls FilterItems only when the search bar is shown.
 * HandleFocusOut closes the list once focus moves outside the component's own child tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Models;

namespace Qualedor.Blazor.Components
{
    public abstract class QualedorDropDown : QualedorFormComponentBase
    {
        [Parameter]
        public virtual string ToggleAllButtonSubText { get; set; }

        protected string _readonlyTooltip;

        [Parameter]
        public virtual string ReadonlyTooltip
        {
            // Falls back to Tooltip while no readonly text has been set, so assigning null brings
            // the fallback back.
            get => _readonlyTooltip ?? Tooltip;
            set => _readonlyTooltip = value;
        }

        [Parameter]
        public virtual string Placeholder { get; set; } = "Изберете...";

        public virtual QualedorComponentBase DropDownWrapperComponent { get; set; }

        public virtual ElementReference DropDownWrapperElement { get; set; }

        public virtual QualedorComponentBase DropDownComponent { get; set; }

        public virtual ElementReference DropDownElement { get; set; }

        [Parameter]
        public virtual Action<ElementReference> Ref { get; set; }

        public virtual QualedorComponentBase FieldComponent { get; set; }

        public virtual ElementReference FieldElement { get; set; }

        public virtual ElementReference SearchBarElement { get; set; }

        public virtual QualedorInput SearchBar { get; set; }

        [Parameter]
        public virtual string ToggleAllButtonText { get; set; } = "Маркирай/Отмаркирай всички";

        public virtual QualedorComponentBase ToggleAllButton { get; set; }

        [Parameter]
        public virtual string Tooltip { get; set; } = "Натиснете за избор...";

        public virtual Dictionary<object, QualedorComponentBase> DropDownItemComponents { get; set; } = new Dictionary<object, QualedorComponentBase>();

        public virtual Dictionary<object, ElementReference> DropDownItemElements { get; set; } = new Dictionary<object, ElementReference>();

        [Parameter]
        public virtual bool ShowArrow { get; set; } = true;

        [Parameter]
        public virtual bool IncludeSubTextInFilter { get; set; } = true;

        [Parameter]
        public virtual bool DropDownOpenOnInit { get; set; }

        protected bool? _closeOnSelect;

        [Parameter]
        public virtual bool? CloseOnSelect { get => _closeOnSelect ?? (!MultipleSelection || Readonly); set => _closeOnSelect = value; }

        protected bool _dropDownOpen;

        public virtual bool DropDownOpen
        {
            get => _dropDownOpen;
            set
            {
                // The early return avoids a needless render and a second queued scroll when the
                // value has not changed.
                if (value == _dropDownOpen)
                    return;

                if (!value)
                {
                    _dropDownOpen = false;
                }
                else
                {
                    // With Readonly true and AllowOpenOnReadonly false the request to open leaves
                    // the value false, yet Render below still runs.
                    _dropDownOpen = !Readonly || AllowOpenOnReadonly;

                    // The scroll waits for the next render because DropDownElement only points at
                    // the shown list after it has rendered.
                    if(_dropDownOpen == true)
                        AfterNextRender += () => JS.Call("scrollIntoView", DropDownElement);
                }

                Render("DropDownOpen " + _dropDownOpen);
            }
        }

        public virtual bool SearchBarFocused { get; set; }

        [Parameter]
        public virtual bool Readonly { get; set; }

        [Parameter]
        public virtual bool AllowOpenOnReadonly { get; set; }

        [Parameter]
        public virtual bool MultipleSelection { get; set; }

        [Parameter]
        public virtual bool AllowDuplicateSelection { get; set; }

        [Parameter]
        public virtual bool AllowClear { get; set; }

        [Parameter]
        public virtual bool? ShowCheckmarks { get; set; }

        [Parameter]
        public virtual bool ShowSearchBar { get; set; }

        /// <summary>
        /// The stored flag is combined with MultipleSelection, so single selection never shows the
        /// toggle-all button, whatever was assigned.
        /// </summary>
        [Parameter]
        public virtual bool ShowToggleAllButton { get => _showToggleAllButton && MultipleSelection; set => _showToggleAllButton = value; }

        protected bool _showToggleAllButton;

        protected string _filter = string.Empty;

        public virtual string Filter
        {
            get => _filter;
            set
            {
                // Assigning the same text again does nothing, so FilterItems is not re-run.
                if (!Qualedor.Utils.CSUtils.NullableEquals(_filter, value))
                {
                    _filter = value;
                    if (ShowSearchBar)
                        FilterItems();
                }
            }
        }

        public virtual void ReloadItems()
        {
            // Unlike the Filter setter, this re-filters even when ShowSearchBar is false.
            FilterItems();
        }

        protected virtual void FilterItems()
        {
        }

        public virtual void ApplyInitialSelectedItem(bool force = true)
        {
        }

        public virtual void ApplyInitialSelectedItems(bool force = true)
        {
        }

        public virtual void ClearSelectedItems()
        {
        }

        protected virtual void FireSelectionChangedEvents()
        {
        }

        protected virtual void FocusPreviousItem()
        {
        }

        protected virtual void FocusNextItem()
        {
        }

        protected virtual void FocusItem()
        {
        }

        protected virtual void HandleFocusOut(JSEventInfo e)
        {
            // A null related target means focus left the page element entirely, and a target
            // outside the child list means focus moved elsewhere; both close the list and raise
            // the focus-out event. Focus that moves within the component, such as to the search
            // bar or an item, keeps the list open and stops the event completely.
            if (e.Args.RelatedTargetItem == null || !this.GetFullChildComponentList().Contains(e.Args.RelatedTargetItem.Component))
            {
                DropDownOpen = false;
                HandleFocusOutEvent(e);
                e.StopPropagationWithinComponent(this);
            }
            else
                e.StopPropagation();
        }

        public override void Focus()
        {
            JS.LogWarning("Focus");
            // Focus goes to the field element, not to the search bar.
            JS.Focus(FieldElement);
        }
    }
}
