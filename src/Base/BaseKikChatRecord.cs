namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Stored chat record with its integer id, flag and last message id.
    /// </summary>
    public class BaseKikChatRecord : BaseMsgThreadRecord
    {
        public int id;
        public int flag;
        public int lastmsgid;

        public BaseKikChatRecord()
            : base()
        {
        }
    }


}
