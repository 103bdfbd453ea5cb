using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 短信列表
    /// 这个类的概念是一个会话线程， 用一个人说的话组成的会话线程
    /// </summary>
    abstract class BaseMsgThreadList<T, TI> : ReadWriteSyncItemList<T, TI>
        where T : IDataItem, TI
        where TI : IMsgThread
    {
        public BaseMsgThreadList()
        {
        }

        /// <summary>
        /// Returns the first thread whose numbers equal the given array, according to
        /// StringArrayEquals. Threads not implementing IMsgThread2 are skipped. Returns null when
        /// nothing matches.
        /// </summary>
        public IMsgThread Find(string[] numbers)
        {
            foreach (TI item in this)
            {
                IMsgThread2 p = item as IMsgThread2;
                if (p != null)
                {
                    if (System.StringUtils.StringArrayEquals(IMsgNumberListHelper.ToNumbers(p.NumberInfos) ,numbers))
                    {
                        return item;
                    }
                }
            }
            return default(TI);
        }
        #region IMsgThreadList 成员

        public bool Remove(IMsgThread item)
        {
            return base.Remove((TI)item);
        }
        public IMsgThread this[int index]
        {
            get
            {
                return base[index];
            }

            set
            {
                base[index] = (TI)(object)value;
            }
        }

        #endregion

        protected int TimeComparer(T a, T b)
        {
            return a.Time.CompareTo(b.Time);
        }
    }
}
