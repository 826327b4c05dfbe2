/*
 * Downloads a Mega file over HTTP and turns its encrypted bytes into plain bytes, in one of two
 * ways. StartDownload asks the provider for the file's download address, opens the request
 * (resuming with a range when needed) and hands the response to the base download loop.
 * GetDownloadStream picks the mode from the output stream's type and records it in
 * decryptsWhileDownloading. A FileStream output receives ciphertext and is decrypted in place by
 * OnDownloadFileCompleted. Any other output is decrypted on the fly through a MegaDecryptStream.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;

using App.Mega.Files;
using BG;
using CloudClient.Export;
using CloudClient.Model;
using qx;
using ui;

namespace App.Mega.Download
{
	internal class MegaFileDownloader : IHttpDownloader
	{
		private ICloudFile file;
		/// <summary>
		/// Written by GetDownloadStream and read by OnDownloadFileCompleted; true means the bytes
		/// were decrypted as they arrived, so the in-place pass is skipped.
		/// </summary>
		private bool decryptsWhileDownloading;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MegaFileDownloader(ICloudFile f)
		{
			file = f;
			this.decryptsWhileDownloading = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartDownload(Stream outputStream, long startPoint)
		{
			string text = StringLookup.DJC(2324) + file.Id + StringLookup.DJC(2390);
			string text2 = (file.CloudProvider as CloudMega.CloudProviderMega).DoMegaRequest(text);
			// A reply that starts with either looked-up prefix counts as a failure, and no request
			// is opened.
			if (text2.StartsWith(StringLookup.DJC(574)) || text2.StartsWith(StringLookup.DJC(2400)))
			{
				return false;
			}

			// The download address is the regex replacement result taken from the provider's
			// reply.
			string text3 = System.Text.RegularExpressions.Regex.Match(text2, StringLookup.DJC(2408)).Result(StringLookup.DJC(2462));

			// The base class reads these fields in its download loop, so they are set before
			// m_ContinueDownload runs.
			m_StartPoint = startPoint;
			m_OutputStream = outputStream;
			m_HTTPRequest = null;
			m_HTTPResponse = null;
			m_HTTPRequest = (HttpWebRequest)WebRequest.Create(text3);

			// A Range header is added only when resuming; 0 downloads from the start.
			if (startPoint > 0L)
			{
				Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
			}

			m_HTTPRequest.Method = StringLookup.DJC(2474);
			m_HTTPRequest.KeepAlive = true;
			// Both timeouts are in milliseconds, so 160000 is 160 seconds.
			m_HTTPRequest.ReadWriteTimeout = 160000;
			m_HTTPRequest.Timeout = 160000;
			m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
			// Control passes to the base loop, which pulls data through GetDownloadStream.
			m_ContinueDownload();

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override Stream GetDownloadStream()
		{
			Stream downloadStream = base.GetDownloadStream();
			// Only a FileStream output is left as ciphertext for the later in-place pass; every
			// other stream is wrapped here.
			if (!(m_OutputStream is FileStream))
			{
				this.decryptsWhileDownloading = true;
				byte[] nodeKeyBytes;
				// The stored base64 key is preferred; otherwise the node key bytes come from AaE
				// applied to NodeKey and the provider's HuC().
				if ((file as MegaFile).GetBase64Key() != null)
				{
					nodeKeyBytes = Convert.FromBase64String((file as MegaFile).GetBase64Key());
				}
				else
				{
					nodeKeyBytes = CryptoHelper.AaE((file as MegaFile).NodeKey, (file.CloudProvider as CloudMega.CloudProviderMega).HuC());
				}
				byte[] key;
				byte[] iv;
				byte[] mac;
				CryptoHelper.SaL(nodeKeyBytes, out key, out iv, out mac);
				// SaL splits the node key into the key, IV and MAC that the decrypting stream
				// needs, along with the file size.
				return new MegaDecryptStream(downloadStream, ((IFileSystemItem)file).Size, mac, key, iv);
			}
			else
			{
				this.decryptsWhileDownloading = false;
				return downloadStream;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs a)
		{
			// This pass is skipped on cancel and when decryption already happened during the
			// download.
			if (!a.Cancelled && !this.decryptsWhileDownloading)
			{
				try
				{
					m_OutputStream.Seek(0L, SeekOrigin.Begin);
					byte[] array;
					if ((file as MegaFile).GetBase64Key() != null)
					{
						array = Convert.FromBase64String((file as MegaFile).GetBase64Key());
					}
					else
					{
						array = CryptoHelper.AaE((file as MegaFile).NodeKey, (file.CloudProvider as CloudMega.CloudProviderMega).HuC());
					}

					// The first four words are XORed with words 4 to 7 to get the key. Words 4 and
					// 5, padded with two zeros, form the IV. For words {1,...,8} this gives key
					// words {4,4,4,12} and IV words {5,6,0,0}.
					int[] array2 = CryptoHelper.XaQ(array);
					int[] array3 = new[]
					{
						array2[0] ^ array2[4], array2[1] ^ array2[5], array2[2] ^ array2[6],
						array2[3] ^ array2[7], array2[4], array2[5]
					};
					byte[] key = CryptoHelper.lap(new[] { array3[0], array3[1], array3[2], array3[3] });
					byte[] iv = CryptoHelper.lap(new[] { array3[4], array3[5], 0, 0 });
					int lastPercent = -1;
					@as.AesCtrTransform decrypting = new @as.AesCtrTransform(key, iv);
					int num3 = 0;
					var buffer = new System.Byte[131072];
					do
					{
						var startPosition = m_OutputStream.Position;
						num3 = m_OutputStream.Read(buffer, 0, buffer.Length);
						var newPosition = m_OutputStream.Position;
						if (num3 > 0)
						{
							// A short read is copied into an exact-size array so that only the
							// bytes actually read are transformed.
							if (num3 < buffer.Length)
							{
								byte[] buffer2 = new byte[num3];
								Buffer.BlockCopy(buffer, 0, buffer2, 0, num3);
								buffer = buffer2;
							}

							byte[] array4 = decrypting.NY(buffer);
							// Each chunk is overwritten where it was read, then the position
							// returns past it for the next read.
							m_OutputStream.Seek(startPosition, SeekOrigin.Begin);
							m_OutputStream.Write(array4, 0, array4.Length);
							m_OutputStream.Seek(newPosition, SeekOrigin.Begin);
							// The percentage of the output length, e.g. 262144 of 1048576 bytes
							// gives 25; progress is reported only when it changes.
							int num4 = (int)(newPosition * 100L / m_OutputStream.Length);
							if (num4 != lastPercent)
							{
								OnDownloadProgressChanged(this, new TransferProgressChangedEventArgs(newPosition, m_Filesize, newPosition));
								lastPercent = num4;
							}
						}
					}
					while (num3 > 0);
				}
				catch (Exception arg)
				{
					// On failure the error goes to m_AsyncError, and the base completion is not
					// raised.
					base.m_AsyncError(arg);
					return;
				}
			}

			base.OnDownloadFileCompleted(a);
		}
	}
}
