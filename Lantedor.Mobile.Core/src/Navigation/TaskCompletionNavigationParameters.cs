#nullable enable

namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// A <see cref="NavigationParameters"/> for communicating results with <see cref="TaskCompletionSource{T}"/>.
/// </summary>
public class TaskCompletionNavigationParameters<T> : NavigationParameters
{
    /// <summary>
    /// One source per instance, shared by everyone holding these parameters so a page can pass a
    /// result back.
    /// </summary>
    public TaskCompletionSource<T> TaskCompletion { get; }

    public TaskCompletionNavigationParameters()
    {
        TaskCompletion = new();
    }
}
