/*
 * Pairs an Apple device token with a wrapped message of type T and an optional badge number. The
 * three-argument constructor chains to the two-argument one, so both paths run the same null and
 * empty checks. Badge is only set by the second constructor.
 */
using System;
using Microsoft.Ccr.Core;
using Lantedor.Mobile.Common.Ccr;
using System.Diagnostics.CodeAnalysis;
using Lantedor.Mobile.Security;
using System.Security.Cryptography;
using Lantedor.Diagnostics.Logging;

namespace Lantedor.Mobile.Net
{
    public class SendApplePushMessage<T> where T: ApplePushMessage
    {
        public string DeviceToken { get; private set; }

        public ApplePushMessageWrapper<T> ApplePushMessage { get; private set; }
        
        /// <summary>
        /// When the two-argument constructor is used, this stays at the int default of 0.
        /// </summary>
        public int Badge { get; private set; }


        public SendApplePushMessage(string deviceToken, ApplePushMessageWrapper<T> message)
        {
            // An empty token is rejected as well, with ArgumentNullException.
            if(string.IsNullOrEmpty(deviceToken))
            {
                throw new ArgumentNullException("deviceToken");
            }

            if(message == null)
            {
                throw new ArgumentNullException("message");
            }
            
            DeviceToken = deviceToken;
            ApplePushMessage = message;
        }


        /// <summary>
        /// Calls the base constructor first, so the token and message are checked before Badge is
        /// assigned; a badge of 0 here gives the same result as leaving it out.
        /// </summary>
        public SendApplePushMessage(string deviceToken, ApplePushMessageWrapper<T> message, int badge)
            : this(deviceToken, message)
        {
            Badge = badge;
        }
    }
}
