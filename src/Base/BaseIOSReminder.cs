/*
 * Reminder item over a BaseIOSReminderRecord. IsFlagged, UID and UUID read and write the record's
 * isflag, uid and uuid fields directly, so a change exists only in the record until the store
 * writes it. Everything else comes from BaseReminder. Saving the item on its own through
 * IMobileItemSync throws NotSupportedException.
 */
namespace ZALRELIN.Device.Base
{
    using ZALRELIN.Common;

    internal class BaseIOSReminder : BaseReminder<BaseIOSReminderRecord>, IIOSReminder, IReminder, IMobileItemSync, IRenamableTitledObject, ITitledObject, ITimeObject, IDataItem, IRecoveryDataItem, IIntIdKeyDataItem
    {
        public BaseIOSReminder()
        {
        }

        public BaseIOSReminder(BaseIOSReminderRecord record) : base(record)
        {
        }

        public bool IsFlagged
        {
            get
            {
                return base.Record.isflag;
            }
            set
            {
                base.Record.isflag = value;
            }
        }

        public string UID
        {
            get
            {
                return base.Record.uid;
            }
            set
            {
                base.Record.uid = value;
            }
        }

        public string UUID
        {
            get
            {
                return base.Record.uuid;
            }
            set
            {
                base.Record.uuid = value;
            }
        }

        /// <summary>
        /// A reminder is written through its store (IReminderDB.UpdateItem), not on its own.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new System.NotSupportedException();
        }
    }
}
