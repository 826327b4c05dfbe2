/*
 * A fixed-size ring buffer exposed as a non-seekable Stream, where one side calls Write and
 * another calls Read, each blocking while the buffer is full or empty. Two manual-reset events
 * carry the handoff: Write waits on spaceAvailable and sets dataAvailable, and Read waits on
 * dataAvailable and sets spaceAvailable. All index arithmetic happens under syncRoot. A producer
 * calls CompleteWriting when it is done, so a reader can return a short count once the buffer
 * drains. Dispose wakes any blocked thread so that it throws instead of waiting.
 */
using System;
using System.IO;

namespace ZALRIZO
{
	internal sealed class CircularBufferStream : Stream
	{
		private byte[] data;
		private readonly object syncRoot;
		/// <summary>
		/// The next byte is read from readIndex. The write position is not stored; it is derived as
		/// (readIndex + bufferedCount) % capacity.
		/// </summary>
		private volatile int readIndex;
		private volatile int bufferedCount;
		private volatile bool writingCompleted;
		private readonly System.Threading.EventWaitHandle dataAvailable;
		private readonly System.Threading.EventWaitHandle spaceAvailable;
		private long position;
		private long totalWritten;
		/// <summary>
		/// Starts at -1 and changes only through SetLength. It does not follow how many bytes have
		/// passed through the buffer.
		/// </summary>
		private long length;
		private bool disposed;
		public Int32 Capacity {
			get {
				return this.data.Length;
			}
		}
		public override Boolean CanRead {
			get {
				return true;
			}
		}
		public override Boolean CanWrite {
			get {
				return true;
			}
		}
		public override Boolean CanSeek {
			get {
				return false;
			}
		}
		public override Int64 Position {
			get {
				return this.position;
			}
			set {
				throw new NotSupportedException();
			}
		}
		public Int64 TotalWritten {
			get {
				return this.totalWritten;
			}
		}
		public override Int64 Length {
			get {
				return this.length;
			}
		}
		public Boolean IsDisposed {
			get {
				return this.disposed;
			}
			private set {
				this.disposed = value;
			}
		}
		public CircularBufferStream(Int32 capacity)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			this.syncRoot = new Object();
			// Data starts unsignalled so an early reader blocks. Space starts signalled because an
			// empty buffer can take writes at once.
			this.dataAvailable = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
			this.spaceAvailable = new System.Threading.EventWaitHandle(true, System.Threading.EventResetMode.ManualReset);
			this.length = -1L;
			this.data = new Byte[capacity];
		}
		public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (buffer == null) {
				throw new ArgumentNullException("buffer");
			}
			if ((offset < 0) || (offset > buffer.Length)) {
				throw new ArgumentOutOfRangeException("offset");
			}
			if (count + offset > buffer.Length) {
				throw new ArgumentOutOfRangeException("count");
			}
			Int32 totalRead = 0;
			while (totalRead != count) {
				// When CompleteWriting signals a reader that has nothing buffered, that pass
				// copies 0 bytes and this check ends the loop. Fewer than count bytes come back
				// only after writing is complete and the buffer has drained.
				if (this.writingCompleted && this.bufferedCount == 0) {
					break;
				}
				if (this.IsDisposed) {
					throw new ObjectDisposedException("CircularBufferStream");
				}
				this.dataAvailable.WaitOne();
				lock (this.syncRoot) {
					if (this.IsDisposed) {
						throw new ObjectDisposedException("CircularBufferStream");
					}
					Int32 writeIndex = (this.readIndex + this.bufferedCount) % this.data.Length;
					Int32 available;
					if (this.bufferedCount == 0) {
						available = 0;
					} else if (this.bufferedCount == this.data.Length) {
						available = this.data.Length - this.readIndex;
					} else if (this.readIndex < writeIndex) {
						available = writeIndex - this.readIndex;
					} else {
						available = this.data.Length - this.readIndex;
					}
					// Each pass copies one contiguous run. Example: capacity 8, readIndex 6 and
					// bufferedCount 4 give writeIndex 2, so this pass copies 2 bytes and readIndex
					// wraps to 0. The next pass reads the remaining 2.
					Int32 chunk = Math.Min(available, count - totalRead);
					Buffer.BlockCopy(this.data, this.readIndex, buffer, offset + totalRead, chunk);
					totalRead += chunk;
					this.position += chunk;
					this.bufferedCount -= chunk;
					this.readIndex += chunk;
					this.readIndex %= this.data.Length;
					if (this.bufferedCount == 0) {
						this.dataAvailable.Reset();
					}
					if (this.bufferedCount < this.data.Length) {
						this.spaceAvailable.Set();
					}
				}
			}
			return totalRead;
		}
		public override void Write(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (buffer == null) {
				throw new ArgumentNullException("buffer");
			}
			if ((offset < 0) || (offset > buffer.Length)) {
				throw new ArgumentOutOfRangeException("offset");
			}
			if (count + offset > buffer.Length) {
				throw new ArgumentOutOfRangeException("count");
			}
			Int32 totalWrittenNow = 0;
			while (totalWrittenNow != count) {
				if (this.IsDisposed) {
					throw new ObjectDisposedException("CircularBufferStream");
				}
				this.spaceAvailable.WaitOne();
				lock (this.syncRoot) {
					if (this.IsDisposed) {
						throw new ObjectDisposedException("CircularBufferStream");
					}
					Int32 writeIndex = (this.readIndex + this.bufferedCount) % this.data.Length;
					Int32 available;
					if (this.bufferedCount == this.data.Length) {
						available = 0;
					} else if (this.bufferedCount == 0) {
						// An empty buffer rewinds to index 0, so this write gets the whole array
						// as one run.
						this.readIndex = 0;
						writeIndex = 0;
						available = this.data.Length;
					} else if (writeIndex < this.readIndex) {
						available = this.readIndex - writeIndex;
					} else {
						available = this.data.Length - writeIndex;
					}
					// Example: capacity 8, readIndex 3 and bufferedCount 2 give writeIndex 5, so
					// up to 3 bytes go to the end of the array. The next pass starts at 0 with 3
					// bytes free before readIndex. When available is 0, the pass copies nothing
					// and loops back to wait.
					Int32 chunk = Math.Min(available, count - totalWrittenNow);
					Buffer.BlockCopy(buffer, offset + totalWrittenNow, this.data, writeIndex, chunk);
					totalWrittenNow += chunk;
					this.totalWritten += chunk;
					this.bufferedCount += chunk;
					if (this.bufferedCount == this.data.Length) {
						this.spaceAvailable.Reset();
					}
					if (this.bufferedCount > 0) {
						this.dataAvailable.Set();
					}
				}
			}
		}
		public void CompleteWriting()
		{
			// The catch covers a Set on a handle that Dispose closed after the IsDisposed check.
			try {
				this.writingCompleted = true;
				if (!this.IsDisposed) {
					this.dataAvailable.Set();
				}
			} catch {
			}
		}
		public override void SetLength(Int64 value)
		{
			this.length = value;
		}
		public override Int64 Seek(Int64 offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}
		public override void Flush()
		{
		}
		protected override void Dispose(Boolean disposing)
		{
			// IsDisposed is set and both handles are signalled before they are closed, so a thread
			// waiting on them wakes and gets an exception rather than blocking forever.
			Boolean wasDisposed;
			lock (this.syncRoot) {
				// A repeated Dispose sees wasDisposed and skips signalling the handles again.
				wasDisposed = this.IsDisposed;
				this.IsDisposed = true;
				this.data = null;
			}
			try {
				if (!wasDisposed) {
					this.dataAvailable.Set();
					this.spaceAvailable.Set();
				}
				this.dataAvailable.Close();
				this.spaceAvailable.Close();
			} finally {
				base.Dispose(disposing);
			}
		}
	}
}
