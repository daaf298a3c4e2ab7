namespace Lantedor.Mobile.Core.Android.Mvvm
{
    /// <summary>
    /// Data binding converter (used in BindOneWay)
    /// </summary>
    /// <typeparam name="TSource">Source type</typeparam>
    /// <typeparam name="TTarget">Target type</typeparam>
    public interface IBindingConverter<TSource, TTarget>
    {
        /// <summary>
        /// Converts a source value to its target
        /// </summary>
        /// <param name="source">Value to convert</param>
        /// <returns>Converted target</returns>
        TTarget Convert(TSource source);
    }

    /// <summary>
    /// Async data binding converter
    /// </summary>
    /// <typeparam name="TSource">Source type</typeparam>
    /// <typeparam name="TTarget">Target type</typeparam>
    public interface IBindingConverterAsync<TSource, TTarget>
    {
        /// <summary>
        /// Converts a source value to its target
        /// </summary>
        /// <param name="source">Value to convert</param>
        /// <returns>The task to wait for the conversion to end</returns>
        System.Threading.Tasks.Task<TTarget> ConvertAsync(TSource source);
    }

    /// <summary>
    /// Converter that takes 2 sources to provide a target
    /// </summary>
    /// <typeparam name="TSource1">First source type</typeparam>
    /// <typeparam name="TSource2">Second source typ</typeparam>
    /// <typeparam name="TTarget">Target type</typeparam> 
    public interface IBindingConverter2<TSource1, TSource2, TTarget>
    {
        /// <summary>
        /// Converts 2 sources to 1 target
        /// </summary>
        /// <param name="source1">First source</param>
        /// <param name="source2">Second source</param>
        /// <returns>Target</returns>
        TTarget Convert(TSource1 source1, TSource2 source2);
    }
}
