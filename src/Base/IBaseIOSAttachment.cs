using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Index is read-only, while Path and Guid can be set after the attachment is created.
    /// </summary>
    internal interface IBaseIOSAttachment : IIOSAttachment
    {
        IBaseIOSSmsItem SmsItem { get; }
        int Index { get; }
        string Path { get; set; }
        string Guid { get; set; }
    }
}
