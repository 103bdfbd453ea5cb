using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A call read from a call log store (ICallLogDB.GetItems); it is saved through the store's
    /// UpdateCallItem, not by itself.
    /// </summary>
    class IOSCallItem : BaseCalllog<BaseCalllogRecord>
    {
        public IOSCallItem()
        {
        }

        public IOSCallItem(BaseCalllogRecord record)
            : base(record)
        {
        }

        public override IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }
    }
}
