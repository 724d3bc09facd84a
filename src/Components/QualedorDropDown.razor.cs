/*
 * A generic Blazor dropdown that takes its items through delegate parameters. It filters and
 * orders them, and tracks one focused item and a list of selected items. Items is invoked again on
 * each filter and selection change, and items are matched by the value from GetItemValue, not by
 * reference. Selection changes go through SetSelectedItems or ToggleItems, which respect Readonly
 * unless forced, then fire SelectedItemChanged or SelectedItemsChanged (chosen by
 * MultipleSelection) and re-render. A focus change re-renders only the affected item components,
 * and FocusItem scrolls the focused row into view through JS.
 */
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;

namespace Qualedor.Blazor.Components;

public partial class QualedorDropDown<TItem> : QualedorDropDown
{
	[Parameter] public Func<IEnumerable<TItem>> Items { get; set; }
	[Parameter] public Func<TItem, object> ItemValue { get; set; }
	[Parameter] public Func<TItem, string> ItemText { get; set; }
	[Parameter] public Func<TItem, string> ItemSubText { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> WrapperStyle { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> WrapperClass { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> FieldStyle { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> FieldClass { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> DropdownStyle { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> DropdownClass { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> DropdownItemsContainerStyle { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> DropdownItemsContainerClass { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> DropdownItemStyle { get; set; }
	[Parameter] public Func<QualedorDropDown<TItem>, string> DropdownItemClass { get; set; }
	public List<TItem> FilteredItems { get; set; }
	/// <summary>
	/// Each access builds a new ordered list. Without OrderItemsBy it returns the FilteredItems
	/// instance itself, not a copy.
	/// </summary>
	public List<TItem> SortedItems => OrderItemsBy != null
		? OrderItemsDescending
			? FilteredItems.OrderByDescending(OrderItemsBy).ToList()
			: FilteredItems.OrderBy(OrderItemsBy).ToList()
		: FilteredItems;
	private TItem _focusedItem;
	public TItem FocusedItem
	{
		get => _focusedItem;
		set
		{
			// Only a real change re-renders anything. It redraws just the previously focused row
			// and the newly focused row, found in DropDownItemComponents by item value. Rows whose
			// value is null or has no registered component are skipped.
			if (!_focusedItem.NullableEquals(value))
			{
				TItem oldFocusedItem = _focusedItem;
				TItem newFocusedItem = value;

				_focusedItem = value;

				if (oldFocusedItem != null)
				{
					var focusedItemValue = GetItemValue(oldFocusedItem);

					if (focusedItemValue != null && DropDownItemComponents.ContainsKey(focusedItemValue) && DropDownItemComponents[focusedItemValue] != null)
					{
						DropDownItemComponents[focusedItemValue].Render("FocusedItem changed old");
					}
				}

				if (newFocusedItem != null)
				{
					var focusedItemValue = GetItemValue(newFocusedItem);

					if (focusedItemValue != null && DropDownItemComponents.ContainsKey(focusedItemValue) && DropDownItemComponents[focusedItemValue] != null)
					{
						DropDownItemComponents[focusedItemValue].Render("FocusedItem changed new");
					}
				}
			}
		}
	}
	private List<TItem> _selectedItems = new List<TItem>();
	public TItem SelectedItem
	{
		get => _selectedItems.FirstOrDefault();
		set => SetSelectedItem(value);
	}
	public List<TItem> SelectedItems
	{
		get => _selectedItems;
		set => SetSelectedItems(value);
	}

	[Parameter] public Func<TItem, object> OrderItemsBy { get; set; }
	[Parameter] public bool OrderItemsDescending { get; set; }

	[Parameter] public Func<TItem, object> OrderSelectedItemsBy { get; set; }
	[Parameter] public bool OrderSelectedItemsDescending { get; set; }

	public IEnumerable<TItem> SortedSelectedItems => OrderSelectedItemsBy != null
		? OrderSelectedItemsDescending
			? SelectedItems.OrderByDescending(OrderSelectedItemsBy)
			: SelectedItems.OrderBy(OrderSelectedItemsBy)
		: SelectedItems;

	/// <summary>
	/// Follows the order of SelectedItems, not of SortedSelectedItems.
	/// </summary>
	public List<object> SelectedItemValues => SelectedItems.Select((selectedItem) => GetItemValue(selectedItem)).ToList();

	private Func<List<TItem>, TItem> _initialSelectedItem;

	[Parameter]
	public Func<List<TItem>, TItem> InitialSelectedItem
	{
		get => _initialSelectedItem;
		set
		{
			// InitialSelectedItem and InitialSelectedItems share this flag, so only the first of
			// them ever assigned takes effect. Later assignments on re-render are ignored, and the
			// selection is applied at the moment of assignment.
			if (!initialSelectedItemsSet)
			{
				initialSelectedItemsSet = true;
				_initialSelectedItem = value;
				ApplyInitialSelectedItem();
			}
		}
	}
	private Func<List<TItem>, List<TItem>> _initialSelectedItems;

	[Parameter]
	public Func<List<TItem>, List<TItem>> InitialSelectedItems
	{
		get => _initialSelectedItems;
		set
		{
			if (!initialSelectedItemsSet)
			{
				initialSelectedItemsSet = true;
				_initialSelectedItems = value;
				ApplyInitialSelectedItems();
			}
		}
	}
	bool initialSelectedItemsSet = false;
	/// <summary>
	/// With no selector it sets default(TItem) without force, so Readonly blocks it. The value is
	/// kept only if some item in Items has a matching value.
	/// </summary>
	public override void ApplyInitialSelectedItem(bool force = true)
	{
		if (_initialSelectedItem != null)
		{
			SetSelectedItem(_initialSelectedItem(Items?.Invoke()?.ToList()), force);
		}
		else
		{
			SetSelectedItem(default(TItem), false);
		}
	}
	/// <summary>
	/// The selector receives a copy of Items, or an empty list when Items is unset or returns null.
	/// Its result is copied before use, and a null result becomes an empty selection.
	/// </summary>
	public override void ApplyInitialSelectedItems(bool force = true)
	{
		if (_initialSelectedItems != null)
		{
			var items = Items?.Invoke();

			if (items != null)
			{
				var selectedItems = _initialSelectedItems(new List<TItem>(items));

				if (selectedItems != null)
				{
					SetSelectedItems(new List<TItem>(selectedItems), force);
				}
				else
				{
					SetSelectedItems(new List<TItem>(), force);
				}
			}
			else
			{
				var selectedItems = _initialSelectedItems(new List<TItem>());

				if (selectedItems != null)
				{
					SetSelectedItems(new List<TItem>(selectedItems), force);
				}
				else
				{
					SetSelectedItems(new List<TItem>(), force);
				}
			}
		}
		else
		{
			SetSelectedItems(new List<TItem>(), force);
		}
	}
	/// <summary>
	/// Wraps the value in a one-item list, so assigning SelectedItem replaces the whole selection.
	/// </summary>
	public void SetSelectedItem(TItem value, bool force = false)
	{
		SetSelectedItems(new List<TItem>() { value }, force);
	}
	public void SetSelectedItems(List<TItem> values, bool force = false)
	{
		// Readonly blocks changes unless force is true.
		if (!(this.Readonly && !force))
		{
			if (this._selectedItems.NullableEquals(values))
				return;

			// Compares element by element, so order matters. Current [a,b] with new [a,b] returns
			// with no event, but new [b,a] goes on to replace the selection.
			if (this._selectedItems != null && values != null && this._selectedItems.Count == values.Count)
			{
				bool areEqual = true;

				for (int i = 0; i < this._selectedItems.Count; i++)
				{
					if (!this._selectedItems[i].NullableEquals(values[i]))
					{
						areEqual = false;

						break;
					}
				}

				if (areEqual)
					return;
			}

			this._selectedItems.Clear();

			if (values != null)
			{
				var items = this.Items?.Invoke()?.ToList();

				foreach (TItem value in values)
				{
					var itemValue = this.GetItemValue(value);

					// Keeps a value only if an item in Items has an equal GetItemValue. If Items
					// is unset, the selection ends up empty. Events and render still run after
					// this, even if filtering leaves the same selection as before.
					if (items != null && items.Any(i => this.GetItemValue(i).NullableEquals(itemValue)))
						this._selectedItems.Add(value);
				}
			}

			this.FireSelectionChangedEvents();
			this.Render("SetSelectedItems");
		}
	}
	public void ToggleItem(TItem value, bool? selected = null, bool force = false)
	{
		ToggleItems(new List<TItem>() { value }, selected, force);
	}
	/// <summary>
	/// selected null toggles, true only adds, false only removes. In single-selection mode a
	/// selected item is never removed and adding clears the rest. With [a] selected, toggling b
	/// gives [b], and toggling b again changes nothing and fires nothing. Unlike SetSelectedItems,
	/// values are not checked against Items.
	/// </summary>
	public void ToggleItems(List<TItem> values, bool? selected = null, bool force = false)
	{
		if (!(Readonly && !force))
		{
			bool hasChanges = false;

			foreach (var value in values)
			{
				var itemValue = GetItemValue(value);

				if (_selectedItems.Any(item => GetItemValue(item).NullableEquals(itemValue)))
				{
					if (selected == false || selected == null)
					{
						if (MultipleSelection)
						{
							_selectedItems.RemoveAll(item => GetItemValue(item).NullableEquals(itemValue));

							hasChanges = true;
						}
					}
				}
				else
				{
					if (selected == true || selected == null)
					{
						if (!MultipleSelection)
						{
							_selectedItems.Clear();
						}

						_selectedItems.Add(value);

						hasChanges = true;
					}
				}
			}

			if (hasChanges == true)
			{
				FireSelectionChangedEvents();
				Render("ToggleItems");
			}
		}
	}
	/// <summary>
	/// Events and render run only if something was selected.
	/// </summary>
	public override void ClearSelectedItems()
	{
		if (_selectedItems?.Count > 0)
		{
			_selectedItems.Clear();

			FireSelectionChangedEvents();
			Render("ClearSelectedItems");
		}
	}

	[Parameter] public Action<TItem> SelectedItemChanged { get; set; }
	[Parameter] public Action<List<TItem>> SelectedItemsChanged { get; set; }

	/// <summary>
	/// Captures the focused value before refiltering. Matching is a case-insensitive substring test
	/// on the text, and on the sub-text when IncludeSubTextInFilter is set; a null Filter keeps
	/// every item.
	/// </summary>
	protected override void FilterItems()
	{
		var focusedItemValue = GetItemValue(FocusedItem);

		this.FilteredItems = Items?.Invoke()?.Where(m =>
		{
			if (this.Filter == null)
				return true;

			if (this.GetItemText(m)?.Contains(this.Filter, StringComparison.OrdinalIgnoreCase) == true)
				return true;

			return this.IncludeSubTextInFilter && this.GetItemSubText(m)?.Contains(this.Filter, StringComparison.OrdinalIgnoreCase) == true;
		}).ToList();
		
		// Null when Items gave nothing, in which case focus is left as is. If the focused item was
		// filtered out, focus moves to the first sorted item and scrolls to it.
		var focusedItem = FilteredItems?.Any(item=>GetItemValue(item).NullableEquals(focusedItemValue));

		if (focusedItem == false)
		{
			FocusedItem = SortedItems.FirstOrDefault();
			FocusItem();
		}

		// Re-renders only the dropdown list and toggle-all button, not the whole component.
		this.DropDownComponent?.Render("FilterItems");
		this.ToggleAllButton?.Render("FilterItems");
	}
	/// <summary>
	/// This and the two text getters catch exceptions from the delegates, log a JS warning and
	/// return null. A throwing ItemValue therefore makes that item match other null values.
	/// </summary>
	public object GetItemValue(TItem item)
	{
		try
		{
			return ItemValue?.Invoke(item);
		}
		catch(Exception exc)
		{
			JS.LogWarning(exc.GetFullMessage(" | "));
			return null;
		}
	}	
	public string GetItemText(TItem item)
	{
		try
		{
			return ItemText?.Invoke(item);
		}
		catch (Exception exc)
		{
			JS.LogWarning(exc.GetFullMessage(" | "));
			return null;
		}
	}	
	public string GetItemSubText(TItem item)
	{
		try
		{
			return ItemSubText?.Invoke(item);
		}
		catch (Exception exc)
		{
			JS.LogWarning(exc.GetFullMessage(" | "));
			return null;
		}
	}
	/// <summary>
	/// Multiple mode passes a copy of the list, so the handler cannot change the internal
	/// selection. Single mode passes the first selected item, or default.
	/// </summary>
	protected override void FireSelectionChangedEvents()
	{
		if (MultipleSelection)
		{
			SelectedItemsChanged?.Invoke(new List<TItem>(SelectedItems));
		}
		else
		{
			SelectedItemChanged?.Invoke(SelectedItem);
		}
	}
	/// <summary>
	/// With nothing focused or no filtered list, focus goes to the first sorted item. Otherwise it
	/// steps back one and stays put at index 0. IndexOf uses the list's default equality, and a
	/// focused item missing from the list (index -1) leaves focus unchanged.
	/// </summary>
	protected override void FocusPreviousItem()
	{
		if (FocusedItem.NullableEquals(default(TItem)) || FilteredItems == null)
		{
			FocusedItem = FilteredItems == null ? default(TItem) : SortedItems.FirstOrDefault();
		}
		else
		{
			var sortedItems = SortedItems;
			var index = sortedItems.IndexOf(FocusedItem);

			if (index > 0)
			{
				FocusedItem = sortedItems[index - 1];
			}
		}	

		FocusItem();
	}
	protected override void FocusNextItem()
	{
		// Mirrors FocusPreviousItem but stops at the last index. A focused item not in the list
		// gives index -1, which passes the bound check and moves focus to sortedItems[0].
		if (FocusedItem.NullableEquals(default(TItem)) || FilteredItems == null)
		{
			FocusedItem = FilteredItems == null ? default(TItem) : SortedItems.FirstOrDefault();
		}
		else
		{
			var sortedItems = SortedItems;
			var index = sortedItems.IndexOf(FocusedItem);

			if (index < sortedItems.Count - 1)
			{
				FocusedItem = sortedItems[index + 1];
			}
		}

		FocusItem();
	}
	protected override void FocusItem()
	{
		var itemValue = GetItemValue(FocusedItem);

		// Scrolls only when an element is registered for the focused value.
		if (itemValue != null && DropDownItemElements.ContainsKey(itemValue))
		{
			JS.Call("scrollParentToChild", DropDownElement, DropDownItemElements[itemValue]);
		}
	}
	override protected void OnInitialized()
	{
		// Item values default to the item itself and text to the value's ToString. These defaults
		// must exist before FilterItems, which relies on them.
		if (ItemValue == null)
		{
			ItemValue = (item) => item;
		}

		if (ItemText == null)
		{
			ItemText = (item) => ItemValue(item)?.ToString();
		}

		this.Filter = string.Empty;
		FilterItems();

		// Focus starts on the selected item, or on the first sorted item when nothing is selected.
		if (SelectedItem.NullableEquals(default(TItem)))
		{
			FocusedItem = this.FilteredItems == null ? default(TItem) : this.SortedItems.FirstOrDefault();
		}
		else
		{
			FocusedItem = SelectedItem;
		}

		if (DropDownOpenOnInit)
		{
			DropDownOpen = true;
		}

		base.OnInitialized();
	}	
	override protected async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);

		// Element references are only populated after rendering, so Ref gets FieldElement on the
		// first render.
		if (firstRender)
		{
			Ref?.Invoke(FieldElement);
		}
	}
	public override Task SetParametersAsync(ParameterView parameters)
	{
		// Assigns both callbacks before the base parameter pass. If the InitialSelectedItem(s)
		// setters run during that pass, the selection events they fire already reach the new
		// handlers.
		if (parameters.TryGetValue<Action<TItem>>(nameof(SelectedItemChanged), out var selectedItemChanged))
		{
			SelectedItemChanged = selectedItemChanged;
		}

		if (parameters.TryGetValue<Action<List<TItem>>>(nameof(SelectedItemsChanged), out var selectedItemsChanged))
		{
			SelectedItemsChanged = selectedItemsChanged;
		}

		return base.SetParametersAsync(parameters);
	}
}
