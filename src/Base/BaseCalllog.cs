/*
 * Wraps a call-log record as a data item whose properties all read or write the typed record, with
 * number, contact id, contact name and head image stored in the record's number info object. Equal
 * compares the call-identifying fields against a raw record, and Assign copies from any other call
 * item. Whenever the item changes, OnLoadName is re-attached to the current record's number info
 * so subclasses are told when that info is initialised. Saving is left to subclasses.
 */
using System;

namespace ZALRELIN.Device.Base
{
    public abstract class BaseCalllog<T> : DataItem<T>, ICallItem
        where T : BaseCalllogRecord, new()
    {
        public BaseCalllog()
        {
        }

        public BaseCalllog(T record)
            : base(record)
        {
        }

        /// <summary>
        /// Compares number and location through StringUtils.EqualsIgnoreNull, and time, duration,
        /// call type and extended call type by value. Id, UID, Read, ServiceProvider and contact
        /// fields are not compared, so entries differing only in those count as equal. record must
        /// not be null, since its fields are read directly.
        /// </summary>
        public bool Equal(T record)
        {
            return StringUtils.EqualsIgnoreNull(this.Number, record.number) &&
                this.Time == record.time &&
                StringUtils.EqualsIgnoreNull(this.Location, record.location) &&
                this.Duration == record.duration &&
                this.CallType == record.calltype &&
                this.ExtCallType == record.extcalltype;
        }

        public abstract IAsyncTask Save(SyncItemCompletedHandler callback, object userState);

        /// <summary>
        /// Sources that are not an ICallItem are ignored without error. Id, ContactId, ContactName
        /// and HeadImage are not copied.
        /// </summary>
        public void Assign(object source)
        {
            ICallItem item = source as ICallItem;
            if (item != null)
            {
                Number = item.Number;
                Time = item.Time;
                Duration = item.Duration;
                CallType = item.CallType;
                Read = item.Read;
                Location = item.Location;
                ServiceProvider = item.ServiceProvider;
                ExtCallType = item.ExtCallType;
                UID = item.UID;
            }
        }

        #region 从身份标识取联系人信息
        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);

            // Each change other than None removes the handler and then adds it, so repeated
            // changes leave this item with one subscription on the current record's number info.
            if (action != DataItemAction.None)
            {
                T record = this.Record;
                if (record != null)
                {
                    record.numberInfo.InfoInit -= OnLoadName;
                    record.numberInfo.InfoInit += OnLoadName;
                }
            }
        }
        
        /// <summary>
        /// Empty hook reached through the InfoInit event; subclasses override it to react once the
        /// number info is set up.
        /// </summary>
        protected virtual void OnLoadName(IMsgNumber number)
        {

        }
        #endregion ~

        #region
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string UID
        {
            get { return Record.uid; }
            set { Record.uid = value; }
        }
        /// <summary>
        /// Number, ContactId, ContactName and HeadImage go through record properties that store
        /// into the record's MsgNumber, not into plain fields.
        /// </summary>
        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }
        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }
        public TimeSpan Duration
        {
            get { return Record.duration; }
            set { Record.duration = value; }
        }

        public CallType CallType
        {
            get { return Record.calltype; }
            set { Record.calltype = value; }
        }

        public ExtCallType ExtCallType
        {
            get { return Record.extcalltype; }
            set { Record.extcalltype = value; }
        }
        public int ContactId
        {
            get { return Record.contactid; }
            set { Record.contactid = value; }
        }

        public string ContactName
        {
            get { return Record.contactName; }
            set { Record.contactName = value; }
        }

        public IThumbnailImage HeadImage
        {
            get { return Record.headImage; }
            set { Record.headImage = value; }
        }

        public string Location
        {
            get { return Record.location; }
            set { Record.location = value; }
        }
        public string ServiceProvider
        {
            get { return Record.serviceprovider; }
            set { Record.serviceprovider = value; }
        }

        public virtual bool Read
        {
            get { return Record.read; }
            set { Record.read = value; }
        }
        #endregion
    }
}
