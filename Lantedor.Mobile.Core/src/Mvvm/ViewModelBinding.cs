/*
 * Writes the BindingContext of a target element into a view model property named by PropertyName.
 * The view model is the BindingContext of the bindable object that serves as this instance's own
 * BindingContext. The class subscribes to that object's BindingContextChanged event so that it
 * follows each new view model. It binds the target's BindingContext OneWayToSource into the new
 * view model, and first writes null into the same property of the previous view model. The last
 * non-null view model is remembered so that the same instance twice is not bound again.
 */
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

#nullable enable

namespace Lantedor.Mobile.Core.Mvvm
{
    /// <summary>
    /// This class is mirroring the MAUI XAML behaviours for the ease of using ViewModels.
    /// </summary>
    /// <remarks>
    /// Helps to solves the interaction between the xaml ViewModel `x:DataType` and the `BindingContext`.
    /// </remarks>
    public class ViewModelBinding : BindableObject
    {
        /// <summary>
        /// Each change to this property removes the BindingContext binding from the old target and
        /// binds the new target.
        /// </summary>
        public static readonly BindableProperty BindingTargetProperty =
            BindableProperty.Create(nameof(BindingTarget), typeof(BindableObject), typeof(ViewModelBinding), defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWay, propertyChanged: OnBindingTargetPropertyChanged);

        /// <summary>
        /// A private helper property that stays null. Binding it OneWayToSource writes that null
        /// into the previous view model's property.
        /// </summary>
        private static readonly BindableProperty SetBackToNullTargetOnBindableObjectReuseProperty =
            BindableProperty.Create(nameof(SetBackToNullTargetOnBindableObjectReuse), typeof(BindableObject),
                                    typeof(ViewModelBinding), null, validateValue: null);
        /// <summary>
        /// The object whose BindingContextChanged event is subscribed, kept so the handler can be
        /// removed when a different object replaces it.
        /// </summary>
        private BindableObject? _previousBindableObject;
        /// <summary>
        /// The last view model that was bound, used to skip rebinding to the same instance and to
        /// clear its property when a different view model arrives.
        /// </summary>
        private object? _previousNonNullBindableObjectBindingContext;

        public BindableObject? BindingTarget
        {
            get => (BindableObject?)GetValue(BindingTargetProperty);
            set => SetValue(BindingTargetProperty, value);
        }

        private BindableObject? SetBackToNullTargetOnBindableObjectReuse
               => (BindableObject?)GetValue(SetBackToNullTargetOnBindableObjectReuseProperty);

        public string? PropertyName { get; set; }

        private static void OnBindingTargetPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ViewModelBinding)?.OnBindingTargetChanged(oldValue, newValue);
        }

        /// <summary>
        /// The sender is the watched object, so a new view model on it triggers a rebind.
        /// </summary>
        void OnBindingContextBindingContextChanged(object? sender, EventArgs e)
        {
            SetBinding(sender);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetBinding(BindingContext);
        }

        void OnBindingTargetChanged(object oldValue, object newValue)
        {
            (oldValue as BindableObject)?.RemoveBinding(BindingContextProperty);
            // Reset so that SetBinding treats the current view model as new and binds the new
            // target even when the view model has not changed.
            _previousNonNullBindableObjectBindingContext = null;
            SetBinding(BindingContext);
        }

        private void SetBinding(object? source)
        {
            if (source is BindableObject bo)
            {
                // Compared by reference, so the subscription moves only when a different object
                // arrives and repeated calls add no duplicate handlers.
                if (bo != _previousBindableObject)
                {
                    if (_previousBindableObject is not null)
                    {
                        _previousBindableObject.BindingContextChanged -= OnBindingContextBindingContextChanged;
                    }

                    _previousBindableObject = bo;

                    bo.BindingContextChanged += OnBindingContextBindingContextChanged;
                }

                var bindingContext = bo.BindingContext;

                // Null targets and null view models are ignored and the previous view model is
                // kept, so a temporary null context clears nothing.
                var isValidBindingContextChange = BindingTarget is not null && bindingContext is not null && _previousNonNullBindableObjectBindingContext != bindingContext;

                if (isValidBindingContextChange)
                {
                    // Removed first so the old OneWayToSource binding stops writing into the
                    // previous view model.
                    BindingTarget!.RemoveBinding(BindingContextProperty);

                    if (_previousNonNullBindableObjectBindingContext is not null)
                    {
                        var setBackToNullTargetOnBindableObjectReuse = new Binding
                        {
                            Path = PropertyName,
                            Mode = BindingMode.OneWayToSource,
                            Source = _previousNonNullBindableObjectBindingContext
                        };

                        // Workaround for https://github.com/xamarin/Xamarin.Forms/issues/5141
                        SetBinding(SetBackToNullTargetOnBindableObjectReuseProperty, setBackToNullTargetOnBindableObjectReuse);
                        // Removed right away, because applying the binding has already pushed
                        // null. Keeping it would leave the helper tied to the old view model.
                        RemoveBinding(SetBackToNullTargetOnBindableObjectReuseProperty);
                    }

                    var binding = new Binding
                    {
                        Path = PropertyName,
                        Mode = BindingMode.OneWayToSource,
                        Source = bindingContext
                    };

                    // With OneWayToSource, the target's current BindingContext is written into the
                    // PropertyName property of the view model, and later changes follow it.
                    BindingTarget!.SetBinding(BindingContextProperty, binding);

                    _previousNonNullBindableObjectBindingContext = bindingContext;
                }
            }
        }
    }
}
