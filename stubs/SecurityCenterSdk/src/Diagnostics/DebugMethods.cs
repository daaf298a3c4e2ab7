// Stand-in for the maker's diagnostics library (Lantedor.Diagnostics.Logging): the attributes that mark
// methods callable from the debug console, and the text those methods write their answer to.
using System;
using System.Text;

namespace Lantedor.Diagnostics.Logging
{
    /// <summary>Marks a method the debug console may call, under DisplayName.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class DebugMethodAttribute : Attribute
    {
        public string DisplayName { get; set; }
    }

    /// <summary>Makes a class's (or a method's) debug methods available to the users of a module.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class UserCommandAttribute : Attribute
    {
        public UserCommandAttribute(string module)
        {
            Module = module;
        }

        public string Module { get; private set; }
    }

    /// <summary>The answer of the debug method running on this thread.</summary>
    public static class DebugMethodContext
    {
        [ThreadStatic]
        private static StringBuilder s_output;

        public static StringBuilder Output
        {
            get { return s_output ?? (s_output = new StringBuilder()); }
        }
    }
}
