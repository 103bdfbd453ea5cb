/*
 * Holds a preview image that can come from one of four places: raw bytes, a thumbnail file, the
 * full original file, or a URL. It hands the image out as a System.Drawing Image, or writes it
 * into a file consumer through an async task. Every reader checks these places in the same order:
 * bytes, thumbnail file, original, then URL. Once a URL is downloaded, the cached file is stored
 * in thumbnailSource, so later calls read that file instead of downloading again. SetThumbnail
 * fills the byte field, which then wins over every other place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 一般的预览图片表示
    /// </summary>
    public class BaseThumbnailImage : IThumbnailImage
    {
        /// <summary>
        /// Read as-is, without scaling. After a URL download it is replaced with the downloaded
        /// cache file.
        /// </summary>
        IFileProvider thumbnailSource;
        /// <summary>
        /// The full-size original. It is the only file that gets shrunk to the requested
        /// resolution.
        /// </summary>
        IFileProvider source;
        /// <summary>
        /// Checked first everywhere. It is set by the byte constructor, the copy constructor, or
        /// SetThumbnailWorker.
        /// </summary>
        byte[] thumbnaildata;
        /// <summary>
        /// Used only when no other place is present. Each use may start a blocking download.
        /// </summary>
        Uri thumbnailUrl;

        #region 构造函数

        public BaseThumbnailImage(Uri thumbnailUrl)
        {
            this.thumbnailUrl = thumbnailUrl;
        }

        /// <summary>
        /// A null or empty path leaves the matching field null, so that place is skipped in every
        /// later check.
        /// </summary>
        public BaseThumbnailImage(string thumbnailPath, string path = null)
        {
            if (!string.IsNullOrEmpty(thumbnailPath))
            {
                this.thumbnailSource = FileProvider.FromFile(thumbnailPath);
            }
            if (!string.IsNullOrEmpty(path))
            {
                this.source = FileProvider.FromFile(path);
            }
        }

        public BaseThumbnailImage(IFileProvider thumbnailSource, IFileProvider source = null)
        {
            this.thumbnailSource = thumbnailSource;
            this.source = source;
        }

        public BaseThumbnailImage(byte[] thumbnaildata)
        {
            this.thumbnaildata = thumbnaildata;
        }

        /// <summary>
        /// Asks the other image for a 256x256 thumbnail and waits on the task before copying the
        /// result into thumbnaildata. If the task fails or writes nothing, every field stays null
        /// and Exists is false.
        /// </summary>
        public BaseThumbnailImage(IThumbnailImage image)
        {
            using (var destStream = new MemoryStreamConsumer())
            {
                if (image.GetThumbnail(destStream, new Size(256, 256), null, null).WaitDone() && destStream.Length > 0)
                {
                    using (var iconStream = destStream.OpenRead())
                    {
                        var length = (int)iconStream.Length;
                        thumbnaildata = new byte[length];
                        iconStream.FixSizeRead(thumbnaildata, 0, length);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Shrinks only when the width or the height is over the limit; otherwise it returns the
        /// same instance. For example, 800x600 against 256x256 is stretched, while 200x100 comes
        /// back untouched. Callers compare references to see whether a new image was made.
        /// </summary>
        private Image StretchImage(Image image, Size resolution, StretchSizeMode mode)
        {
            if (image.Size.Width > resolution.Width || image.Height > resolution.Height)
            {
                return ImageUtils.StretchImage(image, resolution, mode, false);
            }
            return image;
        }

        /// <summary>
        /// The image in a memory copy of the stream; the copy stays open for the image's life, so
        /// the caller may close the stream.
        /// </summary>
        private static Image ImageFromCopy(Stream stream)
        {
            var imageStream = new MemoryStream();
            stream.CopyTo(imageStream);
            return Image.FromStream(imageStream);
        }

        #region IThumbnailImage 成员

        /// <summary>
        /// Sources are tried in order: raw bytes, thumbnail file, original (scaled), then URL
        /// download. Returns null when all are missing. GDI+ reads an image's stream for as long
        /// as the image lives, so each image gets a memory stream that is left open.
        /// </summary>
        public System.Drawing.Image GetThumbnailImage(Size resolution)
        {
            if (thumbnaildata != null && thumbnaildata.Length > 0)
            {
                // The raw bytes are decoded as they are, whatever resolution was asked for.
                return Image.FromStream(new MemoryStream(thumbnaildata));
            }
            else if (thumbnailSource != null && thumbnailSource.Exists)
            {
                using (var thumbnailStream = thumbnailSource.OpenRead())
                {
                    // The thumbnail file is not scaled either; the memory copy lets the file
                    // stream close here.
                    return ImageFromCopy(thumbnailStream);
                }
            }
            else if (source != null && source.Exists)
            {
                using (var sourceStream = source.OpenRead())
                {
                    var image = ImageFromCopy(sourceStream);
                    // Only this branch applies the resolution.
                    return StretchImage(image, resolution, StretchSizeMode.PreserveAspectRatio);
                }
            }
            else if (thumbnailUrl != null)
            {
                // The target file name comes from the thumbnail cache folder and the URL text. Run
                // blocks this caller until the download ends.
                var task = new ZALRELIN.Tasks.Download.DownloadFileTask(ZALRELIN.Configuration.BaseConfig.Instance.Working.GetCachedFileName(ZALRELIN.Configuration.BaseConfig.Instance.Working.ThumbnailCachePath, this.thumbnailUrl.OriginalString), this.thumbnailUrl.OriginalString);
                if (task.Run())
                {
                    // Storing the cache file here makes the next call take the thumbnail-file
                    // branch rather than download again.
                    this.thumbnailSource = FileProvider.FromFile(task.DestFileName);
                    if (this.thumbnailSource.Exists)
                    {
                        using (var thumbnailStream = thumbnailSource.OpenRead())
                        {
                            return ImageFromCopy(thumbnailStream);
                        }
                    }
                }
            }

            // Reached when no place is present, the download fails, or the downloaded file is
            // missing.
            return null;
        }


        #endregion

        #region IThumbnailMedia 成员

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Runs GetThumbnailWorker with storage and resolution as its arguments; the result
            // reaches completed along with userState.
            return AsyncTask.NewTask<IFileConsumer, Size>(string.Empty, GetThumbnailWorker, storage, resolution, completed, userState);
        }

        bool GetThumbnailWorker(AsyncTask task, IFileConsumer storage, Size resolution)
        {
            bool succeed = false;
            if (thumbnaildata != null)
            {
                // The stored bytes are written verbatim, with no decoding or scaling.
                using (var destStream = storage.Create())
                {
                    destStream.FixSizeWrite(thumbnaildata, 0, thumbnaildata.Length);
                }

                succeed = true;
            }
            else if (thumbnailSource != null && thumbnailSource.Exists)
            {
                using (var thumbnailStream = thumbnailSource.OpenRead())
                {
                    using (var destStream = storage.Create())
                    {
                        // A byte-for-byte copy, so the output keeps the file's own format and
                        // size.
                        thumbnailStream.CopyTo(destStream);
                    }
                }

                succeed = true;
            }
            else if (source != null && source.Exists)
            {
                using (var sourceStream = source.OpenRead())
                {
                    // Decoded straight from the file stream. That stream stays open for the whole
                    // use of the image, so no memory copy is needed.
                    using (var image = global::System.Drawing.Image.FromStream(sourceStream))
                    {
                        using (var destStream = storage.Create())
                        {
                            var newimage = StretchImage(image, resolution, StretchSizeMode.PreserveAspectRatio);
                            // A different instance means the image was shrunk, and it is saved as
                            // PNG. Otherwise the image is saved with its own RawFormat.
                            if (newimage != image)
                            {
                                newimage.Save(destStream, global::System.Drawing.Imaging.ImageFormat.Png);
                            }
                            else
                            {
                                image.Save(destStream, image.RawFormat);
                            }
                        }
                    }
                }
                succeed = true;
            }
            else if (this.thumbnailUrl != null)
            {
                // The same cache download as in GetThumbnailImage. Here, though, the downloaded
                // image is scaled to the resolution, unlike the file branch above.
                var dtask = new ZALRELIN.Tasks.Download.DownloadFileTask(ZALRELIN.Configuration.BaseConfig.Instance.Working.GetCachedFileName(ZALRELIN.Configuration.BaseConfig.Instance.Working.ThumbnailCachePath, this.thumbnailUrl.OriginalString), this.thumbnailUrl.OriginalString);
                if (dtask.Run())
                {
                    this.thumbnailSource = FileProvider.FromFile(dtask.DestFileName);
                    if (this.thumbnailSource.Exists)
                    {
                        using (var thumbnailStream = thumbnailSource.OpenRead())
                        using (var image = global::System.Drawing.Image.FromStream(thumbnailStream))
                        using (var destStream = storage.Create())
                        {
                            var newimage = StretchImage(image, resolution, StretchSizeMode.PreserveAspectRatio);
                            if (newimage != image)
                            {
                                newimage.Save(destStream, global::System.Drawing.Imaging.ImageFormat.Png);
                            }
                            else
                            {
                                image.Save(destStream, image.RawFormat);
                            }
                        }
                        // Success is reported only when the downloaded file exists. A failed Run
                        // leaves succeed false.
                        succeed = true;
                    }
                }
            }

            return succeed;
        }


        IAsyncTask IThumbnailMedia.SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            // An explicit interface member, so it can only be called through an IThumbnailMedia
            // reference.
            return AsyncTask.NewTask<IFileProvider>(string.Empty, SetThumbnailWorker, source, completed, userState);
        }

        bool SetThumbnailWorker(AsyncTask task, IFileProvider storage)
        {
            bool succeed = false;
            // Accepts only sources from 1 to 4,194,303 bytes long. A null, empty or larger source
            // returns false and leaves the current thumbnail unchanged.
            if (storage != null && storage.Length > 0 && storage.Length < 4194304)
            {
                using (var stream = storage.OpenRead())
                {
                    var length = (int)stream.Length;
                    thumbnaildata = new byte[length];
                    // Since bytes are checked first, these stored bytes now take precedence over
                    // every file and URL in later calls.
                    stream.FixSizeRead(thumbnaildata, 0, length);
                }

                succeed = true;
            }
            return succeed;
        }
        #endregion

        #region IFileSystemInfoExists 成员

        /// <summary>
        /// Follows the same order as the readers, but never touches the network.
        /// </summary>
        public bool Exists
        {
            get
            {
                bool exist = false;
                if (thumbnaildata != null && thumbnaildata.Length > 0)
                {
                    exist = true;
                }
                else if (thumbnailSource != null && thumbnailSource.Exists)
                {
                    exist = true;
                }
                else if (source != null && source.Exists)
                {
                    exist = true;
                }
                else if (thumbnailUrl != null)
                {
                    // For a URL, only the form of the string is checked. True does not mean a
                    // later download will succeed.
                    exist = this.thumbnailUrl.IsWellFormedOriginalString();
                }

                return exist;
            }
        }

        #endregion
    }
}
