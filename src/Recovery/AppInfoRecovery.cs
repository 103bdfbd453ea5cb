/*
 * Scans chat databases of several apps through a native library and maps its raw records onto the
 * program's message, attachment and contact types. AppRecover.Scan wraps a managed delegate in a
 * callback object whose first field is a table of handler delegates and passes it to the native
 * IOSAPPScan. Each record the library reports is filtered by the requested database type, copied
 * into T and handed to the caller with a progress value. The handler's return value lets the scan
 * stop once the running async task is cancelled. The static helpers map native message and
 * group-event codes to MsgType and MsgNoticeType, copy native attachment fields into attachment
 * records, and turn contact name lists into arrays or number lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Base;
namespace ZALRELIN.Device.Recovery
{
    class AppRecover
    {
        /// <summary>
        /// Scan reads only the Deleted bit, so Deleted and All both ask the native scan for deleted
        /// rows, while Exist alone passes false.
        /// </summary>
        [Flags]
        public enum ScanType
        {
            Exist = 1,
            Deleted = 2,
            All = Exist | Deleted
        }

        /// <summary>
        /// The two Viber values share bit 0x4 and differ only in the high bits 0x10000 and 0x20000,
        /// so Viber is 0x30004 and tests against one Viber kind must compare the full value rather
        /// than test for nonzero.
        /// </summary>
        [Flags]
        public enum ScanDBType
        {
            None = 0,
            WhatsApp1 = 0x0001,
            WhatsApp2 = 0x0002,
            WhatsApp = WhatsApp1 | WhatsApp2,
            ViberMsg = 0x10004,
            ViberCall = 0x20004,
            Viber = ViberMsg | ViberCall,
            Kik = 0x08,
            Line = 0x10,
            ALL = 0x1F
        };

        /// <summary>
        /// The path goes through the UTF-8 custom marshaler, the callback object is passed by
        /// reference, and the handler delegates use the thiscall convention so native code can call
        /// them with the object pointer first.
        /// </summary>
        [DllImport("iosthirdappsqlite", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOSAPPScan")]
        private static extern ScanResult IOSAPPScan([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8Marshaler))] String path,
                                                 ref IScanCallback pcallback,
                                                 Boolean scanDeleted,
                                                 ScanDBType dbType);
        /// <summary>
        /// Returns whatever the native scan returns. T must be a type whose layout matches the
        /// record the native side points to, because each record is copied with
        /// Marshal.PtrToStructure.
        /// </summary>
        public static ScanResult Scan<T>(String path, ScanItemCallBack<T> itemCallback, ScanType scanType, ScanDBType dbType)
        {
            // Exceptions from the copy or from itemCallback are logged and swallowed so they never
            // cross back into native code, and the scan goes on with the next record.
            IScanCallback.ScanDataCallBack scanDataCallback = delegate(int progress, IntPtr pData)
            {
                try
                {
                    if (itemCallback != null)
                    {
                        T data = ((T)Marshal.PtrToStructure(pData, typeof(T)));
                        itemCallback(data, progress);
                    }
                }
                catch (Exception exception)
                {
                    Loger.Error(exception);
                }
                // Cancellation is checked after every record, even when itemCallback is null, so a
                // cancelled task stops the native scan at its next reported item.
                ScanState state = ScanState.OK;
                if (AsyncTask.RunningIsCancelled)
                    state = ScanState.Cancel;
                return state;
            };

            IScanCallback callBackInterface = new IScanCallback(dbType, scanDataCallback);
            // Example: scanType All sets the Deleted bit, so scanDeleted is true; dbType Viber
            // (0x30004) masked with ALL (0x1F) reaches native code as 0x04. The callback object
            // keeps the unmasked value, so it can still tell Viber chats from Viber calls.
            return IOSAPPScan(path, ref callBackInterface, ((scanType&ScanType.Deleted) == ScanType.Deleted), dbType & ScanDBType.ALL);
        }

        /// <summary>
        /// percent is the lParam value the native side passes with each record.
        /// </summary>
        public delegate void ScanItemCallBack<T>(T pData, Int32 percent);

        /// <summary>
        /// Sequential layout puts the handler table first, followed by the filter and the managed
        /// delegate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class IScanCallback
        {
            private IScanCallbackVtbl vtbl = new IScanCallbackVtbl();
            private ScanDBType dbType = ScanDBType.None;
            private ScanDataCallBack callback;
            public delegate ScanState ScanDataCallBack(Int32 percent, IntPtr pParam);

            /// <summary>
            /// Binds every table slot to this instance's handlers. When built with this constructor
            /// alone, dbType stays None, so no handler ever reaches the null callback and every
            /// item is answered with OK.
            /// </summary>
            public IScanCallback()
            {
                vtbl.WhatsappMessage = OnWhatsappMessage;
                vtbl.ViberChat = OnViberChat;
                vtbl.ViberCall = OnViberCall;
                vtbl.KikChat = OnKikChat;
                vtbl.LineChat = OnLineChat;
                vtbl.AppAttchment = OnAppAttchment;
            }

            public IScanCallback(ScanDBType dbType, ScanDataCallBack callback) : this()
            {
                this.dbType = dbType;
                this.callback = callback;
            }

            /// <summary>
            /// Any WhatsApp bit enables this handler, so asking for WhatsApp1 alone also forwards
            /// records from this slot.
            /// </summary>
            protected virtual ScanState OnWhatsappMessage(IntPtr This, Int32 lParam, IntPtr pParam, IntPtr pUserData)
            {
                if ((this.dbType & ScanDBType.WhatsApp) != 0)
                    return callback(lParam, pParam);
                return ScanState.OK;
            }

            /// <summary>
            /// Needs the full-value test. With dbType ViberCall (0x20004), ANDing with 0x10004
            /// gives 0x4, which is not equal to ViberMsg, so chats are skipped.
            /// </summary>
            protected virtual ScanState OnViberChat(IntPtr This, Int32 lParam, IntPtr pParam, IntPtr pUserData)
            {
                if ((this.dbType & ScanDBType.ViberMsg) == ScanDBType.ViberMsg)
                    return callback(lParam, pParam);
                return ScanState.OK;
            }

            protected virtual ScanState OnViberCall(IntPtr This, Int32 lParam, IntPtr pParam, IntPtr pUserData)
            {
                if ((this.dbType & ScanDBType.ViberCall) == ScanDBType.ViberCall)
                    return callback(lParam, pParam);
                return ScanState.OK;
            }

            protected virtual ScanState OnKikChat(IntPtr This, Int32 lParam, IntPtr pParam, IntPtr pUserData)
            {
                if ((this.dbType & ScanDBType.Kik) == ScanDBType.Kik)
                    return callback(lParam, pParam);
                return ScanState.OK;
            }

            protected virtual ScanState OnLineChat(IntPtr This, Int32 lParam, IntPtr pParam, IntPtr pUserData)
            {
                if ((this.dbType & ScanDBType.Line) == ScanDBType.Line)
                    return callback(lParam, pParam);
                return ScanState.OK;
            }

            /// <summary>
            /// Attachment records are never forwarded. Skipped records return OK, so filtering
            /// never ends the scan.
            /// </summary>
            protected virtual ScanState OnAppAttchment(IntPtr This, Int32 lParam, IntPtr pParam, IntPtr pUserData)
            {
                return ScanState.OK;
            }
        }

        /// <summary>
        /// Sequential layout keeps these delegates in declaration order, so their order decides
        /// which handler sits at which slot the native code calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class IScanCallbackVtbl
        {
            [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
            public delegate ScanState ScanItemCallback(IntPtr This, Int32 lParam, IntPtr pParam, IntPtr pUserData);

            // Methods
            public ScanItemCallback WhatsappMessage;
            public ScanItemCallback ViberChat;
            public ScanItemCallback ViberCall;
            public ScanItemCallback KikChat;
            public ScanItemCallback LineChat;
            public ScanItemCallback AppAttchment;
        }
    }

    static class BaseMsgItemRecordHelper
    {
        /// <summary>
        /// Extension that sets msgType, and for notices noticeType, from the native codes. Codes
        /// without a case leave the record as it was.
        /// </summary>
        public static void ParseMsgType(this BaseMsgItemRecord record, MESSAGETYPE msgType, GROUPEVENTTYPE eventType)
        {
            switch (msgType)
            {
                case MESSAGETYPE.TEXT:
                    record.msgType = MsgType.TEXT;
                    break;
                case MESSAGETYPE.IMAGE:
                    record.msgType = MsgType.PHOTO;
                    break;
                case MESSAGETYPE.VIDEO:
                    record.msgType = MsgType.VIDEO;
                    break;
                case MESSAGETYPE.URL:
                    record.msgType = MsgType.URL;
                    break;
                case MESSAGETYPE.VOICE:
                    record.msgType = MsgType.VOICE;
                    break;
                case MESSAGETYPE.CONTACTDETAIL:
                    record.msgType = MsgType.CONTACTDETAIL;
                    break;
                case MESSAGETYPE.LOCATIONSHARE:
                    record.msgType = MsgType.LOCATIONSHARE;
                    break;
                case MESSAGETYPE.STICKER:
                    record.msgType = MsgType.STICKER;
                    break;
                case MESSAGETYPE.CALL:
                    record.msgType = MsgType.CALL;
                    break;
                // Group events become notices whose kind comes from eventType. RESERVE and
                // unlisted events leave noticeType unchanged.
                case MESSAGETYPE.ISSENDBYGROUP:
                    {
                        record.msgType = MsgType.NOTICE;
                        switch (eventType)
                        {
                            // ADDEDYOU and JOIN both map to TYPE_ADDED. LEAVE, NOTGROUPMEMBER and
                            // WASREMOVED all map to TYPE_REMOVED.
                            case GROUPEVENTTYPE.ADDEDYOU:
                                record.noticeType = MsgNoticeType.TYPE_ADDED;
                                break;
                            case GROUPEVENTTYPE.JOIN:
                                record.noticeType = MsgNoticeType.TYPE_ADDED;
                                break;
                            case GROUPEVENTTYPE.LEAVE:
                                record.noticeType = MsgNoticeType.TYPE_REMOVED;
                                break;
                            case GROUPEVENTTYPE.CREATEBROADCASTLIST:
                                record.noticeType = MsgNoticeType.TYPE_CREATED;
                                break;
                            case GROUPEVENTTYPE.HEADIMAGECHANGE:
                                record.noticeType = MsgNoticeType.TYPE_ICON_CHANGED;
                                break;
                            case GROUPEVENTTYPE.NAME:
                                record.noticeType = MsgNoticeType.TYPE_NAME_CREATED;
                                break;
                            case GROUPEVENTTYPE.NAMECHANGE:
                                record.noticeType = MsgNoticeType.TYPE_NAME_CHANGED;
                                break;
                            case GROUPEVENTTYPE.NOTGROUPMEMBER:
                                record.noticeType = MsgNoticeType.TYPE_REMOVED;
                                break;
                            case GROUPEVENTTYPE.WASREMOVED:
                                record.noticeType = MsgNoticeType.TYPE_REMOVED;
                                break;
                            case GROUPEVENTTYPE.RESERVE:
                            default:
                                break;
                        }
                        break;
                    }
                case MESSAGETYPE.ADDED_ADMIN:
                    {
                        record.msgType = MsgType.NOTICE;
                        record.noticeType = MsgNoticeType.TYPE_NEW_ADMIN;
                        break;
                    }
                case MESSAGETYPE.GROUP_MEMBERADDED:
                    {
                        record.msgType = MsgType.NOTICE;
                        record.noticeType = MsgNoticeType.TYPE_ADDED;
                        break;
                    }
                case MESSAGETYPE.GROUP_MEMBERREMOVED:
                    {
                        record.msgType = MsgType.NOTICE;
                        record.noticeType = MsgNoticeType.TYPE_REMOVED;
                        break;
                    }
                case MESSAGETYPE.GROUP_ICONCHANGED:
                    {
                        record.msgType = MsgType.NOTICE;
                        record.noticeType = MsgNoticeType.TYPE_ICON_CHANGED;
                        break;
                    }
                case MESSAGETYPE.GROUP_BACKGROUNDCHANGED:
                    {
                        record.msgType = MsgType.NOTICE;
                        record.noticeType = MsgNoticeType.TYPE_BACKGROUND_CHANGED;
                        break;
                    }
                // A removed message gets the DELETED type as well as a TYPE_DELETED notice.
                case MESSAGETYPE.GENERALMESSAGEREMOVED:
                    {
                        record.msgType = MsgType.DELETED;
                        record.noticeType = MsgNoticeType.TYPE_DELETED;
                        break;
                    }
                case MESSAGETYPE.GROUP_NAMECHANGED:
                    {
                        record.msgType = MsgType.NOTICE;
                        record.noticeType = MsgNoticeType.TYPE_NAME_CHANGED;
                        break;
                    }
                // These codes deliberately change neither msgType nor noticeType.
                case MESSAGETYPE.GROUP_CALL_START:
                case MESSAGETYPE.GROUP_CALL_END:
                case MESSAGETYPE.GROUP_SELFADDED:
                    break;
            }
        }
    }

    /// <summary>
    /// Read through a raw pointer in ToNumberInfos, so the order and types of these fields form its
    /// memory layout.
    /// </summary>
    struct DRPicAttachment
    {
        public CUTF8String pchFileName;
        public CUTF8String pchLocalPath;
        public CUTF8String pchDomain;
        public CUTF8String pchRealFileName;
        public CUTF8String pchRealLocalPath;
        public CUTF8String pchRealDomain;
        public IntPtr pchIcon;
        public Int64 lIconLength;
        public IntPtr pchPreview;
        public Int64 lPreviewLenght;
        public DRAttachmentType eType;

        /// <summary>
        /// Fills only the gaps: mimeType and mediaType keep any values already set, and fileName
        /// and fileSize change only when the native data provides them.
        /// </summary>
        public void Fill(BaseLocalAttachmentRecord record)
        {
            record.localthumb = pchLocalPath;
            // An empty real file name keeps the record's existing fileName, which then also
            // supplies the extension below.
            if (!String.IsNullOrEmpty(pchRealFileName))
            {
                record.fileName = UnixPath.ReplaceFileNameInvalidChars(pchRealFileName, ' ');
                // Keeps the last 100 characters so the extension survives. For example, a
                // 130-character name becomes Substring(30, 100).
                if (record.fileName.Length > 100)
                {
                    record.fileName = record.fileName.Substring(record.fileName.Length - 100, 100);
                }
            }
            // TrimStart turns ".jpg" into "jpg" before the extension is looked up.
            String extension = UnixPath.GetExtension(record.fileName).TrimStart('.');
            if (String.IsNullOrEmpty(record.mimeType))
            {
                record.mimeType = MimeTypes.MimeTypeByExtension(extension);
            }
            if (record.mediaType == MediaType.Unknown)
            {
                // The media type is derived from the MIME type, which itself may have just been
                // derived from the extension.
                record.mediaType = ZALRELIN.Device.MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
            }
            // path takes the unsanitised real file name, unlike fileName above.
            record.path = pchRealFileName;
            record.localpath = pchRealLocalPath;
            // The size is read from the local copy on disk and stays unchanged when there is no
            // local path or the file is missing.
            System.IO.FileInfo fileinfo = String.IsNullOrEmpty(record.localpath) ? null : new System.IO.FileInfo(record.localpath);
            if (fileinfo != null && fileinfo.Exists)
            {
                record.fileSize = fileinfo.Length;
            }
        }

        /// <summary>
        /// Builds a thumbnail from the local thumbnail path and the real local path.
        /// </summary>
        public BaseThumbnailImage ToThumbnailImage()
        {
            return new BaseThumbnailImage(pchLocalPath, pchRealLocalPath);
        }

        public void Fill(BaseWhatsappMsgAttachmentRecord record)
        {
            // thumbpath comes from pchFileName, while localthumb is set from pchLocalPath in the
            // shared Fill.
            record.thumbpath = pchFileName;
            // The cast picks the BaseLocalAttachmentRecord overload instead of calling this one
            // again.
            this.Fill(record as BaseLocalAttachmentRecord);
        }
    }

    static class DRAppContactNamesHelper
    {
        /// <summary>
        /// Yields one SmsContactName per entry, in enumeration order, with SpecialId.None. An empty
        /// list gives an empty array.
        /// </summary>
        public static SmsContactName[] ToSmsNames(this DRItems<DRAppContactName> This)
        {
            List<SmsContactName> items = new List<SmsContactName>();
            foreach (DRAppContactName nameObj in This)
            {
                items.Add(new SmsContactName(SpecialId.None, nameObj.Number, nameObj.Name));
            }
            return items.ToArray();
        }

        /// <summary>
        /// Numbers are copied as they are, including empty or repeated ones.
        /// </summary>
        public static String[] ToPhoneNumbers(this DRItems<DRAppContactName> This)
        {
            List<String> items = new List<String>();
            foreach (DRAppContactName obj in This)
            {
                items.Add(obj.Number);
            }
            return items.ToArray();
        }

        /// <summary>
        /// Clears numberInfos first, so afterwards it holds only the entries from This.
        /// </summary>
        public static unsafe void ToNumberInfos(this DRItems<DRAppContactName> This, MsgNumberList numberInfos)
        {
            numberInfos.Clear();
            foreach (DRAppContactName nameObj in This)
            {
                MsgNumber numberInfo = new MsgNumber(SpecialId.None, nameObj.Number, nameObj.Name);
                // A null Picture pointer means the contact has no head image. Otherwise the native
                // struct is read through the pointer and turned into a thumbnail.
                if (nameObj.Picture != null)
                    numberInfo.HeadImage = (*nameObj.Picture).ToThumbnailImage();
                numberInfos.Add(numberInfo);
            }
        }
    }
}
