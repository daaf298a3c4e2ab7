/*
 * Messaging payload that names the property that changed on the sender; an empty name is rejected
 * with ArgumentNullException, just as a null one is.
 */
using System;
using Android.App;
using Lantedor.Mobile.Core.Mvvm;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Mobile.Core.Android.Mvvm
{
    internal class PropertyChangedMessage : InternalMessage
    {
        public PropertyChangedMessage(object sender, string propName) : base(sender)
        {
            if (string.IsNullOrEmpty(propName))
                throw new ArgumentNullException(nameof(propName));

            PropertyName = propName;
        }

        public string PropertyName { get; set; }
    }
}
