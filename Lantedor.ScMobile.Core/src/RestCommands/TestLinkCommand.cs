/*
 * Sends a GET to "Test" at the given Uri with three fixed request headers.
 * TestLinkCommandGetHeaders builds a fresh header dictionary for each construction.
 */
using Lantedor.ScMobile.Core.RestApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class TestLinkCommand : ScMobileRestApiGetCommand<TestLinkCommandResult>
    {
        public TestLinkCommand(Uri uri) : base(uri, "Test", TestLinkCommandGetHeaders())
        {
        }

        /// <summary>
        /// The Channel-Id value comes from IdGenerator.GenerateGuid(10, "N") and is computed anew
        /// for each command. Accept asks for text/html and Accept-Language asks for English.
        /// </summary>
        private static IDictionary<string, IEnumerable<string>> TestLinkCommandGetHeaders()
        {
            return new Dictionary<string, IEnumerable<string>>
            {
                {
                    "Accept", new Collection<string>
                    {
                        "text/html"
                    }
                },
                {
                    "Accept-Language", new Collection<string>
                    {
                        "en"
                    }
                },
                {
                    "Channel-Id", new Collection<string>
                    {
                        Lantedor.Mobile.Core.Data.IdGenerator.GenerateGuid(10, "N")
                    }
                }
            };
        }
    }
}
