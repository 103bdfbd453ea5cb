using System.Collections.Generic;
using System;
using System.Data.SQLite;
using System.Runtime.InteropServices;

using ZALRELIN.Serialization;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    static class DBPropertyLabelMapping
    {
        /// <summary>
        /// The values are implicit: Unknown is -1, Other is 0, Home is 1, Work is 2, and so on.
        /// GetLabelName returns these numbers as text (for example, Work becomes "2"), so
        /// reordering or inserting members changes the strings it produces.
        /// </summary>
        private enum PropertyLabelId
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
            SinaWeibo,
            Twitter,
            Flickr,
            LinkedIn,
            MySpace,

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
        };

        private static Dictionary<PropertyLabelId, string> db_labelType2String = new Dictionary<PropertyLabelId, string>();
        private static Dictionary<string, PropertyLabelId> db_string2LabelType = new Dictionary<string, PropertyLabelId>();

        static DBPropertyLabelMapping()
        {
            // Only some ids get a string. iPhone, Birthday and the messaging services are absent,
            // so a lookup can never return them.
            db_labelType2String.Add(PropertyLabelId.Other, "Other");
            db_labelType2String.Add(PropertyLabelId.Home, "Home");
            db_labelType2String.Add(PropertyLabelId.Work, "Work");
            db_labelType2String.Add(PropertyLabelId.Mobile, "Mobile");
            db_labelType2String.Add(PropertyLabelId.Main, "Main");
            db_labelType2String.Add(PropertyLabelId.Homefax, "HomeFAX");
            db_labelType2String.Add(PropertyLabelId.Workfax, "WorkFAX");
            db_labelType2String.Add(PropertyLabelId.Otherfax, "OtherFAX");
            db_labelType2String.Add(PropertyLabelId.Pager, "Pager");
            db_labelType2String.Add(PropertyLabelId.HomePage, "HomePage");
            db_labelType2String.Add(PropertyLabelId.Anniversary, "Anniversary");
            db_labelType2String.Add(PropertyLabelId.AssistantPhone, "AssistantPhone");
            db_labelType2String.Add(PropertyLabelId.Radio, "Radio");

            db_labelType2String.Add(PropertyLabelId.Mother, "Mother");
            db_labelType2String.Add(PropertyLabelId.Father, "Father");
            db_labelType2String.Add(PropertyLabelId.Parent, "Parent");
            db_labelType2String.Add(PropertyLabelId.Brother, "Brother");
            db_labelType2String.Add(PropertyLabelId.Sister, "Sister");
            db_labelType2String.Add(PropertyLabelId.Child, "Child");
            db_labelType2String.Add(PropertyLabelId.Friend, "Friend");
            db_labelType2String.Add(PropertyLabelId.Spouse, "Spouse");
            db_labelType2String.Add(PropertyLabelId.Partner, "Partner");
            db_labelType2String.Add(PropertyLabelId.Assistant, "Assistant");
            db_labelType2String.Add(PropertyLabelId.Manager, "Manager");

            // The reverse map is built from the forward one. Add throws on a duplicate string,
            // which would fail type initialization, so every string must be unique.
            foreach (KeyValuePair<PropertyLabelId, string> kvPair in db_labelType2String)
            {
                db_string2LabelType.Add(kvPair.Value, kvPair.Key);
            }
        }

        /// <summary>
        /// The match is case-sensitive. Unknown strings map to Other, not Unknown. A null type
        /// throws from TryGetValue.
        /// </summary>
        private static PropertyLabelId DBGetLabelId(string type)
        {
            PropertyLabelId id;
            if (db_string2LabelType.TryGetValue(type, out id))
            {
                return id;
            }

            return PropertyLabelId.Other;
        }

        public static string GetLabelName(string label)
        {
            string trimmedLabel;

            return GetLabelName(label, out trimmedLabel);
        }
        /// <summary>
        /// An empty label gives the localized "Other". "_$!&lt;Home&gt;!$_" gives "1". A wrapped
        /// unknown label gives its inner text. A bare known label gives its number, and a bare
        /// unknown label is returned unchanged.
        /// </summary>
        public static string GetLabelNameNoSuffix(string label)
        {
            string name = label;
            if (string.IsNullOrEmpty(label))
            {
                name = ZALRELIN.Localization.ML.GetText("INF_Other", "Other");
            }
            else
            {
                if (label.StartsWith("_$!<") && label.EndsWith(">!$_"))
                {
                    // Replace removes every occurrence of each marker, not only the ones at the
                    // ends.
                    string strLabel = label.Replace("_$!<", null);
                    strLabel = strLabel.Replace(">!$_", null);
                    PropertyLabelId id = DBGetLabelId(strLabel);
                    // A miss also yields Other, so the literal check tells a real "Other" (which
                    // becomes "0") apart from an unknown label.
                    if (id != PropertyLabelId.Other || strLabel == "Other")
                    {
                        name = ((int)id).ToString();
                    }
                    else
                    {
                        name = strLabel;
                    }
                }
                else
                {
                    PropertyLabelId id = DBGetLabelId(label);
                    if (id != PropertyLabelId.Other || label == "Other")
                    {
                        name = ((int)id).ToString();
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Unlike GetLabelNameNoSuffix, a bare label is returned unchanged even when it is a known
        /// name. For example, "Home" stays "Home", while "_$!&lt;Home&gt;!$_" gives "1" with strKey
        /// "Home". strKey is filled only for wrapped labels.
        /// </summary>
        public static string GetLabelName(string label, out string strKey)
        {
            string name = string.Empty;
            strKey = string.Empty;

            if (!string.IsNullOrEmpty(label) && label.StartsWith("_$!<") && label.EndsWith(">!$_"))
            {
                strKey = label.Replace("_$!<", null);
                strKey = strKey.Replace(">!$_", null);
                PropertyLabelId id = DBGetLabelId(strKey);

                if (id != PropertyLabelId.Other || strKey == "Other")
                {
                    name = ((int)id).ToString();
                }
                else
                {
                    name = strKey;
                }
            }
            else if (string.IsNullOrEmpty(label))
            {
                name = ZALRELIN.Localization.ML.GetText("INF_Other", "Other");
            }
            else
            {
                name = label;
            }

            return name;
        }
    }
}
