using System;
using System.Collections.Generic;
using Bundle = Android.OS.Bundle;

namespace Lantedor.Mobile.Core.Extensions
{
    /// <summary>
    /// Extensions methods used to convert data types into Android Bundle
    /// </summary>
    public static class BundleExtensions
    {
        /// <summary>
        /// Convert StringDictionary into AndroidBundle
        /// </summary>
        /// <param name="bundle"> Android Bundle to update </param>
        /// <param name="data"> Data to add to Bundle Key Value Pair </param>
        public static void FromStringDictionary(this Bundle bundle, IDictionary<string, string> data)
        {
            // PutString replaces any value already stored under the same key. A null dictionary
            // throws when enumerated.
            foreach (var kvp in data)
            {
                bundle.PutString(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Convert Bundle into StringDictionary
        /// </summary>
        /// <param name="bundle"> Android Bundle to convert to dictionary of string </param>
        /// <returns> Android Bundle Data as StringDictionary </returns>
        public static IDictionary<string, string> ToStringDictionary(this Bundle bundle)
        {
            // Bundle keys are unique, so Add never throws for a duplicate. Android's getString
            // returns null for a key holding a non-string value, so such entries map to null.
            var data = new Dictionary<string, string>();
            foreach (var key in bundle.KeySet())
            {
                data.Add(key, bundle.GetString(key));
            }
            return data;
        }

        /// <summary>
        /// Convert Bundle into Dictionary of (string and object)
        /// </summary>
        /// <param name="bundle"> Android Bundle to convert to dictionary of string and object </param>
        /// <returns> Android Bundle Data as Dictionary of String and Object </returns>
        public static Dictionary<string, object> ToDictionary(this Bundle bundle)
        {
            var data = new Dictionary<string, object>();
            foreach (var key in bundle.KeySet())
            {
                data.Add(key, bundle.Get(key));
            }
            return data;
        }
    }
}
