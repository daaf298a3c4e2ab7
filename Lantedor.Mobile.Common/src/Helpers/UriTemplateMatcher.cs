using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Lantedor.Mobile.Common
{
    /// <summary>
    /// A table of URI templates matched the way the REST API needs: path literals and query names without regard
    /// to case, literal query values (<c>Users?action=login</c>) compared, extra query parameters allowed, and a
    /// literal segment preferred to a variable one (<c>Alarms/Acknowledge</c> over <c>Alarms/{guid}</c>).
    /// (Mono's UriTemplateTable compares path literals with case, ignores literal query values and leaves
    /// <see cref="UriTemplateMatch.Data"/> empty.)
    /// </summary>
    public class UriTemplateMatcher
    {
        /// <summary>
        /// Order matters: between templates with the same number of literals, the one added first
        /// wins.
        /// </summary>
        private readonly List<KeyValuePair<UriTemplate, object>> m_pairs = new List<KeyValuePair<UriTemplate, object>>();

        public Uri BaseAddress { get; set; }

        public IList<KeyValuePair<UriTemplate, object>> KeyValuePairs
        {
            get { return m_pairs; }
        }

        /// <summary>True once a match was asked for; the base address is then fixed.</summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>The template matching <paramref name="uri"/>, or null when none does.</summary>
        public UriTemplateMatch MatchSingle(Uri uri)
        {
            // Set even when nothing matches.
            IsReadOnly = true;
            // With no base address, every path is taken whole from "/".
            string[] segments = Segments(uri.AbsolutePath, BaseAddress == null ? "/" : BaseAddress.AbsolutePath);
            if (segments == null)
            {
                return null;
            }
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);

            UriTemplateMatch best = null;
            // Starts below zero so that a template made only of variables can still win.
            int bestLiterals = -1;
            foreach (KeyValuePair<UriTemplate, object> pair in m_pairs)
            {
                int literals;
                UriTemplateMatch match = Match(pair.Key, segments, query, out literals);
                // The comparison is strictly greater, so a later template with as many literals
                // never replaces an earlier one.
                if (match != null && literals > bestLiterals)
                {
                    match.Data = pair.Value;
                    match.BaseUri = BaseAddress;
                    match.RequestUri = uri;
                    // All request parameters are copied, including ones the template does not
                    // name.
                    match.QueryParameters.Add(query);
                    best = match;
                    bestLiterals = literals;
                }
            }
            return best;
        }

        private static string[] Segments(string path, string basePath)
        {
            // Compared without case. A path outside the base address matches nothing.
            if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Empty segments are dropped, so "a//b/" gives two. Unescaping comes after splitting,
            // so "%2F" stays inside one segment.
            return path.Substring(basePath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
        }

        private static UriTemplateMatch Match(UriTemplate template, string[] segments, NameValueCollection query, out int literals)
        {
            literals = 0;
            string text = template.ToString();
            int questionMark = text.IndexOf('?');
            string pathPart = questionMark < 0 ? text : text.Substring(0, questionMark);
            string queryPart = questionMark < 0 ? string.Empty : text.Substring(questionMark + 1);

            string[] templateSegments = pathPart.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Segment counts must be equal, because a template has no catch-all.
            if (templateSegments.Length != segments.Length)
            {
                return null;
            }
            var match = new UriTemplateMatch { Template = template };
            for (int i = 0; i < segments.Length; i++)
            {
                string variable = Variable(templateSegments[i]);
                if (variable != null)
                {
                    match.BoundVariables.Add(variable, segments[i]);
                    match.RelativePathSegments.Add(segments[i]);
                }
                else if (string.Equals(templateSegments[i], segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    literals++;
                    match.RelativePathSegments.Add(segments[i]);
                }
                else
                {
                    return null;
                }
            }

            // A query variable is optional: a missing request value binds nothing and does not
            // fail. A literal value must be present and equal without case, and it counts toward
            // the literals.
            foreach (string parameter in queryPart.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equal = parameter.IndexOf('=');
                string name = equal < 0 ? parameter : parameter.Substring(0, equal);
                string value = equal < 0 ? string.Empty : parameter.Substring(equal + 1);
                // The parsed collection looks names up without case. A repeated name returns its
                // values joined by commas, which will not equal a literal.
                string requestValue = query[name];
                string variable = Variable(value);
                if (variable != null)
                {
                    if (requestValue != null)
                    {
                        match.BoundVariables.Add(variable, requestValue);
                    }
                }
                else if (requestValue != null && string.Equals(requestValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    literals++;
                }
                else
                {
                    return null;
                }
            }
            return match;
        }

        private static string Variable(string text)
        {
            // Needs more than two characters, so "{}" is a literal, not a nameless variable.
            return text.Length > 2 && text[0] == '{' && text[text.Length - 1] == '}' ? text.Substring(1, text.Length - 2) : null;
        }
    }
}
