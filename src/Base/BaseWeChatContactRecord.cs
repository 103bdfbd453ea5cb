using ZALRELIN.Device.Base;
using ZALRELIN.Localization;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Raw contact row. The byte arrays hold encoded blobs that are kept as-is and not parsed here.
    /// </summary>
    public class BaseWeChatContactRecord : DataRecord
    {
        public int id;
        public int leveltype;

        public string username;
        public string wechatid;
        public string name;
        public string alias;
        public string description;
        public WechatContactType type;
        public string[] headimages;

        public string[] numbers;
        public MsgNumberList names;
        public int flag;
        public int imgstatus;
        public string encodename;

        public byte[] localcontact;
        public byte[] othercontact;
        public byte[] remarkcontact;
        public byte[] byheadimage;
        public byte[] profile;
        public byte[] social;
        public byte[] chatroom;
        public byte[] brand;
    }
}
