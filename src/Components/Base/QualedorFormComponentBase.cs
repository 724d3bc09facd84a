/*
 * Lets a form control pass focus to a neighbouring control in either direction. Each direction has
 * two optional delegates: one yields a component and the other yields a raw element reference.
 * Both are called with this control at the moment focus moves, so the target is resolved then and
 * not at render time. FocusNext and FocusPrevious try the component first and fall back to the
 * element, returning false only when neither delegate yields a target.
 */
using Qualedor.Blazor.Extensions;
using Microsoft.AspNetCore.Components;

namespace Qualedor.Blazor.Components.Base
{
    public abstract class QualedorFormComponentBase() : QualedorComponentBase()
    {
        [Parameter] public Func<QualedorFormComponentBase, ElementReference> PreviousElement { get; set; }
        /// <summary>
        /// With no delegate set this is default(ElementReference), which the focus methods treat as
        /// having no target.
        /// </summary>
        public ElementReference PreviousElementRef => PreviousElement?.Invoke(this) ?? default;
        [Parameter] public Func<QualedorFormComponentBase, QualedorComponentBase> PreviousComponent { get; set; }
        public QualedorComponentBase PreviousComponentRef => PreviousComponent?.Invoke(this) ?? default;
        public virtual bool FocusPrevious()
        {
            // The element delegate is not called at all once a component has taken focus.
            return FocusPreviousComponent() || FocusPreviousElement();
        }
        public virtual bool FocusPreviousElement()
        {
            var el = PreviousElementRef;
            // ElementReference is a struct and cannot be null, so having no target is detected by
            // comparing against its default value. True only means the focus call was made.
            if (!el.Equals(default(ElementReference)))
            {
                JS.Focus(el);
                return true;
            }
            return false;
        }
        public virtual bool FocusPreviousComponent()
        {
            var comp = PreviousComponentRef;
            if (comp is not null)
            {
                comp.Focus();
                return true;
            }
            return false;
        }
        [Parameter] public Func<QualedorFormComponentBase, ElementReference> NextElement { get; set; }
        public ElementReference NextElementRef => NextElement?.Invoke(this) ?? default;
        [Parameter] public Func<QualedorFormComponentBase, QualedorComponentBase> NextComponent { get; set; }
        public QualedorComponentBase NextComponentRef => NextComponent?.Invoke(this) ?? default;
        public virtual bool FocusNext()
        {
            // Same order as FocusPrevious: the component first, the element only as a fallback.
            return FocusNextComponent() || FocusNextElement();
        }
        public virtual bool FocusNextElement()
        {
            var el = NextElementRef;
            if (!el.Equals(default(ElementReference)))
            {
                JS.Focus(el);
                return true;
            }
            return false;
        }
        public virtual bool FocusNextComponent()
        {
            var comp = NextComponentRef;
            if (comp is not null)
            {
                comp.Focus();
                return true;
            }
            return false;
        }
    }
}
