using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Qualedor.Blazor.Components.Base;
using Qualedor.Blazor.Components.Html;
using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Qualedor.Utils;

namespace Qualedor.Blazor.Components
{
    public partial class QualedorDialogs : QualedorComponentBase
    {
        [Parameter]
        public bool ShowBottomBar { get; set; } = true;
        public QualedorDialogService Service { get; set; }
        /// <summary>
        /// Registers this component with the page's dialog service, so
        /// ParentPage.QualedorDialogService must already exist.
        /// </summary>
        protected override void OnInitialized()
        {
            ParentPage.QualedorDialogService.DialogComponent = this;
            Service = ParentPage.QualedorDialogService;
            base.OnInitialized();
        }
        /// <summary>
        /// Runs after every render. Each one-time JS setup step is guarded by an InitializationInfo
        /// flag, so it runs once per dialog.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            bool shouldRender = false;
            if (Service.Dialogs != null)
            {
                for (int i = 0; i < Service.Dialogs.Count; i++)
                {
                    QualedorDialog dialog = Service.Dialogs[i];
                    ElementReference dialogElement = dialog.Element;
                    // A default ElementReference means the dialog is not in the DOM yet. One more
                    // render is requested so setup can happen on the next pass.
                    if (CSUtils.NullableEquals(dialogElement, default(ElementReference)))
                    {
                        shouldRender = true;
                    }
                    else
                    {
                        // Resizing is switched off while maximized and back on once the dialog
                        // leaves that state. The flag tracks the current state.
                        if (dialog.InitializationInfo.ResizeInitialized && dialog.State == DialogState.Maximized)
                        {
                            await JS.Call("removeDialogResizable", dialogElement);
                            dialog.InitializationInfo.ResizeInitialized = false;
                        }
                        else if (!dialog.InitializationInfo.ResizeInitialized && dialog.State != DialogState.Maximized)
                        {
                            await JS.Call("makeDialogResizable", dialogElement);
                            dialog.InitializationInfo.ResizeInitialized = true;
                        }
                        if (!dialog.InitializationInfo.DragInitialized)
                        {
                            await JS.Call("makeDialogDraggable", dialogElement, dialog.Id);
                            dialog.InitializationInfo.DragInitialized = true;
                        }
                        if (!dialog.InitializationInfo.ClickInitialized)
                        {
                            await JS.Call("initDialogClick", dialogElement, dialog.Id);
                            dialog.InitializationInfo.ClickInitialized = true;
                        }
                        if (!dialog.InitializationInfo.PositionInitialized)
                        {
                            await JS.Call("resizeAndCenterDialog", dialogElement);
                            // For a minimized or maximized start, the dialog is made visible only
                            // after the render that applies that state.
                            switch (dialog.Options.InitialState)
                            {
                                case DialogState.Minimized: MinimizeDialog(dialog, true); AfterNextRender += async () => { await JS.Call("makeDialogVisible", dialogElement); }; break;
                                case DialogState.Maximized: MaximizeDialog(dialog, true); AfterNextRender += async () => { await JS.Call("makeDialogVisible", dialogElement); }; break;
                                default: await JS.Call("makeDialogVisible", dialogElement); break;
                            }
                            dialog.InitializationInfo.PositionInitialized = true;
                        }
                        if (!dialog.InitializationInfo.DialogFocused)
                        {
                            // The first pass always focuses the dialog. After that, only blocking
                            // dialogs take focus here.
                            if (!dialog.InitializationInfo.DialogInitialized || dialog.Options.Blocking == true)
                            {
                                JS.Focus(dialogElement);
                                dialog.InitializationInfo.DialogFocused = true;
                                if (!dialog.InitializationInfo.DialogInitialized)
                                {
                                    dialog.InitializationInfo.DialogInitialized = true;
                                    dialog.OnDialogInitialized();
                                }
                            }
                        }
                        // Button focus applies only to the topmost shown dialog by ZIndex. It
                        // waits until that dialog itself has focus.
                        QualedorDialog lastDialog = Service.Dialogs.OrderBy(d => d.ZIndex).LastOrDefault(d => d.IsShown);
                        if (lastDialog != null && lastDialog.InitializationInfo.DialogFocused && !lastDialog.InitializationInfo.ButtonFocused)
                        {
                            if (lastDialog.FocusedButtonIndex != null)
                            {
                                List<QualedorDialogButton> buttons = lastDialog.Buttons;
                                if (buttons != null)
                                {
                                    int buttonIndex = lastDialog.FocusedButtonIndex.Value;
                                    // Clamps the index into the list. With 3 buttons, 5 becomes 2
                                    // and -1 becomes 0.
                                    buttonIndex = Math.Max(buttonIndex, 0);
                                    buttonIndex = Math.Min(buttonIndex, buttons.Count - 1);
                                    QualedorDialogButton button = buttons[buttonIndex];
                                    if (button != null)
                                    {
                                        // If the button has not rendered yet, ButtonFocused stays
                                        // false and focus is retried after a later render.
                                        if (!CSUtils.NullableEquals(button.Element, default(ElementReference)))
                                        {
                                            JS.Focus(button.Element);
                                            lastDialog.InitializationInfo.ButtonFocused = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no index set, the step is marked done so no button is
                                // focused.
                                lastDialog.InitializationInfo.ButtonFocused = true;
                            }
                        }
                    }
                }
                if (shouldRender)
                {
                    Render();
                }
            }
        }
        public void MaximizeDialog(QualedorDialog dialog, bool force = false)
        {
            // force bypasses the button option and is used for the initial state. A null option
            // counts as disabled.
            if (force || (dialog.Options.MaximizeButtonEnabled ?? false))
            {
                dialog.State = dialog.State == DialogState.Maximized ? DialogState.Default : DialogState.Maximized;
                if (dialog.State == DialogState.Maximized)
                {
                    // Only a dialog that becomes maximized is brought to the front.
                    Service.BringDialogToFront(dialog);
                }
                RenderWithoutContent();
            }
        }
        public void MinimizeDialog(QualedorDialog dialog, bool force = false)
        {
            if (force || (dialog.Options.MinimizeButtonEnabled ?? false))
            {
                dialog.State = DialogState.Minimized;
                RenderWithoutContent();
            }
        }
        private void HandleTitlebarDoubleClick(QualedorDialog dialog, JSMouseEventInfo e)
        {
            MaximizeDialog(dialog);
        }
        private void HandleMinimizeButtonClick(QualedorDialog dialog, JSMouseEventInfo e)
        {
            MinimizeDialog(dialog);
        }
        private void HandleMaximizeButtonClick(QualedorDialog dialog, JSMouseEventInfo e)
        {
            MaximizeDialog(dialog);
        }
        private void HandleCloseButtonClick(QualedorDialog dialog, JSMouseEventInfo e)
        {
            // A null CloseButtonEnabled counts as disabled.
            if (dialog.Options.CloseButtonEnabled ?? false)
            {
                Service.Close(dialog, true);
            }
        }
        /// <summary>
        /// Re-renders only the dialog frames. The content components inside them are skipped.
        /// </summary>
        public void RenderWithoutContent()
        {
            Render(skipComponentsAndTheirChildren: Service.Dialogs.Select(d => d?.ContentWrapper?.ComponentId).ToArray());
        }
    }
}
