using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;

namespace Lantedor.Mobile.Common
{
    public static class DebuggerHelper
    {
        /// <summary>Stops in the debugger when one is attached; does nothing otherwise.</summary>
        [Conditional("DEBUG")]
        public static void Break()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }

    public static class HttpListenerContextHelper
    {
        /// <summary>Answers the request with an HTTP status and no body. A context that is null or already answered is left alone.</summary>
        public static void SendHttpError(this HttpListenerContext context, HttpStatusCode statusCode)
        {
            if (context == null)
            {
                return;
            }
            try
            {
                context.Response.StatusCode = (int)statusCode;
                context.Response.ContentLength64 = 0;
                context.Response.OutputStream.Close();
            }
            catch (InvalidOperationException)
            {
                // The reply was already sent.
            }
            catch (HttpListenerException)
            {
                // The client has gone.
            }
        }
    }

    public static class HttpListenerExceptionHelper
    {
        /// <summary>The text for the health monitor of a listener that could not start.</summary>
        public static LanguageResourceInfo GetErrorMessage(this HttpListenerException exception)
        {
            return new LanguageResourceInfo(228, exception.Message);
        }
    }

    public static class UriBuilderExtensions
    {
        /// <summary>Sets a query parameter of the URI, replacing its value if it is there. <paramref name="value"/> must be URL-encoded.</summary>
        public static void SetQueryParam(this UriBuilder builder, string name, string value)
        {
            var parts = new List<string>();
            string query = builder.Query;
            if (!string.IsNullOrEmpty(query))
            {
                foreach (string part in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equal = part.IndexOf('=');
                    string partName = equal < 0 ? part : part.Substring(0, equal);
                    if (!string.Equals(partName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        parts.Add(part);
                    }
                }
            }
            parts.Add(name + "=" + value);
            builder.Query = string.Join("&", parts);
        }
    }

    /// <summary>Writes values bit by bit, most significant bit first (MPEG headers).</summary>
    public class BitWriter
    {
        private readonly byte[] m_buffer;
        private int m_bitPosition;

        public BitWriter(byte[] buffer)
        {
            m_buffer = buffer;
        }

        /// <summary>Bytes written so far (a started byte counts).</summary>
        public int DataLength
        {
            get { return (m_bitPosition + 7) / 8; }
        }

        /// <summary>Writes the low <paramref name="bitCount"/> bits of <paramref name="value"/>.</summary>
        public void Write(int bitCount, ulong value)
        {
            for (int i = bitCount - 1; i >= 0; i--)
            {
                int byteIndex = m_bitPosition / 8;
                int bit = 7 - (m_bitPosition % 8);
                if (((value >> i) & 1) != 0)
                {
                    m_buffer[byteIndex] |= (byte)(1 << bit);
                }
                else
                {
                    m_buffer[byteIndex] &= (byte)~(1 << bit);
                }
                m_bitPosition++;
            }
        }

        /// <summary>Writes one bit.</summary>
        public void Write(bool bit)
        {
            Write(1, bit ? 1UL : 0UL);
        }

        /// <summary>Moves to the start of the next byte.</summary>
        public void Align()
        {
            m_bitPosition = DataLength * 8;
        }
    }

    /// <summary>A queue of fixed size: adding to a full buffer drops the oldest item.</summary>
    [Serializable]
    public class RingBuffer<T> : IEnumerable<T>
    {
        private readonly T[] m_items;
        private int m_start;

        public RingBuffer(int capacity)
        {
            m_items = new T[capacity];
        }

        public int Count { get; private set; }

        public int Capacity
        {
            get { return m_items.Length; }
        }

        /// <summary>Adds an item (the same as <see cref="Enqueue"/>).</summary>
        public void Write(T item)
        {
            Enqueue(item);
        }

        /// <summary>Copies the newest items, oldest first, into <paramref name="destination"/> (as many as it holds); gives the number copied.</summary>
        public int PeekLastEntries(T[] destination)
        {
            T[] items = ToArray();
            int count = Math.Min(destination.Length, items.Length);
            Array.Copy(items, items.Length - count, destination, 0, count);
            return count;
        }

        public void Enqueue(T item)
        {
            if (Count == m_items.Length)
            {
                m_items[m_start] = item;
                m_start = (m_start + 1) % m_items.Length;
            }
            else
            {
                m_items[(m_start + Count) % m_items.Length] = item;
                Count++;
            }
        }

        public T[] ToArray()
        {
            var result = new T[Count];
            for (int i = 0; i < Count; i++)
            {
                result[i] = m_items[(m_start + i) % m_items.Length];
            }
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)ToArray()).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Lantedor.Mobile
{
    public static class Guard
    {
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void ArgumentNotNullOrEmptyString(string value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
            if (value.Length == 0)
            {
                throw new ArgumentException("The value cannot be empty.", name);
            }
        }

        public static void NotEmptyGuid(Guid value, string name)
        {
            if (value == Guid.Empty)
            {
                throw new ArgumentException("The value cannot be an empty Guid.", name);
            }
        }

        public static void NotNull(object value, string name)
        {
            ArgumentNotNull(value, name);
        }
    }

}
