using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base.SMS
{
    /// <summary>
    /// Read-only SMS store; counts are properties.
    /// </summary>
    internal interface IAndroidSMSDB : IDisposable
    {
        bool Exists { get; }
        int ThreadCount { get; }
        int MsgCount { get; }
        IEnumerable<BaseSmsThreadRecord> GetThreads();
        IEnumerable<AndroidSmsRecord> GetItems(ISmsThread thread);
    }
}
