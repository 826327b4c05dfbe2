/*
 * Downloads one inclusive byte range of an HTTP resource into a file stream, writing each chunk at
 * its absolute offset under a lock on that stream. Start either reads a response handed to the
 * constructor or sends a fresh ranged request; control then runs asynchronously through
 * OnResponse, BeginReading and a chain of OnRead callbacks, each queuing the next read. Each wait
 * is paired with OnTimeout, which aborts the request so the pending callback throws into Fail.
 * Finishing sets State and raises Completed, and ProgressChanged fires after each chunk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using CloudClient.Export;
using Throttling;

namespace Downloads
{
	internal class SegmentDownloader
	{
		/// <summary>
		/// Segment bounds as file offsets; the end is inclusive, and an end of zero or less makes
		/// AddRangeHeader ask for an open range.
		/// </summary>
		private long _rangeStart;

		private long _rangeEnd;

		private long _bytesWritten;

		private HttpWebRequest _request;

		private HttpWebResponse _response;

		private Stream _responseStream;

		/// <summary>
		/// Absolute offset of the next byte to write, starting at the constructor's resume offset.
		/// </summary>
		private long _position;

		private byte[] _buffer;

		private FileStream _fileStream;

		/// <summary>
		/// Lets Fail report Cancelled instead of Failed when an abort from Cancel surfaces as an
		/// exception.
		/// </summary>
		private bool _cancelled;

		private Dictionary<string, string> _headers;

		public TransferState State;

		public Exception Error;

		private TransferProgressChangedEventHandler _progressChanged;

		private AsyncCompletedEventHandler _completed;

		public event TransferProgressChangedEventHandler ProgressChanged
		{
			add
			{
				// Retries the combine until no other thread has swapped the delegate between the
				// read and the exchange.
				TransferProgressChangedEventHandler transferProgressChangedEventHandler = _progressChanged;
				TransferProgressChangedEventHandler transferProgressChangedEventHandler2;
				do
				{
					transferProgressChangedEventHandler2 = transferProgressChangedEventHandler;
					TransferProgressChangedEventHandler value2 = (TransferProgressChangedEventHandler)Delegate.Combine(transferProgressChangedEventHandler2, value);
					transferProgressChangedEventHandler = Interlocked.CompareExchange(ref _progressChanged, value2, transferProgressChangedEventHandler2);
				}
				while ((object)transferProgressChangedEventHandler != transferProgressChangedEventHandler2);
			}
			remove
			{
				TransferProgressChangedEventHandler transferProgressChangedEventHandler = _progressChanged;
				TransferProgressChangedEventHandler transferProgressChangedEventHandler2;
				do
				{
					transferProgressChangedEventHandler2 = transferProgressChangedEventHandler;
					TransferProgressChangedEventHandler value2 = (TransferProgressChangedEventHandler)Delegate.Remove(transferProgressChangedEventHandler2, value);
					transferProgressChangedEventHandler = Interlocked.CompareExchange(ref _progressChanged, value2, transferProgressChangedEventHandler2);
				}
				while ((object)transferProgressChangedEventHandler != transferProgressChangedEventHandler2);
			}
		}

		public event AsyncCompletedEventHandler Completed
		{
			add
			{
				AsyncCompletedEventHandler asyncCompletedEventHandler = _completed;
				AsyncCompletedEventHandler asyncCompletedEventHandler2;
				do
				{
					asyncCompletedEventHandler2 = asyncCompletedEventHandler;
					AsyncCompletedEventHandler value2 = (AsyncCompletedEventHandler)Delegate.Combine(asyncCompletedEventHandler2, value);
					asyncCompletedEventHandler = Interlocked.CompareExchange(ref _completed, value2, asyncCompletedEventHandler2);
				}
				while ((object)asyncCompletedEventHandler != asyncCompletedEventHandler2);
			}
			remove
			{
				AsyncCompletedEventHandler asyncCompletedEventHandler = _completed;
				AsyncCompletedEventHandler asyncCompletedEventHandler2;
				do
				{
					asyncCompletedEventHandler2 = asyncCompletedEventHandler;
					AsyncCompletedEventHandler value2 = (AsyncCompletedEventHandler)Delegate.Remove(asyncCompletedEventHandler2, value);
					asyncCompletedEventHandler = Interlocked.CompareExchange(ref _completed, value2, asyncCompletedEventHandler2);
				}
				while ((object)asyncCompletedEventHandler != asyncCompletedEventHandler2);
			}
		}

		public long GetRangeStart()
		{
			return _rangeStart;
		}

		public long GetRangeEnd()
		{
			return _rangeEnd;
		}

		public long GetDownloadedBytes()
		{
			return _position - _rangeStart;
		}

		public long GetPosition()
		{
			return _position;
		}

		public long GetBytesWritten()
		{
			return _bytesWritten;
		}

		/// <summary>
		/// Sets Range from c to d inclusive, or open-ended when d is zero or less; for example, c =
		/// 5000000000 and d = 0 give bytes=5000000000-.
		/// </summary>
		private void AddRangeHeader(HttpWebRequest a, long c, long d)
		{
			if (c < 2147483647L && d < 2147483647L)
			{
				if (d <= 0)
				{
					a.AddRange((int)c);
				}
				else
				{
					a.AddRange((int)c, (int)d);
				}
			}
			else
			{
				// Offsets too large for the int overloads of AddRange are written as raw header
				// text through the non-public AddWithoutValidate, because Range cannot be added
				// through the public header methods.
				typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(a.Headers, new object[2]
				{
					"Range",
					(d <= 0) ? string.Format("bytes={0}-", c) : string.Format("bytes={0}-{1}", c, d)
				});
			}
		}

		/// <summary>
		/// a and c bound the range, d is the resume offset, e is a template request, f is an open
		/// response or null, and h is the output file.
		/// </summary>
		public SegmentDownloader(long a, long c, long d, HttpWebRequest e, HttpWebResponse f, FileStream h, Dictionary<string, string> headers)
		{
			State = TransferState.Pending;
			_cancelled = false;
			_rangeEnd = c;
			_rangeStart = a;
			_position = d;
			_fileStream = h;
			_request = e;
			_response = f;
			_bytesWritten = 0L;
			_headers = headers;
		}

		public void Start()
		{
			if (_response != null)
			{
				BeginReading();
				return;
			}
			if (_position > _rangeEnd)
			{
				State = TransferState.Completed;
				if (_completed != null)
				{
					_completed(this, new AsyncCompletedEventArgs(null, false, null));
				}
				return;
			}
			try
			{
				HttpWebRequest httpWebRequest = _request;
				// A fresh request is built from the template because an HttpWebRequest can be sent
				// only once.
				_request = (HttpWebRequest)WebRequest.Create(httpWebRequest.RequestUri);
				_request.Method = httpWebRequest.Method;
				_request.KeepAlive = httpWebRequest.KeepAlive;
				CopyHeaders(httpWebRequest.Headers, _request);
				if (_headers != null)
				{
					foreach (KeyValuePair<string, string> item in _headers)
					{
						if (_request.Headers[item.Key] == null)
						{
							_request.Headers.Add(item.Key, item.Value);
						}
					}
				}
				AddRangeHeader(_request, _position, _rangeEnd);
				_request.ReadWriteTimeout = httpWebRequest.ReadWriteTimeout;
				// Timeout copies the template's ReadWriteTimeout, and that value also bounds the
				// response wait below.
				_request.Timeout = httpWebRequest.ReadWriteTimeout;
				_request.CookieContainer = httpWebRequest.CookieContainer;
				// On timeout, OnTimeout aborts this request, so EndGetResponse in OnResponse
				// throws into Fail.
				ThreadPool.RegisterWaitForSingleObject(_request.BeginGetResponse(OnResponse, null).AsyncWaitHandle, OnTimeout, _request, _request.Timeout, true);
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		private void OnResponse(IAsyncResult a)
		{
			try
			{
				_response = (HttpWebResponse)_request.EndGetResponse(a);
				BeginReading();
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		/// <summary>
		/// Closes the stream and response, ignoring errors while closing, then raises Completed
		/// with the error, the cancel flag and this instance as user state.
		/// </summary>
		private void Fail(Exception a)
		{
			try
			{
				if (_responseStream != null)
				{
					_responseStream.Close();
					_responseStream = null;
				}
				if (_response != null)
				{
					_response.Close();
				}
			}
			catch
			{
			}
			Error = a;
			if (_cancelled)
			{
				State = TransferState.Cancelled;
			}
			else
			{
				State = TransferState.Failed;
			}
			if (_completed != null)
			{
				_completed(this, new AsyncCompletedEventArgs(a, _cancelled, this));
			}
		}

		private void BeginReading()
		{
			try
			{
				_buffer = new byte[4096];
				_responseStream = _response.GetResponseStream();
				// A Content-Type containing html is taken as a page rather than file data, and it
				// fails the segment.
				if (_response.Headers[HttpResponseHeader.ContentType] != null && _response.Headers[HttpResponseHeader.ContentType].Contains("html"))
				{
					Exception a = new Exception("Segment content type error");
					Fail(a);
					return;
				}
				// The first read waits up to the request's Timeout; later reads use a fixed 160000
				// ms.
				ThreadPool.RegisterWaitForSingleObject(_responseStream.BeginRead(_buffer, 0, _buffer.Length, OnRead, null).AsyncWaitHandle, OnTimeout, _request, _request.Timeout, true);
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		private void OnRead(IAsyncResult a)
		{
			try
			{
				bool flag = false;
				int num = _responseStream.EndRead(a);
				if (num > 0)
				{
					BandwidthLimiter.GetInstance().Consume(num);
					// Seek and Write must stay paired if other threads write through the same
					// stream.
					lock (_fileStream)
					{
						int num2 = num;
						// Clamps the last chunk: with _position 9000, _rangeEnd 9999 and 4096
						// bytes read, 13096 > 10000, so 1000 bytes (offsets 9000 to 9999) are
						// written and the segment finishes.
						if (num + _position > _rangeEnd + 1)
						{
							num2 = (int)(_rangeEnd - _position) + 1;
							flag = true;
						}
						if (num2 > 0)
						{
							_fileStream.Seek(_position, SeekOrigin.Begin);
							_fileStream.Write(_buffer, 0, num2);
							_position += num2;
							_bytesWritten += num2;
						}
					}
					if (_progressChanged != null)
					{
						// The total passed is _rangeEnd - _rangeStart, which is one less than the
						// segment's byte count.
						_progressChanged(this, new TransferProgressChangedEventArgs(_position - _rangeStart, _rangeEnd - _rangeStart, _bytesWritten));
					}
					if (!flag)
					{
						ThreadPool.RegisterWaitForSingleObject(_responseStream.BeginRead(_buffer, 0, _buffer.Length, OnRead, null).AsyncWaitHandle, OnTimeout, _request, 160000, true);
						return;
					}
					_response.Close();
					_responseStream.Close();
					_responseStream = null;
				}
				else
				{
					_response.Close();
					_responseStream.Close();
					_responseStream = null;
					// A read of zero before _rangeEnd + 1 means the stream ended early; if fewer
					// than 50000 bytes past _rangeStart had arrived, _position resets so a later
					// Start fetches the whole segment again.
					if (num + _position < _rangeEnd + 1)
					{
						if (num + _position < _rangeStart + 50000L)
						{
							_position = _rangeStart;
						}
						Exception a2 = new Exception("Segment not eneded correcly");
						Fail(a2);
						return;
					}
					flag = true;
				}
				if (flag)
				{
					State = TransferState.Completed;
					if (_completed != null)
					{
						_completed(this, new AsyncCompletedEventArgs(null, false, null));
					}
				}
			}
			catch (Exception e)
			{
				// An exception after the full range has been written still counts as success.
				if (_position > _rangeEnd)
				{
					State = TransferState.Completed;
					if (_completed != null)
					{
						_completed(this, new AsyncCompletedEventArgs(null, false, null));
					}
				}
				else
				{
					Fail(e);
				}
			}
		}

		/// <summary>
		/// Flags the cancel and aborts the request; the pending callback then throws, and Fail
		/// records Cancelled. Errors from Abort are ignored except the three critical kinds.
		/// </summary>
		public void Cancel()
		{
			try
			{
				if (_request != null)
				{
					_cancelled = true;
					_request.Abort();
				}
			}
			catch (Exception ex)
			{
				if (ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException)
				{
					throw;
				}
			}
		}

		private static void OnTimeout(object a, bool c)
		{
			// c is true only when the wait timed out; the request passed as state is then aborted.
			if (c)
			{
				HttpWebRequest httpWebRequest = a as HttpWebRequest;
				if (httpWebRequest != null)
				{
					try
					{
						httpWebRequest.Abort();
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Restricted headers go to their HttpWebRequest properties, the Connection values
		/// keep-alive and close become KeepAlive, Host comes from the URI, and Range is left to
		/// AddRangeHeader.
		/// </summary>
		private void CopyHeaders(WebHeaderCollection a, WebRequest c)
		{
			for (int i = 0; i < a.Count; i++)
			{
				string key = a.GetKey(i);
				string text = a[key];
				if (key == "Accept")
				{
					((HttpWebRequest)c).Accept = text;
				}
				else if (key == "Connection")
				{
					if (text.ToLower() == "keep-alive")
					{
						((HttpWebRequest)c).KeepAlive = true;
					}
					else if (text.ToLower() == "close")
					{
						((HttpWebRequest)c).KeepAlive = false;
					}
					else
					{
						((HttpWebRequest)c).Connection = text;
					}
				}
				else if (key == "Content-Type")
				{
					((HttpWebRequest)c).ContentType = text;
				}
				else if (key == "Expect")
				{
					((HttpWebRequest)c).Expect = text;
				}
				else if (key == "Referer")
				{
					((HttpWebRequest)c).Referer = text;
				}
				else if (key == "User-Agent")
				{
					((HttpWebRequest)c).UserAgent = text;
				}
				else if (key != "Host" && key != "Range")
				{
					((HttpWebRequest)c).Headers[key] = text;
				}
			}
		}
	}
}
