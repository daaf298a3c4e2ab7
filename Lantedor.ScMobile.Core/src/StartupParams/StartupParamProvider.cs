/*
 * Holds name/value startup parameters parsed once from an input string of the form
 * path?name=value&name=value, and answers typed lookups on them. Init fills the dictionary and
 * returns the part before the first '?'; a later Init is refused until Reset clears it. Every
 * member locks on the dictionary itself, so lookups, Init and Reset can be called from different
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lantedor.ScMobile.Core.Common;

namespace Lantedor.ScMobile.Core.StartupParams
{
    public class StartupParamProvider : IStartupParamProvider
    {
        #region Instance Fields

        /// <summary>
        /// Used both as the data store and as the lock object for every member.
        /// </summary>
        private readonly Dictionary<string, string> m_dictParams = new Dictionary<string, string>();

        #endregion

        #region Properties

        public int Count
        {
            get { lock (m_dictParams) return m_dictParams.Count; }
        }

        #endregion

        #region Interface Implementations

        public Tuple<bool, int> GetParameterAsInt(string name)
        {
            lock (m_dictParams)
            {
                // A missing name and a value that is not a valid Int32 both yield (false, 0), so
                // callers cannot tell the two apart.
                if (m_dictParams.TryGetValue(name, out var value))
                {
                    if (Int32.TryParse(value, out int intValue))
                        return new Tuple<bool, int>(true, intValue);
                }

                return new Tuple<bool, int>(false, 0);
            }
        }

        public Tuple<bool, string> GetParameterAsString(string name)
        {
            lock (m_dictParams)
            {
                // A missing name yields (false, string.Empty), not null.
                return m_dictParams.TryGetValue(name, out var value) 
                    ? new Tuple<bool, string>(true, value) 
                    : new Tuple<bool, string>(false, string.Empty);
            }
        }

        public Tuple<bool, string> Init(string input)
        {
            lock (m_dictParams)
            {
                // An input with no parameters leaves the dictionary empty, so such an Init does
                // not block a later one.
                if (m_dictParams.Count > 0)
                {
                    return new Tuple<bool, string>(false, string.Empty);
                }

                // Example: "main?a=1&b&c=2=3" gives "main" and stores only a=1, since "b" and
                // "c=2=3" do not split into exactly two parts; text after a second '?' is ignored,
                // values are stored without decoding, and a repeated name makes Add throw after
                // earlier pairs were stored.
                var tokens = (input ?? String.Empty).Split(new[] {'?'});
                var validUri = tokens[0];

                // Parameters are first retrieved in a dictionary.
                (tokens.ElementAtOrDefault(1) ?? string.Empty).Split(new[] { '&' })
                    .Select(s => s.Split(new[] {'='}))
                    .Where(p => p.Count() == 2)
                    .ForEach(p => m_dictParams.Add(p[0], p[1]));

                return new Tuple<bool, string>(true, validUri);
            }
        }

        /// <summary>
        /// Clearing the dictionary is what allows Init to parse a new input.
        /// </summary>
        public void Reset()
        {
            lock (m_dictParams)
            {
                m_dictParams.Clear();
            }
        }

        #endregion
    }
}
