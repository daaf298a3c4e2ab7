using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Diagnostics.Logging;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
	/// <summary>
	/// Buffers request bytes from a TCP client and hands each complete header block to a request
	/// container. Subclasses supply the actual socket read and write.
	/// </summary>
	internal abstract class HttpConnectionBase : IDisposable, IHttpConnection, IHttpResponseWriter
	{
		protected const int ChunkSize = 1024;
		public const int SocketReceiveTimeoutSeconds = 10;

		protected TcpClient m_tcpClient;
		protected readonly List<byte> m_bufferedData;
		protected byte[] m_chunkBuffer;
		protected IHttpRequestStateDispatcher m_currentRequestStateDispatcher;
		protected readonly object m_receiveLock = new object();
		private object m_receiveThreadLaunchLock = new object();
		protected DataSendHandler m_dataSendHandler;
		private bool m_waitingForRequestBytes;
		protected WriteExceptionHandler m_writeExceptionHandler;
		private Task m_receiveTask;

		protected abstract void ReceiveData();

		public abstract int SendData(byte[] buffer);

		public long BytesReceived { get; protected set; }
		public long BytesSent { get; protected set; }

		public virtual bool UsingSsl
		{
			get { return false; }
		}

		public IPEndPoint ClientEndPoint
		{
			get { return ((IPEndPoint)(m_tcpClient.Client.RemoteEndPoint)); }
		}

		public bool Connected
		{
			// Checked first so that a disposed connection never touches the closed client.
			get { if (Disposed) return false; return m_tcpClient.Connected; }
		}

		public bool Disposed { get; private set; }

		public string Id { get; set; }

		public bool IsLocal
		{
			// Compares the address strings only; ports play no part.
			get { return ServerEndPoint.Address.ToString() == ClientEndPoint.Address.ToString(); }
		}

		public DateTime LastReadTime { get; protected set; }

		public IPEndPoint ServerEndPoint
		{
			get { return ((IPEndPoint)(m_tcpClient.Client.LocalEndPoint)); }
		}

		public bool WaitingForRequestBytes
		{
			get { return m_waitingForRequestBytes; }
		}

		protected HttpConnectionBase(TcpClient tcpClient)
		{
			if (tcpClient == null)
			{
				throw new ArgumentNullException("tcpClient");
			}

			m_tcpClient = tcpClient;

			// wait 10 seconds before timeout during read / write
			m_tcpClient.SendTimeout = 10 * 1000;
			// Each blocking read gives up after 10 seconds. ReadRequest logs the exception and
			// then reports that no header arrived.
			m_tcpClient.ReceiveTimeout = SocketReceiveTimeoutSeconds * 1000;

			BytesReceived = 0;
			BytesSent = 0;
			Disposed = false;
			m_bufferedData = new List<byte>();
			Id = Guid.NewGuid().ToString();
			LastReadTime = DateTime.Now;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				if (disposing)
				{
					if (m_tcpClient != null)
					{
						try
						{
							m_tcpClient.Close();
						}
						catch (Exception ex)
						{
							GlobalLogManager.GetClassLogger(GetType()).TraceDebug(ex, "Dispose Exception");
						}
					}
					if (m_receiveTask != null)
					{
						// Only a finished task is disposed. A running receive task is left to end
						// by itself once the client is closed.
						if (m_receiveTask.IsCompleted || m_receiveTask.IsCanceled || m_receiveTask.IsFaulted)
						{
							m_receiveTask.Dispose();
						}
					}
					m_bufferedData.Clear();
				}
				// Cleared on the finalizer path too, where the other managed members are not
				// touched.
				m_receiveTask = null;
				Disposed = true;
			}
		}

		~HttpConnectionBase()
		{
			Dispose(false);
		}

		public void SetWriteHandlers(DataSendHandler dataSend, WriteExceptionHandler writeException)
		{
			m_dataSendHandler = dataSend;
			m_writeExceptionHandler = writeException;
		}

		public void AsyncReadRequest(IHttpRequestStateDispatcher stateDispatcher)
		{
			if (stateDispatcher == null)
			{
				throw new ArgumentNullException("stateDispatcher");
			}

			lock (m_receiveThreadLaunchLock)
			{
				// A second call during a read returns quietly for the same dispatcher and throws
				// for any other.
				if (m_waitingForRequestBytes || (m_receiveTask != null && !m_receiveTask.IsCompleted && !m_receiveTask.IsCanceled && !m_receiveTask.IsFaulted))
				{
					if (m_currentRequestStateDispatcher != stateDispatcher)
					{
						throw new InvalidOperationException("The connection is already waiting for incoming data");
					}
					return;
				}

				if (m_receiveTask != null)
				{
					if (m_receiveTask.IsCompleted || m_receiveTask.IsCanceled || m_receiveTask.IsFaulted)
					{
						m_receiveTask.Dispose();
					}
				}

				// LongRunning, because ReceiveData can block on the socket for up to the receive
				// timeout.
				m_receiveTask = new Task(() => ReadRequest(stateDispatcher), TaskCreationOptions.LongRunning);
				m_receiveTask.Start();
			}
		}

		public virtual void Flush()
		{
			try
			{
				if (m_tcpClient.Client.Connected)
				{
					m_tcpClient.GetStream().Flush();
				}
			}
			catch
			{
				// Ignore exception.
			}
		}

		private void ReadRequest(object stateDispatcherObject)
		{
			if (stateDispatcherObject == null)
			{
				return;
			}

			IHttpRequestStateDispatcher dispatcher = stateDispatcherObject as IHttpRequestStateDispatcher;
			if (dispatcher == null)
			{
				return;
			}

			lock (m_receiveLock)
			{
				IHttpRequestContainer requestContainer = dispatcher.RetrieveRequestContainer();

				if (m_waitingForRequestBytes)
				{
					if (m_currentRequestStateDispatcher != dispatcher)
					{
						// the actual read is done by the Task that started first the call to this function
						return;
					}
				}
				else
				{
					m_currentRequestStateDispatcher = dispatcher;
				}

				// A request already in m_bufferedData is delivered without reading the socket.
				if (NextRequestHeaderAvailable())
				{
					NextRequestAvailable(requestContainer);
					dispatcher.NotifyRequestAsyncReadEnd(true);

					return;
				}

				if (m_waitingForRequestBytes)
				{
					return;
				}

				// update the last read time (will indicate the session is still ongoing)
				LastReadTime = DateTime.Now;

				// start the read process
				m_waitingForRequestBytes = true;
				m_currentRequestStateDispatcher = dispatcher;

				try
				{
					// read as much data as we can until the socket has no more data.
					ReceiveData();
				}
				catch (Exception exception)
				{
					var logger = GlobalLogManager.GetClassLogger(GetType());
					logger.TraceDebug(exception, "HttpConnection AsyncReadRequest Exception");
					// Ignore error for now, will fail on the next call.
				}

				try
				{
					// Check if we have a valid header, if so we return otherwise there is not enough
					// data to make a header.
					if (NextRequestHeaderAvailable())
					{
						NextRequestAvailable(requestContainer);
						dispatcher.NotifyRequestAsyncReadEnd(true);
					}
					else
					{
						// False means no full header came from the socket; the server then closes
						// the context.
						dispatcher.NotifyRequestAsyncReadEnd(false);
					}
				}
				finally
				{
					// Reset in finally so that a throwing notification cannot leave the connection
					// marked as waiting, which would let cleanup expire it.
					m_waitingForRequestBytes = false;
				}
			}
		}

		/// <summary>
		/// Get the next header available in the next request
		/// </summary>
		/// <param name="removeData"></param>
		/// <returns>null if yet cannot find a header. The header bytes otherwhise.</returns>
		private byte[] GetNextRequestHeader(bool removeData)
		{
			// nothing is in the buffer
			if (m_bufferedData.Count == 0)
			{
				return null;
			}

			int endOffset = -1;
			byte[] result = null;

			ByteString line;

			// Ok first, we need to find out how many bytes the header takes.
			do
			{
				// The whole buffer is parsed again on each call.
				var parser = new ByteParser(m_bufferedData.ToArray());
				{
					line = parser.ReadLine();

					while (line != null)
					{
						if (line.IsEmpty)
						{
							endOffset = parser.CurrentOffset;
							break;
						}

						line = parser.ReadLine();
					}
				}
			} while (false);

			// endOffset stays -1 until an empty line has arrived, so a partial header returns null
			// and stays buffered.
			if (endOffset > 0)
			{
				result = new byte[endOffset];
				Buffer.BlockCopy(m_bufferedData.ToArray(), 0, result, 0, endOffset);
				if (removeData)
				{
					m_bufferedData.RemoveRange(0, endOffset);
				}
			}

			return result;
		}

		protected bool NextRequestHeaderAvailable()
		{
			// Looks at the buffer without removing bytes; NextRequestAvailable is the one that
			// consumes them.
			byte[] nextHeader = GetNextRequestHeader(false);
			if (nextHeader != null)
			{
				return true;
			}
			return false;
		}

		protected bool NextRequestAvailable(IHttpRequestContainer container)
		{
			byte[] nextHeader = GetNextRequestHeader(true);
			if (nextHeader != null)
			{
				container.AppendHeaderBytes(nextHeader);
				container.TryInitialize();
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Reads and writes go through the SslStream. The TcpClient is used only for connection state
	/// and DataAvailable.
	/// </summary>
	internal class SecureHttpConnection : HttpConnectionBase
	{
		private readonly SslStream m_sslStream;
		private bool m_disposed;
		private bool m_firstReadDone;
		private readonly object m_lock = new object();
		private readonly object m_writeLock = new object();
		private readonly Queue<Tuple<byte[], AutoResetEvent>> m_dataQueue = new Queue<Tuple<byte[], AutoResetEvent>>();

		public SecureHttpConnection(TcpClient tcpClient, SslStream sslStream) : base(tcpClient)
		{
			if (sslStream == null)
			{
				throw new ArgumentNullException("sslStream");
			}

			m_sslStream = sslStream;
		}

		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					if (m_sslStream != null)
					{
						m_sslStream.Close();
						m_sslStream.Dispose();
					}
				}

				m_disposed = true;
			}

			// The base class closes the TcpClient after the SslStream has been closed.
			base.Dispose(disposing);
		}

		public override bool UsingSsl
		{
			get { return true; }
		}

		protected override void ReceiveData()
		{
			lock (m_lock)
			{
				NetworkStream networkStream = m_tcpClient.GetStream();
				bool lastReadFilledBuffer = false;

				// DataAvailable counts raw socket bytes, not data already decrypted inside the
				// SslStream. So the loop always reads once first, and after a full chunk it keeps
				// reading until a header is complete.
				while (m_tcpClient.Connected && (networkStream.DataAvailable || !m_firstReadDone || (lastReadFilledBuffer && !NextRequestHeaderAvailable())))
				{
					// read from the ssl stream directly
					m_chunkBuffer = new byte[ChunkSize];

					//we're starting to read - update the time
					LastReadTime = DateTime.Now;

					// Blocks until TLS data arrives or the receive timeout throws; 0 means the
					// peer closed.
					int bytesRead = m_sslStream.Read(m_chunkBuffer, 0, m_chunkBuffer.Length);
					if (bytesRead <= 0)
					{
						// Nothing read. Disconnect.
						break;
					}

					m_firstReadDone = true;
					// A read of exactly ChunkSize (1024) bytes suggests that more is pending.
					lastReadFilledBuffer = bytesRead == m_chunkBuffer.Length;

					BytesReceived += bytesRead;
					LastReadTime = DateTime.Now;

					var data = new byte[bytesRead];
					Buffer.BlockCopy(m_chunkBuffer, 0, data, 0, bytesRead);
					m_bufferedData.AddRange(data);
				}
			}
		}

		public override void Flush()
		{
			try
			{
				m_sslStream.Flush();
			}
			catch
			{
				// Ignore exception.
			}
		}

		public override int SendData(byte[] buffer)
		{
			int bytesSent = 0;

			try
			{
				// This is the same lock as ReceiveData, so a write waits while a read holds it.
				lock (m_lock)
				{
					m_sslStream.Write(buffer, 0, buffer.Length);
					BytesSent += buffer.Length;
					bytesSent = buffer.Length;
				}
				// The handler is copied to a local so that a concurrent SetWriteHandlers cannot
				// change it between the check and the call.
				DataSendHandler callback = m_dataSendHandler;
				if (callback != null)
				{
					callback(bytesSent);
				}
			}
			catch (Exception ex)
			{
				// Write failures never reach the caller; they go to the handler and the method
				// returns 0.
				WriteExceptionHandler callback = m_writeExceptionHandler;
				if (callback != null)
				{
					callback(ex);
				}
			}

			return bytesSent;
		}
	}
}
