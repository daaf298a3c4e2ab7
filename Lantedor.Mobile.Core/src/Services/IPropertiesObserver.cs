/*
 * Disposable observer that runs a callback for a property given either as a lambda expression or
 * as a MemberExpression.
 */
using System;
using System.Linq.Expressions;

namespace Lantedor.Mobile.Core.Services
{
    public interface IPropertiesObserver : IDisposable
    {
        void Observe<T>(Expression<Func<T>> expression, Action callback);

        void Observe(MemberExpression memberExpression, Action callback);
    }
}
