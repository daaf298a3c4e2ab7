/*
 * Wraps a subclass's ExecuteAsync in an async command built once in the constructor, and exposes
 * bindable display state (text, colours, icon, background, visibility) for a view. The command can
 * run only while IsEnable is true and no earlier run is still in progress. The pre- and
 * post-execution actions set IsExecuting around each run, and both the IsEnable and IsExecuting
 * setters raise CanExecuteChanged so bound controls refresh. Disposing disposes the command
 * builder.
 */
namespace Lantedor.Mobile.Core;

using System;
using System.Threading.Tasks;
using Client.Enums;
using Commands;
using Microsoft.Maui.Graphics;
using Mvvm;
using Services.Commands;

public abstract class ExternalModuleActionBase<TContext> : Bindable, IExternalModuleAction<TContext>
{
    private readonly ICommandBuilder _commandBuilder;

    private string _displayText = string.Empty;
    private Color _displayTextColor = Colors.White;
    private Icons _icon = default;
    private Color _iconColor = Colors.White;
    private Color _backgroundColor = Colors.Transparent;
    private bool _isVisible = true;
    private bool _isEnabled = false;
    private bool _isExecuting = false;

    private readonly IAsyncCommand<TContext> _command;

    protected abstract Task ExecuteAsync(TContext context);

    protected ExternalModuleActionBase(ICommandBuilder commandBuilder)
    {
        _commandBuilder = commandBuilder;

        // The command is named after the concrete type's full name, and its can-execute check
        // ignores the context argument. Because _isEnabled starts false, the command cannot run
        // until a subclass sets IsEnable to true.
        _command = commandBuilder.WithName(GetType().FullName!)
                                 .WithPreExecutionAction(() => IsExecuting = true)
                                 .WithPostExecutionAction(() => IsExecuting = false)
                                 .Build<TContext>(ExecuteAsync,
                                                  _ => !IsExecuting && IsEnable);
    }

    public string DisplayText
    {
        get => _displayText;
        protected set => SetProperty(ref _displayText, value);
    }

    public Color DisplayTextColor
    {
        get => _displayTextColor;
        protected set => SetProperty(ref _displayTextColor, value);
    }

    public Icons Icon
    {
        get => _icon;
        protected set => SetProperty(ref _icon, value);
    }

    public Color IconColor
    {
        get => _iconColor;
        protected set => SetProperty(ref _iconColor, value);
    }

    public Color BackgroundColor
    {
        get => _backgroundColor;
        protected set => SetProperty(ref _backgroundColor, value);
    }

    public bool IsEnable
    {
        get => _isEnabled;
        protected set
        {
            SetProperty(ref _isEnabled, value);
            // Raised after every assignment, changed or not, so a control bound to Command is
            // enabled or disabled along with this flag.
            _command.RaiseCanExecuteChanged();
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        protected set => SetProperty(ref _isVisible, value);
    }

    private bool IsExecuting
    {
        get => _isExecuting;
        set
        {
            // Written only by the command's pre- and post-execution actions; a plain field write
            // raises no property change, only a fresh can-execute check.
            _isExecuting = value;
            _command.RaiseCanExecuteChanged();
        }
    }

    public IAsyncCommand<TContext> Command => _command;

    protected virtual void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            _commandBuilder.Dispose();
        }
    }

    public virtual Guid Id { get; } = default!;

    public void Dispose()
    {
        Dispose(isDisposing: true);
        GC.SuppressFinalize(this);
    }
}
