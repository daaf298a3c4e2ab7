using System.Threading.Tasks;

using Lantedor.FeedbackLoop;
using Lantedor.Mobile.Core.Services;

namespace Lantedor.Mobile.Core.FeedbackLoop.SideEffects;

/// <summary>
/// Goes back to the last entry of the navigation property.
/// </summary>
public sealed class GoBackSideEffect
{
    private readonly INavigationService _navigationService;
    private readonly IThreadService _threadService;

    /// <summary>
    /// Initializes an instance of the <see cref="GoBackSideEffect"/> class.
    /// </summary>
    /// <param name="navigationService">The navigation service.</param>
    /// <param name="threadService">The thread service.</param>
    public GoBackSideEffect(INavigationService navigationService, IThreadService threadService)
    {
        _navigationService = navigationService;
        _threadService = threadService;
    }


    /// <summary>
    /// Execute side effect.
    /// </summary>
    /// <param name="executionContext">The execution context.</param>
    /// <returns>Task.</returns>
    public Task Execute(ExecutionContext executionContext) => _threadService.InvokeOnMainThreadAsync(() => _navigationService.GoBackAsync());

}
