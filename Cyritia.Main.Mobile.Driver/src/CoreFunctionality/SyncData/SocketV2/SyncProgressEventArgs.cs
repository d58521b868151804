namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2
{
    /// <summary>
    /// One step of a logon or sync, with the bytes moved so far when data is being transferred.
    /// </summary>
    public class SyncProgressEventArgs : EventArgs
    {
        public enum ActionType
        {
            None,
            Logon,
            Sync
        }

        public enum StatusType
        {
            Initial,
            Start,
            CheckingConnection,
            SendingRequest,
            Uploading,
            Downloading,
            Success,
            Failed
        }

        public ActionType Action { get; }
        public StatusType Status { get; }
        public int Current { get; }
        public int Total { get; }
        public string Message { get; }

        public SyncProgressEventArgs(ActionType action, StatusType status, int current, int total, string message)
        {
            Action = action;
            Status = status;
            Current = current;
            Total = total;
            Message = message;
        }
    }
}
