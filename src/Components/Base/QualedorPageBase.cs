/*
 * Base for routed pages and for pages shown inside dialogs. A page is a dialog when DialogId is
 * set, and it then finds itself among its parent page's dialogs. Each page lazily builds its own
 * QualedorDialogService for the dialogs it opens, while a dialog borrows its parent's
 * JSEventService and listens for element-resize events to track its content size. Size feeds the
 * responsive helpers, which choose a string by the current ResponsiveSize, and VW/VH, which
 * convert percentages of that size to pixels. Print turns on PrintMode and prints the page wrapper
 * after the next render.
 */
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Blazor.Services;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;

namespace Qualedor.Blazor.Components.Base
{
    public abstract class QualedorPageBase : QualedorComponentBase, IDisposable
    {
        public static string MenuName => "--------------------";
        public static string MenuHref => "#";
        public static string PageDialogTitle => null;
        [Parameter] public bool PrintMode { get; set; }
        public override bool Print(params PrintType[] printTypes)
        {
            // The print call is queued to run after the re-render below, so the output reflects
            // PrintMode, such as the print values chosen in GetResponsive.
            AfterNextRender += () =>
            {
                JS.Print(PageWrapperComponent.Element);
            };
            PrintMode = true;
            PageWrapperComponent.ElementComponent.Render();
            return true;
        }
        public PageWrapper PageWrapperComponent { get; set; }
        private QualedorDialogService _qualedorDialogService;
        public QualedorDialogService QualedorDialogService
        {
            get
            {
                if (_qualedorDialogService is null)
                {
                    // Created on first access with this page as its owner. Dispose reads only the
                    // backing field, so no service is created just to be disposed.
                    _qualedorDialogService = new QualedorDialogService(this);
                }
                return _qualedorDialogService;
            }
            private set
            {
                _qualedorDialogService = value;
            }
        }
        [Parameter] public string DialogId { get; set; }
        public bool IsDialog => DialogId != null;
        /// <summary>
        /// Null when there is no parent page or the parent's service holds no dialog with this id.
        /// </summary>
        public QualedorDialog Dialog => ParentPage?.QualedorDialogService?.Dialogs?
                .FirstOrDefault(d => d.Id == DialogId);
        public object DialogResult { get; set; }
        public bool IsClosed { get; set; }
        public QualedorPageBase()
        { }
        public void SetDialogResult(object result)
        {
            DialogResult = result;
        }
        public void ConfirmDialog()
        {
            // Confirms in both this page's own service and the parent's service, which holds the
            // dialog itself.
            QualedorDialogService.Confirm(DialogId, DialogResult);
            ParentPage.QualedorDialogService.Confirm(DialogId, DialogResult);
        }
        public void Close()
        {
            Close(true);
        }
        public void Close(bool closeChildren)
        {
            IsClosed = true;
            if (IsDialog)
            {
                CloseDialog(closeChildren);
                return;
            }
            // For a page that is not a dialog, the second argument forces a full reload of the
            // root address instead of client-side navigation.
            NavigationManager.NavigateTo("/", true);
        }
        public void CloseDialog(bool closeChildren = true)
        {
            IsClosed = true;
            // This page's own service is always passed true; closeChildren is forwarded only to
            // the parent's service.
            QualedorDialogService.Close(DialogId, true);
            ParentPage.QualedorDialogService.Close(DialogId, closeChildren);
        }
        public void Dispose()
        {
            if (IsDialog)
            {
                if (DialogId != null)
                {
                    QualedorDialogService.CloseChildDialogs(DialogId, true);
                }
                if (ParentPage?.JSEventService != null)
                {
                    // Removes the exact delegate stored by SetupJSEventService; without that
                    // stored reference the subscription could not be undone.
                    ParentPage.JSEventService.ElementResize -= dialogElementResize;
                }
            }
            else
            {
                DetachJSEventHandlers();
            }
            // Its own service leaves the static instances, and its dialog service the static click event
            if (JSEventService?.Component == this)
            {
                JSEventService.Dispose();
            }
            _qualedorDialogService?.Dispose();
        }

        protected override void OnInitialized()
        {
            OnEvent = e => e.StopPropagation();
            base.OnInitialized();
        }
        public ValueTuple<double, double> _size;
        public ResponsiveSize SizeModifier
        {
            get
            {
                return JS.GetResponsiveSizeModifier(Size.Item1);
            }
        }
        public ValueTuple<double, double> Size
        {
            get { return _size; }
            set
            {
                // Renders only on a real change. Tuple equality compares both width and height, so
                // repeated resize events with the same measurements cause no re-render.
                if (_size != value)
                {
                    _size = value;
                    Render("Size changed");
                }
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Runs on every render, so the layout's Page follows the most recently rendered
            // non-dialog page.
            if (!IsDialog && Layout is not null)
            {
                Layout.Page = this;
            }
            if (firstRender)
            {
                if (IsDialog)
                {
                    // A dialog uses its parent's service and passes false, so the document
                    // handlers are not attached again and only the resize handler is added.
                    JSEventService = ParentPage.JSEventService;
                    SetupJSEventService(false);
                }
                if (IsDialog && Dialog is not null)
                {
                    Dialog.DialogInitialized += async () =>
                    {
                        // The resize listener is attached when the dialog raises
                        // DialogInitialized, not during this render.
                        await JS.AttachElementResizeListener(Dialog.Element);
                    };
                }
                StopLoading();
            }
            if (Dialog is not null)
            {
                Dialog.ContainedPage = this;
            }
        }
        private Action<string> dialogElementResize;
        public void SetupJSEventService(bool attachHandlers = true)
        {
            if (attachHandlers)
            {
                AttachJSEventHandlers();
            }
            if (IsDialog && Dialog is not null)
            {
                JSEventService.ElementResize += dialogElementResize = async (string id) =>
                {
                    if (IsDialog && Dialog is not null)
                    {
                        // Resize events carry an element id, and only the one matching this
                        // dialog's element triggers a measurement.
                        if (CSUtils.NullableEquals(id, Dialog.Element.Id))
                        {
                            var width = await JS.GetElementCalculatedWidth(Dialog?.ContentWrapper?.MainElement);
                            var height = await JS.GetElementVisibleHeight(Dialog?.ContentWrapper?.MainElement);
                            // Width is the computed width and height is the visible height of the
                            // content wrapper's main element.
                            Size = (width, height);
                        }
                    }
                };
            }
        }
        public string GetResponsive(string val, string printVal = null,
            ResponsiveSize startSize = ResponsiveSize.XS,
            ResponsiveSize endSize = ResponsiveSize.XL)
        {
            var sizeModifier = SizeModifier;
            // Compares the enum's underlying values, so the range follows ResponsiveSize's numeric
            // order. Example at MD: SM("x") spans SM to XL and returns "x", while SMOnly("x")
            // spans SM to SM and returns an empty string.
            if (sizeModifier >= startSize && sizeModifier <= endSize)
            {
                if (PrintMode)
                {
                    // In print mode printVal is used, falling back to val when it is null.
                    return printVal ?? val;
                }
                else
                {
                    return val;
                }
            }
            return string.Empty;
        }
        public string Dynamic(string val, string printVal = null)
        {
            return XS(val, printVal, ResponsiveSize.XL);
        }
        public string XS(string val, string print = null, ResponsiveSize to = ResponsiveSize.XL)
        {
            return GetResponsive(val, print, ResponsiveSize.XS, to);
        }
        public string SM(string val, string print = null, ResponsiveSize to = ResponsiveSize.XL)
        {
            return GetResponsive(val, print, ResponsiveSize.SM, to);
        }
        public string MD(string val, string print = null, ResponsiveSize to = ResponsiveSize.XL)
        {
            return GetResponsive(val, print, ResponsiveSize.MD, to);
        }
        public string LG(string val, string print = null, ResponsiveSize to = ResponsiveSize.XL)
        {
            return GetResponsive(val, print, ResponsiveSize.LG, to);
        }
        public string XL(string val, string print = null, ResponsiveSize to = ResponsiveSize.XL)
        {
            return GetResponsive(val, print, ResponsiveSize.XL, to);
        }
        /// <summary>
        /// The Only variants pass one size as both ends of the range, so the value appears for a
        /// single size class.
        /// </summary>
        public string XSOnly(string val, string print = null)
        {
            return XS(val, print, ResponsiveSize.XS);
        }
        public string SMOnly(string val, string print = null)
        {
            return SM(val, print, ResponsiveSize.SM);
        }
        public string MDOnly(string val, string print = null)
        {
            return MD(val, print, ResponsiveSize.MD);
        }
        public string LGOnly(string val, string print = null)
        {
            return LG(val, print, ResponsiveSize.LG);
        }
        public string XLOnly(string val, string print = null)
        {
            return XL(val, print, ResponsiveSize.XL);
        }
        public string VW(double value)
        {
            // Takes a percentage of the measured width. With Size (1200, 800), VW(50) gives
            // "600px" and VH(25) gives "200px".
            return $"{((Size.Item1 / 100d) * value)}px";
        }
        public string VH(double value)
        {
            return $"{((Size.Item2 / 100d) * value)}px";
        }
    }
}
