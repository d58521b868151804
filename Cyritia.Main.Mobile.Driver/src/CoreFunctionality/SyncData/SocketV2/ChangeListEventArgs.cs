/*
 * Carries a list of synced objects, plus the data changes collected while deserializing them, as
 * queued and raised for DataUpdated.
 */
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;

public class ChangeListEventArgs(List<SyncBase> changes, List<DataChange> dataChangesDuringDeserialize)
    : EventArgs
{
    public List<SyncBase> Changes { get; set; } = changes;
    public List<DataChange> DataChangesDuringDeserialize { get; set; } = dataChangesDuringDeserialize;
}
