using System;

namespace Lantedor.Mobile.Core.IoC
{
    /// <summary>
    /// Marks a property that should be resolved with its registered resolver.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DependencyAttribute : Attribute {}
}
