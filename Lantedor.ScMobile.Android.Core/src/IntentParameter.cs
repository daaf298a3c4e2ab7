/*
 * Holds an IntentParameterType and a non-null string value; Key is the enum member name, the same
 * key IntentExtensions uses for extras, since "G" and "g" format enums identically.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using System;

    public class IntentParameter
    {
        public IntentParameterType Type
        {
            get;
            private set;
        }

        public string Key
        {
            get { return Type.ToString("G"); }
        }

        public string Value
        {
            get;
            private set;
        }

        public IntentParameter(IntentParameterType type, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.Type = type;
            this.Value = value;
        }
    }
}
