namespace ZALRELIN.Device.Base
{
    internal static class MsgTypeHelper
    {
        /// <summary>
        /// Maps the messenger's own type to the shared type. Any value without a case, including
        /// ones not listed, becomes Text.
        /// </summary>
        public static MsgType ToMsgType(this WeChatMsgType type)
        {
            var result = MsgType.Text;
            switch (type)
            {
                case WeChatMsgType.Text:
                    result = MsgType.Text;
                    break;
                case WeChatMsgType.Image:
                    result = MsgType.Image;
                    break;
                case WeChatMsgType.Audio:
                    result = MsgType.Audio;
                    break;
                case WeChatMsgType.Video:
                    result = MsgType.Video;
                    break;
                case WeChatMsgType.Card:
                    result = MsgType.Card;
                    break;
                case WeChatMsgType.Location:
                    result = MsgType.Location;
                    break;
                case WeChatMsgType.Link:
                    result = MsgType.Link;
                    break;
                case WeChatMsgType.LinkFile:
                    result = MsgType.LinkFile;
                    break;
                case WeChatMsgType.RealtimeLocation:
                    result = MsgType.RealtimeLocation;
                    break;
                case WeChatMsgType.PublicNews:
                    result = MsgType.PublicNews;
                    break;
                case WeChatMsgType.ForwardVideo:
                    result = MsgType.ForwardVideo;
                    break;
                case WeChatMsgType.RedPack:
                    result = MsgType.RedPack;
                    break;
                case WeChatMsgType.TransferMoney:
                    result = MsgType.TransferMoney;
                    break;
                case WeChatMsgType.Notice:
                    result = MsgType.Notice;
                    break;
                case WeChatMsgType.UserNotice:
                    result = MsgType.UserNotice;
                    break;
                case WeChatMsgType.VideoCall:
                    result = MsgType.VideoCall;
                    break;
                case WeChatMsgType.AudioCall:
                    result = MsgType.AudioCall;
                    break;
                case WeChatMsgType.ShortVideo:
                    result = MsgType.ShortVideo;
                    break;
            }
            return result;
        }

        /// <summary>
        /// The reverse mapping, used when writing messages. Unlisted shared types are stored as
        /// Text, so a round trip is lossless only for the types listed in both switches.
        /// </summary>
        public static WeChatMsgType ToMsgType(this MsgType type)
        {
            var result = WeChatMsgType.Text;
            switch (type)
            {
                case MsgType.Text:
                    result = WeChatMsgType.Text;
                    break;
                case MsgType.Image:
                    result = WeChatMsgType.Image;
                    break;
                case MsgType.Audio:
                    result = WeChatMsgType.Audio;
                    break;
                case MsgType.Video:
                    result = WeChatMsgType.Video;
                    break;
                case MsgType.Card:
                    result = WeChatMsgType.Card;
                    break;
                case MsgType.Location:
                    result = WeChatMsgType.Location;
                    break;
                case MsgType.Link:
                    result = WeChatMsgType.Link;
                    break;
                case MsgType.LinkFile:
                    result = WeChatMsgType.LinkFile;
                    break;
                case MsgType.RealtimeLocation:
                    result = WeChatMsgType.RealtimeLocation;
                    break;
                case MsgType.PublicNews:
                    result = WeChatMsgType.PublicNews;
                    break;
                case MsgType.ForwardVideo:
                    result = WeChatMsgType.ForwardVideo;
                    break;
                case MsgType.RedPack:
                    result = WeChatMsgType.RedPack;
                    break;
                case MsgType.TransferMoney:
                    result = WeChatMsgType.TransferMoney;
                    break;
                case MsgType.Notice:
                    result = WeChatMsgType.Notice;
                    break;
                case MsgType.UserNotice:
                    result = WeChatMsgType.UserNotice;
                    break;
                case MsgType.VideoCall:
                    result = WeChatMsgType.VideoCall;
                    break;
                case MsgType.AudioCall:
                    result = WeChatMsgType.AudioCall;
                    break;
                case MsgType.ShortVideo:
                    result = WeChatMsgType.ShortVideo;
                    break;
            }
            return result;
        }
    }
}
