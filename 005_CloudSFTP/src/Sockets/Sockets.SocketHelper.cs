/*
 * Blocking socket helpers: connect with a timeout, receive or send exact byte counts, drain
 * pending input and run a receive loop. ReceiveExactly and SendBytes retry on the transient errors
 * that IsRetryableError accepts, sleeping 30 ms before a retry. ReceiveExactly and
 * ReceiveWithTimeout turn a receive timeout into SshOperationTimeoutException. Timeouts are set
 * through the socket's ReceiveTimeout before receiving, so the most recent call decides the
 * timeout the socket keeps.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Messages.Transport;
using Threading;

namespace Sockets
{
	internal static class SocketHelper
	{
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsReadable(Socket socket)
		{
			if (socket.Connected)
			{
				// Poll with -1 waits without limit. A closed connection also polls as readable, so
				// the Available check separates pending data from a closed peer.
				return socket.Poll(-1, SelectMode.SelectRead) && socket.Available > 0;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsWritable(Socket socket)
		{
			if (socket != null && socket.Connected)
			{
				return socket.Poll(-1, SelectMode.SelectWrite);
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Socket ConnectWithTimeout(IPEndPoint endPoint, TimeSpan timeout)
		{
			Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
			{
				NoDelay = true
			};
			// The event is set by OnConnectCompleted. It is waited on only when ConnectAsync
			// returns true, meaning the connect is still pending; a false return means it finished
			// synchronously and Completed is not raised.
			ManualResetEvent manualResetEvent = new ManualResetEvent(initialState: false);
			SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs
			{
				UserToken = manualResetEvent,
				RemoteEndPoint = endPoint
			};
			socketAsyncEventArgs.Completed += OnConnectCompleted;
			if (socket.ConnectAsync(socketAsyncEventArgs) && !manualResetEvent.WaitOne(timeout))
			{
				// The handler is detached before the event is disposed, so a late completion
				// cannot reach it; disposing the socket abandons the attempt.
				socketAsyncEventArgs.Completed -= OnConnectCompleted;
				socket.Dispose();
				manualResetEvent.Dispose();
				socketAsyncEventArgs.Dispose();
				throw new SshOperationTimeoutException(string.Format(CultureInfo.InvariantCulture, Dbu.StringLookup.GetString(25602), timeout.TotalMilliseconds));
			}
			manualResetEvent.Dispose();
			// A connect that finished by either path may still have failed; its error code is
			// rethrown as a SocketException after the socket is disposed.
			if (socketAsyncEventArgs.SocketError != SocketError.Success)
			{
				SocketError socketError = socketAsyncEventArgs.SocketError;
				socket.Dispose();
				socketAsyncEventArgs.Dispose();
				throw new SocketException((int)socketError);
			}
			socketAsyncEventArgs.Dispose();
			return socket;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DrainSocket(Socket socket)
		{
			// Keeps reading 256-byte chunks with a 500 ms timeout. It stops when a read returns
			// zero, or ends with the timeout exception once no more data arrives in time.
			TimeSpan timeout = TimeSpan.FromMilliseconds(500.0);
			byte[] buffer = new byte[256];
			int bytesRead;
			do
			{
				bytesRead = ReceiveWithTimeout(socket, buffer, 0, buffer.Length, timeout);
			}
			while (bytesRead > 0);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int ReceiveWithTimeout(Socket socket, byte[] buffer, int offset, int size, TimeSpan timeout)
		{
			socket.ReceiveTimeout = (int)timeout.TotalMilliseconds;
			try
			{
				return socket.Receive(buffer, offset, size, SocketFlags.None);
			}
			catch (SocketException ex)
			{
				if (ex.SocketErrorCode == SocketError.TimedOut)
				{
					throw new SshOperationTimeoutException(string.Format(CultureInfo.InvariantCulture, Dbu.StringLookup.GetString(25722), timeout.TotalMilliseconds));
				}
				throw;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReceiveLoop(Socket socket, byte[] buffer, int offset, int size, Action<byte[], int, int> processReceivedBytesAction)
		{
			// Zero disables the timeout, so each Receive waits until data arrives, the peer closes
			// (zero bytes, which ends the loop) or an error occurs. Interrupted, aborted and reset
			// connections also end the loop quietly; retryable errors continue, and all others
			// propagate.
			socket.ReceiveTimeout = 0;
			while (socket.Connected)
			{
				try
				{
					int bytesRead = socket.Receive(buffer, offset, size, SocketFlags.None);
					if (bytesRead == 0)
					{
						break;
					}
					processReceivedBytesAction(buffer, offset, bytesRead);
				}
				catch (SocketException ex)
				{
					if (IsRetryableError(ex.SocketErrorCode))
					{
						continue;
					}
					SocketError socketErrorCode = ex.SocketErrorCode;
					if (socketErrorCode == SocketError.Interrupted || socketErrorCode == SocketError.ConnectionAborted || socketErrorCode == SocketError.ConnectionReset)
					{
						break;
					}
					throw;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int ReceiveByte(Socket socket, TimeSpan timeout)
		{
			byte[] buffer = new byte[1];
			// Zero means the peer closed before the byte arrived; it is reported as -1 so that
			// every real byte value, 0 through 255, stays distinct.
			if (ReceiveExactly(socket, buffer, 0, 1, timeout) == 0)
			{
				return -1;
			}
			return buffer[0];
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		public static void SendByte(Socket socket, byte value)
		{
			byte[] array = new byte[1] { value };
			SendBytes(socket, array, 0, 1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int ReceiveExactly(Socket socket, byte[] buffer, int offset, int size, TimeSpan timeout)
		{
			int totalBytesRead = 0;
			int totalBytesToRead = size;
			socket.ReceiveTimeout = (int)timeout.TotalMilliseconds;
			int bytesRead;
			do
			{
				try
				{
					// Each pass asks only for the bytes still missing, placed after those already
					// read. Example: size 10 with a first receive of 4 means the next call reads
					// up to 6 bytes at offset + 4. A zero read returns 0 even if earlier bytes
					// arrived.
					bytesRead = socket.Receive(buffer, offset + totalBytesRead, totalBytesToRead - totalBytesRead, SocketFlags.None);
					if (bytesRead == 0)
					{
						return 0;
					}
					totalBytesRead += bytesRead;
				}
				catch (SocketException ex)
				{
					if (IsRetryableError(ex.SocketErrorCode))
					{
						ThreadHelper.Sleep(30);
						continue;
					}
					if (ex.SocketErrorCode == SocketError.TimedOut)
					{
						throw new SshOperationTimeoutException(string.Format(CultureInfo.InvariantCulture, Dbu.StringLookup.GetString(25722), timeout.TotalMilliseconds));
					}
					throw;
				}
			}
			while (totalBytesRead < totalBytesToRead);
			return totalBytesRead;
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		public static void SendAll(Socket socket, byte[] data)
		{
			SendBytes(socket, data, 0, data.Length);
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		public static void SendBytes(Socket socket, byte[] data, int offset, int size)
		{
			int totalBytesSent = 0;
			int totalBytesToSend = size;
			int bytesSent;
			while (true)
			{
				try
				{
					// A zero-byte send leaves the loop and ends in a connection-lost
					// SshConnectionException; retryable errors sleep and then resend the remaining
					// bytes.
					bytesSent = socket.Send(data, offset + totalBytesSent, totalBytesToSend - totalBytesSent, SocketFlags.None);
					if (bytesSent == 0)
					{
						break;
					}
					totalBytesSent += bytesSent;
				}
				catch (SocketException ex)
				{
					if (!IsRetryableError(ex.SocketErrorCode))
					{
						throw;
					}
					ThreadHelper.Sleep(30);
				}
				if (totalBytesSent < totalBytesToSend)
				{
					continue;
				}
				return;
			}
			throw new SshConnectionException(Dbu.StringLookup.GetString(9244), DisconnectReason.ConnectionLost);
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsRetryableError(SocketError socketError)
		{
			switch (socketError)
			{
			case SocketError.IOPending:
			case SocketError.WouldBlock:
			case SocketError.NoBufferSpaceAvailable:
				return true;
			default:
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OnConnectCompleted(object sender, SocketAsyncEventArgs e)
		{
			ManualResetEvent manualResetEvent = (ManualResetEvent)e.UserToken;
			if (manualResetEvent != null)
			{
				manualResetEvent.Set();
			}
		}
	}
}
