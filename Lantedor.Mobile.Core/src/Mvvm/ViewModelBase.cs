using Lantedor.Mobile.Core.Services.Analytics;
using Lantedor.Mobile.Core.Commands;
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Services.Commands;
using Lantedor.Mobile.Core.Navigation;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using Microsoft.Maui.Devices;
using Lantedor.Mobile.Core.Services;

namespace Lantedor.Mobile.Core.Mvvm;

public abstract class ViewModelBase : Bindable, IViewModel, IDestructible, INavigatedAware, IInitializeAsync, IConfirmNavigation
{
    private bool _isCommandRunning = false;
    private const string LantedorMobileNamespace = "Lantedor.Mobile.";

    private ILogger _logger;
    private ICommandBuilder _commandBuilder;
    private bool _isDestroyInProgress;
    private readonly IDeviceDisplayInfoService? _deviceDisplayInfo;

    protected IAnalyticsService AnalyticsService { get; }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public bool IsDestroyed { get; private set; }

    public event EventHandler? OnDestroyed;

    private bool _isBusy;
    private bool _isLandscape;

    /// <summary>
    /// Gets a bool indicating of the page is currently displayed in landscape mode.
    /// </summary>
    public bool IsLandscape
    {
        get => _isLandscape;
        set => SetProperty(ref _isLandscape, value);
    }

    public bool IsCommandRunning
    {
        get { return _isCommandRunning; }
        set { SetProperty(ref _isCommandRunning, value); }
    }

    /// <summary>
    /// Each construction resolves its services through InstanceResolver and sends one analytics
    /// event named after the type. The display-info subscription made here is removed only in
    /// Destroy(bool).
    /// </summary>
    protected ViewModelBase(ICommandBuilder commandBuilder)
    {
        _logger = InstanceResolver.Resolve<ILogger<ViewModelBase>>();
        _commandBuilder = commandBuilder;
        AnalyticsService = InstanceResolver.Resolve<IAnalyticsService>();
        AnalyticsService.TrackEvent(GetFriendlyName());
        _deviceDisplayInfo = InstanceResolver.Resolve<IDeviceDisplayInfoService>();
        _deviceDisplayInfo.DisplayInfoChanged += OnDeviceDisplayInfoChanged;
    }

    /// <summary>
    /// Example: "Lantedor.Mobile.Features.Home.HomeViewModel" becomes "Features.Home.HomeViewModel".
    /// A type outside that namespace keeps its full name, and a null FullName gives
    /// "UnknownViewModel".
    /// </summary>
    protected string GetFriendlyName()
    {
        var name = GetType().FullName;
        if (name is not null && name.StartsWith(LantedorMobileNamespace))
        {
            name = name.Remove(0, LantedorMobileNamespace.Length);
        }

        return name ?? "UnknownViewModel";
    }

    /// <summary>
    /// Exceptions from teardown are written to the console and swallowed, and GC.SuppressFinalize
    /// runs either way, so callers never see a failed destroy.
    /// </summary>
    public void Destroy()
    {
        try
        {
            Destroy(destroying: true);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
        GC.SuppressFinalize(this);
    }

    protected IActionCommand CreateCommandThatObserveAndChangeIsBusy(Action action, Func<bool>? canExecute = default)
    {
        return CreateCommandThatObserveAndChangeIsBusy(_commandBuilder, action, canExecute);
    }

    /// <summary>
    /// The command is named "TypeName/MethodName", for example "HomeViewModel/Save". Observing
    /// IsBusy makes CanExecute re-evaluate whenever any busy command starts or ends.
    /// </summary>
    protected IActionCommand CreateCommandThatObserveAndChangeIsBusy(ICommandBuilder commandBuilder, Action action, Func<bool>? canExecute = default)
    {
        return commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .WithName($"{GetType().Name}/{action.Method.Name}")
            .Build(() => RunBusy(action), CreateCanExecuteThatObservesIsBusy(canExecute));
    }

    protected IActionCommand<T> CreateCommandThatObserveAndChangeIsBusy<T>(Action<T> action, Func<T, bool>? canExecute = default)
    {
        return _commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .WithName($"{GetType().Name}/{action.Method.Name}")
            .Build((T commandParameter) => RunBusy(() => action(commandParameter)), CreateCanExecuteThatObservesIsBusy(canExecute));
    }

    protected IAsyncCommand CreateCommandThatObserveAndChangeIsBusy(Func<Task> func, Func<bool>? canExecute = default)
    {
        return CreateCommandThatObserveAndChangeIsBusy(_commandBuilder, func, canExecute);
    }

    protected IAsyncCommand CreateCommandThatObserveAndChangeIsBusy(ICommandBuilder commandBuilder, Func<Task> func, Func<bool>? canExecute = default)
    {
        return commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .WithName($"{GetType().Name}/{func.Method.Name}")
            .Build(() => RunBusyAsync(func), CreateCanExecuteThatObservesIsBusy(canExecute));
    }

    protected IAsyncCommand<T> CreateCommandThatObserveAndChangeIsBusy<T>(Func<T, Task> func, Func<T, bool>? canExecute = default)
    {
        return CreateCommandThatObserveAndChangeIsBusy(_commandBuilder, func, canExecute);
    }

    protected IAsyncCommand<T> CreateCommandThatObserveAndChangeIsBusy<T>(ICommandBuilder commandBuilder, Func<T, Task> func, Func<T, bool>? canExecute = default)
    {
        return commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .WithName($"{GetType().Name}/{func.Method.Name}")
            .Build((T commandParameter) => RunBusyAsync(() => func(commandParameter)), CreateCanExecuteThatObservesIsBusy(canExecute));
    }

    protected IActionCommand CreateCommand(Action action, Func<bool>? canExecute = default)
    {
        return CreateCommand(_commandBuilder, action, canExecute);
    }

    /// <summary>
    /// Unlike the busy-only variants, these also observe IsCommandRunning and get no name. They are
    /// disabled while either flag is set.
    /// </summary>
    protected IActionCommand CreateCommand(ICommandBuilder commandBuilder, Action action, Func<bool>? canExecute = default)
    {
        return commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .ThatObservesProperty(() => IsCommandRunning)
            .Build(() => RunCommand(action), CreateCanExecuteThatObservesIsBusyAndIsCommandRunning(canExecute));
    }

    protected IActionCommand<T> CreateCommand<T>(Action<T> action, Func<T, bool>? canExecute = default)
    {
        return _commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .ThatObservesProperty(() => IsCommandRunning)
            .Build((T commandParameter) => RunCommand(() => action(commandParameter)), CreateCanExecuteThatObservesIsBusyAndIsCommandRunning(canExecute));
    }

    protected IAsyncCommand CreateCommand(Func<Task> func, Func<bool>? canExecute = default)
    {
        return CreateCommand(_commandBuilder, func, canExecute);
    }

    protected IAsyncCommand CreateCommand(ICommandBuilder commandBuilder, Func<Task> func, Func<bool>? canExecute = default)
    {
        return commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .ThatObservesProperty(() => IsCommandRunning)
            .Build(() => RunCommandAsync(func), CreateCanExecuteThatObservesIsBusyAndIsCommandRunning(canExecute));
    }

    protected IAsyncCommand<T> CreateCommand<T>(Func<T, Task> func, Func<T, bool>? canExecute = default)
    {
        return _commandBuilder
            .ThatObservesProperty(() => IsBusy)
            .ThatObservesProperty(() => IsCommandRunning)
            .Build((T commandParameter) => RunCommandAsync(() => func(commandParameter)), CreateCanExecuteThatObservesIsBusyAndIsCommandRunning(canExecute));
    }

    public virtual Task<bool> CanNavigateAsync(NavigationParameters parameters)
    {
        return Task.FromResult(true);
    }

    public virtual Task OnNavigatedFrom()
    {
        IsBusy = false;
        return Task.CompletedTask;
    }

    public virtual Task OnNavigatedTo(NavigationParameters parameters)
    {
        return Task.CompletedTask;
    }

    public virtual Task InitializeAsync(NavigationParameters parameters)
    {
        return Task.CompletedTask;
    }

    public virtual bool OnAndroidBackButtonPressed()
    {
        return false;
    }

    /// <summary>
    /// Triggered when some aspect of the device display information has changed.
    /// </summary>
    /// <param name="displayInfo"></param>
    public virtual void OnDeviceDisplayInfoChanged(DisplayInfo displayInfo)
    {
    }

    /// <summary>
    /// The in-progress flag blocks re-entry while unsubscribing. OnDestroyed fires after
    /// IsDestroyed is set, and its handlers are then dropped, so a second call fires none.
    /// </summary>
    protected virtual void Destroy(bool destroying)
    {
        if (destroying && !_isDestroyInProgress)
        {
            _isDestroyInProgress = true;

            _deviceDisplayInfo.DisplayInfoChanged -= OnDeviceDisplayInfoChanged;

            IsDestroyed = true;

            _isDestroyInProgress = false;
            OnDestroyed?.Invoke(this, EventArgs.Empty);
            OnDestroyed = null;
        }
    }

    ///<summary>
    /// Create a CanExecute function for AsyncCommand and AsyncCommand{T} based on if the viewModel is busy.
    /// If the IsBusy property has changed, the changeCanExecute handler is executed which checks to see if the command is still valid for execution.
    ///</summary>
    ///<param name="canExecute">An optional CanExecute function, if null, this method will return a function that return true.</param>
    private Func<T, bool> CreateCanExecuteThatObservesIsBusy<T>(Func<T, bool>? canExecute)
    {
        // !IsBusy is checked first, so the caller's predicate is never invoked while busy. A null
        // predicate counts as true.
        return (T parameter) => !IsBusy && (canExecute?.Invoke(parameter) ?? true);
    }

    ///<summary>
    /// Create a CanExecute function for AsyncCommand and AsyncCommand{T} based on if the viewModel is busy.
    /// If the IsBusy property has changed, the changeCanExecute handler is executed which checks to see if the command is still valid for execution.
    ///</summary>
    ///<param name="canExecute">An optional CanExecute function, if null, this method will return a function that return true.</param>
    private Func<bool> CreateCanExecuteThatObservesIsBusy(Func<bool>? canExecute)
    {
        return () => !IsBusy && (canExecute?.Invoke() ?? true);
    }

    ///<summary>
    /// Create a CanExecute function for AsyncCommand and AsyncCommand{T} based on if the viewModel is busy.
    /// If the IsBusy property has changed, the changeCanExecute handler is executed which checks to see if the command is still valid for execution.
    ///</summary>
    ///<param name="canExecute">An optional CanExecute function, if null, this method will return a function that return true.</param>
    private Func<T, bool> CreateCanExecuteThatObservesIsBusyAndIsCommandRunning<T>(Func<T, bool>? canExecute)
    {
        return (T parameter) => !IsBusy && !IsCommandRunning && (canExecute?.Invoke(parameter) ?? true);
    }

    ///<summary>
    /// Create a CanExecute function for AsyncCommand and AsyncCommand{T} based on if the viewModel is busy.
    /// If the IsBusy property has changed, the changeCanExecute handler is executed which checks to see if the command is still valid for execution.
    ///</summary>
    ///<param name="canExecute">An optional CanExecute function, if null, this method will return a function that return true.</param>
    private Func<bool> CreateCanExecuteThatObservesIsBusyAndIsCommandRunning(Func<bool>? canExecute)
    {
        // Both flags must be clear before the caller's predicate is consulted.
        return () => !IsBusy && !IsCommandRunning && (canExecute?.Invoke() ?? true);
    }

    /// <summary>
    /// Executing synchronous action command
    /// </summary>
    private void RunBusy(Action toExecute)
    {
        // IsBusy is set before running, so every command observing it reports CanExecute false for
        // the duration. Exceptions are logged and swallowed; the command's caller never sees them.
        this.IsBusy = true;
        try
        {
            toExecute();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An exception occurred while in {functionName}", toExecute.Method.Name);
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Executing asynchronous command
    /// </summary>
    private async Task RunBusyAsync(Func<Task> toExecuteAsync)
    {
        // IsBusy stays true across every await and is cleared only when the task completes or
        // faults.
        this.IsBusy = true;
        try
        {
            await toExecuteAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An exception occurred while in {functionName}", toExecuteAsync.Method.Name);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Executing synchronous action
    /// </summary>
    private void RunCommand(Action toExecute)
    {
        this.IsBusy = true;
        // Both flags are raised together and cleared together in finally, whether the action
        // succeeds or throws.
        this.IsCommandRunning = true;
        try
        {
            toExecute();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An exception occurred while in {functionName}", toExecute.Method.Name);
        }
        finally
        {
            this.IsBusy = false;
            IsCommandRunning = false;
        }
    }

    /// <summary>
    /// Executing asynchronous action
    /// </summary>
    private async Task RunCommandAsync(Func<Task> toExecuteAsync)
    {
        this.IsBusy = true;
        this.IsCommandRunning = true;
        try
        {
            await toExecuteAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An exception occurred while in {functionName}", toExecuteAsync.Method.Name);
        }
        finally
        {
            this.IsBusy = false;
            this.IsCommandRunning = false;
        }
    }

    private void OnDeviceDisplayInfoChanged(object? sender, DisplayInfo e)
    {
        // Portrait and unknown orientations both count as not landscape. Display changes that keep
        // the landscape flag unchanged, such as density, never reach the virtual hook.
        var isLandscape = e.Orientation == DisplayOrientation.Landscape;
        if (isLandscape != IsLandscape)
        {
            IsLandscape = isLandscape;
            OnDeviceDisplayInfoChanged(e);
        }
    }
}
