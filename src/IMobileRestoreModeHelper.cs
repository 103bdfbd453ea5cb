using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;

namespace ZALRELIN.Device
{
    public static class IMobileRestoreModeHelper
    {
        /// <summary>
        /// Forwards to RestoreManager, which must be non-null.
        /// </summary>
        public static IAsyncTask GetRestoreTask(this IMobileRestoreMode This, bool commit, SyncCompletedHandler completed, object userState)
        {
            return This.RestoreManager.GetRestoreTask(commit, completed, userState);
        }

        public static bool EnterRestoreMode(this IMobileRestoreMode This)
        {
            return This.RestoreManager.EnterRestoreMode();
        }

        /// <summary>
        /// By default waits for pending work to finish before leaving restore mode.
        /// </summary>
        public static bool LeaveRestoreMode(this IMobileRestoreMode This, bool waitdone = true)
        {
            return This.RestoreManager.LeaveRestoreMode(waitdone);
        }
    }
}
