using System;
using System.Collections.Generic;
using System.Text;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// ByteParser wraps around an array of bytes and can be used to search for escape characters.
    /// </summary>
    internal class ByteParser
    {
        private readonly byte[] m_bytes;

        // Currently reading offset within the original data buffer.
        internal int CurrentOffset { get; private set; }
        
        internal ByteParser(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            m_bytes = data;
            CurrentOffset = 0;
        }

        /// <summary>
        /// Gets the byte array
        /// </summary>
        /// <returns>Byte array</returns>
        internal byte[] GetBytes()
        {
            return m_bytes;
        }

        /// <summary>
        /// Reads the next line
        /// </summary>
        /// <returns>Byte line</returns>
        internal ByteString ReadLine()
        {
            ByteString line = null;

            // Returns the bytes up to the next '\n', dropping a preceding '\r', so "ab\r\ncd"
            // yields "ab", then "cd", then null.
            for (int i = CurrentOffset; i < m_bytes.Length; i++)
            {
                if (m_bytes[i] == '\n')
                {
                    int len = i - CurrentOffset;

                    // The len > 0 check keeps the '\r' lookup inside the current line and stops an
                    // index of -1 when the buffer starts with '\n'.
                    if (len > 0 && m_bytes[i - 1] == '\r')
                    {
                        len--;  //CRLF
                    }

                    line = new ByteString(m_bytes, CurrentOffset, len);
                    CurrentOffset = i + 1;

                    return line;
                }
            }

            // The last line may have no terminator; it is still returned. Once the data is used
            // up, null is returned.
            if (CurrentOffset < m_bytes.Length)
            {
                line = new ByteString(m_bytes, CurrentOffset, m_bytes.Length - CurrentOffset);
            }

            CurrentOffset = m_bytes.Length;
            return line;
        }
    }

    /// <summary>
    /// ByteString represents a string of bytes. It's main purpose is to parse the headers of http request so
    /// that it does not need to convert the entire byte array to a string just to parse the header.
    /// </summary>
    /// <example>
    /// GET /rest/deviceStatus HTTP/1.1
    /// Authorization: SessionId 2ebca3f2-3b03-bf29-72f6-eee9df51ebc9
    /// </example>
    internal class ByteString
    {
        #region Constructors

        /// <summary>
        /// The slice shares the given array and copies nothing, so later writes to that array show
        /// through this instance.
        /// </summary>
        internal ByteString(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (offset < 0 || length < 0)
            {
                throw new ArgumentException("inconsitent parameters");
            }
            if (data.Length < offset + length)
            {
                throw new ArgumentException("not enough data in the buffer");
            }

            m_bytes = data;
            Offset = offset;
            Length = length;
        }

        #endregion

        #region Public properties

        public bool IsEmpty
        {
            get
            {
                if (Length == 0)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region Members

        private readonly byte[] m_bytes;

        internal int Length { get; private set; }

        internal int Offset { get; private set; }

        #endregion

        #region Internal methods

        /// <summary>
        /// The index is relative to Offset, not to the start of the shared array.
        /// </summary>
        internal byte this[int index]
        {
            get
            {
                return m_bytes[Offset + index];
            }
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <returns>String without decoding, UTF8 encoding is assume when necessary(POST)</returns>
        internal string GetString()
        {
            return GetString(Encoding.UTF8);
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="enc">Encoding to use</param>
        /// <returns>String without decoding</returns>
        internal string GetString(Encoding enc)
        {
            if (IsEmpty)
            {
                return string.Empty;
            }

            return enc.GetString(m_bytes, Offset, Length);
        }

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns>Clone of the buffered data</returns>
        internal byte[] GetBytes()
        {
            // Returns a copy, so changing the result leaves the shared array untouched.
            var result = new byte[Length];
            if (Length > 0)
            {
                Buffer.BlockCopy(m_bytes, Offset, result, 0, Length);
            }
            return result;
        }

        /// <summary>
        /// Both the offset and the returned position are relative to this slice. -1 means not
        /// found, including when offset is at or past Length.
        /// </summary>
        internal int IndexOf(char character, int offset)
        {
            for (int i = offset; i < Length; i++)
            {
                if (this[i] == (byte)character)
                {
                    return i;
                }
            }

            return -1;
        }

        internal ByteString Substring(int offset)
        {
            return Substring(offset, Length - offset);
        }

        /// <summary>
        /// Creates a new ByteString instance representing a sub part of the current instance.
        /// </summary>
        /// <param name="offset">Offset relative of current instance.</param>
        /// <param name="len">Length of the substring.</param>
        /// <returns>Substring:Copy treatment involved.</returns>
        internal ByteString Substring(int offset, int len)
        {
            // Builds another view on the same array rather than a copy. The offset is relative to
            // this instance.
            return new ByteString(m_bytes, Offset + offset, len);
        }

        /// <summary>
        /// A run of separators counts as one, and a trailing separator adds nothing. A leading
        /// separator does give an empty first token: "a,,b" gives "a","b"; ",a" gives "","a"; "a,"
        /// gives "a"; an empty string gives no tokens.
        /// </summary>
        public ByteString[] Split(char sep)
        {
            var result = new List<ByteString>();
            int index = 0;
            while (index < Length)
            {
                int next = IndexOf(sep, index);
                if (next < 0)
                {
                    //Adds the last one and exits
                    break;
                }

                //Add the current one
                result.Add(Substring(index, next - index));
                //Look for next token, skip
                index = next + 1;
                for (; index < Length; index++)
                {
                    if (this[index] != (byte)sep)
                    {
                        break;
                    }
                }
            }

            if (index < Length)
            {
                //Adds the last token
                result.Add(Substring(index));
            }

            return result.ToArray();
        }
        #endregion

    }
}
