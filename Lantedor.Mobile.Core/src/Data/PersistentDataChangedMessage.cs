/*
 * Carries a changed key and its new value as an InternalMessage, and rejects a null or empty key
 * with ArgumentNullException.
 */
using System;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Mobile.Core.Data
{
    public class PersistentDataChangedMessage<T> : InternalMessage
    {
        public string Key { get; private set; }
        public T NewValue { get; private set; }

        public PersistentDataChangedMessage(object sender, string key, T newValue) : base(sender)
        {
            if (string.IsNullOrEmpty(key)) {
                throw new ArgumentNullException("key");
            }

            Key = key;
            NewValue = newValue;
        }
    }
}
