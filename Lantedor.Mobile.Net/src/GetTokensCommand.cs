using System;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Microsoft.Ccr.Core;
using Lantedor.Diagnostics.Logging;
using Lantedor.Diagnostics;


namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// A parameterless CommandMessage whose result is an InvalidToken array. It carries no fields,
    /// so the request is fully described by its type, and it logs a fixed string.
    /// </summary>
    [Serializable]
    public sealed class GetTokensCommand : CommandMessage<InvalidToken[]>
    {
        #region Fields

        internal const string LogStringFormat = "GetTokensCommand";

        #endregion

        public GetTokensCommand()
        {
        }

        protected override string ToLogString()
        {
            return LogStringFormat;
        }
    }
}
