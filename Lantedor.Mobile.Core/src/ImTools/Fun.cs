using System;

namespace ImTools
{
    /// <summary>Set of C# lambdas (functions) useful for functional composition and 
    /// simple inline function definition which return value or have no side-effect.
    /// </summary>
    public static class Fun
    {
        /// <summary>Returns predicate which always anwsers with true regardless of input.</summary>
        /// <typeparam name="T">Doesn't matter.</typeparam>
        /// <param name="a">ignored</param>
        /// <returns>true always</returns>
        public static bool Always<T>(T a) => true;

        /// <summary>Identity function</summary>
        public static T Id<T>(T x) => x;

        /// <summary>Composition function</summary>
        public static R To<T, R>(this T x, Func<T, R> map) => map.Invoke(x);

        /// <summary>Result function</summary>
        public static void Do<T>(this T x, Action<T> effect) => effect.Invoke(x);

        /// <summary>Returns the value, ignoring the argument.</summary>
        public static R ToFunc<T, R>(this R result, T ignoredArg) => result;
    }

    /// <summary>Simple wrapper/helper to initialize Lazy in expression-friendly way.</summary>
    public static class Lazy
    {
        /// <summary>Wraps/converts values into Lazy.</summary>
        public static Lazy<T> Of<T>(Func<T> valueFactory) => new Lazy<T>(valueFactory);
    }
}
