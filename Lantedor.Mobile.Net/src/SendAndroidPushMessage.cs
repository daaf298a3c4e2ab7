/*
 * Pairs an Android registration id with a message of type T, a subtype of AndroidPushMessage. Both
 * values are checked in the constructor and then only read.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Lantedor.Mobile.Common.Ccr;

using Microsoft.Ccr.Core;

namespace Lantedor.Mobile.Net
{
    public class SendAndroidPushMessage <T> where T : AndroidPushMessage
    {
        public string RegistrationId { get; private set; }

        public T AndroidPushMessage { get; private set; }

        #region Constructors

        public SendAndroidPushMessage(string regId, T pushMessage)
        {
            // An empty registration id is rejected as well, with ArgumentNullException.
            if (string.IsNullOrEmpty(regId))
            {
                throw new ArgumentNullException("regId");
            }
            // The constraint makes T a reference type, so this null check is valid for every T.
            if (pushMessage == null)
            {
                throw new ArgumentNullException("pushMessage");
            }

            RegistrationId = regId;
            this.AndroidPushMessage = pushMessage;
        }

        #endregion
    }
}
