using System.Reflection;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Explicit values for each kind; a value not listed maps to no member, and Unknown is -1.
    /// </summary>
    public enum PropertyKind : int
    {
        PhoneNumber = 3,
        EmailAddress = 4,
        StreetAddress = 5,

        Date = 12,

        IM = 13,

        RingTone = 16,

        Url = 22,

        RelatedName = 23,

        Social = 46,

        Unknown = -1,
    }

    /// <summary>
    /// Unknown is -1, so Other starts at 0 and each later member is one more than the last.
    /// Inserting or reordering members changes every following value.
    /// </summary>
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    internal enum PropertyLabelId : int
    {
        Unknown = -1,
        Other,
        Home,
        Work,
        Mobile,
        Main,
        Homefax,
        Workfax,
        Otherfax,
        Pager,
        HomePage,
        Anniversary,
        Birthday,
        iPhone,
        AssistantPhone,
        Radio,
        //  Instant Messaging
        AIM,
        MSN,
        Yahoo,
        ICQ,
        Jabber,
        QQ,
        Skype,
        GoogleTalk,
        Facebook,
        Gadu,
        IM,

        // Social
        SinaWeibo,
        Twitter,
        Flickr,
        LinkedIn,
        MySpace,

        // Relationships
        Mother,
        Father,
        Parent,
        Brother,
        Sister,
        Child,
        Friend,
        Spouse,
        Partner,
        Assistant,
        Manager,
    }
}
