using Lantedor.Mobile.Core.Mvvm;

namespace Lantedor.Mobile.Core.Services.Commands;

public static class CommandBuilderExtensions
{
    /// <summary>
    /// Enables proper is busy flags synchronization with the provided VM.
    /// </summary>
    /// <param name="viewModel">A view model that has properties for proper UI busy indication.</param>
    public static ICommandBuilder WithViewModelIsBusySynchronization(this ICommandBuilder commandBuilder,
        IViewModel viewModel)
    {
        // Chained assignment sets IsCommandRunning, then IsBusy, to the same value, so both flags
        // match after each action.
        return commandBuilder
            .WithPreExecutionAction(() => viewModel.IsBusy = viewModel.IsCommandRunning = true)
            .WithPostExecutionAction(() => viewModel.IsBusy = viewModel.IsCommandRunning = false);
    }
}
