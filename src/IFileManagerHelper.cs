/*
 * Extension overloads that wrap a local path or stream and pass it to the file manager's transfer,
 * thumbnail or hash methods. Path-based overloads wrap it with FileProvider or FileConsumer, and
 * stream-based ones with StreamProvider or StreamConsumer. Each returns the manager's task
 * unchanged.
 */
namespace ZALRELIN.Device
{
    using System;
    using System.IO;
    using ZALRELIN.Common;
    using System.Drawing;
    using System.Security.Authentication;

    public static class IFileManagerHelper
    {
        ///<param name="sourcePath">file full local path</param>
        ///<param name="destPath">file full device path</param>
        public static IAsyncTask WriteFile(this IFileManager This, string destPath, string sourcePath, SyncCompletedHandler completed, object userState)
        {
            // Makes the same call as the PutFile path overload below, so both names lead to
            // PutFile.
            return This.PutFile(destPath, new FileProvider(sourcePath), completed, userState);
        }

        ///<param name="sourcePath">file full local path</param>
        ///<param name="destPath">file full device path</param>
        public static IAsyncTask PutFile(this IFileManager This, string destPath, string sourcePath, SyncCompletedHandler completed, object userState)
        {
            return This.PutFile(destPath, new FileProvider(sourcePath), completed, userState);
        }
        
        [Obsolete("Use PutFile instead.")]
        public static IAsyncTask WriteFile(this IFileManager This, string destPath, Stream sourceStream, SyncCompletedHandler completed, object userState) {
            // Obsolete stream form; the StreamProvider reads the data from the caller's stream.
            return This.PutFile(destPath, new StreamProvider(sourceStream), completed, userState);
        }
        
        [Obsolete("Use GetFile instead.")]
        public static IAsyncTask ReadFile(this IFileManager This, string deviceFile, Stream destStream, SyncCompletedHandler completed, object userState)
        {
            return This.GetFile(deviceFile, new StreamConsumer(destStream), completed, userState);
        }
       
        public static IAsyncTask ReadFile(this IFileManager This, string deviceFile, string destPath, SyncCompletedHandler completed, object userState)
        {
            // Identical to the GetFile path overload, which wraps the destination in a
            // FileConsumer in the same way.
            return This.GetFile(deviceFile, new FileConsumer(destPath), completed, userState);
        }

        public static IAsyncTask GetFile(this IFileManager This, string deviceFile, string destPath, SyncCompletedHandler completed, object userState)
        {
            return This.GetFile(deviceFile, new FileConsumer(destPath), completed, userState);
        }

        public static IAsyncTask GetThumbnail(this IFileManager This, Stream destStream, string deviceFile,
            Size resolution, SyncCompletedHandler completed, object userState)
        {
            return This.GetThumbnail(new StreamConsumer(destStream), deviceFile, resolution, completed, userState);
        }

        public static string GetFileMD5(this IFileManager This, string path)
        {
            // Asks GetFileHash for the Md5 algorithm; the format of the returned string comes from
            // that method.
            return This.GetFileHash(path, HashAlgorithmType.Md5);
        }
    }
}
