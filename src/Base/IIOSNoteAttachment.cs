namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// UID identifies the note attachment.
    /// </summary>
    internal interface IIOSNoteAttachment
    {
        string UID { get; }
    }
}
