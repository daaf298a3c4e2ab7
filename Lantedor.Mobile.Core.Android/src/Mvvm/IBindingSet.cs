using System;
using System.Linq.Expressions;
using Android.Views.InputMethods;
using Android.Widget;

namespace Lantedor.Mobile.Core.Android.Mvvm
{
    /// <summary>
    /// Interface that represent a set of data binding (to be used in pair with FragmentPresenter)
    /// </summary>
    /// <typeparam name="TSource">Binding source type</typeparam>
    public interface IBindingSet<TSource> : IDisposable
        where TSource : class
    {
        #region One way binding

        /// <summary>
        /// One way data binding without converter
        /// Will update the target (e.g label.Text) each time the data source (e.g vm.SomeProp) is changed
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <typeparam name="TProp">Property type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="targetPropertyPath">Target property expression (e.g label => label.Text)</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.SomeProp)</param>
        void BindOneWay<TTarget, TProp>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, Expression<Func<TSource, TProp>> sourcePropertyPath)
            where TTarget : global::Android.Views.View;


        /// <summary>
        /// One way data binding with converter
        /// Will update the target (e.g label.Text) each time the data source (e.g vm.SomeProp) is changed
        /// Will use the specified converter (e.g string to visibility converter) to convert the value
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <typeparam name="TSourceProp">Source property type</typeparam>
        /// <typeparam name="TProp">Property type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="targetPropertyPath">Target property expression (e.g label => label.Text)</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.SomeProp)</param>
        /// <param name="converter">Converter to be used with this binding</param>
        void BindOneWay<TTarget, TProp, TSourceProp>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, Expression<Func<TSource, TSourceProp>> sourcePropertyPath, IBindingConverter<TSourceProp, TProp> converter)
            where TTarget : global::Android.Views.View;

        /// <summary>
        /// One way data binding with multiple converter (two sources)
        /// Will update the target (e.g label.Text) each time the data sources (e.g vm.SomeProp1 or (+) vm.SomeProp2) are changed
        /// Will use the specified converter (e.g string to visibility converter) to convert the value
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <typeparam name="TSourceProp1">Source property type</typeparam>
        /// <typeparam name="TSourceProp2">Source property type</typeparam>
        /// <typeparam name="TProp">Property type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="targetPropertyPath">Target property expression (e.g label => label.Text)</param>
        /// <param name="sourcePropertyPath1">First binding source property expression (e.g. vm => vm.SomeProp1)</param>
        /// <param name="sourcePropertyPath2">Second binding source property expression (e.g. vm => vm.SomeProp2)</param>
        /// <param name="converter">Converter to be used with this binding</param>
        void BindOneWay<TTarget, TProp, TSourceProp1, TSourceProp2>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, Expression<Func<TSource, TSourceProp1>> sourcePropertyPath1, Expression<Func<TSource, TSourceProp2>> sourcePropertyPath2, IBindingConverter2<TSourceProp1, TSourceProp2, TProp> converter)
            where TTarget : global::Android.Views.View;

        /// <summary>
        /// One way data binding with async converter
        /// Will update the target (e.g label.Text) each time the data source (e.g vm.SomeProp) is changed
        /// Will use the specified converter (e.g provide text from a resource key) to convert the value
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <typeparam name="TSourceProp">Source property type</typeparam>
        /// <typeparam name="TProp">Property type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="targetPropertyPath">Target property expression (e.g label => label.Text)</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.SomeProp)</param>
        /// <param name="converter">Async converter to be used with this binding</param>
        /// <param name="failureHandler">Handler called when the conversion fails</param>
        void BindOneWay<TTarget, TProp, TSourceProp>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, Expression<Func<TSource, TSourceProp>> sourcePropertyPath, IBindingConverterAsync<TSourceProp, TProp> converter, Action<Exception> failureHandler)
            where TTarget : global::Android.Views.View;

        /// <summary>
        /// Creates a binding to a viewmodel action
        /// </summary>
        /// <typeparam name="TProp">Property type</typeparam>
        /// <param name="action">Action to execute with the source value</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.SomeProp)</param>
        /// <param name="isInValidState">Optional lambda to evaluate is the command can be executed</param>
        void BindAction<TProp>(Action<TProp> action, Expression<Func<TSource, TProp>> sourcePropertyPath, Func<bool> isInValidState);
        #endregion

        #region Two way binding

        /// <summary>
        /// Data binding to a CompoundButton allowing two way message passing
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.ViewSwitch)</param>
        /// <param name="twoWay">True if data flows from both direction, false for source to target only</param>
        void BindCompoundButton<TTarget>(TTarget target, Expression<Func<TSource, bool>> sourcePropertyPath, bool twoWay = true)
            where TTarget : CompoundButton;

        /// <summary>
        /// Binds an EditText target to a string bindable property type
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.EditString)</param>
        /// <param name="twoWay">True if data flows from both direction, false for source to target only</param>
        void BindTextField<TTarget>(TTarget target, Expression<Func<TSource, string>> sourcePropertyPath, bool twoWay = true)
            where TTarget : EditText;

        #endregion

        #region Events Binding

        /// <summary>
        /// Data binding of a clickable view to a view command
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.ViewCommand)</param>
        void BindClickCommand<TTarget>(TTarget target, Expression<Func<TSource, IViewCommand>> sourcePropertyPath)
            where TTarget : global::Android.Views.View;

        /// <summary>
        /// Data binding of a long clickable view to a view command
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.ViewCommand)</param>
        void BindLongClickCommand<TTarget>(TTarget target, Expression<Func<TSource, IViewCommand>> sourcePropertyPath)
            where TTarget : global::Android.Views.View;

        /// <summary>
        /// Data binding of an input method action (wraps TextView.keyIME) to a view command
        /// </summary>
        /// <typeparam name="TTarget">Target type</typeparam>
        /// <param name="target">Target</param>
        /// <param name="imeAction">IME action to listen for</param>
        /// <param name="sourcePropertyPath">Binding source property expression (e.g. vm => vm.ViewCommand)</param>
        void BindImeAction<TTarget>(TTarget target, ImeAction imeAction, Expression<Func<TSource, IViewCommand>> sourcePropertyPath)
            where TTarget : TextView;

        #endregion
    }
}
