/*
 * Carries a single connection status value as event data for status-change events.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;

public class ConnectionStatusEventArgs(MethodsSocketProxy.ConnectionStatusType connectionStatus) : EventArgs
{
    public MethodsSocketProxy.ConnectionStatusType ConnectionStatus { get; set; } = connectionStatus;
}
