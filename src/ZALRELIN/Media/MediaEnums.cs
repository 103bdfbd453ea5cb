using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of a media item or attachment. Names the readers use for the same kind share a value.
    /// </summary>
    public enum MediaType
    {
        None = 0,
        Unknown = None,
        Unknow = None,
        unknown = None,
        Audio = 1,
        Video = 2,
        video = Video,
        Text = 3,
        /// <summary>MediaType_Photo = 0x04</summary>
        Picture = 4,
        Image = Picture,
        image = Picture,
        Photo = Picture,
        Screenshot = 5,
        Recording = 6,
        Multiple = 7,
        Document = 8,
        Location = 9,
        Loc = Location,
        Geo = Location,
        Contact = 10,
        Vcard = Contact,
        vCard = Contact,
        Emotion = 11,
        Emoji = Emotion,
        AnimatedEmoji = 12,
        Link = 13,
        CallHistory = 14,
        Schedule = 15,
        VirusText = 16,
        Other = 17,
        OTHER = Other,
        /// <summary>An iMessage app's balloon payload (SMSDB6 BalloonMediaType).</summary>
        pluginPayloadAttachment = 16384,
    }

    [Flags]
    public enum MediaAttributes
    {
        None = 0,
        MediaAttribute_Unknown0 = 1 << 0,
        MediaAttribute_IsPhoto = 1 << 1,
        MediaAttribute_VisibleInPhotoRoll = 1 << 2,
        MediaAttribute_IsNotLive = 1 << 3,
        MediaAttribute_Unknown8 = 1 << 8,
        MediaAttribute_Unknown9 = 1 << 9,
        Device = 1 << 16,
        File = 1 << 17,
        Compilation = 1 << 18,
        WantCache = 1 << 19,
    }

    public enum MediaCategoryType
    {
        None = 0,
        IOS = 1,
    }

    public enum MediaFolderKind
    {
        All = 0,
        Camera,
        User,
        Virtual,
        Dynamic,
        Real,
    }

    public enum MediaFolderCategory
    {
        All = 0,
        Camera,
        PhotoLib,
        Library,
        MyStream,
        ShareStream,
        RecentlyDeleted,
        Hidden,
        RecentBurst,
        SmartAlbum,
        RegularAlbum,
        VirtualAlbum,
        Notes,
        ContainerRootNotesLocal,
        ContainerRootNotesIcloud,
        iCloudCamera,
        iCloudShareAlbum,
    }

    /// <summary>
    /// Where a media item is kept.
    /// </summary>
    public enum StoreMedium
    {
        Unknown = 0,
        Memory,
        Device,
        Mobile,
        PhoneStorage,
        Internal,
        AppSpecific,
    }

    public enum AttachmentDataType
    {
        Text,
        Data,
    }

    /// <summary>
    /// How a file stream is opened: Write creates or truncates, ReadWrite needs the file to exist.
    /// </summary>
    public enum FileStreamAccess
    {
        Read,
        Write,
        ReadWrite,
    }

    public enum FileSystemType
    {
        File,
        MetaDir,
    }

    public enum FileLinkType
    {
        None,
        Symbolic,
        Hard,
    }

    /// <summary>
    /// ToFit keeps the aspect ratio inside the bounds, PreserveAspectRatio likewise, Enlarge also
    /// scales a smaller image up to the bounds.
    /// </summary>
    public enum StretchSizeMode
    {
        ToFit,
        PreserveAspectRatio,
        Enlarge,
    }
}

namespace ZALRELIN.Common
{
    public enum StreamBufferedLevel
    {
        None = 0,
        Full,
    }
}
