/*
 * Wraps one accepted plain TCP client as an HTTP connection. ReceiveData appends raw chunks from
 * the network stream to the inherited m_bufferedData and updates BytesReceived and LastReadTime.
 * SendData writes whole buffers under a private lock and reports the result, or a failure, through
 * the base class's delegates.
 */
using System;
using System.Net.Sockets;
using Timer = System.Timers.Timer;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// A utility class that provides some basic functionality to detect and trace the activities of
    /// a HttpConnection.
    /// Representation of an http connection within this server.
    /// </summary>
    internal class HttpConnection : HttpConnectionBase
    {
        #region Private members

        /// <summary>
        /// Stays false until one read returns data, so the very first ReceiveData call blocks on
        /// Read instead of returning at once when nothing has arrived yet.
        /// </summary>
        private bool m_firstReadDone;
        private readonly object m_lock = new object();

        #endregion

        #region Constructors

        public HttpConnection(TcpClient tcpClient) : base(tcpClient) 
        {
        }

        #endregion

        #region Public method

        protected override void ReceiveData()
        {
            NetworkStream stream = m_tcpClient.GetStream();

            // After the first successful read, the loop continues only while bytes are already
            // waiting, so it returns without blocking once they are drained.
            while (m_tcpClient.Connected && (stream.DataAvailable || !m_firstReadDone))
            {
                m_chunkBuffer = new byte[ChunkSize];
                LastReadTime = DateTime.Now;

                int read = stream.Read(m_chunkBuffer, 0, m_chunkBuffer.Length);
                // A read of zero bytes means the peer closed the stream.
                if (read <= 0)
                {
                    break;
                }

                m_firstReadDone = true;
                BytesReceived += read;
                LastReadTime = DateTime.Now;

                var chunkData = new byte[read];
                Buffer.BlockCopy(m_chunkBuffer, 0, chunkData, 0, read);
                m_bufferedData.AddRange(chunkData);
            }
        }

        public override int SendData(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            int sent = 0;

            try
            {
                // Serializes writers, so responses sent from different threads cannot interleave
                // their bytes on the stream.
                lock (m_lock)
                {
                    NetworkStream stream = m_tcpClient.GetStream();
                    stream.Write(buffer, 0, buffer.Length);
                    BytesSent += buffer.Length;
                    sent = buffer.Length;
                }

                DataSendHandler copyEvent = m_dataSendHandler;
                if (copyEvent != null)
                {
                    copyEvent(sent);
                }
            }
            catch (Exception e)
            {
                // A failed write returns 0, and the exception is rethrown only when no
                // write-exception subscriber is attached.
                WriteExceptionHandler copyEvent = m_writeExceptionHandler;
                if (copyEvent != null)
                {
                    copyEvent(e); // Send the exception back to the subscribers
                }
                else
                {
                    throw;
                }
            }

            return sent;
        }

        #endregion

        #region Unit Test methods
        internal void UnitTestsSetTcpClient(TcpClient client)
        {
            m_tcpClient = client;
        }
        #endregion
    }
}
