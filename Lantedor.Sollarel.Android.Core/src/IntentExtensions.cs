namespace Lantedor.Sollarel.Android.Core
{
    using global::Android.Content;

    public static class IntentExtensions
    {
        /// <summary>
        /// Gets sets the activity result string from the specified intent.
        /// </summary>
        /// <param name="intent">The intent.</param>
        /// <returns>Returns a charSequence</returns>
        public static string GetStringActivityResult(this Intent intent)
        {
            // The extra key is the enum member name, the same key SetStringActivityResult writes.
            return intent.GetStringExtra(IntentParameterType.StringActivityResult);
        }

        /// <summary>
        /// Gets an extended string from the specified intent.
        /// </summary>
        /// <param name="intent">The intent.</param>
        /// <param name="type">The type of string to return.</param>
        /// <returns>A string.</returns>
        public static string GetStringExtra(this Intent intent, IntentParameterType type)
        {
            // I'm using char sequence since we can possibly pass json objects in strings
            return intent.GetCharSequenceExtra(type.ToString("g"));
        }

        /// <summary>
        /// Sets the activity result string from the specified intent.
        /// </summary>
        /// <param name="intent">The intent.</param>
        /// <param name="resultData">Result data.</param>
        /// <returns>Returns a modified Intent</returns>
        public static Intent SetStringActivityResult(this Intent intent, string resultData)
        {
            return intent.PutExtra(IntentParameterType.StringActivityResult.ToString("g"), resultData);
        }
    }
}
