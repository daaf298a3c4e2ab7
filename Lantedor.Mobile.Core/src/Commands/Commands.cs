using System.Windows.Input;

namespace Lantedor.Mobile.Core.Commands;

/// <summary>
/// Adds a way to raise CanExecuteChanged by hand, for when the condition behind CanExecute changes.
/// </summary>
public interface IActionCommand : ICommand
{
    void RaiseCanExecuteChanged();
}

public interface IActionCommand<in T> : ICommand
{
    void RaiseCanExecuteChanged();
}

public interface IAsyncCommand : ICommand
{
    Task ExecuteAsync();

    void RaiseCanExecuteChanged();
}

public interface IAsyncCommand<in T> : ICommand
{
    Task ExecuteAsync(T parameter);

    void RaiseCanExecuteChanged();
}

/// <summary>
/// A command over an action and its can-execute condition.
/// </summary>
public class GenActionCommand : IActionCommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public GenActionCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (() => true);
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute();

    public void Execute(object? parameter) => _execute();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// Same as GenActionCommand, but the parameter is cast to T first. A parameter of another type, or
/// null, reaches both delegates as default(T).
/// </summary>
public class GenActionCommand<T> : IActionCommand<T>
{
    private readonly Action<T> _execute;
    private readonly Func<T, bool> _canExecute;

    public GenActionCommand(Action<T> execute, Func<T, bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (_ => true);
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute(CommandParameter.Cast<T>(parameter));

    public void Execute(object? parameter) => _execute(CommandParameter.Cast<T>(parameter));

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// An asynchronous command. Unless multiple executions are allowed, it cannot execute again while
/// an execution runs; with canRaiseCanExecuteChangedAutomatically, CanExecuteChanged is raised when
/// an execution starts and ends.
/// </summary>
public class AsyncCommand : IAsyncCommand
{
    private readonly Func<Task> _execute;
    private readonly Func<bool> _canExecute;
    private readonly bool _raiseAutomatically;
    private readonly bool _allowsMultipleExecutions;
    private int _executions;

    public AsyncCommand(Func<Task> execute, Func<bool>? canExecute = null, bool canRaiseCanExecuteChangedAutomatically = true, bool allowsMultipleExecutions = true)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (() => true);
        _raiseAutomatically = canRaiseCanExecuteChangedAutomatically;
        _allowsMultipleExecutions = allowsMultipleExecutions;
    }

    public event EventHandler? CanExecuteChanged;

    public bool IsExecuting => Volatile.Read(ref _executions) > 0;

    /// <summary>
    /// With allowsMultipleExecutions false, nothing runs while one execution is counted, and the
    /// user condition is not asked then.
    /// </summary>
    public bool CanExecute(object? parameter) => (_allowsMultipleExecutions || !IsExecuting) && _canExecute();

    /// <summary>
    /// ICommand.Execute returns void, so the task cannot be handed back. An exception from the
    /// execution is raised on the captured synchronization context, not in the caller.
    /// </summary>
    public async void Execute(object? parameter) => await ExecuteAsync();

    public async Task ExecuteAsync()
    {
        // When the command cannot execute it returns at once: nothing is counted and nothing is
        // raised.
        if (!CanExecute(null))
            return;
        // The count goes up before the first raise, so listeners that query CanExecute already see
        // IsExecuting as true.
        Interlocked.Increment(ref _executions);
        RaiseIfAutomatic();
        try
        {
            await _execute();
        }
        finally
        {
            // The decrement is in finally, so a failed or cancelled execution still frees the
            // command. The raise comes after it, so listeners see the lowered count.
            Interlocked.Decrement(ref _executions);
            RaiseIfAutomatic();
        }
    }

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    private void RaiseIfAutomatic()
    {
        if (_raiseAutomatically)
            RaiseCanExecuteChanged();
    }
}

public class AsyncCommand<T> : IAsyncCommand<T>
{
    private readonly Func<T, Task> _execute;
    private readonly Func<T, bool> _canExecute;
    private readonly bool _raiseAutomatically;
    private readonly bool _allowsMultipleExecutions;
    private int _executions;

    public AsyncCommand(Func<T, Task> execute, Func<T, bool>? canExecute = null, bool canRaiseCanExecuteChangedAutomatically = true, bool allowsMultipleExecutions = true)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (_ => true);
        _raiseAutomatically = canRaiseCanExecuteChangedAutomatically;
        _allowsMultipleExecutions = allowsMultipleExecutions;
    }

    public event EventHandler? CanExecuteChanged;

    public bool IsExecuting => Volatile.Read(ref _executions) > 0;

    public bool CanExecute(object? parameter) => (_allowsMultipleExecutions || !IsExecuting) && _canExecute(CommandParameter.Cast<T>(parameter));

    /// <summary>
    /// The parameter is cast the same way for CanExecute and for the execution, so both see the
    /// same value.
    /// </summary>
    public async void Execute(object? parameter) => await ExecuteAsync(CommandParameter.Cast<T>(parameter));

    public async Task ExecuteAsync(T parameter)
    {
        if (!CanExecute(parameter))
            return;
        Interlocked.Increment(ref _executions);
        RaiseIfAutomatic();
        try
        {
            await _execute(parameter);
        }
        finally
        {
            Interlocked.Decrement(ref _executions);
            RaiseIfAutomatic();
        }
    }

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    private void RaiseIfAutomatic()
    {
        if (_raiseAutomatically)
            RaiseCanExecuteChanged();
    }
}

/// <summary>
/// A command with the name it is shown under (e.g. in an action sheet).
/// </summary>
public class ExtendedCommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public ExtendedCommand(string displayName, Action execute, Func<bool>? canExecute = null)
    {
        DisplayName = displayName;
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (() => true);
    }

    public string DisplayName { get; }

    public bool CanExecute() => _canExecute();

    public void Execute() => _execute();
}

public class ExtendedCommand<T>
{
    private readonly Action<T?> _execute;
    private readonly Func<T?, bool> _canExecute;

    public ExtendedCommand(string displayName, Action<T?> execute, Func<T?, bool>? canExecute = null)
    {
        DisplayName = displayName;
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (_ => true);
    }

    public string DisplayName { get; }

    public bool CanExecute(T? parameter) => _canExecute(parameter);

    public void Execute(T? parameter) => _execute(parameter);
}

public static class DelegateExtensions
{
    /// <summary>"Type.Method" of the delegate's target method, without compiler-generated decorations.</summary>
    public static string GetFriendlyName(this Delegate method)
    {
        var methodName = method.Method.Name;
        var start = methodName.IndexOf('<');
        var end = methodName.IndexOf('>');
        // A name such as "<Bar>b__0_0" becomes "Bar". A name without angle brackets is kept whole.
        if (start >= 0 && end > start)
            methodName = methodName.Substring(start + 1, end - start - 1);
        var typeName = method.Method.DeclaringType?.Name ?? string.Empty;
        var generated = typeName.IndexOf('<');
        // A declaring type whose name holds '<' (e.g. "<>c") is replaced by the type it is nested
        // in, if there is one.
        if (generated >= 0)
            typeName = method.Method.DeclaringType?.DeclaringType?.Name ?? typeName;
        // With no declaring type, only the method name is returned.
        return string.IsNullOrEmpty(typeName) ? methodName : $"{typeName}.{methodName}";
    }
}

internal static class CommandParameter
{
    /// <summary>
    /// A pattern match, not a cast: null or a value of another type gives default(T) (null or zero)
    /// instead of throwing.
    /// </summary>
    public static T Cast<T>(object? parameter) => parameter is T value ? value : default!;
}
