/*
 * Copies a remote SFTP file into a caller-supplied output stream as a chain of asynchronous
 * 4096-byte reads. StartDownload opens the file, positions both streams at the resume offset and
 * issues the first read. Each completed read writes its chunk, reports progress and starts the
 * next read, until a zero-byte read completes the download. Every read is watched by a thread-pool
 * wait that closes the remote stream if the read has not finished within 160000 ms. Cancel only
 * sets a flag, and the next completed read acts on it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using CloudClient.Model;
using System.ComponentModel;
using CloudClient.Export;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace Downloads
{
	internal class SftpDownloader : IDownloader
	{
		private ICloudFile file;

		private SftpFileStream stream;

		protected byte[] Buffer;

		/// <summary>
		/// Includes the resume offset, so progress covers the whole file, while BytesTransferred
		/// counts only this session. Example: resuming at 1000 and then reading 4096 gives 5096
		/// here and 4096 there.
		/// </summary>
		protected long TotalBytesTransferred;

		protected long BytesTransferred;

		protected bool IsCancelled;

		protected long TotalSize;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SftpDownloader(ICloudFile file)
		{
			this.file = file;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartDownload(Stream outputStream, long startPoint)
		{
			try
			{
				base.m_StartPoint = startPoint;
				base.m_OutputStream = outputStream;
				SftpClient sftpClient = (file.CloudProvider as CloudSFTP.CloudProviderSFTP).GetFtpClient();
				stream = sftpClient.OpenRead(file.Id);
				if (startPoint > 0)
				{
					stream.Position = startPoint;
				}
				Buffer = new byte[4096];
				TotalBytesTransferred = 0L;
				BytesTransferred = 0L;
				IsCancelled = false;
				TotalBytesTransferred += base.m_StartPoint;
				try
				{
					// Any failure while reading the remote length is swallowed, leaving TotalSize
					// at zero so the file's stored Size is used instead.
					TotalSize = stream.Length;
				}
				catch
				{
				}
				if (TotalSize == 0L)
				{
					TotalSize = file.Size;
				}
				if (base.m_StartPoint > 0)
				{
					base.m_OutputStream.Seek(base.m_StartPoint, SeekOrigin.Begin);
				}
				// Cutting the output back to the start point drops any partial data beyond it, so
				// resumed bytes land exactly where they belong.
				if (base.m_OutputStream.Length > base.m_StartPoint)
				{
					base.m_OutputStream.SetLength(base.m_StartPoint);
				}
				// The read is started first and its wait handle is then registered; the stream is
				// passed as state so that OnReadTimeout can close it.
				ThreadPool.RegisterWaitForSingleObject(stream.BeginRead(Buffer, 0, Buffer.Length, OnReadCompleted, null).AsyncWaitHandle, OnReadTimeout, stream, 160000, executeOnlyOnce: true);
				return true;
			}
			catch
			{
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnReadCompleted(IAsyncResult asyncResult)
		{
			try
			{
				// Once cancelled, the pending read's data is not processed; the stream is closed
				// and completion is reported as cancelled.
				if (IsCancelled)
				{
					CancelDownload();
					return;
				}
				int bytesRead = stream.EndRead(asyncResult);
				TotalBytesTransferred += bytesRead;
				BytesTransferred += bytesRead;
				OnDownloadProgressChanged(this, new TransferProgressChangedEventArgs(TotalBytesTransferred, TotalSize, BytesTransferred));
				base.m_OutputStream.Write(Buffer, 0, bytesRead);
				ThrottleSpeed(bytesRead);
				// A zero-byte read marks end of file: the stream is closed and released, then
				// completion is raised. Any other count chains the next read and timeout watch the
				// same way.
				if (bytesRead > 0)
				{
					ThreadPool.RegisterWaitForSingleObject(stream.BeginRead(Buffer, 0, Buffer.Length, OnReadCompleted, null).AsyncWaitHandle, OnReadTimeout, stream, 160000, executeOnlyOnce: true);
				}
				else
				{
					stream.Close();
					stream = null;
					RaiseDownloadFileCompleted();
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		protected void RaiseDownloadFileCompleted()
		{
			OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, cancelled: false, this));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OnReadTimeout(object state, bool timedOut)
		{
			if (timedOut)
			{
				Stream timedOutStream = state as Stream;
				if (timedOutStream != null)
				{
					try
					{
						timedOutStream.Close();
					}
					catch
					{
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void HandleError(Exception error)
		{
			try
			{
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
			}
			catch
			{
			}
			OnDownloadFileCompleted(new AsyncCompletedEventArgs(error, IsCancelled, this));
			IsCancelled = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Cancel()
		{
			IsCancelled = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CancelDownload()
		{
			try
			{
				if (stream != null)
				{
					IsCancelled = true;
					stream.Close();
					stream = null;
				}
			}
			catch (Exception ex)
			{
				if (ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException)
				{
					throw;
				}
			}
			OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, IsCancelled, this));
		}
    }
}
