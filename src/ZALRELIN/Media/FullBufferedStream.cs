using System;
using System.ComponentModel;
using System.IO;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Holds a whole stream in memory. A readable source is read in full at the first access; writes
    /// go to memory and reach the source when the stream is disposed. BufferedProgressChanged tells
    /// how far either copy has come.
    /// </summary>
    public class FullBufferedStream : Stream, IBufferedStream
    {
        /// <summary>
        /// Chunk size for both the load and the write-back. A 200000-byte buffer goes out as 81920,
        /// 81920 and 36160 bytes.
        /// </summary>
        private const int ChunkSize = 81920;
        private Stream source;
        private MemoryStream buffer = new MemoryStream();
        private bool loaded;
        private bool dirty;

        public FullBufferedStream(Stream source)
        {
            this.source = source;
            // A source that cannot be read counts as loaded from the start, so the buffer begins
            // empty and writes start at 0.
            this.loaded = !source.CanRead;
        }

        public static FullBufferedStream Buffered(Stream stream, FileOptions options)
        {
            return new FullBufferedStream(stream);
        }

        public event ProgressChangedEventHandler BufferedProgressChanged;

        public StreamBufferedLevel BufferedLevel
        {
            get { return StreamBufferedLevel.Full; }
        }

        private void OnProgress(long done, long total)
        {
            ProgressChangedEventHandler handler = this.BufferedProgressChanged;
            if (handler != null)
                handler(this, new ProgressChangedEventArgs(total > 0 ? (int)(done * 100 / total) : 100, null));
        }

        private void EnsureLoaded()
        {
            if (this.loaded)
                return;
            // The flag is set before reading, so a progress handler that touches Length or
            // Position does not start a second load.
            this.loaded = true;
            long total = -1;
            try
            {
                // Streams that cannot seek throw here; total then stays -1.
                total = this.source.Length;
            }
            catch (NotSupportedException)
            {
            }
            byte[] chunk = new byte[ChunkSize];
            int read;
            while ((read = this.source.Read(chunk, 0, chunk.Length)) > 0)
            {
                this.buffer.Write(chunk, 0, read);
                OnProgress(this.buffer.Length, total);
            }
            // The last report is always 100, even when the source was empty.
            OnProgress(this.buffer.Length, this.buffer.Length);
            // Reading starts at the beginning of the loaded data.
            this.buffer.Position = 0;
        }

        public override bool CanRead { get { return this.source.CanRead; } }
        /// <summary>
        /// Seeking is always possible, since everything is held in memory.
        /// </summary>
        public override bool CanSeek { get { return true; } }
        public override bool CanWrite { get { return this.source.CanWrite; } }

        public override long Length
        {
            get { EnsureLoaded(); return this.buffer.Length; }
        }

        public override long Position
        {
            get { EnsureLoaded(); return this.buffer.Position; }
            set { EnsureLoaded(); this.buffer.Position = value; }
        }

        public override int Read(byte[] array, int offset, int count)
        {
            EnsureLoaded();
            return this.buffer.Read(array, offset, count);
        }

        public override void Write(byte[] array, int offset, int count)
        {
            EnsureLoaded();
            // Only Write and SetLength mark the stream dirty; an unchanged stream is never written
            // back.
            this.dirty = true;
            this.buffer.Write(array, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            EnsureLoaded();
            return this.buffer.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            EnsureLoaded();
            this.dirty = true;
            this.buffer.SetLength(value);
        }

        /// <summary>
        /// Nothing reaches the source before Dispose.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Writes what was written into memory out to the source, then closes the source.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Stream s = this.source;
            if (disposing && s != null)
            {
                // The source is cleared first, so a second Dispose does nothing.
                this.source = null;
                try
                {
                    if (this.dirty)
                    {
                        // A seekable source is truncated and rewritten from 0. Any other source
                        // gets the data at its current position.
                        if (s.CanSeek)
                        {
                            s.Position = 0;
                            s.SetLength(0);
                        }
                        // GetBuffer can be longer than the data; only Length bytes are written.
                        byte[] data = this.buffer.GetBuffer();
                        long total = this.buffer.Length;
                        for (long done = 0; done < total; )
                        {
                            int count = (int)Math.Min(ChunkSize, total - done);
                            s.Write(data, (int)done, count);
                            done += count;
                            OnProgress(done, total);
                        }
                        s.Flush();
                    }
                }
                finally
                {
                    // Source and buffer are disposed even when the write-back throws.
                    s.Dispose();
                    this.buffer.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    public static class IBufferedStreamHelper
    {
        /// <summary>
        /// Adds the handler when the stream is buffered; any other stream is left alone.
        /// </summary>
        public static void AddBufferedProgressHandler(object stream, ProgressChangedEventHandler handler)
        {
            IBufferedStream buffered = stream as IBufferedStream;
            if (buffered != null)
                buffered.BufferedProgressChanged += handler;
        }
    }
}
