/*
 * A fixed-capacity ring buffer stream for one thread writing while another reads. Write blocks
 * while the buffer is full, and Read blocks until data arrives. Two manual-reset events signal
 * data and space, and syncRoot guards the indices during copies. CompleteWriting lets a reader
 * drain what is left and then return a short count. Dispose wakes both sides, after which Read
 * returns 0 and Write returns without error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Renci.Schemes
{
    internal sealed class CircularBufferStream : Stream
    {
        /// <summary>
        /// Guards readIndex, bufferedCount and the array copies. The write index is never stored
        /// but derived as (readIndex + bufferedCount) % capacity.
        /// </summary>
        private readonly object syncRoot = new object();
        private byte[] data;
        private volatile int readIndex;
        private volatile int bufferedCount;
        private volatile bool writingCompleted;
        private bool closed;
        /// <summary>
        /// Starts unset, so readers block until the first write. spaceAvailable starts set, so the
        /// first write proceeds.
        /// </summary>
        private readonly EventWaitHandle dataAvailable = new EventWaitHandle(false, EventResetMode.ManualReset);
        private readonly EventWaitHandle spaceAvailable = new EventWaitHandle(true, EventResetMode.ManualReset);
        /// <summary>
        /// Only reported through CanSeek. Seek and Position never move the stream.
        /// </summary>
        private bool canSeek;
        private long position;
        private long totalWritten;
        private bool disposed;

        public int GetCapacity()
        {
            return data.Length;
        }

        public override bool CanRead => true;
        public override bool CanWrite => true;

        public void EnableSeek()
        {
            canSeek = true;
        }

        public override bool CanSeek => canSeek;

        /// <summary>
        /// Counts bytes read so far. The setter accepts only the current value.
        /// </summary>
        public override long Position
        {
            get { return position; }
            set
            {
                if (value != position)
                    throw new NotSupportedException();
            }
        }

        public long GetTotalWritten()
        {
            return totalWritten;
        }

        /// <summary>
        /// Stays -1 until SetLength is called.
        /// </summary>
        private long length = -1;
        public override long Length => this.length;

        public bool GetIsDisposed()
        {
            return disposed;
        }

        private void SetIsDisposed(bool value)
        {
            this.disposed = value;
        }

        public CircularBufferStream(int capacity)
        {
            data = new byte[capacity];
            closed = false;
        }

        /// <summary>
        /// Keeps waiting until count bytes are copied, or until writing is complete and the buffer
        /// is empty. A count of 0 returns 0 at once.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException("offset");

            if ((offset + count) > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            var read = 0;

            while (read != count)
            {
                // Checked before waiting, so a reader arriving after CompleteWriting with an empty
                // buffer does not block.
                if (writingCompleted && (bufferedCount == 0))
                    break;

                if (GetIsDisposed())
                    throw new ObjectDisposedException("CircularBufferStream");

                dataAvailable.WaitOne();

                if (closed)
                    return 0;

                lock (syncRoot)
                {
                    var writeIndex = (readIndex + bufferedCount) % data.Length;

                    int available;

                    // Copies only the contiguous run up to the write index or the array end, and
                    // the wrapped part comes on the next pass. For example, with capacity 10,
                    // readIndex 7 and 5 buffered, writeIndex is 2: 3 bytes are read first, then 2
                    // from index 0.
                    if (bufferedCount == 0)
                        available = 0;
                    else if (bufferedCount == data.Length)
                        available = data.Length - readIndex;
                    else if (readIndex < writeIndex)
                        available = writeIndex - readIndex;
                    else
                        available = data.Length - readIndex;

                    var chunk = Math.Min(available, count - read);

                    Buffer.BlockCopy(data, readIndex, buffer, offset + read, chunk);

                    read += chunk;
                    position += chunk;
                    bufferedCount -= chunk;
                    readIndex += chunk;
                    readIndex %= data.Length;

                    // Resetting the event when the buffer empties makes the next WaitOne block.
                    if (bufferedCount == 0)
                        dataAvailable.Reset();

                    if (bufferedCount < data.Length)
                        spaceAvailable.Set();
                }
            }

            return read;
        }

        /// <summary>
        /// Blocks until all count bytes are stored, and returns early if the stream was disposed
        /// while waiting.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException("offset");

            if (count + offset > buffer.Length)
                throw new ArgumentOutOfRangeException("count");

            var written = 0;

            while (written != count)
            {
                if (GetIsDisposed())
                    throw new ObjectDisposedException("CircularBufferStream");

                spaceAvailable.WaitOne();

                if (closed)
                    return;

                lock (syncRoot)
                {
                    var writeIndex = (readIndex + bufferedCount) % data.Length;

                    int free;

                    if (bufferedCount == data.Length)
                        free = 0;
                    else if (bufferedCount == 0)
                    {
                        readIndex = 0;
                        writeIndex = 0;
                        free = data.Length;
                    }
                    else if (writeIndex < readIndex)
                        free = readIndex - writeIndex;
                    else
                        free = data.Length - writeIndex;

                    var chunk = Math.Min(free, count - written);

                    Buffer.BlockCopy(buffer, offset + written, data, writeIndex, chunk);

                    written += chunk;
                    totalWritten += chunk;
                    bufferedCount += chunk;

                    if (bufferedCount == data.Length)
                        spaceAvailable.Reset();

                    if (bufferedCount > 0)
                        dataAvailable.Set();
                }
            }
        }

        /// <summary>
        /// Sets the flag before waking readers, so a blocked Read re-checks it once it wakes.
        /// </summary>
        public void CompleteWriting()
        {
            try
            {
                this.writingCompleted = true;

                if (!GetIsDisposed())
                    dataAvailable.Set();
            }
            catch
            {
                // ignored
            }
        }

        public override void SetLength(long value)
        {
            this.length = value;
        }

        /// <summary>
        /// Accepts only an offset equal to Position, whatever the origin.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (offset != this.Position)
            {
                throw new NotSupportedException();
            }

            return this.Position;
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Marks the stream closed and drops the array before signalling, so blocked Read and Write
        /// calls wake and see closed. The disposed check keeps the handles from being closed twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.closed = true;
            this.data = null;

            try
            {
                if (!GetIsDisposed())
                {
                    dataAvailable.Set();
                    dataAvailable.Close();
                    spaceAvailable.Set();
                    spaceAvailable.Close();
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                this.SetIsDisposed(true);
                base.Dispose(disposing);
            }
        }
    }
}
