using System;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Sequential layout for interop; pAttachCT is a native pointer and needs unsafe code to read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AttachmentInfo
    {
        public CUTF8String Type;
        public unsafe AttachmentContent* pAttachCT;
    }

    /// <summary>
    /// Field order and sizes must match the native structure; the file path length is stored as a
    /// 32-bit int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AttachmentContent
    {
        public SMS_ATTACHMENT_CONTENT_TYPE eType;
        public CUTF8String Content;
        public CUTF8String FilePath;
        public CUTF8String SrcFilePath;
        public Int32 uFilePathLen;
        public ByteBool bNeedRevolve;
    }

    /// <summary>
    /// Picture is a native pointer and may point to native memory.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(LayoutKind.Sequential)]
    internal struct DRAppContactName
    {
        public CUTF8String Name;		// Contact Name that appear in SMS UI
        public CUTF8String Number;	// Contact Number
        public unsafe DRPicAttachment* Picture;
    }
}
