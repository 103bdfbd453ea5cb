using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Some values hold a subtype in the bits above the low 16. Masking with TypeMask recovers the
    /// base type, for example LinkFile 393265 &amp; 65535 = 49 (Link) and AudioCall 65586 &amp;
    /// 65535 = 50 (VideoCall). Gif shares the value 47 with Emotion.
    /// </summary>
    internal enum WeChatMsgType : int
    {
        Unknown = 0,  // 未知消息
        Text = 1,     // 文本消息
        Image = 3,    // 图片消息
        Audio = 34,   // 语音消息
        Video = 43,   // 视频消息
        Emotion = 47, //表情消息
        Gif = Emotion,//动态图片
        Card = 42, //名片消息
        Location = 48, //位置
        Link = 49, //其他消息（链接）
        LinkFile = 393265,//文件
        RealtimeLocation = 1114161,//位置共享
        PublicNews = 327729, //公众号推送
        ForwardVideo = 262193, //转发的视频
        RedPack = 131137585, //红包
        TransferMoney = 131072049,//转账

        Notice = 1000,       //系统通知
        UserNotice = 10000,  //用户通知

        VideoCall = 50,
        AudioCall = 65586, //语音聊天

        ShortVideo = 62,//短视频

        TypeMask = 65535 // 消息类型掩码
    }

    public interface IWeChatMsgDB : IDisposable
    {
        bool Exists { get; }

        int GetMsgCount();
        int GetChatCount();
        int GetChatMsgCount(string chatId);
        WeChatAccountRecord GetCurrentAccount();
        IEnumerable<BaseWeChatChatRecord> GetThreads();
        IEnumerable<BaseWeChatMsgRecord> GetItems(IWeChatThread thread);
        IEnumerable<BaseWeChatAttachmentRecord> GetAttachments(IWeChatMsgItem item);
        int UpdateThread(IWeChatThread thread);
        int UpdateItem(IWeChatMsgItem item);

        int ClearAll();

        void BeginUpdate();
        void EndUpdate();

        void Commit();

        /// <summary>
        /// Per-chat maximum local id, so the next local id can be derived from it.
        /// </summary>
        int GetMaxLocalId(string chatid);
    }
}
