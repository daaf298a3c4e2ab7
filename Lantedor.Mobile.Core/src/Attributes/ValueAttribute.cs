using System;

namespace Lantedor.Mobile.Core.Attributes
{
    /// <summary>
    /// The value that stands for an enumeration field outside the app, e.g. its name on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValueAttribute : Attribute
    {
        /// <summary>The value of the field.</summary>
        public string Value { get; }

        /// <summary>Ctor</summary>
        /// <param name="value">Getter of <see cref="Value"/></param>
        public ValueAttribute(string value)
        {
            Value = value;
        }
    }
}
