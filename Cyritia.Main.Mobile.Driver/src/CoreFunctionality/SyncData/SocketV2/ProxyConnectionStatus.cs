namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2
{
    /// <summary>
    /// Thresholds on the proxy's connection status, which is ordered from None to
    /// ConnectedAndLoggedOn.
    /// </summary>
    public static class ProxyConnectionStatus
    {
        /// <summary>
        /// At or above this the server can be reached.
        /// </summary>
        public const MethodsSocketProxy.ConnectionStatusType On = MethodsSocketProxy.ConnectionStatusType.Connected;
    }
}
