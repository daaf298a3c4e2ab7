using System;
using System.Collections.Generic;

namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// This message contains a list of Tokens references which needs to be updated in database with Push Notification disabled.
    /// </summary>
    [Serializable]
    public sealed class DisablePushForTokensNotification
    {
        public List<LantedorFeedbackTuple> TupleList { get; private set; }

        public DisablePushForTokensNotification(List<LantedorFeedbackTuple> tupleList)
        {
            // Only null is rejected. An empty list passes, and the list is kept by reference.
            if (tupleList == null)
            {
                throw new ArgumentNullException("tupleList");
            }

            this.TupleList = tupleList;
        }
    }
}
