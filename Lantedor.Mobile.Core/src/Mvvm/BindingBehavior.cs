/*
 * Lets a derived behavior react when one named property changes on an element's binding context.
 * It keeps a map from each attached element to its current context and subscribes to that
 * context's PropertyChanged. When the property named by PropertyName changes, it calls the
 * OnPropertyChanged hook with that context. When an element's binding context is replaced, the map
 * is updated before the old context is unsubscribed, since unsubscribing is skipped while any
 * element still maps to that context.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Mvvm;

public class BindingBehavior<T> : BehaviorBase<T> where T : BindableObject
{
    public static readonly BindableProperty PropertyNameProperty = BindableProperty.Create("PropertyName", typeof(string), typeof(BindingBehavior<T>), null, BindingMode.OneWay);

    /// <summary>
    /// Maps each attached element to the context it was last seen with. The same context may appear
    /// for several elements.
    /// </summary>
    private readonly Dictionary<T, System.ComponentModel.INotifyPropertyChanged> _bindables = new Dictionary<T, System.ComponentModel.INotifyPropertyChanged>();

    public string PropertyName
    {
        get
        {
            return (string)GetValue(PropertyNameProperty);
        }
        set
        {
            SetValue(PropertyNameProperty, value);
        }
    }

    protected Dictionary<T, System.ComponentModel.INotifyPropertyChanged> Bindables => _bindables;

    private void OnBindableBindingContextChanged(object sender, System.EventArgs e)
    {
        if (sender is T bindable)
        {
            var newBindingContext = bindable.BindingContext as System.ComponentModel.INotifyPropertyChanged;
            _bindables.TryGetValue(bindable, out var bindingContext);
            _bindables[bindable] = newBindingContext;
            // Unsubscribes from the previously stored context, so the old context no longer calls
            // this behavior once no other element uses it.
            UnsubscribeBindingContext(bindingContext);
            SubscribeBindingContext(newBindingContext);
            // The hook also runs on a context swap, with null when the new context does not
            // implement INotifyPropertyChanged.
            OnPropertyChanged(newBindingContext);
        }
    }

    private void OnBindingContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is System.ComponentModel.INotifyPropertyChanged bindingContext && e.PropertyName == PropertyName)
        {
            OnPropertyChanged(bindingContext);
        }
    }

    /// <summary>
    /// Empty hook for derived behaviors. It receives the binding context whose watched property
    /// changed.
    /// </summary>
    protected virtual void OnPropertyChanged(object bindingContext)
    {
    }

    protected override void OnAttachedTo(T bindable)
    {
        var bindingContext = bindable.BindingContext as System.ComponentModel.INotifyPropertyChanged;
        SubscribeBindingContext(bindingContext);
        bindable.BindingContextChanged += OnBindableBindingContextChanged;
        _bindables.Add(bindable, bindingContext);
        base.OnAttachedTo(bindable);
    }

    protected override void OnDetachingFrom(T bindable)
    {
        // The element is removed from the map first, so the unsubscribe below sees whether other
        // elements still use this context.
        _bindables.Remove(bindable);
        bindable.BindingContextChanged -= OnBindableBindingContextChanged;
        UnsubscribeBindingContext(bindable.BindingContext as System.ComponentModel.INotifyPropertyChanged);
        base.OnDetachingFrom(bindable);
    }

    private void SubscribeBindingContext(System.ComponentModel.INotifyPropertyChanged context)
    {
        if (context != null)
        {
            // A context shared by several elements is subscribed once, so each change is
            // reported once.
            context.PropertyChanged -= OnBindingContextPropertyChanged;
            context.PropertyChanged += OnBindingContextPropertyChanged;
        }
    }

    private void UnsubscribeBindingContext(System.ComponentModel.INotifyPropertyChanged context)
    {
        if (context != null && !_bindables.ContainsValue(context))
        {
            context.PropertyChanged -= OnBindingContextPropertyChanged;
        }
    }
}
