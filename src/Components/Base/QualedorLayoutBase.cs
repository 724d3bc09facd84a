/*
 * Base layout that ties document-level JS event listeners to its own lifetime: a JS call attaches
 * them after the first render, and another detaches them in Dispose. Page holds the current page,
 * which a non-dialog QualedorPageBase sets on itself after each render. Loading is an overridable
 * flag backed by _loading.
 */
using Qualedor.Blazor.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Qualedor.Blazor.Components.Base
{
    public abstract class QualedorLayoutBase : LayoutComponentBase, IDisposable
    {
        protected bool _loading;
        [Inject] public IJSRuntime JS { get; private set; } = default!;
        public QualedorPageBase Page { get; set; }

        public virtual bool Loading
        {
            get { return _loading; }
            set { _loading = value; }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                JS.Call("attachDocumentEventListeners");
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        public void Dispose()
        {
            JS.Call("detachDocumentEventListeners");
        }
    }
}
