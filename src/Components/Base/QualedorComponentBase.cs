using Qualedor.Blazor.Extensions;
using Qualedor.Blazor.Extensions.Enums;
using Qualedor.Blazor.Extensions.Models;
using Qualedor.Blazor.Services;
using Qualedor.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Collections.Concurrent;
using System.Reflection;

namespace Qualedor.Blazor.Components.Base
{
    /// <summary>
    /// Abstract base class for all components.
    /// </summary>
    public abstract class QualedorComponentBase : ComponentBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Whether the component has been initialized.
        /// </summary>
        public bool initiallized;

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// The Qualedor component base class constructor
        /// </summary>
        protected QualedorComponentBase()
        {
        }
        #endregion

        #region Component Properties

        /// <summary>
        /// Gets the component id.
        /// </summary>
        /// <value>
        /// Unique ID of the component.
        /// </value>
        public string ComponentId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Gets or sets the name of the component reference.
        /// </summary>
        /// <value>
        /// The name of the component reference.
        /// </value>
        [Parameter]
        public string ComponentReferenceName { get; set; }

        /// <summary>
        /// Gets the child components.
        /// </summary>
        /// <value>
        /// The child components.
        /// </value>
        public ConcurrentDictionary<string, QualedorComponentBase> ChildComponents { get; set; } = new ConcurrentDictionary<string, QualedorComponentBase>();

        /// <summary>
        /// Gets the JavaScript runtime.
        /// </summary>
        /// <value>
        /// The JS runtime.
        /// </value>
        [Inject]
        public IJSRuntime JS { get; private set; }

        /// <summary>
        /// Gets the navigation manager.
        /// </summary>
        /// <value>
        /// The navigation manager.
        /// </value>
        [Inject]
        public NavigationManager NavigationManager { get; private set; }

        /// <summary>
        /// Gets the layout.
        /// </summary>
        /// <value>
        /// The layout.
        /// </value>
        [CascadingParameter]
        public QualedorLayoutBase Layout { get; set; }

        /// <summary>
        /// Gets the parent page.
        /// </summary>
        /// <value>
        /// The parent page.
        /// </value>
        [CascadingParameter(Name = "ParentPage")]
        public QualedorPageBase ParentPage { get; set; }

        /// <summary>
        /// Gets the parent component.
        /// </summary>
        /// <value>
        /// The parent component.
        /// </value>
        [CascadingParameter(Name = nameof(ParentComponent))]
        public QualedorComponentBase ParentComponent { get; set; }

        /// <summary>
        /// Gets the layout's page.
        /// </summary>
        public virtual QualedorPageBase LayoutPage => Layout?.Page;

        /// <summary>
        /// Gets the element references.
        /// </summary>
        /// <value>
        /// The element references.
        /// </value>
        public ConcurrentDictionary<string, ElementReference> Elements { get; set; } = new ConcurrentDictionary<string, ElementReference>();

        #endregion

        #region JS Events

        public JSEventService JSEventService { get; set; }
        /// <summary>
        /// Detaching first keeps repeated calls from subscribing the handler twice. Removing a
        /// handler that was never added has no effect.
        /// </summary>
        protected void AttachJSEventHandlers()
        {
            if (JSEventService != null)
            {
                DetachJSEventHandlers();

                JSEventService.ElementEventCallback += JSEvents_ElementEventCallback;
            }
        }

        protected void DetachJSEventHandlers()
        {
            if (JSEventService != null)
            {
                JSEventService.ElementEventCallback -= JSEvents_ElementEventCallback;
            }
        }
        #endregion

        #region JS Functions
        /// <summary>
        /// Focus the component
        /// </summary>
        public virtual void Focus()
        {
            // Uses the first entry in Elements, whose order is not fixed when there are several.
            // With none, the default ElementReference is passed.
            if (Elements != null)
            {
                JS.Focus(Elements.Values.FirstOrDefault());
            }
        }

        /// <summary>
        /// Scroll to the bottom of the element
        /// </summary>
        public virtual void ScrollToBottom()
        {
            if (Elements != null)
            {
                JS.ScrollToBottom(Elements.Values.FirstOrDefault());
            }
        }

        /// <summary>
        /// Print the element
        /// </summary>
        /// <param name="printTypes"></param>
        /// <returns></returns>
        public virtual bool Print(params PrintType[] printTypes)
        {
            if (Elements != null)
            {
                JS.Print(Elements.Values.FirstOrDefault());
            }
            // Returns true whether or not an element was printed.
            return true;
        }
        #endregion

        #region Component Functions
        /// <summary>
        /// Gets a list of all child components.
        /// </summary>
        /// <returns></returns>
        public List<QualedorComponentBase> GetFullChildComponentList()
        {
            // The result leaves out this component. It lists its direct children first, then the
            // descendants of each child in turn.
            var fullChildComponentList = new List<QualedorComponentBase>();
            GetFullChildComponentList(new List<QualedorComponentBase> { this }, fullChildComponentList);
            return fullChildComponentList;
        }

        private static void GetFullChildComponentList(ICollection<QualedorComponentBase> parentComponents, List<QualedorComponentBase> childComponents)
        {
            foreach (var parentComponent in parentComponents)
            {
                childComponents.AddRange(parentComponent.ChildComponents.Values);

                GetFullChildComponentList(parentComponent.ChildComponents.Values, childComponents);
            }
        }

        /// <summary>
        /// Gets the child component with the specified component reference name.
        /// </summary>
        /// <value>
        /// The <see cref="QualedorComponentBase"/>.
        /// </value>
        /// <param name="componentReferenceName">The name of the component reference.</param>
        /// <returns></returns>
        public QualedorComponentBase this[string componentReferenceName]
        {
            // Only direct children are searched, with case-sensitive ordinal comparison. A null
            // name never matches. Two children sharing the name make SingleOrDefault throw
            // InvalidOperationException.
            get => ChildComponents.Values.SingleOrDefault(c => c.ComponentReferenceName?.Equals(componentReferenceName) == true);
        }
        #endregion

        #region Events, callbacks, delegates

        [Parameter] public Action<QualedorComponentBase> AfterFirstRender { get; set; }
        public delegate void OnAfterNextRender();
        public event OnAfterNextRender AfterNextRender;

        #region JS Events

        [Parameter] public Action<JSEventInfo> OnEvent { get; set; }
        [Parameter] public Action<JSEventInfo> OnHandledEvent { get; set; }
        [Parameter] public Action<JSEventInfo> OnUnhandledEvent { get; set; }
        [Parameter] public Action<JSEventInfo> OnAfterEvent { get; set; }

        #region Mouse events

        [Parameter] public Action<JSMouseEventInfo> OnMouseDown { get; set; }
        [Parameter] public Action<JSMouseEventInfo> OnMouseUp { get; set; }
        [Parameter] public Action<JSMouseEventInfo> OnClick { get; set; }
        [Parameter] public Action<JSMouseEventInfo> OnDoubleClick { get; set; }
        #endregion

        #region Keyboard events
        [Parameter] public Action<JSKeyboardEventInfo> OnKeyDown { get; set; }
        [Parameter] public Action<JSKeyboardEventInfo> OnKeyUp { get; set; }
        [Parameter] public Action<JSKeyboardEventInfo> OnKeyPress { get; set; }
        #endregion

        #region Focus events

        [Parameter] public Action<JSEventInfo> OnFocus { get; set; }
        [Parameter] public Action<JSEventInfo> OnFocusIn { get; set; }
        [Parameter] public Action<JSEventInfo> OnFocusInsideChanged { get; set; }
        [Parameter] public Action<JSEventInfo> OnFocusOut { get; set; }
        [Parameter] public Action<JSEventInfo> OnBlur { get; set; }
        #endregion

        #region Change events

        [Parameter] public Action<JSChangeEventInfo> OnInput { get; set; }
        [Parameter] public Action<JSChangeEventInfo> OnChange { get; set; }

        #endregion

        #region Drag events

        [Parameter] public Action<JSEventInfo> OnDragStart { get; set; }
        [Parameter] public Action<JSEventInfo> OnDragEnd { get; set; }
        [Parameter] public Action<JSEventInfo> OnDragOver { get; set; }
        #endregion

        #region Drop events

        [Parameter] public Action<JSEventInfo> OnDrop { get; set; }
        #endregion

        #region Mouse in/out events

        [Parameter] public Action<JSEventInfo> OnMouseOver { get; set; }
        [Parameter] public Action<JSEventInfo> OnMouseOut { get; set; }
        #endregion

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// Registers this component under its ComponentId in the parent's ChildComponents, which
        /// Render, the event lookup and the indexer all walk. Dispose removes the entry again.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (ParentComponent != null)
            {
                ParentComponent.ChildComponents[ComponentId] = this;
            }

            // Must be set before Render, which does nothing while it is false.
            initiallized = true;

            Render("OnInitialized");
        }

        /// <summary>
        /// Maps each id in OriginalCallStackElementIds to a component in this component's subtree,
        /// then runs each found component's HandleEvent in stack order. CallStack gets one entry
        /// per id, so its indexes match originalCallStackElementIds only if it starts out empty.
        /// </summary>
        protected void JSEvents_ElementEventCallback(JSEventInfo eventInfo)
        {
            string[] originalCallStackElementIds = eventInfo.OriginalCallStackElementIds;

            // With no handler element set, nothing is appended to CallStack and no handler runs.
            if (this.JSEventService.HandlerElementId == null)
            {
                return;
            }

            // Define the current start
            bool started = false;
            // Entries before the id equal to HandlerElementId stay null for FindComponentsByIds to
            // fill. That id's entry is this component, and all later entries start as null.
            for (int i = 0; i < originalCallStackElementIds.Length; i++)
            {
                if (!started)
                {
                    if (originalCallStackElementIds[i] == this.JSEventService.HandlerElementId)
                    {
                        eventInfo.CallStack.Add(new JSEventCallStackItem { Component = this });
                        started = true;
                    }
                    else
                    {
                        eventInfo.CallStack.Add(null);
                    }
                }
                else
                {
                    eventInfo.CallStack.Add(null);
                }
            }

            // This component is unrelated with event, drop it
            if (!started)
            {
                // The handler element is not in this event's path. The null entries already
                // appended stay in CallStack.
                return;
            }

            // Searches depth-first from this component, so only elements registered in this
            // subtree's Elements can fill the null entries.
            FindComponentsByIds(this, originalCallStackElementIds, eventInfo.CallStack);

            // This is an element inside a dialog, drop the event
            if (eventInfo.CallStack.Any(callStackItem => callStackItem?.Component?.ComponentReferenceName.NullableEquals("DialogContentWrapper") == true))
            {
                // If any component in the path is named "DialogContentWrapper", nothing is
                // dispatched, including the handlers of components outside it.
                return;
            }

            // Analyse MouseEventInfo              
            if (eventInfo.Args.UnhandledArgs.ContainsKey("RelatedTarget") && eventInfo.Args.UnhandledArgs["RelatedTarget"] != null)
            {
                // A one-slot stack lets FindComponentsByIds fill index 0 for the related target.
                // If no element matches, RelatedTargetItem is null. The key is removed so it no
                // longer appears among the unhandled args.
                List<JSEventCallStackItem> relatedTargetCallStack = new List<JSEventCallStackItem> { null };
                FindComponentsByIds(this, new string[] { eventInfo.Args.UnhandledArgs["RelatedTarget"] }, relatedTargetCallStack);
                eventInfo.Args.RelatedTargetItem = relatedTargetCallStack[0];
                eventInfo.Args.UnhandledArgs.Remove("RelatedTarget");
            }

            // int.Parse throws on text that is not an integer, and that exception leaves this
            // callback before any handler runs.
            int? relatedTargetCallbackIndex = null;
            if (eventInfo.Args.UnhandledArgs.ContainsKey("RelatedTargetCallbackQueueIndex") && eventInfo.Args.UnhandledArgs["RelatedTargetCallbackQueueIndex"] != null)
            {
                relatedTargetCallbackIndex = int.Parse(eventInfo.Args.UnhandledArgs["RelatedTargetCallbackQueueIndex"]);
                eventInfo.Args.UnhandledArgs.Remove("RelatedTargetCallbackQueueIndex");
            }

            JSEvent thrownEvent = eventInfo.InitialEvent;

            if (eventInfo.CallStack.Count > 0 && eventInfo.CallStack[0] != null)
            {
                eventInfo.CallStack[0].Event = thrownEvent;
            }

            #region Differentiate some events (Focus, Blur, Input, Change, DragStart, DragEnd, Drop)

            // Blur and Focus become FocusOut and FocusIn for every entry from index 1 on; entry 0
            // keeps the raw event. Example with a related-target index of 2 and five entries:
            // Focus gives entry 1 FocusIn and entries 2 to 4 FocusInsideChanged. Blur first cuts
            // the stack to entries 0 and 1, so the loop never reaches index 2 and entry 1 gets
            // FocusOut.
            if (thrownEvent == JSEvent.Blur || thrownEvent == JSEvent.Focus)
            {
                // Differentiate between 2 events
                if (thrownEvent == JSEvent.Blur)
                {
                    thrownEvent = JSEvent.FocusOut;

                    // Now drop the callback queue after the event - to cut off unnecessary callbacks after the new "deeper" event (because the event changed with every callback component)
                    if (relatedTargetCallbackIndex != null)
                    {
                        // Take keeps the first N entries. A value at or above Count keeps them
                        // all, and zero or a negative value leaves an empty stack, which means no
                        // handler runs.
                        eventInfo.CallStack = eventInfo.CallStack.Take(relatedTargetCallbackIndex.Value).ToList();
                    }
                }
                else if (thrownEvent == JSEvent.Focus)
                {
                    thrownEvent = JSEvent.FocusIn;
                }

                // Check with new callback queue
                for (int i = 1; i < eventInfo.CallStack.Count; i++)
                {
                    // And if the event is about to change ? -> if the relatedTargetIndex is 1 then it goes to the first callback component
                    if (i == relatedTargetCallbackIndex)
                    {
                        // If is about to change - FocusIn -> FocusInsideChanged
                        if (thrownEvent == JSEvent.FocusIn)
                        {
                            // thrownEvent is not reset afterwards, so this entry and every later
                            // one get FocusInsideChanged.
                            thrownEvent = JSEvent.FocusInsideChanged;
                        }
                    }

                    if (eventInfo.CallStack[i] != null)
                    {
                        eventInfo.CallStack[i].Event = thrownEvent; // Update callback queue
                    }
                }
            }
            else // Otherwise update the event only for all components in the queue
            {
                // As the event is not being called for the component itself (component doesnt have to have a specific handler for the event) we need to update the whole queue manually
                for (int i = 1; i < eventInfo.CallStack.Count; i++)
                {
                    // Update callback queue
                    if (eventInfo.CallStack[i] != null)
                    {
                        // Non-focus events are copied unchanged to every found component from
                        // index 1 on.
                        eventInfo.CallStack[i].Event = thrownEvent;
                    }
                }
            }
            #endregion

            // Call the components' handlers along the call stack
            while (eventInfo.CallStackIndex < eventInfo.CallStack.Count)
            {
                // The loop reads eventInfo.CallStackIndex on each pass, not a local counter. A
                // handler that moves CallStackIndex changes which entries run next, and setting it
                // to Count ends the dispatch. The loop starts from whatever value CallStackIndex
                // already holds.
                JSEventCallStackItem callback = eventInfo.CallStack[eventInfo.CallStackIndex];
                if (callback?.Component != null)
                {
                    callback.Component.HandleEvent(eventInfo);
                }

                eventInfo.CallStackIndex++;
            }
        }

        /// <summary>
        /// Fills callStack[i] with the component and element whose Id equals elementIds[i]. A match
        /// overwrites an entry even when it is already filled. A component's own elements are
        /// checked before its children, so the deepest match wins. The order among siblings follows
        /// ConcurrentDictionary enumeration, which is not fixed.
        /// </summary>
        protected void FindComponentsByIds(QualedorComponentBase startingComponent, string[] elementIds, List<JSEventCallStackItem> callStack)
        {
            // Stop if no more elements are left
            if (!callStack.Any(item => item == null))
            {
                // Once no entry is null, the rest of the subtree is skipped. Until then the whole
                // subtree is walked.
                return;
            }

            if (startingComponent?.Elements != null)
            {
                foreach (var element in startingComponent.Elements.Values)
                {
                    if (element.Id != null)
                    {
                        for (int i = 0; i < elementIds.Length; i++)
                        {
                            if (element.Id.Equals(elementIds[i]))
                            {
                                // The break means one element fills at most one entry, the first
                                // matching index.
                                callStack[i] = new JSEventCallStackItem { Component = startingComponent, Element = element };
                                break;
                            }
                        }
                    }
                }
            }

            if (startingComponent?.ChildComponents != null)
            {
                foreach (var childComponent in startingComponent.ChildComponents.Values)
                {
                    FindComponentsByIds(childComponent, elementIds, callStack); // Check in the child component
                }
            }
        }
        /// <summary>
        /// Dispatches on CurrentItem.Event. DragOver returns early, so OnEvent, OnAfterEvent,
        /// OnHandledEvent and OnUnhandledEvent never see it.
        /// </summary>
        public virtual void HandleEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;

            if (eventInfo.CurrentItem.Event == JSEvent.DragOver)
            {
                HandleDragOverEvent(eventInfo);
                return;
            }

            OnEvent?.Invoke(eventInfo);

            // The as casts give null when eventInfo is not the matching subtype. The handler's
            // first line then throws a NullReferenceException.
            if (eventInfo.CurrentItem.Event == JSEvent.MouseDown)
            {
                HandleMouseDownEvent(eventInfo as JSMouseEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.MouseUp)
            {
                HandleMouseUpEvent(eventInfo as JSMouseEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.Click)
            {
                HandleClickEvent(eventInfo as JSMouseEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.DoubleClick)
            {
                HandleDoubleClickEvent(eventInfo as JSMouseEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.KeyDown)
            {
                HandleKeyDownEvent(eventInfo as JSKeyboardEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.KeyUp)
            {
                HandleKeyUpEvent(eventInfo as JSKeyboardEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.KeyPress)
            {
                HandleKeyPressEvent(eventInfo as JSKeyboardEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.Focus)
            {
                HandleFocusEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.FocusIn)
            {
                HandleFocusInEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.FocusInsideChanged)
            {
                HandleFocusInsideChangedEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.FocusOut)
            {
                HandleFocusOutEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.Blur)
            {
                HandleBlurEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.Input)
            {
                HandleInputEvent(eventInfo as JSChangeEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.Change)
            {
                HandleChangeEvent(eventInfo as JSChangeEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.DragStart)
            {
                HandleDragStartEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.DragEnd)
            {
                HandleDragEndEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.Drop)
            {
                HandleDropEvent(eventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.MouseOver)
            {
                HandleMouseOverEvent(eventInfo as JSMouseEventInfo);
            }
            else if (eventInfo.CurrentItem.Event == JSEvent.MouseOut)
            {
                HandleMouseOutEvent(eventInfo as JSMouseEventInfo);
            }

            OnAfterEvent?.Invoke(eventInfo);
        }

        /// <summary>
        /// Every Handle*Event method except DragOver follows the same rule. If the specific
        /// callback is set, it runs and then OnHandledEvent runs. Otherwise only OnUnhandledEvent
        /// runs.
        /// </summary>
        public virtual void HandleMouseDownEvent(JSMouseEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnMouseDown != null)
            {
                OnMouseDown(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        public virtual void HandleMouseUpEvent(JSMouseEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnMouseUp != null)
            {
                OnMouseUp(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        public virtual void HandleClickEvent(JSMouseEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnClick != null)
            {
                OnClick(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleDoubleClickEvent(JSMouseEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnDoubleClick != null)
            {
                OnDoubleClick(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleKeyDownEvent(JSKeyboardEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnKeyDown != null)
            {
                OnKeyDown(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleKeyUpEvent(JSKeyboardEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnKeyUp != null)
            {
                OnKeyUp(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleKeyPressEvent(JSKeyboardEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnKeyPress != null)
            {
                OnKeyPress(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleFocusEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnFocus != null)
            {
                OnFocus(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        public virtual void HandleFocusInEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnFocusIn != null)
            {
                OnFocusIn(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleFocusInsideChangedEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnFocusInsideChanged != null)
            {
                OnFocusInsideChanged(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleFocusOutEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnFocusOut != null)
            {
                OnFocusOut(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        public virtual void HandleBlurEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnBlur != null)
            {
                OnBlur(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        public virtual void HandleInputEvent(JSChangeEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnInput != null)
            {
                OnInput(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleChangeEvent(JSChangeEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnChange != null)
            {
                OnChange(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleDragStartEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnDragStart != null)
            {
                OnDragStart(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        public virtual void HandleDragEndEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnDragEnd != null)
            {
                OnDragEnd(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleDragOverEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            OnDragOver?.Invoke(eventInfo);
        }

        public virtual void HandleDropEvent(JSEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnDrop != null)
            {
                OnDrop(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }

        }

        public virtual void HandleMouseOverEvent(JSMouseEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnMouseOver != null)
            {
                OnMouseOver(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        public virtual void HandleMouseOutEvent(JSMouseEventInfo eventInfo)
        {
            eventInfo.Sender = this;
            if (OnMouseOut != null)
            {
                OnMouseOut(eventInfo);
                OnHandledEvent?.Invoke(eventInfo);
            }
            else
            {
                OnUnhandledEvent?.Invoke(eventInfo);
            }
        }

        #endregion

        #region Component Render Methods

        /// <summary>
        /// Simple component render
        /// </summary>
        /// <param name="reason">Reason of rendering for tracing purpose</param>
        /// <param name="layers">How many layers down should the method call itself</param>
        /// <param name="skipComponentsOnly">This component only will be skipped - its children will call the Render method (if applicable, depends on the layers parameter)</param>
        /// <param name="skipComponentsAndTheirChildren">This component and all its children will be skipped</param>
        /// <param name="skipLayers"></param>
        public virtual void Render(string reason = null, int? layers = null, string[] skipComponentsOnly = null, string[] skipComponentsAndTheirChildren = null, int[] skipLayers = null)
        {
            this.Render(1, reason, layers, skipComponentsOnly, skipComponentsAndTheirChildren, skipLayers);
        }

        /// <summary>
        /// Simple component render
        /// </summary>
        /// <param name="currentLayer">Which layer of rendering is currently running</param>
        /// <param name="reason">Reason of rendering for tracing purpose</param>
        /// <param name="layers">How many layers down should the method call itself</param>
        /// <param name="skipComponentsOnly">This component only will be skipped - its children will call the Render method (if applicable, depends on the layers parameter)</param>
        /// <param name="skipComponentsAndTheirChildren">This component and all its children will be skipped</param>
        /// <param name="skipLayers"></param>
        private void Render(int currentLayer = 1, string reason = null, int? layers = null, string[] skipComponentsOnly = null, string[] skipComponentsAndTheirChildren = null, int[] skipLayers = null)
        {
            // Before initiallized is set, this method does nothing, even for children.
            if (initiallized)
            {
                if (layers != null)
                {
                    // layers counts levels including this one. With 1, only this component
                    // renders. With 2, its direct children also render. With 0, nothing renders.
                    // With null, the whole subtree renders.
                    layers--;
                }

                // A component in skipComponentsOnly does not render but still recurses. One in
                // skipComponentsAndTheirChildren does neither, and each child repeats that check
                // for its own id. skipLayers is passed to children as null, so it only affects the
                // level where it is given.
                if ((layers == null || layers >= 0) && (skipComponentsOnly == null || !skipComponentsOnly.Contains(ComponentId)) && (skipComponentsAndTheirChildren == null || !skipComponentsAndTheirChildren.Contains(ComponentId)) && (skipLayers == null || !skipLayers.Contains(currentLayer)))
                {
                    try
                    {
                        // The returned task is not awaited, so this returns before the render
                        // runs. The catch only sees exceptions thrown before InvokeAsync returns.
                        InvokeAsync(StateHasChanged);
                    }
                    catch (Exception)
                    {

                    }
                }

                if ((layers == null || layers >= 1))
                {
                    foreach (var childComponent in ChildComponents.Values)
                    {
                        if (skipComponentsAndTheirChildren == null || !skipComponentsAndTheirChildren.Contains(ComponentId))
                        {
                            // Run Render within the child component
                            childComponent.Render(currentLayer++, "Parent call (" + reason + ")", layers, skipComponentsOnly, skipComponentsAndTheirChildren, null);
                        }
                    }
                }
            }
        }
        #endregion

        #region Component Loading

        private bool _loading = true;

        /// <summary>
        /// Gets if the component is loading.
        /// </summary>
        public bool Loading
        {
            get => _loading;
            private set
            {
                if (_loading != value)
                {
                    _loading = value;
                }
            }
        }

        private LoadingOverlay _loadingOverlayComponent;
        /// <summary>
        /// Gets or sets the loading overlay.
        /// </summary>
        /// <value>
        /// The loading overlay.
        /// </value>
        public LoadingOverlay LoadingOverlayComponent
        {
            get => _loadingOverlayComponent;
            set
            {
                _loadingOverlayComponent = value;
                // Raised on every assignment, even when the same overlay is set again.
                OnLoadingOverlayComponentChanged?.Invoke();
            }
        }
        public event Action OnLoadingOverlayComponentChanged;

        /// <summary>
        /// Gets or sets the component wrapper.
        /// </summary>
        /// <value>
        /// The component wrapper.
        /// </value>
        public ComponentWrapper ComponentWrapperComponent { get; set; }

        /// <summary>
        /// Shows the loading overlay (usually starts loading).
        /// </summary>
        /// <param name="block">if set to <c>true</c> [block].</param>
        /// <param name="tooltip">The tooltip.</param>
        public virtual void StartLoading(bool block = true, string tooltip = "Зарежда се...")
        {
            this.Loading = true;

            LoadingOverlayComponent?.Render("StartLoading");
        }

        /// <summary>
        /// Hides the loading overlay (usually stops loading).
        /// </summary>
        public virtual void StopLoading()
        {
            this.Loading = false;

            LoadingOverlayComponent?.Render("StopLoading");
        }

        /// <summary>
        /// Loads the specified <see cref="Action"/>.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="componentLoading">if set to <c>true</c> [component loading].</param>
        /// <param name="blockComponent">if set to <c>true</c> [block component].</param>
        /// <param name="pageLoading">if set to <c>true</c> [page loading].</param>
        /// <param name="blockPage">if set to <c>true</c> [block page].</param>
        /// <param name="componentTooltip">The component tooltip.</param>
        /// <param name="pageTooltip">The page tooltip.</param>
        /// <param name="callStateHasChanged">if set to <c>true</c> [call state has changed].</param>
        public virtual async Task Load(Action action, bool componentLoading = true, bool blockComponent = true, bool pageLoading = false, bool blockPage = false, string componentTooltip = "Зарежда се...", string pageTooltip = "Зарежда се...", bool callStateHasChanged = true)
        {
            if (LoadingOverlayComponent != null)
            {
                if (componentLoading)
                {
                    StartLoading(blockComponent, componentTooltip);
                }
                if (pageLoading)
                {
                    // With pageLoading set, LayoutPage must be non-null, meaning both Layout and
                    // its Page are set.
                    this.LayoutPage.StartLoading(blockPage, pageTooltip);
                }

                // The action runs on a thread-pool thread. Render uses InvokeAsync, so
                // StopLoading's render is sent back to the renderer's dispatcher.
                await Task.Run(() =>
                {
                    try
                    {
                        action?.Invoke();
                    }
                    finally
                    {
                        // This runs in finally, so the overlays are cleared even when the action
                        // throws. The exception then surfaces from this await.
                        if (componentLoading)
                        {
                            StopLoading();
                        }
                        if (pageLoading)
                        {
                            this.LayoutPage.StopLoading();
                        }
                    }
                });
            }
            else
            {
                // With no overlay, the action runs synchronously on the caller's thread and no
                // loading state is set.
                action?.Invoke();
            }

            // This runs whether or not the overlay path was taken. The default is true.
            if (callStateHasChanged)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
        #endregion

        #region Render End
        protected override void OnAfterRender(bool firstRender)
        {
            // Counts after-render callbacks, including the first.
            RenderCount++;

            base.OnAfterRender(firstRender);

            if (firstRender)
            {
                AfterFirstRender?.Invoke(this);
            }
        }

        /// <summary>
        /// Triggers the <see cref="AfterNextRender"/> event.
        /// </summary>
        /// <param name="firstRender">Whether or not the component is being rendered for
        /// the first time on the current connection.</param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // The event is cleared before it is raised, so each subscriber runs after one
                // render only. Subscriptions made during the call wait for the next render.
                var afterNextRender = AfterNextRender;
                AfterNextRender = null;

                afterNextRender?.Invoke();
            }
            catch (Exception err)
            {
                // The error is logged, not rethrown. An exception in one subscriber stops the
                // remaining ones in the multicast chain.
                JS?.LogError(err);
            }

            await base.OnAfterRenderAsync(firstRender);
        }
        #endregion

        #region Render
        /// <summary>
        /// Gets the render counter.
        /// </summary>
        /// <value>
        /// The render counter.
        /// </value>
        public int RenderCount { get; protected set; } = 0;
        #endregion

        #region SetParametersAsync
        /// <summary>
        /// This replaces ComponentBase.SetParametersAsync and never calls it. The only renders come
        /// from Render, through OnInitialized, a changed parameter or pending async work.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            bool delta = false;
            foreach (var parameter in parameters)
            {
                // Parameters are matched to public instance properties by name, ignoring case. A
                // parameter with no such property cannot mark a change.
                PropertyInfo property = this.GetType().GetProperty(parameter.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (property != null)
                {
                    // The old values must be read before SetParameterProperties below overwrites
                    // them.
                    var oldValue = property.GetValue(this);
                    var newValue = parameter.Value;

                    // Delegates that Extensions.Utils.ActionOrFuncEquals treats as equal, and any
                    // ChildContent, never count as a change. The first real difference ends the
                    // scan.
                    if (!oldValue.NullableEquals(newValue) && !Extensions.Utils.ActionOrFuncEquals(oldValue, newValue) && parameter.Name != "ChildContent")
                    {
                        delta = true;
                        break;
                    }
                }
            }

            parameters.SetParameterProperties(this);

            Task initializedTask = Task.CompletedTask;
            if (!this.initiallized)
            {
                // initiallized is set only in the base OnInitialized. An override that skips
                // base.OnInitialized makes this run again on every parameter set, and Render stays
                // a no-op.
                this.OnInitialized();
                initializedTask = OnInitializedAsync();
            }
            OnParametersSet();
            Task parametersSetTask = OnParametersSetAsync();

            // Renders this component and its subtree once, and only when a compared parameter
            // changed.
            if (delta)
            {
                Render("SetParametersAsync");
            }

            // Async work of a derived component: its exceptions reach the renderer, and it renders when done
            bool pending = !initializedTask.IsCompleted || !parametersSetTask.IsCompleted;
            await Task.WhenAll(initializedTask, parametersSetTask);
            if (pending)
            {
                Render("SetParametersAsync");
            }
        }
        #endregion

        /// <summary>
        /// Trim drops the leading space when ComponentReferenceName is null, as in "Id (Type)".
        /// </summary>
        public override string ToString() =>
            $"{ComponentReferenceName} {ComponentId} ({base.ToString()})".Trim();

        /// <summary>
        /// Removes only this component's own entry. Its children stay registered until they are
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.ParentComponent?.ChildComponents != null && this.ParentComponent.ChildComponents.ContainsKey(this.ComponentId))
            {
                this.ParentComponent.ChildComponents.Remove(this.ComponentId, out _);
            }
        }

        /// <summary>
        /// Implementing IHandleEvent makes Blazor call HandleEventAsync on this record instead of
        /// on the component. The callback then runs without the StateHasChanged that ComponentBase
        /// adds after event handlers.
        /// </summary>
        protected record SimpleCallback(Action Callback) : IHandleEvent
        {
            /// <summary>
            /// Create an <see cref="Action"/> that invokes the callback without calling
            /// <see cref="ComponentBase.StateHasChanged"/> afterwards.
            /// </summary>
            /// <param name="callback">The callback to wrap.</param>
            /// <returns>The wrapped action.</returns>
            public static Action Create(Action callback) =>
                new SimpleCallback(callback).Invoke;

            /// <summary>
            /// Create an <see cref="Func{Task}"/> that invokes the callback without calling
            /// <see cref="ComponentBase.StateHasChanged"/> afterwards.
            /// </summary>
            /// <param name="callback">The callback to wrap.</param>
            /// <returns>The wrapped action.</returns>
            public static Func<Task> Create(Func<Task> callback) =>
                new SimpleAsyncCallback(callback).Invoke;

            /// <summary>
            /// Calls into the underlying delegate.
            /// </summary>
            public void Invoke() => Callback();

            /// <inheritdoc />
            public Task HandleEventAsync(EventCallbackWorkItem item, object arg)
            {
                // Only invokes the delegate. Nothing triggers a render afterwards.
                return item.InvokeAsync(arg);
            }
        }

        protected record SimpleCallbackWithArgs(Action<EventArgs> Callback) : IHandleEvent
        {
            /// <summary>
            /// Create an <see cref="Action"/> that invokes the callback without calling
            /// <see cref="ComponentBase.StateHasChanged"/> afterwards.
            /// </summary>
            /// <param name="callback">The callback to wrap.</param>
            /// <returns>The wrapped action.</returns>
            public static Action<EventArgs> Create(Action<EventArgs> callback) =>
                new SimpleCallbackWithArgs(callback).Invoke;

            /// <summary>
            /// Create an <see cref="Func{Task}"/> that invokes the callback without calling
            /// <see cref="ComponentBase.StateHasChanged"/> afterwards.
            /// </summary>
            /// <param name="callback">The callback to wrap.</param>
            /// <returns>The wrapped action.</returns>
            public static Func<Task<EventArgs>> Create(Func<Task<EventArgs>> callback) =>
                new SimpleAsyncCallbackWithArgs(callback).Invoke;

            /// <summary>
            /// Calls into the underlying delegate.
            /// </summary>
            public void Invoke(EventArgs args) => Callback(args);

            /// <inheritdoc />
            public Task HandleEventAsync(EventCallbackWorkItem item, object arg)
            {
                return item.InvokeAsync(arg);
            }
        }

        protected record SimpleAsyncCallback(Func<Task> Callback) : IHandleEvent
        {
            /// <summary>
            /// Calls into the underlying delegate.
            /// </summary>
            /// <returns></returns>
            public Task Invoke() => Callback();

            /// <inheritdoc />
            public Task HandleEventAsync(EventCallbackWorkItem item, object arg)
            {
                return item.InvokeAsync(arg);
            }
        }

        protected record SimpleAsyncCallbackWithArgs(Func<Task<EventArgs>> Callback) : IHandleEvent
        {
            /// <summary>
            /// Calls into the underlying delegate.
            /// </summary>
            /// <returns></returns>
            public Task<EventArgs> Invoke() => Callback();

            /// <inheritdoc />
            public Task HandleEventAsync(EventCallbackWorkItem item, object arg)
            {
                return item.InvokeAsync(arg);
            }
        }
    }
}
