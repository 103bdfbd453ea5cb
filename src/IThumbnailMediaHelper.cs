/*
 * Lets a caller fetch a thumbnail straight into its own stream by wrapping that stream in a
 * StreamConsumer for the media's GetThumbnail.
 */
namespace ZALRELIN.Device
{
    using System.IO;
    using System.Drawing;
    using ZALRELIN.Common;

    public static class IThumbnailMediaHelper
    {
        public static IAsyncTask GetThumbnail(this IThumbnailMedia This, Stream destStream, Size resolution, SyncCompletedHandler completed, object userState) 
        {
            return This.GetThumbnail(new StreamConsumer(destStream), resolution, completed, userState);
        }
    }
}
