/*
 * Reads a string from a fragment's Arguments bundle under the enum member name, returning an empty
 * string when the fragment or its bundle is null.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Support.V4.App;

    public static class FragmentExtensions
    {
        public static string GetStringExtra(this Fragment fragment, FragmentArgumentType type)
        {
            if (fragment == null)
            {
                return string.Empty;
            }

            if (fragment.Arguments == null)
            {
                return string.Empty;
            }

            return fragment.Arguments.GetCharSequence(type.ToString("g"));
        }
    }
}
