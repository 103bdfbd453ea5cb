namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Attachment record; attachmentId holds the message's ZID column.
    /// </summary>
    public class BaseLineAttachmentRecord : BaseLocalAttachmentRecord
    {
        public int id;

        public string attachmentId;
    }
}
