using System;

namespace ZALRELIN.Device.Base
{
    public class BaseMsgItemRecord : DataRecord
    {
        //
        // 摘要:
        //      发件或收件的号码
        public string number;
        //
        // 摘要:
        //     短信正文
        public string text;
        //
        // 摘要:
        //     短信的时间
        public DateTime time;
        //
        // 摘要:
        //     短信的发送状态
        public SmsSendState sendstate;
        //
        // 摘要:
        //      是否已读
        public bool read;



        /// <summary>
        /// 联系人的名称
        /// </summary>
        public string contactName;

        /// <summary>
        /// 短信的类型
        /// </summary>
        public MsgType msgType;

        /// <summary>
        /// 通知型短信的类型
        /// </summary>
        public MsgNoticeType noticeType;

        /// <summary>
        /// 发送给谁
        /// </summary>
        public string tonumber;

        /// <summary>
        /// 发送给谁
        /// </summary>
        public string toname;

        /// <summary>
        /// 是否是来自我的发送
        /// </summary>
        public bool isfromme
        {
            // Any state other than ReceiveSucceed counts as sent by me, so failed or pending sends
            // and the default state all count as outgoing.
            get
            {
                return sendstate != SmsSendState.ReceiveSucceed;
            }
        }


        /// <summary>
        /// 短信的发送状态
        /// </summary>
        public SmsSendState sendState
        {
            get
            {
                return sendstate;
            }
            set
            {
                sendstate = value;
            }
        }

        /// <summary>
        /// 短信的正文
        /// </summary>
        public string body
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

    }
}
