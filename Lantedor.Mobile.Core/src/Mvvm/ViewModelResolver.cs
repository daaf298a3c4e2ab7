/*
 * Maps a view type to a view model type by naming convention. When auto-wiring is turned on for a
 * view, it builds that view model and sets it as the view's BindingContext. The auto-wire callback
 * lives in a static delegate that each new instance replaces with its own method, so static change
 * handlers reach the most recently constructed resolver. Until one exists,
 * AutowireViewModelPropertyChanged does nothing.
 */
using System;

using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Mvvm
{
#nullable enable
    internal sealed class ViewModelResolver
    {
        public delegate void AutowireChangedDelegate(BindableObject bindable, bool? autoWireValue);

        /// <summary>
        /// Replaces ".Views." with ".ViewModels.". It then appends "Model" if the name ends in
        /// View, or "ViewModel" otherwise, and qualifies the result with the view's assembly. For
        /// example, App.Views.LoginView becomes App.ViewModels.LoginViewModel, and
        /// App.Views.LoginPage becomes App.ViewModels.LoginPageViewModel.
        /// </summary>
        private static readonly Func<Type, Type?> ViewTypeToViewModelTypeResolver = (Type viewType) => {
            var viewTypeName = viewType.FullName;
            if (viewTypeName == null)
            {
                return null;
            }

            viewTypeName = viewTypeName.Replace(".Views.", ".ViewModels.");
            // Holds the full name of the view's assembly, so the view model is looked up only in
            // that assembly.
            var viewModelTypeName = System.Reflection.IntrospectionExtensions.GetTypeInfo(viewType).Assembly.FullName;

            var suffix = viewTypeName.EndsWith("View") ? "Model" : "ViewModel";

            var viewModelFullName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}, {2}", viewTypeName, suffix, viewModelTypeName);

            // Type.GetType returns null when no matching type exists, and auto-wiring then does
            // nothing.
            return Type.GetType(viewModelFullName);
        };

        private static AutowireChangedDelegate? _autowireChangedDelegate;

        private readonly IViewModelBuilder _viewModelBuilder;

        public static void SetAutowireChangedDelegate(
            AutowireChangedDelegate autowireChangedDelegate)
            => _autowireChangedDelegate = autowireChangedDelegate;

        public static void AutowireViewModelPropertyChanged(BindableObject bindable, bool autoWireValue)
        {
            _autowireChangedDelegate?.Invoke(bindable, autoWireValue);
        }

        public ViewModelResolver(IViewModelBuilder viewModelBuilder)
        {
            _viewModelBuilder = viewModelBuilder;
            SetAutowireChangedDelegate(CreateViewModelAndSetBindingContext);
        }

        private void CreateViewModelAndSetBindingContext(BindableObject bindable, bool? autoWireValue)
        {
            // A null or false value leaves the existing BindingContext untouched.
            if (!autoWireValue.HasValue || !autoWireValue.Value)
            {
                return;
            }

            var viewModelType = ViewTypeToViewModelTypeResolver(bindable.GetType());
            if (viewModelType == null)
            {
                return;
            }

            // By design, we do not try to resolve the view model in the ioc container (even if it was registered). By using this extension, the user want full control over view model creation.
            // Until we find a cleaner way to not couple this project with modules/app project, we'll keep using the `ViewModelBuilder`.
            bindable.BindingContext = ResolveViewModelForView(bindable, viewModelType);
        }

        /// <summary>
        /// Builds the view model through the view model builder rather than the container. Only
        /// MAUI Elements are registered with the view model; any other object just gets the
        /// instance returned.
        /// </summary>
        internal ViewModelBase ResolveViewModelForView(object element, Type viewModelType)
        {
            var viewModel = _viewModelBuilder.Build(viewModelType);
            if (element is Element maUIElement)
            {
                _viewModelBuilder.RegisterView(viewModel, maUIElement);
            }

            return viewModel;
        }
    }
}
