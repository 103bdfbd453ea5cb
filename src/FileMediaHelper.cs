using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Multimedia;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Wraps one local file and derives its MIME and media type from the name, so thumbnails can
    /// pick an image or a media path.
    /// </summary>
    public sealed class FileMediaHelper
    {
        private FileInfo fileInfo;
        private String fileName;
        private String mimeType;
        private MediaType mediaType;
        /// <summary>
        /// One scheduler shared by every instance, so thumbnail jobs from all files go through it
        /// together.
        /// </summary>
        private static readonly SingleAsyncTaskScheduler thumbnailScheduler = new SingleAsyncTaskScheduler();

        public FileMediaHelper(String fileName)
        {
            // A null name becomes an empty path instead of throwing here.
            this.fileInfo = new FileInfo(fileName ?? String.Empty);
            this.fileName = fileInfo.Name;
            this.mimeType = MimeTypes.MimeTypeByFileName(this.fileName);
            this.mediaType = MediaTypeHelper.MediaTypeByFileName(this.fileName);
        }

        public FileMediaHelper(String fullName, String mimeType)
        {
            this.fileInfo = new FileInfo(fullName ?? String.Empty);
            this.fileName = fileInfo.Name;
            if (String.IsNullOrEmpty(mimeType) && !String.IsNullOrEmpty(fileName))
                mimeType = MimeTypes.MimeTypeByFileName(fileName);
            this.mimeType = mimeType;
            this.mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
        }

        public FileMediaHelper(String fileName, String fullName, String mimeType)
        {
            this.fileInfo = new FileInfo(fullName ?? String.Empty);
            this.fileName = fileName ?? String.Empty;
            // Derives the MIME type from the display name and not from the full path, so the two
            // may have different extensions.
            if (String.IsNullOrEmpty(mimeType))
                mimeType = MimeTypes.MimeTypeByFileName(this.fileName);
            this.mimeType = mimeType;
            this.mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
        }

        public Stream OpenRead()
        {
            return fileInfo.OpenRead();
        }

        public Stream Create()
        {
            return fileInfo.Create();
        }

        /// <summary>
        /// Write truncates or creates the file, and ReadWrite needs the file to exist already. Any
        /// other mode returns null instead of a stream.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            switch (mode)
            {
                case FileStreamAccess.Write:
                    {
                        return fileInfo.Create();
                    }
                case FileStreamAccess.Read:
                    {
                        return fileInfo.OpenRead();
                    }
                case FileStreamAccess.ReadWrite:
                    {
                        return fileInfo.Open(FileMode.Open, FileAccess.ReadWrite);
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, Object userState)
        {
            AsyncTask Task = new FileProvider(fileInfo.FullName).CopyToAsync(storage, completed, userState);
            Task.Start();
            return Task;
        }

        public AsyncTask Put(IFileProvider stream, SyncCompletedHandler completed, Object userState)
        {
            AsyncTask Task = stream.CopyToAsync(new FileConsumer(fileInfo), completed, userState);
            Task.Start();
            return Task;
        }

        public AsyncTask PutSync(IFileProvider stream, SyncCompletedHandler completed, Object userState)
        {
            AsyncTask Task = stream.CopyToAsync(new FileConsumer(fileInfo), completed, userState);
            // Starts the copy with the current thread's IsBackground value, so a background caller
            // gets different start behaviour than Put.
            Task.Start(Thread.CurrentThread.IsBackground);
            return Task;
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, Object userState)
        {
            AsyncTask Task = new AsyncTask(delegate(AsyncTask task, Object us) { return GetThumbnailWorker(task, storage, resolution); }, null, completed, userState);
            // The task is added to the shared scheduler before it starts, so the scheduler sees it
            // before any work runs.
            thumbnailScheduler.Add(Task);
            Task.Start();
            return Task;
        }

        /// <summary>
        /// Returns false when the file is missing, the media type has no thumbnail path, or no
        /// image could be decoded. The destination is only created after a thumbnail exists.
        /// </summary>
        private Boolean GetThumbnailWorker(AsyncTask task, IFileConsumer storage, Size resolution)
        {
            Boolean Retval = false;
            if (fileInfo.Exists)
            {
                ImageFormat thumbnailImageFormat;
                switch (mediaType)
                {
                    case MediaType.Audio:
                    case MediaType.Video:
                        {
                            Byte[] buffer;
                            if (MediaInfoHelper.GetThumbnail(new FileProvider(fileInfo, fileName), resolution, out buffer))
                            {
                                using (Stream destStream = storage.Create(FileOptions.SequentialScan))
                                {
                                    destStream.FixSizeWrite(buffer, 0, buffer.Length);
                                }
                                Retval = true;
                            }
                        }
                        break;
                    case MediaType.Image:
                    case MediaType.Screenshot:
                        {
                            using (Image thumbnailImage = this.GetThumbnailImage(resolution, StretchSizeMode.ToFit, out thumbnailImageFormat))
                            {
                                if (thumbnailImage != null)
                                {
                                    using (Stream destStream = storage.Create(FileOptions.SequentialScan))
                                    {
                                        // A BMP source is saved as PNG, so the thumbnail is not
                                        // written as an uncompressed bitmap.
                                        if (thumbnailImageFormat == ImageFormat.Bmp)
                                            thumbnailImageFormat = ImageFormat.Png;
                                        thumbnailImage.Save(destStream, thumbnailImageFormat);
                                    }
                                    Retval = true;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return Retval;
        }

        public Image GetThumbnailImage(Size resolution)
        {
            return GetThumbnailImage(resolution, StretchSizeMode.ToFit);
        }

        public Image GetThumbnailImage(Size resolution, StretchSizeMode sizeMode)
        {
            ImageFormat thumbnailImageFormat;
            return GetThumbnailImage(resolution, sizeMode, out thumbnailImageFormat);
        }

        public Image GetThumbnailImage(Size resolution, StretchSizeMode sizeMode, out ImageFormat imageFormat)
        {
            // PNG is the default reported format when nothing can be decoded.
            imageFormat = System.Drawing.Imaging.ImageFormat.Png;
            try
            {
                if (fileInfo.Exists)
                {
                    using (Stream fileStream = fileInfo.OpenRead())
                    {
                        // HEIC and HEIF are matched only by exact lowercase MIME strings, and they
                        // need their own decoder because the normal Image.FromStream path is not
                        // used for them.
                        Boolean isHeif = String.Equals(mimeType, "image/heic") || String.Equals(mimeType, "image/heif");
                        Image image;
                        if (isHeif)
                            image = ZALRELIN.Conversion.HEIF.ImageFromStream(fileStream);
                        else
                            image = OSUtils.IsWindows ? Image.FromStream(fileStream, false, false) : Image.FromStream(fileStream);
                        if (image != null)
                        {
                            // A HEIF result is reported as JPEG, since the decoded image has no
                            // usable raw format of its own.
                            imageFormat = isHeif ? System.Drawing.Imaging.ImageFormat.Jpeg : image.RawFormat;
                            // The stretched copy is returned and the source image is disposed
                            // before the file stream closes.
                            using (image)
                                return ImageUtils.StretchImage(image, resolution, sizeMode, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.Write("GetThumbnailImage Error:", e);
            }
            return null;
        }
    }
}
