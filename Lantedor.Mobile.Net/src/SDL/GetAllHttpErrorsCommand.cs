/*
 * Declares a serializable command message that asks for HttpErrorInfo entries as an array;
 * SdlWorkflow answers it from its recent HTTP error history, and logs show the fixed
 * LogStringFormat text.
 */
using System;
using System.Globalization;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Net.SDL
{
    [Serializable]
    public sealed class GetAllHttpErrorsCommand : CommandMessage<HttpErrorInfo[]>
    {
        internal const string LogStringFormat = "HttpErrorsAction";
        
        protected override string ToLogString()
        {
            return string.Format(CultureInfo.InvariantCulture, LogStringFormat);
        }
    }
}
