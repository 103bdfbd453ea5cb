using ZALRELIN.Localization;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Chat thread record whose id is a string, unlike the numeric ids of the other records.
    /// </summary>
    public class BaseWeChatChatRecord : BaseMsgThreadRecord
    {
        public string id;
        public string strres;
        public byte[] byres;
        public string[] chatImage;
        public string contactId;
    }

    /// <summary>
    /// Message record located by table id and local id, plus the server id.
    /// </summary>
    public class BaseWeChatMsgRecord : BaseMsgItemRecord
    {
        public int tableid;
        public int localid;
        public long serverid;
    }
}
