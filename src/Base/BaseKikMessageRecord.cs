using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Stored message record adding id, flags, status, receive time, system state and uid fields.
    /// </summary>
    public class BaseKikMessageRecord : BaseMsgItemRecord
    {
        public int id;
        public int flag;
        public int status;
        public DateTime recvtime;
        public int systemstate;
        public string uid;

        public BaseKikMessageRecord()
            : base()
        {
        }
    }


}
