namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Extension methods to manipulate the intent parameters.
    /// </summary>
    public static class ExtensionIntentParameterType
    {
        /// <summary>
        /// Gets the string used to pass parameters to extra, which is the name of the parameter type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>Return the intent typed string.</returns>
        public static string ToExtraString(this IntentParameterType type)
        {
            // The key is the enum member name, so renaming a member breaks extras written under
            // the old name.
            return type.ToString("g");
        }
    }
}
