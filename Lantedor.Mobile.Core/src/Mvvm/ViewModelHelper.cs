/*
 * Keeps a process-wide map from view models to the elements that show them, and declares two
 * attached bindable properties. Setting AutowireViewModel hands the element to ViewModelResolver,
 * and setting ViewModelBinding points the binding object back at the element it is attached to.
 * Page view models find their page through this map, so a view model's lookups only succeed after
 * RegisterView and until UnregisterView.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Mvvm;

public static class ViewModelHelper
{
    /// <summary>
    /// Static and shared across the app. Entries stay until UnregisterView removes them.
    /// </summary>
    private static readonly Dictionary<ViewModelBase, Element> s_viewModelViews = new();

    /// <summary>
    /// The bindable autowire view model property.
    /// </summary>
    public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelHelper), default(bool?), propertyChanged: OnAutowireViewModelPropertyChanged);

    /// <summary>
    /// The bindable view model binding property.
    /// </summary>
    public static readonly BindableProperty ViewModelBindingProperty = BindableProperty.CreateAttached("ViewModelBinding", typeof(ViewModelBinding), typeof(ViewModelHelper), default(ViewModelBinding), propertyChanged: OnViewModelBindingPropertyChanged);

    /// <summary>
    /// Each ViewModelBinding value gets the element it is attached to as its target.
    /// </summary>
    private static void OnViewModelBindingPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        if (bindable is not null && newvalue is ViewModelBinding vmb)
        {
            vmb.BindingTarget = bindable;
        }
    }

    /// <summary>
    /// Only bool values reach the resolver, so setting the property back to null triggers nothing.
    /// </summary>
    private static void OnAutowireViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (newValue is bool autowireViewModel)
        {
            ViewModelResolver.AutowireViewModelPropertyChanged(bindable, autowireViewModel);
        }
    }

    /// <summary>
    /// Null when nothing is registered or the registered element is not a Page.
    /// </summary>
    public static Page? GetPage(PageViewModelBase viewModel)
    {
        return GetView(viewModel) as Page;
    }

    public static Element? GetView(ViewModelBase viewModel)
    {
        if (s_viewModelViews.TryGetValue(viewModel, out var view))
            return view;

        return null;
    }

    /// <summary>
    /// ReadOnlyDictionary wraps the live dictionary rather than copying it, so later registrations
    /// show through the returned object.
    /// </summary>
    public static ReadOnlyDictionary<ViewModelBase, Element> GetRegisteredViews() => new(s_viewModelViews);

    /// <summary>
    /// Null arguments are ignored. A second registration for the same view model is dropped, so the
    /// first view wins.
    /// </summary>
    public static void RegisterView(ViewModelBase viewModel, Element view)
    {
        if (viewModel is not null && view is not null && !s_viewModelViews.ContainsKey(viewModel)) s_viewModelViews.Add(viewModel, view);
    }

    /// <summary>
    /// Removing a view model that was never registered does nothing.
    /// </summary>
    public static void UnregisterView(ViewModelBase viewModel)
    {
        s_viewModelViews.Remove(viewModel);
    }

    /// <summary>
    /// Gets the value for the AutowireViewModel property.
    /// </summary>
    public static bool? GetAutowireViewModel(BindableObject bindable)
    {
        // An element that never had the property set returns its default, null.
        return (bool?)bindable.GetValue(AutowireViewModelProperty);
    }

    /// <summary>
    /// Sets the AutowireViewModel property.
    /// </summary>
    public static void SetAutowireViewModel(BindableObject bindable, bool? value)
    {
        bindable.SetValue(AutowireViewModelProperty, value);
    }

    /// <summary>
    /// Gets the value for the ViewModel property.
    /// </summary>
    public static ViewModelBinding GetViewModelBinding(BindableObject bindable)
    {
        // Unset elements give the default, null.
        return (ViewModelBinding)bindable.GetValue(ViewModelBindingProperty);
    }

    /// <summary>
    /// Sets the ViewModel property.
    /// </summary>
    public static void SetViewModelBinding(BindableObject bindable, ViewModelBinding value)
    {
        bindable.SetValue(ViewModelBindingProperty, value);
    }
}
