/*
 * A fluent builder that wraps actions and async functions into commands. Each command runs a
 * can-execute check, an optional pre-action, the work, keyboard hiding and analytics tracking,
 * then an optional post-action. Configuration methods replace an immutable parameter record and
 * collect observed property expressions. Each Build overload copies the record, names the command,
 * wraps the delegate, links the observed properties to RaiseCanExecuteChanged and then resets the
 * builder, so settings apply only to the next command built. Exceptions from the wrapped steps are
 * logged, not rethrown.
 */
using System.Linq.Expressions;
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using Lantedor.Mobile.Core.Commands;
using Lantedor.Mobile.Core.Services.Analytics;

namespace Lantedor.Mobile.Core.Services.Commands;

internal sealed class CommandBuilder(
    IKeyboardService keyboardService,
    IAnalyticsService analyticsService,
    IThreadService threadService,
    IPropertiesObserver propertiesObserver,
    ILogger<CommandBuilder> logger)
    : ICommandBuilder, IDisposable
{
    private readonly IKeyboardService _keyboardService = keyboardService;
    private readonly IAnalyticsService _analyticsService = analyticsService;
    private readonly IThreadService _threadService = threadService;
    private readonly ILogger _logger = logger;
    private readonly IPropertiesObserver _propertiesObserver = propertiesObserver;
    /// <summary>
    /// Replaced, never mutated: each configuration method swaps in a modified copy made with a with
    /// expression.
    /// </summary>
    private CommandBuilderParameters _parameters = new();
    /// <summary>
    /// Expressions compare by reference. The same lambda object added twice is kept once, but two
    /// lambdas naming the same property are both observed.
    /// </summary>
    private readonly HashSet<LambdaExpression> _observesPropertyExpressions = new();

    /// <summary>
    /// The lambda body must be a member access such as () =&gt; Title. Build checks this, not this
    /// method.
    /// </summary>
    public ICommandBuilder ThatObservesProperty<T>(Expression<Func<T>> propertyExpression)
    {
        _observesPropertyExpressions.Add(propertyExpression);
        return this;
    }

    /// <summary>
    /// Skips both the execution log line and the analytics event for the next command built.
    /// </summary>
    public ICommandBuilder ThatOmitsEventTracking()
    {
        _parameters = _parameters with { HideEventTracking = true };
        return this;
    }

    public ICommandBuilder ThatKeepsKeyboardVisibleWhenExecuted()
    {
        _parameters = _parameters with { HideKeyboard = false };
        return this;
    }

    /// <summary>
    /// Only the async Build overloads pass this flag on; the Action-based commands never receive
    /// it.
    /// </summary>
    public ICommandBuilder ThatPreventsMultipleExecutions()
    {
        _parameters = _parameters with { AllowsMultipleExecutions = false };
        return this;
    }

    /// <summary>
    /// A second call replaces the earlier action instead of chaining; WithPostExecutionAction
    /// behaves the same way.
    /// </summary>
    public ICommandBuilder WithPreExecutionAction(Action preExecutionAction)
    {
        _parameters = _parameters with { PreExecutionTask = preExecutionAction };
        return this;
    }

    public ICommandBuilder WithPostExecutionAction(Action postExecutionAction)
    {
        _parameters = _parameters with { PostExecutionTask = postExecutionAction };
        return this;
    }

    /// <summary>
    /// Overrides the delegate's friendly name in log messages and in the tracked event title.
    /// </summary>
    public ICommandBuilder WithName(string name)
    {
        _parameters = _parameters with { Name = name };
        return this;
    }

    public IActionCommand Build(Action executeMethod)
    {
        return Build(executeMethod, () => true);
    }

    public IActionCommand Build(Action executeMethod, Func<bool> canExecuteMethod)
    {
        // The decorated closure captures this copy, so configuration done for later commands never
        // reaches this one.
        var parametersCopy = CopyParameters();
        var commandName = GetCommandNameFromExecuteMethodAndParameters(executeMethod, parametersCopy);

        void DecoratedMethod() => ExecuteActionWithPreAndPostConditions(executeMethod, canExecuteMethod,
             parametersCopy, commandName);

        // The same predicate sets the command's enabled state and is checked again inside
        // DecoratedMethod. So an Execute call while disabled runs nothing but the post-action.
        var executableCommand = new GenActionCommand(DecoratedMethod, canExecuteMethod);
        // Must run before Reset, which clears the observed expressions.
        AddObservedPropertiesToExecuteAction(executableCommand.RaiseCanExecuteChanged);

        Reset();
        return executableCommand;
    }

    public IActionCommand<T> Build<T>(Action<T> executeMethod)
    {
        return Build(executeMethod, _ => true);
    }

    public IActionCommand<T> Build<T>(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
    {
        var parametersCopy = CopyParameters();
        var commandName = GetCommandNameFromExecuteMethodAndParameters(executeMethod, parametersCopy);

        void DecoratedMethod(T parameter) => ExecuteActionWithPreAndPostConditions(executeMethod, parameter,
                canExecuteMethod, parametersCopy, commandName);

        var executableCommand = new GenActionCommand<T>(DecoratedMethod, canExecuteMethod);
        AddObservedPropertiesToExecuteAction(executableCommand.RaiseCanExecuteChanged);

        Reset();
        return executableCommand;
    }

    public IAsyncCommand Build(Func<Task> executeMethod)
    {
        return Build(executeMethod, () => true);
    }

    public IAsyncCommand Build(Func<Task> executeMethod, Func<bool> canExecuteMethod)
    {
        var parametersCopy = CopyParameters();
        var commandName = GetCommandNameFromExecuteMethodAndParameters(executeMethod, parametersCopy);

        Task DecoratedMethod() => ExecuteFuncWithPreAndPostConditionsAsync(executeMethod, canExecuteMethod,
             parametersCopy, commandName);

        // Async commands get automatic CanExecuteChanged raising and the multiple-executions
        // setting, which AsyncCommand itself acts on.
        var executableCommand = new AsyncCommand(DecoratedMethod, canExecuteMethod,canRaiseCanExecuteChangedAutomatically: true,
            parametersCopy.AllowsMultipleExecutions);
        AddObservedPropertiesToExecuteAction(executableCommand.RaiseCanExecuteChanged);

        Reset();
        return executableCommand;
    }

    public IAsyncCommand<T> Build<T>(Func<T, Task> executeMethod)
    {
        return Build(executeMethod, _ => true);
    }

    public IAsyncCommand<T> Build<T>(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod)
    {
        var parametersCopy = CopyParameters();
        var commandName = GetCommandNameFromExecuteMethodAndParameters(executeMethod, parametersCopy);

        Task DecoratedMethod(T parameter) => ExecuteFuncWithPreAndPostConditionsAsync(executeMethod, parameter,
            canExecuteMethod, parametersCopy, commandName);

        var executableCommand = new AsyncCommand<T>(DecoratedMethod, canExecuteMethod,
            canRaiseCanExecuteChangedAutomatically: true, parametersCopy.AllowsMultipleExecutions);
        AddObservedPropertiesToExecuteAction(executableCommand.RaiseCanExecuteChanged);

        Reset();
        return executableCommand;
    }

    /// <summary>
    /// For each observed expression, registers a callback that runs the command's
    /// RaiseCanExecuteChanged on the main thread when that property changes. A body that is not a
    /// MemberExpression, such as () =&gt; GetTitle(), makes Guard throw here, after the command
    /// object already exists.
    /// </summary>
    private void AddObservedPropertiesToExecuteAction(Action actionToExecute)
    {
        foreach (var expression in _observesPropertyExpressions)
        {
            Guard.IsAssignableToType<MemberExpression>(expression.Body);
            _propertiesObserver.Observe((MemberExpression)expression.Body, 
                () => _threadService.InvokeOnMainThread(actionToExecute));
        }
    }

    private string GetCommandNameFromExecuteMethodAndParameters(Delegate executeMethod,
        CommandBuilderParameters parameters)
    {
        // Example: WithName("Save") gives "Save". With no name set, the execute delegate's
        // GetFriendlyName result is used.
        return parameters.Name ?? executeMethod.GetFriendlyName();
    }

    private CommandBuilderParameters CopyParameters()
    {
        return _parameters with {};
    }

    /// <summary>
    /// Steps run in this order: can-execute check, pre-action, work, keyboard hiding, tracking. Any
    /// exception skips the remaining steps and is logged, not rethrown. The post-action sits in
    /// finally, so it runs even when can-execute returns false and the pre-action never ran. An
    /// exception thrown by the post-action itself is not caught here.
    /// </summary>
    private void ExecuteActionWithPreAndPostConditions(Action executeMethod, Func<bool> canExecuteMethod,
        CommandBuilderParameters parameters, string commandName)
    {
        try
        {
            if (!canExecuteMethod())
                return;

            InvokeParametersPreExecution(parameters);
            executeMethod();
            HideKeyboardIfEnabled(parameters);
            TrackEventsIfEnabled(parameters, commandName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to execute {commandName} command", commandName);
        }
        finally
        {
            InvokeParametersPostExecution(parameters);
        }
    }

    /// <summary>
    /// Same sequence as the parameterless version, with the command parameter passed to both the
    /// predicate and the work.
    /// </summary>
    private void ExecuteActionWithPreAndPostConditions<T>(Action<T> executeMethod,
        T parameter, Func<T, bool> canExecuteMethod, CommandBuilderParameters parameters, string commandName)
    {
        try
        {
            if (!canExecuteMethod(parameter))
                return;

            InvokeParametersPreExecution(parameters);
            executeMethod(parameter);
            HideKeyboardIfEnabled(parameters);
            TrackEventsIfEnabled(parameters, commandName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to execute {commandName} typed command", commandName);
        }
        finally
        {
            InvokeParametersPostExecution(parameters);
        }
    }

    /// <summary>
    /// The work is awaited inside try, so a faulted task is logged like a synchronous exception.
    /// Keyboard hiding and tracking wait until the task completes without a fault.
    /// </summary>
    private async Task ExecuteFuncWithPreAndPostConditionsAsync(Func<Task>
        executeMethod, Func<bool> canExecuteMethod, CommandBuilderParameters parameters, string commandName)
    {
        try
        {
            if (!canExecuteMethod())
                return;

            InvokeParametersPreExecution(parameters);
            await executeMethod();
            HideKeyboardIfEnabled(parameters);
            TrackEventsIfEnabled(parameters, commandName);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to execute {commandName} async command", commandName);
        }
        finally 
        {
            InvokeParametersPostExecution(parameters);
        }
    }

    /// <summary>
    /// Typed form of the async sequence: the parameter reaches both the predicate and the work.
    /// </summary>
    private async Task ExecuteFuncWithPreAndPostConditionsAsync<T>(Func<T, Task>
        func, T parameter, Func<T, bool> canExecuteMethod, CommandBuilderParameters parameters, string commandName)
    {
        try
        {
            if (!canExecuteMethod(parameter))
                return;

            InvokeParametersPreExecution(parameters);
            await func(parameter);
            HideKeyboardIfEnabled(parameters);
            TrackEventsIfEnabled(parameters, commandName);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to execute {commandName} typed async command", commandName);
        }
        finally
        {
            InvokeParametersPostExecution(parameters);
        }
    }

    private void HideKeyboardIfEnabled(CommandBuilderParameters parameters)
    {
        if (parameters.HideKeyboard)
        {
            _keyboardService.HideKeyboard();
        }
    }

    /// <summary>
    /// The analytics event carries only the command name as its title and no properties of its own.
    /// </summary>
    private void TrackEventsIfEnabled(CommandBuilderParameters parameters, string commandName)
    {
        if (parameters.HideEventTracking) 
            return;

        _logger.LogInformation("{commandName} Command executed", commandName);
        _analyticsService.TrackEvent(commandName);
    }

    private void InvokeParametersPreExecution(CommandBuilderParameters parameters)
    {
        parameters.PreExecutionTask?.Invoke();
    }

    private void InvokeParametersPostExecution(CommandBuilderParameters parameters)
    {
        parameters.PostExecutionTask?.Invoke();
    }

    /// <summary>
    /// Restores the default settings and empties the observed expressions, so the next Build starts
    /// from defaults.
    /// </summary>
    private void Reset()
    {
        _parameters = new CommandBuilderParameters();
        _observesPropertyExpressions.Clear();
    }

    /// <summary>
    /// Disposes the injected properties observer, which holds the registrations made for every
    /// command built here.
    /// </summary>
    public void Dispose()
    {
        _propertiesObserver?.Dispose();
    }

    /// <summary>
    /// Positional defaults: tracking on, keyboard hidden after execution, no hooks, no name,
    /// multiple executions allowed. The explicit init properties start from the same values.
    /// </summary>
    private sealed record CommandBuilderParameters(
        bool HideEventTracking = false,
        bool HideKeyboard = true,
        Action? PreExecutionTask = null,
        Action? PostExecutionTask = null,
        string? Name = null,
        bool AllowsMultipleExecutions = true
    )
    {
        public bool HideEventTracking { get; init; } = HideEventTracking;
        public bool HideKeyboard { get; init; } = HideKeyboard;
        public Action? PreExecutionTask { get; init; } = PreExecutionTask;
        public Action? PostExecutionTask { get; init; } = PostExecutionTask;
        public string? Name { get; init; } = Name;
        public bool AllowsMultipleExecutions { get; init; } = AllowsMultipleExecutions;    
    }
}
