/*
 * Generic data-item base for device objects that adds only constructors over a cloneable record
 * type.
 */
using System;

namespace ZALRELIN.Device.Base
{
    public abstract class BaseDeviceObject<T> : DataItem<T>
        where T : class, ICloneable, new()
    {
        public BaseDeviceObject()
        {
        }
        public BaseDeviceObject(T record)
            : base(record)
        {
        }
    }
}
