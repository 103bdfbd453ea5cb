using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    internal interface IBaseIOSSmsItem : IIOSSmsItem
    {
        IBaseIOSSmsThread Thread { get; }
        byte[] AttachmentInfo { get; }
        /// <summary>
        /// On success the out parameters give the local file, the preview file, the extension and
        /// whether the preview must be flipped.
        /// </summary>
        bool DevicePathToLocalPath(string localRootPath, string path, bool useHashFileName, bool isReceive, out string localPath, out string previewPath, out string extension, out bool needFlipPreview);
        int ThreadId { get; set; }
        byte[] AttributedBody { get; set; }
    }
}
