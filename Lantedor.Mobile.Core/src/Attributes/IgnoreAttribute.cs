using System;

namespace Lantedor.Mobile.Core.Attributes
{
    /// <summary>
    /// Marks a type or member that automation systems for the app leave alone.
    /// </summary>
    public class IgnoreAttribute : Attribute
    {
    }
}
