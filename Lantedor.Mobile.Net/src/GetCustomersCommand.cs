/*
 * A parameterless CommandMessage whose result is a CustomerInfo array. It carries no data, and it
 * logs only the fixed command name.
 */
using System;

using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

using Microsoft.Ccr.Core;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public sealed class GetCustomersCommand : CommandMessage<CustomerInfo[]>
    {
        #region Fields

        internal const string LogStringFormat = "GetCustomersCommand";

        #endregion

        public GetCustomersCommand()
        {
        }

        protected override string ToLogString()
        {
            return LogStringFormat;
        }
    }
}
