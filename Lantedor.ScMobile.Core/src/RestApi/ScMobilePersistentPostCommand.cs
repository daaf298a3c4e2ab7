/*
 * Passes timeout, base URL, sub-URL and headers unchanged to PersistentRestApiPostCommand and adds
 * no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.RestApi.Commands;

namespace Lantedor.ScMobile.Core.RestApi
{
    public abstract class ScMobilePersistentPostCommand : PersistentRestApiPostCommand
    {
        protected ScMobilePersistentPostCommand(System.TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> headers) : base(timeout, baseUrl, subUrl, headers)
        {
        }
    }   
}
