using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 用于在标准的lable与ios内部的label之间进行映射
    /// </summary>
    static class PropertyLabelMapping
    {
        // Preset Types
        private static Dictionary<PropertyLabelId, string> presetLabelTypes = new Dictionary<PropertyLabelId, string>();

        // iOS 版本有关的type
        private static Dictionary<PropertyLabelId, string> userLabelTypes = new Dictionary<PropertyLabelId, string>();

        /// <summary>
        /// This one reverse map covers both tables. A string present in both would throw during
        /// type initialization.
        /// </summary>
        private static Dictionary<string, PropertyLabelId> string2LabelType = new Dictionary<string, PropertyLabelId>();

        
        static PropertyLabelMapping()
        {
            presetLabelTypes.Add(PropertyLabelId.Other, "other");
            presetLabelTypes.Add(PropertyLabelId.Home, "home");
            presetLabelTypes.Add(PropertyLabelId.Work, "work");
            presetLabelTypes.Add(PropertyLabelId.Mobile, "mobile");
            presetLabelTypes.Add(PropertyLabelId.Main, "main");
            presetLabelTypes.Add(PropertyLabelId.Homefax, "home fax");
            presetLabelTypes.Add(PropertyLabelId.Workfax, "work fax");
            presetLabelTypes.Add(PropertyLabelId.Pager, "pager");
            presetLabelTypes.Add(PropertyLabelId.HomePage, "home page");
            presetLabelTypes.Add(PropertyLabelId.Anniversary, "anniversary");
            presetLabelTypes.Add(PropertyLabelId.Mother, "mother");
            presetLabelTypes.Add(PropertyLabelId.Father, "father");
            presetLabelTypes.Add(PropertyLabelId.Parent, "parent");
            presetLabelTypes.Add(PropertyLabelId.Brother, "brother");
            presetLabelTypes.Add(PropertyLabelId.Sister, "sister");
            presetLabelTypes.Add(PropertyLabelId.Child, "child");
            presetLabelTypes.Add(PropertyLabelId.Friend, "friend");
            presetLabelTypes.Add(PropertyLabelId.Spouse, "spouse");
            presetLabelTypes.Add(PropertyLabelId.Partner, "partner");
            presetLabelTypes.Add(PropertyLabelId.Assistant, "assistant");
            presetLabelTypes.Add(PropertyLabelId.Manager, "manager");

            userLabelTypes.Add(PropertyLabelId.iPhone, "iPhone");
            // These values keep the "_$!<...>!$_" wrapping and only match in that form, so
            // "OtherFAX" alone gives Unknown.
            userLabelTypes.Add(PropertyLabelId.Otherfax, "_$!<OtherFAX>!$_");
            userLabelTypes.Add(PropertyLabelId.AssistantPhone, "_$!<AssistantPhone>!$_");
            userLabelTypes.Add(PropertyLabelId.Radio, "Radio");
            
            foreach (KeyValuePair<PropertyLabelId, string> kvPair in presetLabelTypes)
            {
                string2LabelType.Add(kvPair.Value, kvPair.Key);
            }

            foreach (KeyValuePair<PropertyLabelId, string> kvPair in userLabelTypes)
            {
                string2LabelType.Add(kvPair.Value, kvPair.Key);
            }
        }

        public static PropertyLabelId GetLabelId(string type)
        {
            return GetLabelId(type, false);
        }

        /// <summary>
        /// With ignoreCase, the map is scanned in order and the first match wins, and a null type
        /// gives Unknown. Without it, a null type throws from TryGetValue.
        /// </summary>
        public static PropertyLabelId GetLabelId(string type, bool ignoreCase)
        {
            PropertyLabelId id;

            //字符串比较，忽略大小写
            if (ignoreCase)
            {
                foreach (KeyValuePair<string, PropertyLabelId> pair in string2LabelType)
                {
                    if (string.Equals(pair.Key, type, StringComparison.OrdinalIgnoreCase))
                        return pair.Value;
                }
            }
            else
            {
                if (string2LabelType.TryGetValue(type, out id))
                {
                    return id;
                }
            }

            return PropertyLabelId.Unknown;
        }

        /// <summary>
        /// Preset names are checked before user names. Any unmapped id, including Unknown, returns
        /// "other".
        /// </summary>
        public static string GetLabelName(PropertyLabelId type)
        {
            string name;
            if (presetLabelTypes.TryGetValue(type, out name))
            {
                return name;
            }

            if (userLabelTypes.TryGetValue(type, out name))
            {
                return name;
            }

            return presetLabelTypes[PropertyLabelId.Other];
        }

        /// <summary>
        /// Only preset ids count, so user ids such as iPhone return false.
        /// </summary>
        public static bool IsPreset(PropertyLabelId value)
        {
            return (presetLabelTypes.ContainsKey(value));
        }
    }
}
