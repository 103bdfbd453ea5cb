/*
 * Describes one file, directory or link on a device and keeps every value in a nested
 * FileSystemInfoRecord. The constructor derives name, extension, full name and MIME type from a
 * Unix-style path and stamps all three times with the current time. Setting Name rebuilds FullName
 * in the same directory, and setting FileType keeps the Directory attribute in step. Parent,
 * Refresh and item saving throw NotSupportedException.
 */
using System;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    public abstract class BaseDeviceFileSystemInfo : DataItem<BaseDeviceFileSystemInfo.FileSystemInfoRecord>, IDeviceFileSystemInfo
    {
        public BaseDeviceFileSystemInfo(string path)
        {
            // FullName must be assigned after Name. The Name setter rebuilds FullName from the
            // current FullName, which is still unset here, and the following assignment replaces
            // that result with the full path.
            this.Name = UnixPath.GetFileName(path);
            string extension = this.Extension = UnixPath.GetExtensionWithoutDot(path);
            this.FullName = path;
            this.MimeType = MimeTypes.MimeTypeByExtension(extension);

            DateTime now = DateTime.Now;
            // A single DateTime.Now value makes creation, write and access times identical.
            this.CreationTime = this.LastWriteTime = this.LastAccessTime = now;

            this.Attributes = FileAttributes.Device | FileAttributes.Offline;
        }

        #region IFileInfo Members

        public string Title { get { return this.Record.Name; } }

        public string Name
        {
            get { return this.Record.Name; }
            set
            {
                this.Record.Name = value;
                this.Record.FullName = UnixPath.Combine(UnixPath.GetDirectoryName(this.FullName), value);
            }
        }

        public string FullName
        {
            get { return this.Record.FullName; }
            set { this.Record.FullName = value; }
        }

        public string LinkTarget
        {
            get { return this.Record.LinkTarget; }
            set { this.Record.LinkTarget = value; }
        }

        public FileLinkType LinkType
        {
            get { return this.Record.LinkType; }
            set { this.Record.LinkType = value; }
        }

        public string Extension
        {
            get { return this.Record.Extension; }
            set { this.Record.Extension = value; }
        }

        public FileAttributes Attributes
        {
            get { return this.Record.Attributes; }
            set { this.Record.Attributes = value; }
        }

        public DateTime CreationTime
        {
            get { return this.Record.CreationTime; }
            set { this.Record.CreationTime = value; }
        }

        public DateTime LastWriteTime
        {
            get { return this.Record.LastWriteTime; }
            set { this.Record.LastWriteTime = value; }
        }

        public DateTime LastAccessTime
        {
            get { return this.Record.LastAccessTime; }
            set { this.Record.LastAccessTime = value; }
        }

        public FileSystemType FileType
        {
            get { return this.Record.FileType; }
            // MetaDir sets the Directory attribute bit and any other type clears it; all other
            // attribute bits are kept. Setting Attributes directly afterwards can undo this
            // pairing.
            set
            {
                this.Record.FileType = value;
                if (value == FileSystemType.MetaDir)
                {
                    this.Record.Attributes |= FileAttributes.Directory;
                }
                else
                {
                    this.Record.Attributes &= ~FileAttributes.Directory;
                }
            }
        }

        public bool IsHosted { get { return false; } }

        public string MimeType
        {
            get { return this.Record.MimeType; }
            set { this.Record.MimeType = value; }
        }

        public bool IsReadOnly
        {
            get { return this.Record.IsReadOnly; }
            set { this.Record.IsReadOnly = value; }
        }

        public long Length
        {
            get { return this.Record.Length; }
            set { this.Record.Length = value; }
        }

        public virtual bool Exists
        {
            // Literal, Modified and New item states count as existing. Every other state, such as
            // Added, gives false.
            get
            {
                DataItemState state = this.ItemState; 
                return state == DataItemState.Literal || state == DataItemState.Modified || state == DataItemState.New;
            }
        }

        IDirectoryInfo IFileSystemInfo.Parent { get { throw new NotSupportedException(); } }
        void IFileSystemInfo.Refresh() { throw new NotSupportedException(); }

        IPathService IFileSystemInfo.PathUtils { get { return UnixPathUtilsBase.Instance; } }
        #endregion

        #region IMobileItemSync Members

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Plain field holder behind every property. Changing FullName alone leaves Name and
        /// Extension as they were.
        /// </summary>
        public class FileSystemInfoRecord : DataRecord
        {
            public string Name;
            public string FullName;
            public string Extension;
            public string LinkTarget;
            public FileLinkType LinkType;
            public DateTime CreationTime;
            public DateTime LastWriteTime;
            public DateTime LastAccessTime;
            public FileSystemType FileType;
            public FileAttributes Attributes;
            public string MimeType;
            public bool IsReadOnly;
            public long Length;
        }
    }
}
