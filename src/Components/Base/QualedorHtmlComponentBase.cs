/*
 * Base for components that render one main HTML element, stored in Elements under ELEMENT_KEY.
 * Focus, scrolling and printing act on that element through the JS helpers, and do nothing until
 * it is registered. Common HTML attributes are kept as name-to-getter pairs, filled once in
 * OnInitialized and evaluated each time evaluatedAttributes is read, so the markup sees current
 * parameter values. After the first render the main element is handed to the Ref callback.
 */
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Qualedor.Blazor.Components.Base
{
    public abstract class QualedorHtmlComponentBase : QualedorFormComponentBase
    {
        public const string ELEMENT_KEY = "";
        [Parameter] public Action<ElementReference> Ref { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Style { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public int? TabIndex { get; set; }
        [Parameter] public bool Hidden { get; set; }
        [Parameter] public bool Draggable { get; set; }
        [Parameter] public string Identifier { get; set; }
        public ElementReference MainElement => Elements == null || !Elements.ContainsKey(ELEMENT_KEY)
                       ? default
                       : Elements[ELEMENT_KEY];
        public override void Focus()
        {
            if (Elements != null && Elements.ContainsKey(ELEMENT_KEY))
                JS.Focus(Elements[ELEMENT_KEY]);
        }
        public override void ScrollToBottom()
        {
            if (Elements != null && Elements.ContainsKey(ELEMENT_KEY))
                JS.ScrollToBottom(Elements[ELEMENT_KEY]);
        }
        public override bool Print(params PrintType[] printTypes)
        {
            if (Elements != null && Elements.ContainsKey(ELEMENT_KEY))
                JS.Print(Elements[ELEMENT_KEY]);
            return true;
        }

        /// <summary>
        /// Every getter is called at read time, and a null getter yields a null value. Example:
        /// with Hidden false and Draggable false, "hidden" maps to null while "draggable" maps to
        /// "false".
        /// </summary>
        protected Dictionary<string, object> evaluatedAttributes => attributes?
            .Select(a => new KeyValuePair<string, object>(a.Key, a.Value?.Invoke()))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        protected Dictionary<string, Func<object>> attributes = new();

        /// <summary>
        /// Called once from OnInitialized. Dictionary.Add throws on a duplicate key, so overrides
        /// may only add names not already present, and this must not run a second time.
        /// </summary>
        protected virtual void PopulateAttributes()
        {
            AddPropertiesToAttributes();
        }

        protected virtual void AddPropertiesToAttributes()
        {
            attributes.Add("class", () => Class);
            attributes.Add("style", () => Style);
            attributes.Add("id", () => Identifier);
            attributes.Add("title", () => Title);
            attributes.Add("tabindex", () => TabIndex);
            attributes.Add("hidden", () => Hidden ? "true" : null);
            attributes.Add("draggable", () => Draggable ? "true" : "false");
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            PopulateAttributes();
            Render("OnInitialized");
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Runs on the first render only, after the markup exists, so the reference points
                // at a rendered element.
                Ref?.Invoke(Elements[ELEMENT_KEY]);
            }
            base.OnAfterRender(firstRender);
        }

        public override string ToString()
        {
            // Trim removes the leading space when Class is null or empty, leaving only the
            // parenthesised base text.
            return $"{Class} ({base.ToString()})".Trim();
        }
    }
}
