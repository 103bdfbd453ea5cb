using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Each reaction has a matching removal exactly six values higher, e.g. MT_LIKE 2 and
    /// MT_REMOVED_LIKE 8.
    /// </summary>
    enum eAssociated_Message_Type
    {
        MT_None = 0,
        MT_LOVE = 1,
        MT_LIKE = 2,
        MT_DISLIKE = 3,
        MT_LAUGHED = 4,
        MT_EMPHASIZED = 5,
        MT_QUESTIONED = 6,
        MT_REMOVED_LOVE = 7,
        MT_REMOVED_LIKE = 8,
        MT_REMOVED_DISLIKE = 9,
        MT_REMOVED_LAUGHED = 10,
        MT_REMOVED_EMPHASIZED = 11,
        MT_REMOVED_QUESTIONED = 12,
    }

    /// <summary>
    /// Values are written out, so these numbers stay stable if members are reordered.
    /// </summary>
    enum SMSTYPE
    {
        SMS_UNKNOWN = 0,
        SMS_TEXTMSG = 1,
        SMS_IMESSAGE = 2
    };

    enum GROUPEVENTTYPE
    {
        UNKOWN = 0,
        NAMECHANGE,
        JOIN,
        LEAVE,
        HEADIMAGECHANGE,
        RESERVE,
        NOTGROUPMEMBER,
        WASREMOVED,
        CREATEBROADCASTLIST,
        NAME,
        ADDEDYOU,
    };

    enum MESSTATUS
    {
        UNKOWN = 0,
        RECEIVE,
        SEND,
        READ,
        DELIVERY,
        SENDING
    };

    enum MESSAGETYPE
    {
        UNKOWN = 0,
        TEXT,
        IMAGE,
        VIDEO,
        VOICE,
        CONTACTDETAIL,
        LOCATIONSHARE,
        ISSENDBYGROUP,
        URL,
        CALL,
        GROUP_CALL_START,
        GROUP_CALL_END,

        STICKER,
        

        GROUP_SELFADDED,
        GROUP_NAMECHANGED,
        GROUP_MEMBERADDED,
        GROUP_MEMBERREMOVED,
        GROUP_ICONCHANGED,
        GROUP_BACKGROUNDCHANGED,
        GENERALMESSAGEREMOVED,
        ADDED_ADMIN,

        /// <summary>
        /// LINE_ values are explicit and jump past the implicit run above, so earlier members can
        /// grow up to 0x1F before colliding with 0x20.
        /// </summary>
        LINE_ALBULOCKEY = 0x20,
        LINE_NOTE_TEXT = 0x40,
		LINE_NOTE_PACKAGEID = 0x80,
		LINE_NOTE_LOCATION = 0x100,
        /// <summary>
        /// 0x101 is not a power of two, so testing members of this enum as bit flags would treat it
        /// as 0x100 plus 0x01.
        /// </summary>
        LINE_CHANGED_ALBUN_NAME = 0x101,
    };

    enum SMS_ATTACHMENT_CONTENT_TYPE
    {
        SMSATTACHCTTYPE_UNKOWN = 0,
        SMSATTACHCTTYPE_TEXT,
        SMSATTACHCTTYPE_FILENAME,
        SMSATTACHCTTYPE_STREAM,
        SMSATTACHCTTYPE_LOCATION,
        SMSATTACHCTTYPE_AUDIO,
    };

    enum SMSCONTENTTYPE
    {
        SMSCT_UNKNOWN = 0,
        SMSCT_TEXT,
        SMSCT_ATTACHMENT,
        SMS_CONVERSATION_ADD,       // add participant
        SMS_CONVERSATION_REMOVE,    // remove participant
        SMS_CONVERSATION_RENAME,
        SMS_CONVERSATION_LEAVE,
        SMS_START_SHARE_LOCATION_FROM,
        SMS_START_SHARE_LOCATION_TO,
        SMS_STOP_SHARE_LOCATION_FROM,
        SMS_STOP_SHARE_LOCATION_TO,
        SMS_KEEP_AUDIO_FROM,
	};

    enum DRContactPropertyType
    {
        CFT_UNKNOWN = 0,
        CFT_PHONENUMBER,
        CFT_EMAIL,
        CFT_HOMEPAGE,
        CFT_RELATEDCONTACT,
        CFT_INSTANCEMESSAGE,
        CFT_ANNIVERSARYDATA,
        CFT_CONTCATSNSINFO,
        CFT_ADDRESS,
    };

    /// <summary>
    /// Members carry implicit values starting at IOS4 = 0, so the value is the major version minus
    /// four; inserting a member shifts every later one.
    /// </summary>
    enum IOSVERSION
    {
        IOS4,
        IOS5,
        IOS6,
        IOS7,
        IOS8,
        IOS9,
        IOS10,
        IOS11,
        IOS12
    };

    struct DRLocation
    {
        public float Latitude;
        public float Longitude;
        public CUTF8String Address;
    };

    struct DRKikAttachment
    {
        public CUTF8String Type;
        public CUTF8String URL;

        public CUTF8String Title;
        public CUTF8String Text;
    };

    struct DRNotesUser
    {
        public ByteBool Owner;
        public CUTF8String Name;
        public CUTF8String PhoneEmail;
    };

    /// <summary>
    /// NONE is 0 and priority falls as the value rises from HIGH, so ordering by value puts NONE
    /// first.
    /// </summary>
    enum DRReminderPriority
    {
        NONE,
        HIGH,
        MEDIUM,
        LOW,
    };

    struct DRVcfAttachment
    {
        public CUTF8String Name;
        /// <summary>
        /// Raw pointer, so the struct is usable only in unsafe code.
        /// </summary>
        unsafe public DRStreamBuffer* vcfStream;
    };

}
