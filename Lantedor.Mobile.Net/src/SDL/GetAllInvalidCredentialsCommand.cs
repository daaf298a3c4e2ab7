/*
 * Declares a serializable command message whose result is an InvalidCredentialInfo array;
 * SdlWorkflow answers it with a copy of its stored invalid-credential entries, and logs show the
 * fixed LogStringFormat text.
 */
using System;
using System.Globalization;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Net.SDL
{
    [Serializable]
    public sealed class GetAllInvalidCredentialsCommand : CommandMessage<InvalidCredentialInfo[]>
    {
        internal const string LogStringFormat = "InvalidCredential";
        
        protected override string ToLogString()
        {
            return string.Format(CultureInfo.InvariantCulture, LogStringFormat);
        }
    }
}
