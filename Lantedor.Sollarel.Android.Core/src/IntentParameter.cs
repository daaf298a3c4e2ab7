namespace Lantedor.Sollarel.Android.Core
{
    using System;

    using global::Android.OS;


    /// <summary>
    /// Small class used as value holder for holding intent passed between applications
    /// </summary>
    public class IntentParameter
    {
        #region "Constructor"

        /// <summary>
        /// Initializes a new instance of the <see cref="IntentParameter"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public IntentParameter(IntentParameterType type, Bundle value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.Type = type;
            this.Data = value;
            // Bundle parameters carry an empty Value rather than null; string parameters leave
            // Data null.
            this.Value = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntentParameter"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public IntentParameter(IntentParameterType type, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.Type = type;
            this.Value = value;
        }

        #endregion
        #region "properties"

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public Bundle Data { get; private set; }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key
        {
            get
            {
                // "G" and "g" give the same name, so this key matches ToExtraString and the intent
                // extensions.
                return this.Type.ToString("G");
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public IntentParameterType Type { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; private set; }
        #endregion
    }
}
