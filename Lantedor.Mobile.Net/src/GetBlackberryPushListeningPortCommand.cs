/*
 * A parameterless CommandMessage whose result type is int. It carries no data, so any handler
 * answers from its own state, and it logs as a fixed string.
 */
using Lantedor.Diagnostics;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Net.Pap;

using Microsoft.Ccr.Core;

namespace Lantedor.Mobile.Net
{
    public class GetBlackberryPushListeningPortCommand : CommandMessage<int>
    {
        #region Fields

        internal const string LogFormat = "GetBlackberryPushListeningPortCommand";

        #endregion

        public GetBlackberryPushListeningPortCommand()
        {
        }

        /// <summary>
        /// Returns the constant as it stands because there are no fields to format.
        /// </summary>
        protected override string ToLogString()
        {
            return LogFormat;
        }
    }
}
