using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
/// <summary>
/// Progress of logons and syncs: the latest step is kept and announced, and each step is written
/// to the debug log (transfer progress only to listeners).
/// </summary>
public class SyncDataLog
{
    public event EventHandler<SyncProgressEventArgs> ProgressChanged;

    public SyncProgressEventArgs Latest { get; private set; }

    public void Update(SyncProgressEventArgs.ActionType action, SyncProgressEventArgs.StatusType status, int current = 0, int total = 0, string message = null)
    {
        var progress = new SyncProgressEventArgs(action, status, current, total, message);
        Latest = progress;

        if (status is not (SyncProgressEventArgs.StatusType.Uploading or SyncProgressEventArgs.StatusType.Downloading))
            ReportsManager.LogDebug($"{action} {status} {message}".TrimEnd());

        ProgressChanged?.Invoke(this, progress);
    }
}
