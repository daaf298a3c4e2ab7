/*
 * Fluent builder for UI commands. Each configuration method returns the builder, so calls can be
 * chained before one Build overload produces the command. The overloads differ in two ways:
 * whether the command takes a parameter, and whether it has a can-execute predicate. The builder
 * is disposable, so whoever creates it owns its lifetime.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Commands;

namespace Lantedor.Mobile.Core.Services.Commands
{
    public interface ICommandBuilder : IDisposable
    {
        ICommandBuilder ThatObservesProperty<T>(Expression<Func<T>> propertyExpression);

        ICommandBuilder ThatOmitsEventTracking();

        ICommandBuilder ThatKeepsKeyboardVisibleWhenExecuted();

        ICommandBuilder ThatPreventsMultipleExecutions();

        ICommandBuilder WithPreExecutionAction(Action preExecutionAction);

        ICommandBuilder WithPostExecutionAction(Action postExecutionAction);

        ICommandBuilder WithName(string name);

        IActionCommand Build(Action executeMethod);

        IActionCommand Build(Action executeMethod, Func<bool> canExecuteMethod);

        IActionCommand<T> Build<T>(Action<T> executeMethod);

        IActionCommand<T> Build<T>(Action<T> executeMethod, Func<T, bool> canExecuteMethod);
        
        /// <summary>
        /// Overloads taking Task-returning delegates produce IAsyncCommand types, while the Action
        /// overloads above produce IActionCommand types.
        /// </summary>
        IAsyncCommand Build(Func<Task> executeMethod);

        IAsyncCommand Build(Func<Task> executeMethod, Func<bool> canExecuteMethod);

        IAsyncCommand<T> Build<T>(Func<T, Task> executeMethod);

        IAsyncCommand<T> Build<T>(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod);
    }
}
