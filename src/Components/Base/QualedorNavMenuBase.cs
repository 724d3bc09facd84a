/*
 * Base for navigation menus built from a tree of MenuItem nodes. Each node can link by Href, open
 * a page type (optionally as a dialog with options and buttons), or hold child items.
 * RefreshMenuItems is the hook for rebuilding the tree and renders only when asked, which
 * OnInitialized avoids. After the first render a JSEventService is created for this menu, bound to
 * the parent component's main element id. MenuItemsCollapsed wraps the whole tree under a single
 * root node, and GetAllMenuItems flattens it into navigable items that each carry a breadcrumb
 * path.
 */
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Qualedor.Blazor.Components.Base
{
    public abstract class QualedorNavMenuBase : QualedorComponentBase
    {
        public class MenuItem
        {
            /// <summary>
            /// Each instance gets a fresh GUID string, so two items with the same text still have
            /// different ids.
            /// </summary>
            public string Id { get; set; } = Guid.NewGuid().ToString();
            public string Text { get; set; }
            public string Href { get; set; }
            public Type Page { get; set; }
            public QualedorDialogOptions DialogOptions { get; set; }
            public Func<QualedorDialog, List<QualedorDialogButton>> DialogButtonsFunc { get; set; }
            public string Path { get; set; }
            public List<MenuItem> MenuItems { get; set; }

            public MenuItem()
            { }
            /// <summary>
            /// Every constructor with children drops null entries and turns a null array into an
            /// empty list, so MenuItems is non-null after any constructor except the parameterless
            /// one.
            /// </summary>
            public MenuItem(string text, params MenuItem[] menuItems)
            {
                Text = text;
                MenuItems = menuItems != null ? new List<MenuItem>(menuItems)
                    .Where(x => x != null)
                    .ToList()
                    : [];
            }
            public MenuItem(string text, string href, params MenuItem[] menuItems)
            {
                Text = text;
                Href = href;
                MenuItems = menuItems != null ? new List<MenuItem>(menuItems)
                    .Where(x => x != null)
                    .ToList()
                    : [];
            }
            public MenuItem(string text, Type page, params MenuItem[] menuItems)
            {
                Text = text;
                Page = page;
                MenuItems = menuItems != null ? new List<MenuItem>(menuItems)
                    .Where(x => x != null)
                    .ToList()
                    : [];
            }
            public MenuItem(string text, Type page, QualedorDialogOptions dialogOptions, params MenuItem[] menuItems)
            {
                Text = text;
                Page = page;
                DialogOptions = dialogOptions;
                MenuItems = menuItems != null ? new List<MenuItem>(menuItems)
                    .Where(x => x != null)
                    .ToList()
                    : [];
            }
            public MenuItem(string text, Type page, QualedorDialogOptions dialogOptions, Func<QualedorDialog, List<QualedorDialogButton>> dialogButtonsFunc, params MenuItem[] menuItems)
            {
                Text = text;
                Page = page;
                DialogOptions = dialogOptions;
                DialogButtonsFunc = dialogButtonsFunc;
                MenuItems = menuItems != null ? new List<MenuItem>(menuItems)
                    .Where(x => x != null)
                    .ToList()
                    : [];
            }
        }
        /// <summary>
        /// Adds nothing to MenuItem and is recognised only by its type. Its MenuItems stays null
        /// because it uses the parameterless base constructor.
        /// </summary>
        public class MenuItemSeparator : MenuItem
        {
            public MenuItemSeparator()
            { }
        }
        protected override void OnInitialized()
        {
            // Passes false so no render is requested before base initialization has run.
            RefreshMenuItems(false);
            OnEvent = e => e.StopPropagation();
            base.OnInitialized();
        }

        public virtual void RefreshMenuItems(bool render = true)
        {
            if (render)
            {
                Render();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                // ParentComponent must be a QualedorHtmlComponentBase or null. A null parent gives
                // a null element id.
                JSEventService = new JSEventService(this, ((QualedorHtmlComponentBase)ParentComponent)?.MainElement.Id);
                AttachJSEventHandlers();
            }
        }
        public List<MenuItem> MenuItems { get; set; }
        public List<MenuItem> MenuItemsCollapsed
        {
            get
            {
                // Built anew on each read: the current MenuItems are wrapped in one root node that
                // has no Href.
                return new List<MenuItem>
                {
                    new("Меню", (string)null, MenuItems.ToArray())
                };
            }
        }
        /// <summary>
        /// Walks the tree depth-first and keeps an item only if it has an Href or a Page, but still
        /// walks its children. Path is written onto the items themselves. Example: a top-level
        /// group "Reports" with a child "Daily" that has an Href yields only Daily, whose Path is
        /// the root label followed by " &gt; Reports".
        /// </summary>
        private List<MenuItem> GetAllMenuItems(List<MenuItem> startingMenuItems, string path = "Меню")
        {
            var allMenuItems = new List<MenuItem>();
            foreach (var menuItem in startingMenuItems)
            {
                menuItem.Path = path;
                if (menuItem.Href != null || menuItem.Page != null)
                {
                    allMenuItems.Add(menuItem);
                }
                if (menuItem.MenuItems != null)
                {
                    allMenuItems.AddRange(GetAllMenuItems(menuItem.MenuItems,
                        path != null ? path + " > " + menuItem.Text : menuItem.Text));
                }
            }
            return allMenuItems;
        }
    }
}
