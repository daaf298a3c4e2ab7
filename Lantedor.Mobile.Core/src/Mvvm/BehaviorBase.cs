/*
 * Makes a MAUI behavior follow the element it is attached to. Attaching stores the element and
 * copies its binding context, and a handler on the element's BindingContextChanged keeps copying
 * it until detaching removes the handler and clears the stored element.
 */
using System;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Mvvm;

public class BehaviorBase<T> : Behavior<T> where T : BindableObject
{
    public T AssociatedObject { get; private set; }

    protected override void OnAttachedTo(T bindable)
    {
        base.OnAttachedTo(bindable);
        AssociatedObject = bindable;

        if (bindable.BindingContext != null)
        {
            BindingContext = bindable.BindingContext;
        }

        bindable.BindingContextChanged += OnBindingContextChanged;
    }

    protected override void OnDetachingFrom(T bindable)
    {
        base.OnDetachingFrom(bindable);

        // The handler is removed before the element is cleared, because the handler reads
        // AssociatedObject.
        bindable.BindingContextChanged -= OnBindingContextChanged;
        AssociatedObject = null;
    }

    private void OnBindingContextChanged(object sender, EventArgs e)
    {
        OnBindingContextChanged();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        BindingContext = AssociatedObject.BindingContext;
    }
}
