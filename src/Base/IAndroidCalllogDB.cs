using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Read-only view; callers own disposal.
    /// </summary>
    internal interface IAndroidCalllogDB : IDisposable
    {
        int Count { get; }
        IEnumerable<BaseCalllogRecord> GetItems();
    }
}
