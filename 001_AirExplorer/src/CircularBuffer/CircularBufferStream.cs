/*
 * Passes bytes from Write calls to Read calls through a fixed-size ring, blocking each side until
 * the other makes data or room. The state shared under syncRoot is readPosition plus
 * bytesAvailable, and the write position is always derived from them rather than stored. Two
 * manual-reset events gate the waits: dataAvailableEvent is set while bytes are present and reset
 * when the ring empties, and spaceAvailableEvent does the reverse for a full ring. A producer
 * calls SignalEndOfWrite after its last Write so Read can return a short count instead of waiting
 * forever, and Dispose wakes every waiter so it fails with ObjectDisposedException.
 */
namespace CircularBuffer
{
    internal sealed class CircularBufferStream : System.IO.Stream
    {
        private byte[] byteBuffer;
        private readonly object syncRoot;
        /// <summary>
        /// Index of the oldest unread byte, kept in 0..Capacity-1 by the modulo after each read.
        /// </summary>
        private volatile int readPosition;
        /// <summary>
        /// Unread byte count in 0..Capacity; it is what tells full from empty, because readPosition
        /// equals the derived write position in both cases.
        /// </summary>
        private volatile int bytesAvailable;
        private volatile bool writeCompleted;
        private readonly System.Threading.EventWaitHandle dataAvailableEvent;
        private readonly System.Threading.EventWaitHandle spaceAvailableEvent;

        public int Capacity { get { return byteBuffer.Length; } }
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanSeek { get { return false; } }
        /// <summary>
        /// Running count of bytes returned by Read; it can be read but never set.
        /// </summary>
        private long position;
        public override long Position
        {
            get
            {
                return position;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        private long totalWritten;
        public long TotalWritten { get { return totalWritten; } }
        /// <summary>
        /// Stays -1 until SetLength stores a value, and it never limits reads or writes.
        /// </summary>
        private long length;
        public override long Length { get { return this.length; } }

        private bool disposed;
        public bool IsDisposed { get { return disposed; } private set { disposed = value; } }

        public CircularBufferStream(int capacity)
        {
            syncRoot = new object();
            dataAvailableEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
            // Starts signaled because the empty ring has room, while dataAvailableEvent starts
            // unsignaled.
            spaceAvailableEvent = new System.Threading.EventWaitHandle(true, System.Threading.EventResetMode.ManualReset);
            length = -1L;
            byteBuffer = new byte[capacity];
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null) { throw new System.ArgumentNullException("buffer"); }
            if (offset < 0 || offset > buffer.Length) { throw new System.ArgumentOutOfRangeException("offset"); }
            if (count + offset > buffer.Length) { throw new System.ArgumentOutOfRangeException("count"); }
            int totalRead = 0;
            // Returns fewer than count bytes only once SignalEndOfWrite has run and the ring has
            // drained; otherwise it keeps waiting. A count of 0 skips the loop and returns 0.
            while (totalRead != count && (!this.writeCompleted || this.bytesAvailable != 0))
            {
                if (IsDisposed)
                {
                    throw new System.ObjectDisposedException("CircularBufferStream");
                }
                // The wait happens outside the lock, so another thread may empty the ring before
                // this one gets in; that case yields a chunk of 0 and the loop waits again.
                this.dataAvailableEvent.WaitOne();
                object syncObject;
                System.Threading.Monitor.Enter(syncObject = this.syncRoot);
                try
                {
                    if (IsDisposed)
                    {
                        throw new System.ObjectDisposedException("CircularBufferStream");
                    }
                    // Copies only the contiguous run starting at readPosition. Example: capacity
                    // 8, readPosition 6 and bytesAvailable 4 give writePosition 2, so the else
                    // branch takes bytes 6 and 7 and the next pass takes bytes 0 and 1.
                    int writePosition = (this.readPosition + this.bytesAvailable) % byteBuffer.Length;
                    int chunk;
                    if (this.bytesAvailable == 0)
                    {
                        chunk = 0;
                    }
                    else if (this.bytesAvailable == byteBuffer.Length)
                    {
                        chunk = byteBuffer.Length - this.readPosition;
                    }
                    else if (this.readPosition < writePosition)
                    {
                        chunk = writePosition - this.readPosition;
                    }
                    else
                    {
                        chunk = byteBuffer.Length - this.readPosition;
                    }
                    int toCopy = System.Math.Min(chunk, count - totalRead);
                    System.Buffer.BlockCopy(byteBuffer, this.readPosition, buffer, offset + totalRead, toCopy);
                    totalRead += toCopy;
                    this.position += toCopy;
                    this.bytesAvailable -= toCopy;
                    this.readPosition += toCopy;
                    this.readPosition %= byteBuffer.Length;
                    // Events change only while the lock is held, so a writer cannot set
                    // dataAvailableEvent between this check and the reset.
                    if (this.bytesAvailable == 0)
                    {
                        this.dataAvailableEvent.Reset();
                    }
                    if (this.bytesAvailable < byteBuffer.Length)
                    {
                        this.spaceAvailableEvent.Set();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(syncObject);
                }
            }
            return totalRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null) { throw new System.ArgumentNullException("buffer"); }
            if (offset < 0 || offset > buffer.Length) { throw new System.ArgumentOutOfRangeException("offset"); }
            if (count + offset > buffer.Length) { throw new System.ArgumentOutOfRangeException("count"); }
            int totalWrittenNow = 0;
            // Blocks until every byte has been placed; there is no partial write.
            while (totalWrittenNow != count)
            {
                if (IsDisposed)
                {
                    throw new System.ObjectDisposedException("CircularBufferStream");
                }
                this.spaceAvailableEvent.WaitOne();
                object syncObject;
                System.Threading.Monitor.Enter(syncObject = this.syncRoot);
                try
                {
                    if (IsDisposed)
                    {
                        throw new System.ObjectDisposedException("CircularBufferStream");
                    }
                    // Fills only the contiguous free run after the write position. Example:
                    // capacity 8, readPosition 3 and bytesAvailable 2 give writePosition 5, so
                    // three bytes go to 5..7, and the next pass starts at 0 and stops at
                    // readPosition 3.
                    int writePosition = (this.readPosition + this.bytesAvailable) % byteBuffer.Length;
                    int chunk;
                    if (this.bytesAvailable == byteBuffer.Length)
                    {
                        chunk = 0;
                    }
                    else if (this.bytesAvailable == 0)
                    {
                        // An empty ring is rewound to index 0 so one copy can use the whole
                        // capacity instead of wrapping.
                        this.readPosition = 0;
                        writePosition = 0;
                        chunk = byteBuffer.Length;
                    }
                    else if (writePosition < this.readPosition)
                    {
                        chunk = this.readPosition - writePosition;
                    }
                    else
                    {
                        chunk = byteBuffer.Length - writePosition;
                    }
                    int toCopy = System.Math.Min(chunk, count - totalWrittenNow);
                    System.Buffer.BlockCopy(buffer, offset + totalWrittenNow, byteBuffer, writePosition, toCopy);
                    totalWrittenNow += toCopy;
                    this.totalWritten += toCopy;
                    this.bytesAvailable += toCopy;
                    if (this.bytesAvailable == byteBuffer.Length)
                    {
                        this.spaceAvailableEvent.Reset();
                    }
                    if (this.bytesAvailable > 0)
                    {
                        this.dataAvailableEvent.Set();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(syncObject);
                }
            }
        }
        /// <summary>
        /// Marks the end of input and wakes any blocked reader so it re-checks its loop condition;
        /// any exception raised here is swallowed.
        /// </summary>
        public void SignalEndOfWrite()
        {
            try
            {
                this.writeCompleted = true;
                if (!IsDisposed)
                {
                    this.dataAvailableEvent.Set();
                }
            }
            catch { }
        }

        public override void SetLength(long value) { this.length = value; }

        public override long Seek(long offset, System.IO.SeekOrigin origin) { throw new System.NotSupportedException(); }

        public override void Flush() { }

        protected override void Dispose(bool disposing)
        {
            // Blocked readers and writers are woken and then hit the disposed check; a thread
            // reaching WaitOne after the handles close may throw.
            bool wasDisposed;
            lock (this.syncRoot)
            {
                wasDisposed = IsDisposed;
                IsDisposed = true;
                byteBuffer = null;
            }
            try
            {
                if (!wasDisposed)
                {
                    this.dataAvailableEvent.Set();
                    this.spaceAvailableEvent.Set();
                    this.dataAvailableEvent.Close();
                    this.spaceAvailableEvent.Close();
                }
            }
            catch { }
            finally
            {
                IsDisposed = true;
                base.Dispose(disposing);
            }
        }
    }
}
