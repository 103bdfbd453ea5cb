using System;


namespace ZALRELIN.Device
{
    /// <summary>
    /// Helpers for file lists. All name and path comparisons are ordinal and case-sensitive.
    /// </summary>
    public static class IDeviceFileInfoListHelper
    {
        public static bool Contains(this IDeviceFileInfoList This, string fullName)
        {
            foreach (IDeviceFileSystemInfo item in This)
            {
                if (string.Equals(item.FullName, fullName))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ContainsByName(this IDeviceFileInfoList This, string name)
        {
            foreach (IDeviceFileSystemInfo item in This)
            {
                if (string.Equals(item.Name, name))
                {
                    return true;
                }
            }

            return false;
        }


        public static bool RemoveByName(this IDeviceFileInfoList This, string name)
        {
            bool result = false;
            // Walks backwards so that RemoveAt does not shift items that have not been checked
            // yet.
            for (int i = This.Count - 1; i >= 0; i--)
            {
                IDeviceFileSystemInfo item = This[i];

                if (string.Equals(item.Name, name))
                {
                    ((IDataItem)item).Delete();
                    // Each matching item is marked deleted, taken out of the list, and then its
                    // deletion is committed.
                    This.RemoveAt(i);
                    ((IDataItem)item).AcceptChanges();

                    result = true;
                }
            }

            return result;
        } 
    }
}
