using System;
using System.IO;

using ZALRELIN.Serialization;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Reads one attachment description plist (XML format) and exposes its title, preview image,
    /// file name, size and MIME type. Call Load before reading any property; until then every
    /// property is null or zero.
    /// </summary>
    public class KikAttachmentInfo
    {
        IFileProvider source;

        string id;
        string title;
        string appId;
        string appName;
        string layout;
        byte[] preview;
        private string filename;
        private long fileSize;
        private string mimeType;

        public KikAttachmentInfo(IFileProvider source)
        {
            this.source = source;
        }

        /// <summary>
        /// Returns false when the source is missing or parsing throws; the exception is logged, not
        /// rethrown. Fields filled before a failure keep their values.
        /// </summary>
        public bool Load()
        {
            if (source.Exists)
            {
                try
                {
                    using (Stream stream = source.OpenRead())
                    {
                        NSDictionary root = NSDictionary.FromStream(stream, NSPropertyListFormat.Xml);

                        id = root.TryGetString("id");
                        appId = root.TryGetString("app-id");

                        // Each entry under "string" is a dictionary holding a name and value pair;
                        // entries that are not dictionaries, or whose names are not listed below,
                        // are skipped.
                        NSArray objs = root.TryGetArray("string");
                        if (objs != null)
                        {
                            foreach (object obj in objs)
                            {
                                NSDictionary node = obj as NSDictionary;
                                if (node != null)
                                {
                                    string name = node.TryGetString("name");
                                    string value = node.TryGetString("value");

                                    switch (name)
                                    {
                                        case "app-name":
                                            this.appName = value;
                                            break;
                                        case "title":
                                            this.title = value;
                                            break;
                                        case "layout":
                                            this.layout = value;
                                            break;
                                        case "file-size":
                                            // An unparsable size leaves fileSize at zero, because
                                            // TryParse writes zero on failure.
                                            long.TryParse(value, out this.fileSize);
                                            break;
                                        case "file-name":
                                            this.filename = value;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }

                        NSArray images = root.TryGetArray("image");
                        if (images != null)
                        {
                            foreach (object obj in images)
                            {
                                NSDictionary node = obj as NSDictionary;
                                if (node != null)
                                {
                                    string name = node.TryGetString("name");
                                    object value = node.TryGetValue("value");

                                    switch (name)
                                    {
                                        case "icon":
                                            break;
                                        case "preview":
                                            // A "preview" value that is not a byte array is
                                            // ignored. A later "preview" or "png-preview" entry
                                            // overwrites an earlier one, so the last one in the
                                            // array wins.
                                            if (value is byte[])
                                            {
                                                this.preview = (byte[])value;
                                            }
                                            break;
                                        case "png-preview":
                                            if (value is byte[])
                                            {
                                                // Only the PNG preview sets a MIME type here; a
                                                // later "uri" entry with a content type still
                                                // replaces it.
                                                this.mimeType = "image/png";
                                                this.preview = (byte[])value;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }

                        // A content type from a "uri" entry overrides any file name taken from
                        // "file-name"; the name becomes id plus the matching extension. The loop
                        // stops at the first entry that yields a non-empty name.
                        NSArray items = root.TryGetArray("uri");

                        if (items != null)
                        {
                            foreach (object obj in items)
                            {
                                NSDictionary node = obj as NSDictionary;
                                if (node != null)
                                {
                                    string content = node.TryGetString("file-content-type");
                                    if(!string.IsNullOrEmpty(content))
                                    {
                                        this.mimeType = content;
                                        this.filename = UnixPath.CombineExtension(id, MimeTypes.ExtensionByMimeType(mimeType));
                                        if (!string.IsNullOrEmpty(this.filename))
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }


                        // These fixups run last, so they apply on top of whichever name the
                        // earlier steps chose. For GIFs the size is the preview length, and it
                        // replaces any "file-size" value.
                        if (this.appName == "GIF")
                        {
                            this.filename = UnixPath.ChangeExtension(this.filename, "gif");
                            if (this.preview != null)
                            {
                                this.fileSize = this.preview.Length;
                            }
                        }
                        else if (this.appName == "Video" && string.IsNullOrEmpty(UnixPath.GetExtensionWithoutDot(this.filename)))
                        {
                            this.filename = UnixPath.ChangeExtension(this.filename, "mp4");
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Loger.Error(ex);
                }
            }

            return false;
        }

        public string AppId
        {
            get { return this.appId; }
        }
        public string AppName
        {
            get { return this.appName; }
        }
        public string Title
        {
            get { return this.title; }
        }
        public string Layout
        {
            get { return this.layout; }
        }
        public string FileName
        {
            get { return this.filename; }
        }
        public string MimeType
        {
            get { return this.mimeType; }
        }
        public long FileSize
        {
            get { return this.fileSize; }
        }
        public byte[] Preview
        {
            get { return this.preview; }
        }
    }
}
