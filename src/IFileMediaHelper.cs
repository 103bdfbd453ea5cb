using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device {
    /// <summary>
    ///Helper class for IFileMedia
    /// </summary>
    /// <seealso cref="T:ZALRELIN.Device.IFileMedia"/>
    public static class IFileMediaHelper {
        /// <summary>
        ///Reads data from the device file to the specified file path asynchronously using the completion callbacks and event
        /// </summary>
        /// <param name="This"></param>
        /// <param name="destPath">Receives the file path to store the device file</param>
        /// <param name="completed">Callbacks to be invoked by the library with all the parameters necessary to complete asynchronous task execution</param>
        /// <param name="userState">User state corresponding to this asynchronous task</param>
        /// <returns></returns>
        public static IAsyncTask Read(this IFileMedia This, string destPath, SyncCompletedHandler completed, object userState) {
            // destPath is wrapped in a FileConsumer, which Get writes the device item into.
            return This.Get(new FileConsumer(destPath), completed, userState);
        }

        /// <summary>
        ///Reads data from the device file to the specified data stream asynchronously using the completion callbacks and event
        /// </summary>
        /// <param name="stream">Receives the data stream to store the device file</param>
        /// <param name="completed">Callbacks to be invoked by the library with all the parameters necessary to complete asynchronous task execution</param>
        /// <param name="userState">User state corresponding to this asynchronous task</param>
        /// <returns></returns>
        /// <param name="This"></param>
        [Obsolete("Use Get instead.")]
        public static IAsyncTask Read(this IFileMedia This, Stream stream, SyncCompletedHandler completed, object userState) {
            return This.Get(new StreamConsumer(stream), completed, userState);
        }

        /// <summary>
        ///Writes data to the device file from the specified file asynchronously using the completion callbacks and event
        /// </summary>
        /// <param name="sourcePath">Receives the file path which to read the data to write to the device file</param>
        /// <param name="completed">Callbacks to be invoked by the library with all the parameters necessary to complete asynchronous task execution</param>
        /// <param name="userState">User state corresponding to this asynchronous task</param>
        /// <returns></returns>
        /// <param name="This"></param>
        public static IAsyncTask Write(this IFileMedia This, string sourcePath, SyncCompletedHandler completed, object userState) {
            // The local file is read through a FileProvider when Put runs.
            return This.Put(new FileProvider(sourcePath), completed, userState);
        }

        /// <summary>
        ///Writes data to the device file from the specified data stream asynchronously using the completion callbacks and event
        /// </summary>
        /// <param name="stream">Receives the data stream to read the data to write to the device file</param>
        /// <param name="completed">Callbacks to be invoked by the library with all the parameters necessary to complete asynchronous task execution</param>
        /// <param name="userState">User state corresponding to this asynchronous task</param>
        /// <returns></returns>
        /// <param name="This"></param>
        [Obsolete("Use Put instead.")]
        public static IAsyncTask Write(this IFileMedia This, Stream stream, SyncCompletedHandler completed, object userState) {
            return This.Put(new StreamProvider(stream), completed, userState);
        }

        /// <summary>
        ///Gets/downloads the device file thumbnail data to the specified data stream asynchronously using the completion callbacks and event
        /// </summary>
        /// <param name="destStream">Receives the data stream to store the device file thumbnail</param>
        /// <param name="resolution">The resolution of the thumbnail to get from device.</param>
        /// <param name="completed">Callbacks to be invoked by the library with all the parameters necessary to complete asynchronous task execution</param>
        /// <param name="userState">User state corresponding to this asynchronous task</param>
        /// <returns></returns>
        /// <param name="This"></param>
        [Obsolete("Use IStreamStorage instead.")]
        public static IAsyncTask GetThumbnail(this IFileMedia This, Stream destStream, Size resolution, SyncCompletedHandler completed, object userState) {
            // The cast throws InvalidCastException when the media does not implement
            // IThumbnailMedia, before any task is created.
            return ((IThumbnailMedia)This).GetThumbnail(new StreamConsumer(destStream), resolution, completed, userState);
        }

        /// <summary>
        ///Sets/uploads new thumbnail to device file asynchronously using the completion callbacks and event
        /// </summary>
        /// <param name="sourceStream">Receives the data stream to read the data to write new thumbnail</param>
        /// <param name="completed">Callbacks to be invoked by the library with all the parameters necessary to complete asynchronous task execution</param>
        /// <param name="userState">User state corresponding to this asynchronous task</param>
        /// <returns></returns>
        /// <param name="This"></param>
        public static IAsyncTask SetThumbnail(this IFileMedia This, Stream sourceStream, SyncCompletedHandler completed, object userState) {
            // Same cast as GetThumbnail: media without IThumbnailMedia throws
            // InvalidCastException.
            return ((IThumbnailMedia)This).SetThumbnail(new StreamProvider(sourceStream), completed, userState);
        }
    }
}
