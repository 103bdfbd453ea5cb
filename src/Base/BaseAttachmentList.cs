using System;
using System.Collections.Generic;
using System.Collections;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Attachment list whose ID lookup is a linear scan.
    /// </summary>
    class BaseAttachmentList<T, TI> : ReadWriteSyncItemList<T, TI>
    where T : IDataItem, TI
    where TI : IAttachment
    {
        #region IAttachmentList 成员

        public IAttachment Find(object id)
        {
            foreach (TI item in this)
            {
                // object.Equals compares boxed IDs by value, so an int ID matches an equal int,
                // but not an equal long.
                if (object.Equals(item.Id, id))
                {
                    return item;
                }
            }
            return null;
        }

        #endregion

        #region IList<IAttachment> 成员


        public bool Remove(IAttachment item)
        {
            // The cast throws InvalidCastException when the item is not a TI.
            return base.Remove((TI)item);
        }

        #endregion

        #region IList<IAttachment> 成员

        public IAttachment this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }
}
