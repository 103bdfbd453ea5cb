namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Message row; isAttachment is true for any content type other than 0.
    /// </summary>
    public class BaseLineMessageRecord : BaseMsgItemRecord
    {
        public int id;

        public byte[] contentdata;

        public int status;

        public int readcount;
        
        public double latitude;

        public double longitude;

        public string attachmentid;

        public bool isAttachment;
    }
}
