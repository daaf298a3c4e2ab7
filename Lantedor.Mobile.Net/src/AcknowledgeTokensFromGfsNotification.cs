using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// This message contains a list of Tokens references which needs to be updated in database with registration time stamp and push notification should be enabled.
    /// </summary>
    [Serializable]
    public sealed class AcknowledgeTokensFromGfsNotification
    {
        public List<LantedorFeedbackTuple> TupleList { get; private set; }

        public AcknowledgeTokensFromGfsNotification(List<LantedorFeedbackTuple> tupleList)
        {
            // Only a null list is rejected. An empty list or null entries pass, so consumers must
            // tolerate them.
            if (tupleList == null)
            {
                throw new ArgumentNullException("tupleList");
            }

            // The caller's list is kept by reference, not copied.
            this.TupleList = tupleList;
        }
    }
}
