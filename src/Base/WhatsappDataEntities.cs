namespace ZALRELIN.Device.Base
{
    using System;
    using ZALRELIN.Common.Data;

    /// <summary>
    /// Flat storage for one contact row. Every field is filled by
    /// WhatsappContactDB.ContactItem.Fill except label and searchtoken, which stay null there.
    /// </summary>
    public class BaseWhatsappContactRecord : DataRecord
    {
        public int id;
        public int sortorder;
        public DateTime createstatetime;
        public string statetext;
        public string fullname;
        public string givenname;
        public string familyname;
        public string uid;
        public string phonenumber;
        public string label;
        public string searchtoken;
        public string sortsectiontitle;
        public string whatsappid;
    }

    /// <summary>
    /// Chat thread storage. The contact is linked by uid and whatsapp id strings, not by the
    /// contact's integer id.
    /// </summary>
    public class BaseWhatsappMsgThreadRecord : BaseMsgThreadRecord
    {
        public int id;
        public int flag;
        public int groupid;
        public int lastmsgid;

        public string contactuid;
        public string contactwhatsappid;
    }

    /// <summary>
    /// Message storage. docid starts at 0 unless it is assigned.
    /// </summary>
    public class BaseWhatsappMessageRecord : BaseMsgItemRecord
    {
        public int id;
        public int docid = 0;
        public int flag;
        public int sort;
        public int parentmsgid;
        public string stanzaid;
    }

    /// <summary>
    /// Attachment storage, linked to its message through msgid. thumbnaildata holds the parsed
    /// thumbnail; thumbpath holds a path string such as the one JavaObjectStream.GetPath extracts.
    /// </summary>
    public class BaseWhatsappMsgAttachmentRecord : BaseLocalAttachmentRecord
    {
        public int id;
        public int msgid;
        public double latitude;
        public double longitude;
        public string authorname;
        public string attachmenturl;
        public string vcardname;
        public string thumbpath;
        public BaseThumbnailImage thumbnaildata;
    }
}
