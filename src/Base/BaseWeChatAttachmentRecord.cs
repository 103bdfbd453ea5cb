using ZALRELIN.Device.Base;
using ZALRELIN.Localization;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Attachment record that adds a numeric id to the local attachment fields.
    /// </summary>
    public class BaseWeChatAttachmentRecord : BaseLocalAttachmentRecord
    {
        public int id;
    }
}
