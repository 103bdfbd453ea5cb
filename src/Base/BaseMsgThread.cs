using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 短信记录集
    /// </summary>
    public class BaseMsgThread<T> : DataItem<T>, IMsgThread2, IMobileAssignable
        where T : BaseMsgThreadRecord, new()
    {
        /// <summary>
        /// Subscribes to name loading on the record's number list so subclasses can fill names
        /// through OnLoadName.
        /// </summary>
        public BaseMsgThread()
        {
            Record.numberInfos.InfoInit += new MsgNumberInfoInit(OnLoadName);
        }


        public BaseMsgThread(T record)
            : base(record)
        {
            Record.numberInfos.InfoInit += new MsgNumberInfoInit(OnLoadName);
        }

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);
            // When the record may have been replaced, the handler is moved onto the current
            // record's list. Removing before adding keeps one subscription and stops OnLoadName
            // running twice. This is skipped on database import.
            if (action != DataItemAction.ImportFromDB)
            {
                var record = Record;

                if (record != null)
                {
                    record.numberInfos.InfoInit -= new MsgNumberInfoInit(OnLoadName);
                    record.numberInfos.InfoInit += new MsgNumberInfoInit(OnLoadName);
                }
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it to resolve the contact name for a number.
        /// </summary>
        protected virtual void OnLoadName(IMsgNumber number)
        {
        }

        public virtual void Assign(object source)
        {
            var msg = source as IMsgThread;
            if (msg != null)
            {
                Time = msg.Time;
                ChatName = msg.ChatName;
                ChatType = msg.ChatType;
                Snippet = msg.Snippet;
                // Number infos are copied into the existing list rather than replaced, so the
                // InitInfo subscription stays attached.
                Record.numberInfos.Assign(msg.NumberInfos);
            }

            var msg2 = source as IMsgThread2;
            if (msg2 != null)
            {
                ChatIcon = msg2.ChatIcon;
                Hidden = msg2.Hidden;
            }
        }

        /// <summary>
        /// A stored count of zero means unknown, so the loaded items are counted instead. Through
        /// this class that path reaches Items, which throws.
        /// </summary>
        public int MessageCount
        {
            get
            {
                int count = Record.msgcount;
                if (count == 0)  // 计算实际已得到的消息数量
                {
                    count = ((IMsgThread)this).Items.Count;
                }
                return count;
            }
            set {
                Record.msgcount = value;
            }
        }

        public MsgNumberList NumberInfos
        {
            get
            {
                return Record.numberInfos;
            }
        }

        #region IMsgThread 成员

        IMsgNumberList IMsgThread.NumberInfos
        {
            get { return Record.numberInfos; }
        }

        public string Snippet
        {
            get
            {
                return Record.snippet;
            }
            set
            {
                Record.snippet = value;
            }
        }

        public DateTime Time
        {
            get
            {
                return Record.time;
            }
            set
            {
                Record.time = value;
            }
        }

        public SmsChatType ChatType
        {
            get
            {
                return Record.chatType;
            }
            set
            {
                Record.chatType = value;
            }
        }

        public string ChatName
        {
            get
            {
                return Record.chatName;
            }
            set
            {
                Record.chatName = value;
            }
        }

        #endregion

        #region IMsgThread2 成员

        public IThumbnailImage ChatIcon
        {
            get
            {
                return Record.chatIcon;
            }
            set
            {
                // The icon is copied into a BaseThumbnailImage so this record does not depend on
                // the source object; null clears it.
                if (value != null)
                {
                    Record.chatIcon = new BaseThumbnailImage(value);
                }
                else
                {
                    Record.chatIcon = null;
                }
            }
        }

        public bool Hidden
        {
            get
            {
                return Record.hidden;
            }
            set
            {
                Record.hidden = value;
            }
        }

        /// <summary>
        /// Falls back to the numbers joined with ", " when ChatName is empty; returns the empty or
        /// null name when there are no numbers either.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string name = ChatName;
                if (string.IsNullOrEmpty(name))
                {
                    var list = NumberInfos;
                    if (list != null && list.Count > 0)
                    {
                        name = System.StringUtils.Join(", ", list);
                    }
                }
                return name;
            }
        }

        #endregion

        #region IMsgThread 成员

        IMsgItemList IMsgThread.Items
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
