namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Stored attachment record keyed by an integer id.
    /// </summary>
    public class BaseKikMsgAttachmentRecord : BaseLocalAttachmentRecord
    {
        public int id;

        public BaseKikMsgAttachmentRecord()
            : base()
        {
        }
    }


}
