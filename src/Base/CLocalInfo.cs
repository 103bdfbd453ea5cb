using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Login info stored through INSCoder under keys equal to the field names. ClassName must stay
    /// "CLocalInfo" to match the stored class name.
    /// </summary>
    internal sealed class CLocalInfo : INSCoderable
    {
        public string CurUsrName;
        public string LastLoginName;
        public string LastPhoneNumber;
        public string LastNickName;
        public string LastUserName;

        public void EncodeWithCoder(INSCoder coder)
        {
            coder.EncodeString("CurUsrName", CurUsrName);
            coder.EncodeString("LastLoginName", LastLoginName);
            coder.EncodeString("LastPhoneNumber", LastPhoneNumber);
            coder.EncodeString("LastNickName", LastNickName);
            coder.EncodeString("LastUserName", LastUserName);
        }

        /// <summary>
        /// Key names must match those in EncodeWithCoder, or the fields come back unset on decode.
        /// </summary>
        public void InitWithCoder(INSCoder decoder)
        {
            CurUsrName = decoder.DecodeString("CurUsrName");
            LastLoginName = decoder.DecodeString("LastLoginName");
            LastPhoneNumber = decoder.DecodeString("LastPhoneNumber");
            LastNickName = decoder.DecodeString("LastNickName");
            LastUserName = decoder.DecodeString("LastUserName");
        }

        public string ClassName
        {
            get { return "CLocalInfo"; }
        }
    }
}
