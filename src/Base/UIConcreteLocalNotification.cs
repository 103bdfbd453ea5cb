/*
 * Supplies a fixed coder class name while encoding and decoding nothing, so instances carry no
 * data.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    class UIConcreteLocalNotification : INSCoderable
    {
        public string ClassName
        {
            get { return "UIConcreteLocalNotification"; }
        }

        public void EncodeWithCoder(INSCoder coder)
        {
        }

        public void InitWithCoder(INSCoder decoder)
        {
        }
    }
}
