using Microsoft.Maui.Controls;
using System;

namespace Lantedor.Mobile.Core.Mvvm
{
    /// <summary>
    /// Contract to implements in order to build a new view model instance 
    /// </summary>
    public interface IViewModelBuilder
    {
        /// <summary>
        /// Build a new view model instance based on a view model type
        /// </summary>
        /// <param name="viewModelType">A view model type</param>
        /// <returns>One view model instance</returns>
        ViewModelBase Build(Type viewModelType);

        /// <summary>
        /// Register the link between a view model and its view
        /// </summary>
        /// <param name="viewModel">View model</param>
        /// <param name="view">The page or control</param>
        void RegisterView(ViewModelBase viewModel, Element view);
    }
}
