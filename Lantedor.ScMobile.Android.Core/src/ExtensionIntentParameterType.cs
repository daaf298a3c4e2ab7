/*
 * Returns the enum member name of an IntentParameterType through the "g" format specifier.
 */
namespace Lantedor.ScMobile.Android.Core
{
    public static class ExtensionIntentParameterType
    {
        public static string ToExtraString(this IntentParameterType type)
        {
            return type.ToString("g");
        }
    }
}
