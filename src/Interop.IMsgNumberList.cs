namespace ZALRELIN.Device
{
    public static class IMsgNumberListHelper
    {
        /// <summary>
        /// Returns the numbers in list order. An empty list gives an empty array.
        /// </summary>
        public static string[] ToNumbers(this IMsgNumberList This)
        {
            var list = new System.Collections.Generic.List<string>(This.Count);
            foreach (IMsgNumber number in This)
            {
                list.Add(number.Number);
            }
            return list.ToArray();
        }

        public static ZALRELIN.Device.SmsContactName[] ToNames(this IMsgNumberList This)
        {
            var list = new System.Collections.Generic.List<ZALRELIN.Device.SmsContactName>(This.Count);
            foreach (IMsgNumber number in This)
            {
                list.Add(new ZALRELIN.Device.SmsContactName(number));
            }
            return list.ToArray();
        }
    }
}
