namespace Lantedor.Mobile.Core.Extensions
{
    using Intent = Android.Content.Intent;

    /// <summary>
    /// Intent extensions
    /// </summary>
    public static class IntentExtensions
    {
        /// <summary>
        /// Put payload into an Android Intent
        /// </summary>
        /// <param name="intent"> Android Intent to update  </param>
        /// <param name="payload"> Payload to add </param>
        /// <returns>Android Intent </returns>
        public static Intent WithPayload(this Intent intent, string payload) => intent.PutExtra("PAYLOADTYPE", payload);

        /// <summary>
        /// Add a boolean key value pair into an Android Intent
        /// </summary>
        /// <param name="intent"> Android Intent to update </param>
        /// <param name="key"> Bundle key </param>
        /// <param name="value"> Bundle value </param>
        /// <returns></returns>
        public static Intent WithKeyValuePair(this Intent intent, string key, bool value)
        {
            // PutExtra returns the same intent. Returning it keeps calls chainable, e.g.
            // intent.WithKeyValuePair("a", true).WithKeyValuePair("b", 3). Writing an existing key
            // replaces its value.
            intent.PutExtra(key, value);
            return intent;
        }

        /// <summary>
        /// Add an integer key value pair into an Android Intent
        /// </summary>
        /// <param name="intent"> Android Intent to update </param>
        /// <param name="key"> Bundle key </param>
        /// <param name="value"> Bundle value </param>
        /// <returns></returns>
        public static Intent WithKeyValuePair(this Intent intent, string key, int value)
        {
            // The overload decides the stored extra type. A key written as int must be read with
            // the int getter.
            intent.PutExtra(key, value);
            return intent;
        }

        /// <summary>
        /// Add a string key value pair into an Android Intent
        /// </summary>
        /// <param name="intent"> Android Intent to update </param>
        /// <param name="key"> Bundle key </param>
        /// <param name="value"> Bundle value </param>
        /// <returns></returns>
        public static Intent WithKeyValuePair(this Intent intent, string key, string value)
        {
            // Stored as a string extra, so readers must use the string getter for this key.
            intent.PutExtra(key, value);
            return intent;
        }
    }
}
