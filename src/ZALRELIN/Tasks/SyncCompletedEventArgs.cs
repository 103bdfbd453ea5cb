using System;

namespace ZALRELIN.Device
{
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);

    /// <summary>
    /// The end of a task: its result, error code and text, and the caller's user state.
    /// </summary>
    public class SyncCompletedEventArgs : EventArgs
    {
        readonly object userState;
        readonly SyncResult result;
        readonly int errorCode;
        readonly string errorText;

        public SyncCompletedEventArgs(object userState, SyncResult result, int errorCode, string errorText)
        {
            this.userState = userState;
            this.result = result;
            this.errorCode = errorCode;
            this.errorText = errorText;
        }

        public object UserState
        {
            get { return this.userState; }
        }

        public SyncResult Result
        {
            get { return this.result; }
        }

        /// <summary>The result, as the log lines name it.</summary>
        public SyncResult Status
        {
            get { return this.result; }
        }

        public int ErrorCode
        {
            get { return this.errorCode; }
        }

        public string ErrorText
        {
            get { return this.errorText; }
        }

        public bool IsSuccessCompleted
        {
            get { return this.result == SyncResult.Success; }
        }
    }

    /// <summary>
    /// The end of a save as one item sees it: the overall result and the item's action.
    /// </summary>
    public class SyncItemCompletedEventArgs : SyncCompletedEventArgs
    {
        readonly object item;
        readonly SyncItemAction action;

        public SyncItemCompletedEventArgs(object userState, object item, SyncResult result, int errorCode, string errorText, SyncItemAction action)
            : base(userState, result, errorCode, errorText)
        {
            this.item = item;
            this.action = action;
        }

        public object Item
        {
            get { return this.item; }
        }

        public SyncItemAction Action
        {
            get { return this.action; }
        }
    }
}
