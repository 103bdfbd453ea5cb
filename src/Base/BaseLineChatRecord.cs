namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Chat row as read by LineDB: id is Z_PK of ZCHAT, and mid is ZMID.
    /// </summary>
    public class BaseLineChatRecord : BaseMsgThreadRecord
    {
        public int id;

        public string mid;
    }
}
