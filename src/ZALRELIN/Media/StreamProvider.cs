using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A stream seen as a file without a name. Each open gives a stream of its own over the shared
    /// one; closing it leaves the shared stream open. The shared stream is closed on Dispose only
    /// when this object owns it.
    /// </summary>
    public abstract class StreamFileInfo : MarshalByRefObject, IFileSystemInfo, IDisposable
    {
        protected Stream stream;
        private readonly bool ownsStream;

        protected StreamFileInfo(Stream stream, bool ownsStream)
        {
            this.stream = stream;
            this.ownsStream = ownsStream;
        }

        /// <summary>
        /// A second call finds the field null and does nothing. Views already opened still refer to
        /// the shared stream, which is disposed under them when this object owns it.
        /// </summary>
        public void Dispose()
        {
            Stream s = this.stream;
            if (s != null)
            {
                this.stream = null;
                if (this.ownsStream)
                    s.Dispose();
            }
        }

        public string Title { get { return string.Empty; } }
        public string Name { get { return string.Empty; } }
        public string FullName { get { return string.Empty; } }
        public string LinkTarget { get { return string.Empty; } }
        public string Extension { get { return string.Empty; } }
        public virtual string MimeType { get { return string.Empty; } }
        public DateTime CreationTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public FileAttributes Attributes { get; set; }
        public FileSystemType FileType { get { return FileSystemType.File; } }
        public bool IsHosted { get { return false; } }
        public IDirectoryInfo Parent { get { return null; } }
        public IDirectoryInfo Directory { get { return null; } }
        public IPathService PathUtils { get { return UnixPathUtilsBase.Instance; } }
        /// <summary>
        /// True from construction until Dispose.
        /// </summary>
        public bool Exists { get { return this.stream != null; } }

        public virtual long Length
        {
            get { return this.stream.Length; }
        }

        public void Refresh()
        {
        }

        public void Delete()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A new view on the stream: reads start at its start, writes where the stream stands.
        /// </summary>
        protected Stream OpenView(bool fromStart)
        {
            // A non-seekable stream starts the view at 0, because the view then reads and writes
            // wherever that stream stands. For a seekable stream standing at 100, a consumer
            // view's first write lands at 100, while a provider view always reads from 0.
            return new SharedStreamView(this.stream, fromStart || !this.stream.CanSeek ? 0 : this.stream.Position);
        }
    }

    public class StreamProvider : StreamFileInfo, IFileProvider
    {
        public StreamProvider(Stream stream, bool ownsStream = false)
            : base(stream, ownsStream)
        {
        }

        public bool IsReadOnly { get { return true; } }

        public Stream OpenRead(FileOptions options)
        {
            return OpenView(true);
        }
    }

    public class StreamConsumer : StreamFileInfo, IFileConsumer
    {
        public StreamConsumer(Stream stream, bool ownsStream = false)
            : base(stream, ownsStream)
        {
        }

        public bool IsReadOnly { get { return false; } }

        public Stream Create(FileOptions options)
        {
            return OpenView(false);
        }
    }

    /// <summary>
    /// Collects what is written in memory; it reads back as a file.
    /// </summary>
    public class MemoryStreamConsumer : StreamConsumer, IFileProvider
    {
        /// <summary>
        /// Owns its memory stream, so Dispose releases it. Each write moves the shared stream's
        /// position to the end of what was written, so a later Create continues after earlier
        /// writes, while OpenRead still starts at 0.
        /// </summary>
        public MemoryStreamConsumer()
            : base(new MemoryStream(), true)
        {
        }

        public Stream OpenRead(FileOptions options)
        {
            return OpenView(true);
        }
    }

    /// <summary>
    /// A stream of its own over a shared stream: it keeps its own position, and closing it leaves
    /// the shared stream open.
    /// </summary>
    internal class SharedStreamView : Stream
    {
        private readonly Stream inner;
        private long position;

        public SharedStreamView(Stream inner, long position)
        {
            this.inner = inner;
            this.position = position;
        }

        public override bool CanRead { get { return this.inner.CanRead; } }
        public override bool CanSeek { get { return this.inner.CanSeek; } }
        public override bool CanWrite { get { return this.inner.CanWrite; } }
        public override long Length { get { return this.inner.Length; } }

        public override long Position
        {
            // Over a non-seekable stream, the stored position is never applied, so the shared
            // stream's own position is reported.
            get { return this.inner.CanSeek ? this.position : this.inner.Position; }
            // Stores the position only; the shared stream moves on the next read or write.
            set { this.position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Views over the same stream lock on it, so one view cannot move the shared position
            // between another view's seek and read.
            lock (this.inner)
            {
                if (this.inner.CanSeek)
                    this.inner.Position = this.position;
                int read = this.inner.Read(buffer, offset, count);
                // Advances by the bytes actually read, which may be fewer than count and are 0 at
                // the end.
                this.position += read;
                return read;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (this.inner)
            {
                if (this.inner.CanSeek)
                    this.inner.Position = this.position;
                this.inner.Write(buffer, offset, count);
                this.position += count;
            }
        }

        /// <summary>
        /// Touches only this view's position, so no lock is taken; End uses the shared stream's
        /// length at the time of the call.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Current:
                    this.position += offset;
                    break;
                case SeekOrigin.End:
                    this.position = this.inner.Length + offset;
                    break;
                default:
                    this.position = offset;
                    break;
            }
            return this.position;
        }

        public override void SetLength(long value)
        {
            // Changes the length seen by every view over the shared stream.
            lock (this.inner)
                this.inner.SetLength(value);
        }

        public override void Flush()
        {
            this.inner.Flush();
        }
    }
}
