/*
 * Adds sync identifiers and thumbnail access to the shared bookmark type for iOS bookmark records.
 * The thumbnail is the icon byte array held on the record. GetThumbnail writes those bytes out to
 * a caller-supplied file consumer. SetThumbnail replaces them with the full contents of a file
 * provider. Both run their work on an AsyncTask that is started before it is returned, and the
 * worker's bool becomes the task's result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ZALRELIN.Localization;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Bookmark Base Class of IOS.
    /// </summary>
    /// <typeparam name="T">website  record.</typeparam>
    public class BaseIOSBookmark<T> : BaseBookmark<T>, IThumbnailMedia
       where T : BaseIOSBookmarkRecord, new()
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public BaseIOSBookmark()
        {
        }

        /// <summary>
        /// 通过记录构造对象
        /// </summary>
        /// <param name="record"></param> 
        public BaseIOSBookmark(T record)
            : base(record)
        {
        }

        #region IBookmark Members

        /// <summary>
        /// 书签同步ID
        /// </summary>
        public string SyncId
        {
            get { return Record.syncId; }
            set { Record.syncId = value; }
        }

        /// <summary>
        /// 书签父级同步ID
        /// </summary>
        public string ParentSyncId
        {
            get { return Record.parentSyncId; }
            set { Record.parentSyncId = value; }
        }

        #endregion

        #region IThumbnailMedia Members

        /// <summary>
        /// 获取缩略图
        /// </summary>
        /// <param name="storage">目标</param>
        /// <param name="resolution">分辨率</param>
        /// <param name="completed">完成回调</param>
        /// <param name="userState">用户状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // The task is already started when the caller gets it, so the worker may be running or
            // done by the time the caller attaches to it.
            var task = AsyncTask.NewTask(string.Empty, GetThumbnailWorker, storage, resolution, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Returns false without calling storage.Create when the record has no icon or an empty
        /// one. It returns true only when every byte is written. For example, a 512-byte icon needs
        /// FixSizeWrite to report 512.
        /// </summary>
        private bool GetThumbnailWorker(AsyncTask task, IFileConsumer storage, Size resolution)
        {
            bool result = false;

            var icon = this.Record.icon;
            if (icon != null && icon.Length > 0)
            {
                using (Stream dest = storage.Create(FileOptions.SequentialScan))
                {
                    result = StreamHelper.FixSizeWrite(dest, icon, 0, icon.Length) == icon.Length;
                }
            }

            return result;
        }

        /// <summary>
        /// 设置缩略图
        /// </summary>
        /// <param name="source">源</param>
        /// <param name="completed">完成回调</param>
        /// <param name="userState">用户状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            var task = AsyncTask.NewTask(string.Empty, SetThumbnailWorker, source, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Reads the whole source into memory and replaces the record's icon with it. The previous
        /// icon is kept only if opening or copying throws before the assignment.
        /// </summary>
        private bool SetThumbnailWorker(AsyncTask task, IFileProvider source)
        {
            bool result = false;
            using (MemoryStream dest = new MemoryStream())
            {
                using (var src = source.OpenRead(FileOptions.SequentialScan))
                {
                    StreamHelper.CopyTo(src, dest);
                    this.Record.icon = dest.ToArray();
                    result = true;
                }
            }
            return result;
        }

        #endregion
    }
}
