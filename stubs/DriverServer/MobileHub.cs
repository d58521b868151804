// Part of the replacement server (stubs/DriverServer): the hub at /mobile. One method per call of
// the app's MethodsSocketProxy, same names and arguments. A connection is logged on by Logon or by
// VerifyLogon with the guid Logon gave.
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace DriverServer
{
    public class MobileHub(Store store) : Hub
    {
        private Session Session => Context.Items.TryGetValue("session", out var s) ? (Session)s : null;

        private void Bind(Session s)
        {
            Context.Items["session"] = s;
            s.ConnectionId = Context.ConnectionId;
        }

        public override Task OnDisconnectedAsync(System.Exception exception)
        {
            if (Session is Session s && s.ConnectionId == Context.ConnectionId)
                s.ConnectionId = null;
            return base.OnDisconnectedAsync(exception);
        }

        public LogonInformation Logon(string username, string password, int major, int minor, int build)
        {
            var li = store.Logon(username, password, major, minor, build);
            if (!string.IsNullOrEmpty(li.ACD_Guid))
                Bind(store.FindSession(li.ACD_Guid));
            return li;
        }

        public bool VerifyLogon(string acdGuid)
        {
            var s = store.FindSession(acdGuid);
            if (s != null)
                Bind(s);
            return s != null;
        }

        public string GetVehicles() => Session is Session s ? store.GetVehicles(s) : null;
        public string GetEmployees() => Session is Session s ? store.GetEmployees(s) : null;
        public string GetDesign() => Session != null ? store.Design : null;
        /// <summary>
        /// OFF_Id is ignored: every office gets the same stored settings.
        /// </summary>
        public string GetDesignPropertiesSettings(int OFF_Id) => Session != null ? System.Text.Json.JsonSerializer.Serialize(store.DesignPropertiesSettings) : null;
        public byte[] Synchronize(byte[] data) => Session is Session s ? store.Synchronize(s, data, SyncKind.Normal) : null;
        public byte[] SynchronizeMissingResponse(byte[] data) => Session is Session s ? store.Synchronize(s, data, SyncKind.MissingResponse) : null;
        public byte[] SynchronizeForceFull(byte[] data) => Session is Session s ? store.Synchronize(s, data, SyncKind.ForceFull) : null;
        public string GetCustomerImage(int OFF_Id, int IMG_Id) => Session != null ? store.GetCustomerImage(OFF_Id, IMG_Id) : null;
        public int CreateNewBatch(int OFF_Id) => Session != null ? store.CreateNewBatch(OFF_Id) : 0;
        public int PrintRequest(int OFF_Id, int OFF_Id_Resource, int EMP_Id, int VHC_Id, int PRQ_HUB_Id, int batchId)
            => Session != null ? store.PrintRequest(OFF_Id, OFF_Id_Resource, EMP_Id, VHC_Id, PRQ_HUB_Id, batchId) : 0;
        public string OnlineScanFindAndUpdate(OnlineScanInfo info) => Session != null ? store.OnlineScanFindAndUpdate(info) : null;
        public string OnlineScanUpdateSpecificPackage(OnlineScanInfo info) => Session != null ? store.OnlineScanUpdateSpecificPackage(info) : null;
        public string OnlineScanUpdateSpecificDelivery(OnlineScanInfo info) => Session != null ? store.OnlineScanUpdateSpecificDelivery(info) : null;
        public string RegisterPackageLoadCarrierScan(int OFF_Id, int PAC_Id, int LCA_Id, int PSC_Id)
            => Session != null ? store.RegisterPackageLoadCarrierScan(OFF_Id, PAC_Id, LCA_Id, PSC_Id) : null;
        public string FindAndUpdateLoadCarrierPackageId(OnlineScanInfo info) => Session != null ? store.FindAndUpdateLoadCarrierPackageId(info) : null;
        public string GetActiveLoadCarrier(int OFF_Id, string LCA_ReferenceId) => Session != null ? store.GetActiveLoadCarrier(OFF_Id, LCA_ReferenceId) : null;
        public string ResetLoadCarrier(int OFF_Id, string LCA_ReferenceId) => Session != null ? store.ResetLoadCarrier(OFF_Id, LCA_ReferenceId) : null;
        public bool AssignShipmentToAnotherResource(int OFF_Id, int SHI_Id, int VHC_OFF_Id, int VHC_Id, int RES_OFF_Id, int RES_Id)
            => Session != null && store.AssignShipmentToAnotherResource(OFF_Id, SHI_Id, VHC_OFF_Id, VHC_Id, RES_OFF_Id, RES_Id);
        public bool ShipmentDeliveryAtTerminal(int OFF_Id, int SHI_Id, int HUB_OFF_Id, int HUB_Id, int RES_OFF_Id, int RES_Id, int VHC_Id)
            => Session != null && store.ShipmentDeliveryAtTerminal(OFF_Id, SHI_Id, HUB_OFF_Id, HUB_Id, RES_OFF_Id, RES_Id, VHC_Id);
        /// <summary>
        /// This and the next call answer without a logon, from the single stored office, whatever
        /// the caller.
        /// </summary>
        public VersionInformation GetUpdateTargetVersion() => store.Office.UpdateTargetVersion;
        public VersionInformation GetOptionalUpdateTargetVersion() => store.Office.OptionalUpdateTargetVersion;
    }
}
