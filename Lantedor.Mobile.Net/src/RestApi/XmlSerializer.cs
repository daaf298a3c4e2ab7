/*
 * Builds an XML response as text in a StringBuilder, one line per node or element, and wraps it in
 * an rsp root whose status attribute is ok or fail. BeginNode pushes each name onto a stack, and
 * EndNode pops it to write the matching close tag. AddAttribute edits the most recent start tag in
 * place, and ToString adds the root only on its first call. Array nodes write nothing, so array
 * items appear as repeated child nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security;
using System.Text;

namespace Lantedor.Mobile.Net.RestApi
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "m_stringBuilder might need to be accessed even after dispose is called.")]
    internal class XmlSerializer : ICustomSerializer
    {
        /// <summary>
        /// Attributes format
        /// </summary>
        internal const string AttributesFormat = " {0}=\"{1}\"";

        /// <summary>
        /// Format to be used to create a start node
        /// </summary>
        /// <example>
        ///     &lt;node&gt;
        /// </example>
        internal const string BeginNodeFormat = "<{0}>";

        /// <summary>
        /// Format to be used to create a start node with attributes
        /// </summary>
        /// <example>
        ///     &lt;node attributes&gt;
        /// </example>
        internal const string BeginNodeFormatWithAttributes = "<{0}{1}>";

        /// <summary>
        /// Format to be used to create a elements
        /// </summary>
        /// <example>
        ///     &lt;element&gt;value&lt;/element&gt;
        /// </example>
        internal const string ElementFormat = "<{0}>{1}</{0}>";

        /// <summary>
        /// Format to be used to create a end node
        /// </summary>
        /// <example>
        ///     &lt;/node&gt;
        /// </example>
        internal const string EndNodeFormat = "</{0}>";

        /// <summary>
        /// Holds the document body; the capacity passed to the constructor only sets its initial
        /// size.
        /// </summary>
        private readonly StringBuilder m_stringBuilder;

        /// <summary>
        /// Nodes that must be closed
        /// </summary>
        private readonly Stack<string> m_nodes = new Stack<string>();

        /// <summary>
        /// Keeps ToString from inserting the rsp wrapper twice when it is called more than once.
        /// </summary>
        private bool m_rspHeaderAdded;
        private readonly bool m_rspStatusSuccess;

        public XmlSerializer(int capacity, bool rspStatusSuccess)
        {
            m_stringBuilder = new StringBuilder(capacity);
            m_rspStatusSuccess = rspStatusSuccess;
        }

        public string ContentType
        {
            get
            {
                return "application/xml";
            }
        }

        public void BeginArrayNode(string nodeName)
        {
            //intentionally empty
        }

        public void EndArrayNode()
        {
            //intentionally empty
        }

        public void BeginNode(string nodeName)
        {
            if (string.IsNullOrEmpty(nodeName))
            {
                throw new ArgumentNullException("nodeName");
            }

            // Only the written tag is escaped; the stack keeps the raw name, so EndNode can escape
            // it the same way.
            m_stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, BeginNodeFormat, SecurityElement.Escape(nodeName)));
            m_nodes.Push(nodeName);
        }

        /// <summary>
        /// Empty keys are rejected with ArgumentNullException as well; the value goes through
        /// GetFormattedValue before being placed between the tags.
        /// </summary>
        public void AddElement(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            m_stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, ElementFormat, SecurityElement.Escape(key), GetFormattedValue(value)));
        }

        /// <summary>
        /// Must follow BeginNode directly, because it inserts into whatever line was appended last.
        /// If the builder ends in "&lt;door&gt;" plus a two-character newline, the index is Length
        /// minus 3, which lands on "&gt;", so AddAttribute("id", 5) yields &lt;door id="5"&gt;.
        /// </summary>
        public void AddAttribute(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            //inserting before the ">" and the line end (AppendLine's NewLine) that end the string.
            m_stringBuilder.Insert(m_stringBuilder.Length - 1 - Environment.NewLine.Length,
                string.Format(CultureInfo.InvariantCulture,
                              AttributesFormat,
                              SecurityElement.Escape(key),
                              GetFormattedValue(value)));
        }

        public void EndNode()
        {
            // Popping an empty stack would throw anyway; this check gives a clearer message when
            // EndNode calls outnumber BeginNode calls.
            if (m_nodes.Count == 0)
            {
                throw new InvalidOperationException("No existing node to end!");
            }

            string node = m_nodes.Pop();
            m_stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, EndNodeFormat, SecurityElement.Escape(node)));
        }

        public override string ToString()
        {
            if (!m_rspHeaderAdded)
            {
                // The header becomes <rsp status="ok"> or <rsp status="fail"> depending on the
                // constructor flag, followed by a newline, and the matching </rsp> is appended at
                // the end.
                string header = string.Format(CultureInfo.InvariantCulture, BeginNodeFormatWithAttributes, "rsp", string.Format(CultureInfo.InvariantCulture, AttributesFormat, "status", m_rspStatusSuccess ? "ok" : "fail"));
                header += System.Environment.NewLine;
                m_stringBuilder.Insert(0, header);

                m_stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, EndNodeFormat, "rsp"));
                m_rspHeaderAdded = true;
            }

            return m_stringBuilder.ToString();
        }

        /// <summary>
        /// Converts a value to element or attribute text. A Guid becomes 32 hex digits without
        /// hyphens, and a DateTime uses the sortable yyyy-MM-ddTHH:mm:ss pattern. A byte array
        /// becomes Base64, a string is XML-escaped, and anything else uses its own ToString.
        /// </summary>
        private static string GetFormattedValue(object value)
        {
            if (value is Guid)
            {
                //returning a guid without the '-'
                return ((Guid)value).ToString("N");
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString("s"/* sortable */, CultureInfo.InvariantCulture);
            }

            var arrayValue = value as byte[];
            if (arrayValue != null)
            {
                return Convert.ToBase64String(arrayValue);
            }

            // Only strings are escaped; text from ToString is inserted as it is.
            var stringValue = value as string;
            if (stringValue == null)
                return value.ToString();

            return SecurityElement.Escape(stringValue);
        }
    }
}
