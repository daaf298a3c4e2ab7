/*
 * Turns lambda expressions such as () => vm.Title into PropertyChanged subscriptions that run a
 * callback when that property is raised. The member chain is walked down to its constant, the
 * owning INotifyPropertyChanged instance is recovered by reading fields and properties back up the
 * chain, and a PropertyObserver record subscribes to it. Observers stay in a set until Dispose
 * unsubscribes and clears them.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using CommunityToolkit.Diagnostics;

namespace Lantedor.Mobile.Core.Services;

internal sealed class PropertiesObserver : IPropertiesObserver
{
    /// <summary>
    /// Holds every subscription made by Observe so Dispose can detach them.
    /// </summary>
    private readonly HashSet<PropertyObserver> _propertyObservers = new HashSet<PropertyObserver>();

    public void Observe<T>(Expression<Func<T>> expression, Action callback)
    {
        var propertyObserver = ExtractPropertyObserverFromExpression(expression);
        propertyObserver.ExecuteActionWhenPropertyChanges(callback);
        _propertyObservers.Add(propertyObserver);
    }

    public void Observe(MemberExpression memberExpression, Action callback)
    {
        var propertyObserver = ExtractPropertyObserverFromMemberExpression(memberExpression);
        propertyObserver.ExecuteActionWhenPropertyChanges(callback);
        _propertyObservers.Add(propertyObserver);
    }

    public void Dispose()
    {
        foreach (var observer in _propertyObservers)
        {
            observer.Dispose();
        }

        _propertyObservers.Clear();
    }

    private PropertyObserver ExtractPropertyObserverFromExpression<T>(Expression<Func<T>> expression)
    {
        // Only a bare member access body is accepted; anything else, such as a method call, makes
        // the guard throw.
        Guard.IsAssignableToType<MemberExpression>(expression.Body);

        var memberExpression = (MemberExpression)expression.Body!;
            
        return ExtractPropertyObserverFromMemberExpression(memberExpression);
    }

    private PropertyObserver ExtractPropertyObserverFromMemberExpression(MemberExpression memberExpression)
    {
        var notifiedPropertyChangedObject = GetNotifiedPropertyChangedInstanceFromExpression(memberExpression);
        // Only the final member's name is observed; the instance listened to is that member's
        // owner.
        string notifiedPropertyName = memberExpression.Member.Name;

        return new PropertyObserver(notifiedPropertyChangedObject, notifiedPropertyName);
    }

    private INotifyPropertyChanged GetNotifiedPropertyChangedInstanceFromExpression(MemberExpression expression)
    {
        (MemberExpression memberExpression, ConstantExpression constantExpression) =
            GetConstantExpressionFromExpression(expression);

        object? sourceObject;
        Expression resolvedExpression = memberExpression;

        // For () => Title inside an observable view model the constant is that instance and
        // becomes the starting object; for a captured local vm the constant is the closure object
        // and the vm field is read from it.
        if (constantExpression.Value is INotifyPropertyChanged notifiedPropertyChangedObject)
        {
            sourceObject = notifiedPropertyChangedObject;
            resolvedExpression = constantExpression;
        }
        else
        {
            // A property at the innermost level gives null here, which later fails the not-null
            // guard.
            sourceObject = memberExpression.Member is FieldInfo fieldInfo
                ? fieldInfo.GetValue(constantExpression.Value)
                : null;
        }

        // Reads each member between the resolved object and the observed member, so a nested
        // property is listened to on its own owner.
        var pendingMembers = new Stack<MemberExpression>();
        var owner = expression.Expression;
        // Climbs from the observed member's owner toward the starting expression, pushing each
        // intermediate member; for vm.Child.Title only Child is pushed, and popping reads members
        // from the starting object outward.
        while (owner is MemberExpression ownerMember && owner != resolvedExpression)
        {
            pendingMembers.Push(ownerMember);
            owner = ownerMember.Expression;
        }

        // A null intermediate value stops the walk and then fails the not-null guard below.
        while (pendingMembers.Count > 0 && sourceObject is not null)
        {
            var member = pendingMembers.Pop().Member;
            sourceObject = member is FieldInfo field
                ? field.GetValue(sourceObject)
                : ((PropertyInfo)member).GetValue(sourceObject);
        }

        // Both guards throw, so a chain whose owner is null or not observable is rejected when
        // Observe is called.
        Guard.IsNotNull(sourceObject);
        Guard.IsAssignableToType<INotifyPropertyChanged>(sourceObject);

        return (INotifyPropertyChanged)sourceObject;
    }

    /// <summary>
    /// Walks down to the innermost member. For vm.Child.Title this returns the read of vm, from
    /// which the caller then reads Child to find the object listened to.
    /// </summary>
    private MemberExpressionWithChildConstantExpression GetConstantExpressionFromExpression(MemberExpression expression)
    {
        MemberExpression? parentExpression = null;
        Expression childExpression = expression;

        while (childExpression is MemberExpression childMemberExpression)
        {
            parentExpression = childMemberExpression;
            childExpression = childMemberExpression.Expression!;
        }

        Guard.IsNotNull(parentExpression);

        // The chain must end in a constant; a static member, whose owner expression is null, makes
        // the next guard throw.
        var constantExpression = childExpression as ConstantExpression;
        Guard.IsNotNull(constantExpression);

        return new MemberExpressionWithChildConstantExpression(parentExpression, constantExpression);
    }

    private sealed record MemberExpressionWithChildConstantExpression(
        MemberExpression MemberExpression,
        ConstantExpression ConstantExpression);

    /// <summary>
    /// The handler is an instance method of this record, so Dispose must be called on the same
    /// record to detach it.
    /// </summary>
    private sealed record PropertyObserver(INotifyPropertyChanged Source, string PropertyName) : IDisposable
    {
        private Action? _callback;

        public void ExecuteActionWhenPropertyChanges(Action callback)
        {
            _callback = callback;
            Source.PropertyChanged += OnSourcePropertyChanged;
        }

        public void Dispose()
        {
            Source.PropertyChanged -= OnSourcePropertyChanged;
        }

        private void OnSourcePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Names match ignoring case, so a change raised for "title" fires an observer of
            // Title; a null or empty name never matches.
            if (string.Equals(e.PropertyName, PropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                _callback?.Invoke();
            }
        }
    }
}
