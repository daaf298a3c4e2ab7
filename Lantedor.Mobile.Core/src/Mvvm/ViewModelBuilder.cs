/*
 * Builds each view model inside its own container scope and ties the scope's disposal to the view
 * model's OnDestroyed event. The same event also removes the view model's entry from the view
 * registry.
 */
using System.Diagnostics;
using Lantedor.Mobile.Core.Container;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Mvvm;

internal sealed class ViewModelBuilder : IViewModelBuilder
{
    private readonly IContainerProvider _containerProvider;
    private readonly ILogger _logger;

    public ViewModelBuilder(IContainerProvider containerProvider, ILogger<ViewModelBuilder> logger)
    {
        _containerProvider = containerProvider;
        _logger = logger;
    }

    public ViewModelBase Build(Type viewModelType)
    {
        // A new scope for every build, so each view model gets its own scoped dependencies.
        var scopedResolver = _containerProvider.OpenScope();
        var viewModel = scopedResolver.Resolve(viewModelType) as ViewModelBase;
        // Resolution succeeded but the object is not a ViewModelBase. The scope is disposed, and
        // the CommunityToolkit guard then throws on the null value.
        if (viewModel is null)
        {
            Debug.WriteLine($"ViewModel: {viewModelType.Name} is not a ViewModelBase");
            _logger.LogWarning("ViewModel: {ViewModel} is not a ViewModelBase", viewModelType.Name);
            scopedResolver.Dispose();
            CommunityToolkit.Diagnostics.Guard.IsNotNull(viewModel);
        }

        // Automatically dispose of ViewModel when viewmodel is destroyed
        viewModel.OnDestroyed += (_, _) => scopedResolver.Dispose();

        return viewModel;
    }

    public void RegisterView(ViewModelBase viewModel, Microsoft.Maui.Controls.Element view)
    {
        ViewModelHelper.RegisterView(viewModel, view);
        // ViewModelBase invokes OnDestroyed and then clears it, so this removal runs once when the
        // view model is destroyed.
        viewModel.OnDestroyed += (_, _) => ViewModelHelper.UnregisterView(viewModel);
    }
}
