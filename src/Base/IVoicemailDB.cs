using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Writes are followed by Commit.
    /// </summary>
    public interface IVoicemailDB : IDisposable
    {
        bool Exists { get; }
        int GetCount();
        IEnumerable<IOSVoicemailRecord> GetItems();
        int UpdateItem(IVoicemail item);
        int ClearAll();
        void Commit();
    }
}
