using ZALRELIN.Common;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Values are fixed by explicit assignment.
    /// </summary>
    internal enum BKMARKTYPE
    {
        Bookmark = 0,
        History = 1,
    }

    internal enum CHATTYPE
    {
        Unknown = 0,
        Normal = 1,
        Broadcast = 2,
        Public = 3,
    }

    //Content Types
    public enum DRAttachmentType
    {
        Unknown = 0,
        Image = 1,
        Video = 2,
        Audio = 3,
        Document = 4,
    }
}
