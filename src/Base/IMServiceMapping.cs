using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 用来提供 VCard Service到 CAB Service之间的字段映射
    /// </summary>
    static class IMServiceMapping
    {
        /// <summary>
        /// The service keys are lowercase, and GetLabelType lowercases its input first, so service
        /// lookup ignores case.
        /// </summary>
        private static Dictionary<string, PropertyLabelId> service2LabelType = new Dictionary<string, PropertyLabelId>();
        private static Dictionary<PropertyLabelId, string> LabelType2Service = new Dictionary<PropertyLabelId, string>();

        private static Dictionary<PropertyLabelId, string> LabelType2LabelName = new Dictionary<PropertyLabelId, string>();
        private static Dictionary<string, PropertyLabelId> string2LabelType = new Dictionary<string, PropertyLabelId>();
        private static Dictionary<PropertyLabelId, string> labelType2String = new Dictionary<PropertyLabelId, string>();


        static IMServiceMapping()
        {
            // IM, Twitter, SinaWeibo and the other ids not listed here have no service name, so
            // GetIMService returns null for them.
            service2LabelType.Add("aim", PropertyLabelId.AIM);
            service2LabelType.Add("msn", PropertyLabelId.MSN);
            service2LabelType.Add("yahoo", PropertyLabelId.Yahoo);
            service2LabelType.Add("icq", PropertyLabelId.ICQ);
            service2LabelType.Add("googletalk", PropertyLabelId.GoogleTalk);
            service2LabelType.Add("facebook", PropertyLabelId.Facebook);
            service2LabelType.Add("skype", PropertyLabelId.Skype);
            service2LabelType.Add("qq", PropertyLabelId.QQ);
            service2LabelType.Add("gadugadu", PropertyLabelId.Gadu);
            service2LabelType.Add("jabber", PropertyLabelId.Jabber);

            LabelType2Service.Add(PropertyLabelId.AIM, "aim");
            LabelType2Service.Add(PropertyLabelId.MSN, "msn");
            LabelType2Service.Add(PropertyLabelId.Yahoo, "yahoo");
            LabelType2Service.Add(PropertyLabelId.ICQ, "icq");
            LabelType2Service.Add(PropertyLabelId.GoogleTalk, "googletalk");
            LabelType2Service.Add(PropertyLabelId.Facebook, "facebook");
            LabelType2Service.Add(PropertyLabelId.Skype, "skype");
            LabelType2Service.Add(PropertyLabelId.QQ, "qq");
            LabelType2Service.Add(PropertyLabelId.Gadu, "gadugadu");
            LabelType2Service.Add(PropertyLabelId.Jabber, "jabber");



            // This holds the same display names as the messaging entries of labelType2String. The
            // difference is that GetLabel returns null for any other id, whereas GetLabelName
            // falls back to "other".
            LabelType2LabelName.Add(PropertyLabelId.AIM,"AIM");
            LabelType2LabelName.Add(PropertyLabelId.MSN,"MSN");
            LabelType2LabelName.Add(PropertyLabelId.Yahoo,"Yahoo");
            LabelType2LabelName.Add(PropertyLabelId.ICQ, "ICQ");
            LabelType2LabelName.Add(PropertyLabelId.GoogleTalk,"GoogleTalk");
            LabelType2LabelName.Add(PropertyLabelId.Facebook, "Facebook");
            LabelType2LabelName.Add(PropertyLabelId.Gadu, "GaduGadu");
            LabelType2LabelName.Add(PropertyLabelId.Jabber, "Jabber");
            LabelType2LabelName.Add(PropertyLabelId.Skype, "Skype");
            LabelType2LabelName.Add(PropertyLabelId.QQ, "QQ");





            // Home, work and relationship names are lowercase, while messaging names are
            // capitalized. GetLabelId matches exact case, so "Home" gives Unknown.
            labelType2String.Add(PropertyLabelId.Other, "other");
            labelType2String.Add(PropertyLabelId.Home, "home");
            labelType2String.Add(PropertyLabelId.Work, "work");
            labelType2String.Add(PropertyLabelId.AIM, "AIM");
            labelType2String.Add(PropertyLabelId.MSN, "MSN");
            labelType2String.Add(PropertyLabelId.Yahoo, "Yahoo");
            labelType2String.Add(PropertyLabelId.ICQ, "ICQ");
            labelType2String.Add(PropertyLabelId.Skype, "Skype");
            labelType2String.Add(PropertyLabelId.Jabber, "Jabber");

            labelType2String.Add(PropertyLabelId.QQ, "QQ");
            labelType2String.Add(PropertyLabelId.GoogleTalk, "GoogleTalk");
            labelType2String.Add(PropertyLabelId.Facebook, "Facebook");
            labelType2String.Add(PropertyLabelId.Gadu, "GaduGadu");
            labelType2String.Add(PropertyLabelId.IM, "IM");


            labelType2String.Add(PropertyLabelId.Mother, "mother");
            labelType2String.Add(PropertyLabelId.Father, "father");
            labelType2String.Add(PropertyLabelId.Parent, "parent");
            labelType2String.Add(PropertyLabelId.Brother, "brother");
            labelType2String.Add(PropertyLabelId.Sister, "sister");
            labelType2String.Add(PropertyLabelId.Child, "child");
            labelType2String.Add(PropertyLabelId.Friend, "friend");
            labelType2String.Add(PropertyLabelId.Spouse, "spouse");
            labelType2String.Add(PropertyLabelId.Partner, "partner");
            labelType2String.Add(PropertyLabelId.Assistant, "assistant");
            labelType2String.Add(PropertyLabelId.Manager, "manager");

            // Add throws on a duplicate string, which would fail type initialization, so each
            // value here must be unique.
            foreach (KeyValuePair<PropertyLabelId, string> kvPair in labelType2String)
            {
                string2LabelType.Add(kvPair.Value, kvPair.Key);
            }
        }

        /// <summary>
        /// 根据 Vcard的定义，获取Service类型
        /// </summary>
        public static PropertyLabelId GetLabelType(string service)
        {
            PropertyLabelId id;
            // A null or empty service returns Unknown instead of throwing.
            if (!string.IsNullOrEmpty(service) && service2LabelType.TryGetValue(service.SafeToLower(), out id))
            {
                return id;
            }

            return PropertyLabelId.Unknown;
        }

        public static string GetIMService(PropertyLabelId labelType)
        {
            string label;
            if (LabelType2Service.TryGetValue(labelType, out label))
            {
                return label;
            }
            return null;
        }


        public static string GetLabel(PropertyLabelId labelType)
        {
            string label;
            if (LabelType2LabelName.TryGetValue(labelType, out label))
            {
                return label;
            }
            return null;
        }


        /// <summary>
        /// The match is exact-case. A null or empty type returns Unknown.
        /// </summary>
        public static PropertyLabelId GetLabelId(string type)
        {
            PropertyLabelId id;
            if (!string.IsNullOrEmpty(type) && string2LabelType.TryGetValue(type, out id))
            {
                return id;
            }

            return PropertyLabelId.Unknown;
        }

        /// <summary>
        /// Any unmapped id, including Unknown, returns "other".
        /// </summary>
        public static string GetLabelName(PropertyLabelId type)
        {
            string name;
            if (labelType2String.TryGetValue(type, out name))
            {
                return name;
            }

            return labelType2String[PropertyLabelId.Other];
        }
    }
}
