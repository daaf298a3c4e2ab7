/*
 * Holds a FragmentArgumentType and a non-null string value; Key is the enum member name, the same
 * key FragmentExtensions.GetStringExtra looks up, since "G" and "g" format enums identically.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using System;

    public class FragmentArgument
    {
        public FragmentArgumentType Type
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

        public FragmentArgument(FragmentArgumentType type, string value)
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
