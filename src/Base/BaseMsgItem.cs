using System;

namespace ZALRELIN.Device.Base
{
    public class BaseMsgItem<T> : DataItem<T>, IMsgItem, IMobileAssignable
        where T : BaseMsgItemRecord, new()
    {
        public BaseMsgItem(){}
        public BaseMsgItem(T record) : base(record){}

        /// <summary>
        /// Copies common message fields from IMsgItem, then type and recipient fields only if the
        /// source also implements IMsgItem2.
        /// </summary>
        public virtual void Assign(object source)
        {
            var msg = source as IMsgItem;
            if (msg != null)
            {
                Number = msg.Number;
                Body = msg.Body;
                Time = msg.Time;
                Read = msg.Read;
                SendState = msg.SendState;
                this.ContactName = msg.ContactName;
            }

            // Checked separately, so a source implementing only IMsgItem2 still copies these four
            // fields.
            var msg2 = source as IMsgItem2;
            if (msg2 != null)
            {
                this.MsgType = msg2.MsgType;
                NoticeType = msg2.NoticeType;
                ToNumber = msg2.ToNumber;
                ToName = msg2.ToName;
            }
        }

        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }

        public string Body
        {
            get { return Record.text; }
            set { Record.text = value;}
        }

        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        public bool Read
        {
            get { return Record.read; }
            set { Record.read = value; }
        }

        /// <summary>
        /// 短信的发出状态
        /// </summary>
        public SmsSendState SendState
        {
            get { return Record.sendstate; }
            set { Record.sendstate = value; }
        }

        /// <summary>
        /// 联系人的名称
        /// </summary>
        public string ContactName
        {
            get { return Record.contactName; }
            set { Record.contactName = value; }
        }

        public MsgType MsgType
        {
            get { return Record.msgType; }
            set { Record.msgType = value; }
        }

        /// <summary>
        /// 通知的类型。如果是通知型短信，必定有
        /// </summary>
        public MsgNoticeType NoticeType
        {
            get { return Record.noticeType; }
            set { Record.noticeType = value; }
        }

        /// <summary>
        /// 发送给哪一个号码的
        /// </summary>
        public string ToNumber
        {
            get { return Record.tonumber; }
            set { Record.tonumber = value; }
        }

        /// <summary>
        /// 发送给的人
        /// </summary>
        public string ToName
        {
            get { return Record.toname; }
            set { Record.toname = value; }
        }

        #region IMsgItem 成员
        IAttachmentList IMsgItem.Attachments
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region IMobileItemSync 成员

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
