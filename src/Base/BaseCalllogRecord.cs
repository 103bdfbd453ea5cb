/*
 * Holds the stored fields of one call-log entry. number, contactid, contactName, headImage and
 * Country are not fields: they read and write the numberInfo object.
 */
using System;

namespace ZALRELIN.Device.Base
{
    public class BaseCalllogRecord : DataRecord
    {
        public int id;
        public string uid;
        public DateTime time;
        public TimeSpan duration;
        public CallType calltype;
        public ExtCallType extcalltype;
        public string location;
        public string serviceprovider;
        public bool read;

        public MsgNumber numberInfo = new MsgNumber();

        public override object Clone()
        {
            // The cast requires base.Clone to return a BaseCalllogRecord. numberInfo is then
            // replaced by a new MsgNumber built from this one, so edits to the clone's number or
            // contact data go to its own object.
            BaseCalllogRecord record = (BaseCalllogRecord)base.Clone();
            record.numberInfo = new MsgNumber(this.numberInfo);

            return record;
        }

        public string number
        {
            get { return numberInfo.Number; }
            set { numberInfo.Number = value; }
        }

        public int contactid
        {
            get { return numberInfo.ContactId; }
            set { numberInfo.ContactId = value; }
        }

        public string contactName
        {
            get { return numberInfo.ContactName; }
            set { numberInfo.ContactName = value; }
        }

        public IThumbnailImage headImage
        {
            get { return numberInfo.HeadImage; }
            set { numberInfo.HeadImage = value; }
        }

        public string Country
        {
            get { return numberInfo.Country; }
            set { numberInfo.Country = value; }
        }
    }
}
