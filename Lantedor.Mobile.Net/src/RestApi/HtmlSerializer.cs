/*
 * Wraps a ready-made HTML string so it can be passed wherever an ICustomSerializer is expected.
 * ToString returns the text unchanged and ContentType reports text/html. Every node- and
 * element-building member throws InvalidOperationException, so the stored content is the only
 * thing this serializer can produce.
 */
using System;

namespace Lantedor.Mobile.Net.RestApi
{
    /// <summary>
    /// Test interface to return html answers...
    /// </summary>
    public class HtmlSerializer : ICustomSerializer
    {
        private String m_content;

        public HtmlSerializer(String content)
        {
            // Empty content is rejected along with null, both with ArgumentNullException, so
            // ToString never returns an empty body.
            if (String.IsNullOrEmpty(content))
            {
                throw new ArgumentNullException("content");
            }

            m_content = content;
        }

        public string ContentType { get { return "text/html"; } }
        public void BeginArrayNode(string nodeName) { throw new InvalidOperationException(); }
        public void BeginNode(string nodeName) { throw new InvalidOperationException(); }
        public void AddAttribute(string key, object value) { throw new InvalidOperationException(); }
        public void AddElement(string key, object value) { throw new InvalidOperationException(); }
        public void EndArrayNode() { throw new InvalidOperationException(); }
        public void EndNode() { throw new InvalidOperationException(); }

        public override string ToString()
        {
            return m_content;
        }
    }
}
