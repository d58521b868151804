// Part of the replacement server (stubs/DriverServer): the calls outside the sync: online scans,
// scan batches and print requests, load carriers, transfer and leave-at-terminal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.SyncData;

namespace DriverServer
{
    public partial class Store
    {
        private readonly List<ScanEntry> _scans = new();
        private readonly List<LoadCarrier> _loadCarriers = new();
        private readonly List<int> _batches = new();
        private readonly List<object> _printRequests = new();
        private readonly List<object> _terminalDeliveries = new();
        private readonly Dictionary<int, int> _statusBefore = new();

        private IEnumerable<(Shipment Shipment, ShipmentPackage Package)> Packages() =>
            Data.Shipments.SelectMany(s => s.ShipmentPackage.Select(p => (s, p)));

        private List<(Shipment Shipment, ShipmentPackage Package)> Find(ScanType type, string text)
        {
            text = text?.Trim() ?? "";
            if (text == "")
                return new();
            if (type == ScanType.Package)
                return Packages().Where(x => !x.Package.SPA_Revoked && (x.Package.SPA_PackageId == text || x.Package.SPA_ExternalId == text)).ToList();
            return Data.Shipments.Where(s => s.SHI_FreightBill == text || s.SHI_DEL_Id == text || s.SHI_ShipmentId == text)
                .Select(s => (s, (ShipmentPackage)null)).ToList();
        }

        private int Register(OnlineScanInfo info, Shipment shi, ShipmentPackage pac, int LCA_Id, bool undo)
        {
            var scan = new ScanEntry
            {
                Id = NextId(),
                Batch_Id = info.Batch_Id,
                SHI_Id = shi?.SHI_Id ?? 0,
                PAC_Id = pac?.SPA_Id ?? 0,
                LCA_Id = LCA_Id,
                HUB_Id = info.HUB_Id,
                RES_Id = info.RES_Id,
                VHC_Id = info.VHC_Id,
                Departure = info.Departure,
                Undo = undo,
                ScanText = info.ScanText,
                Comment = info.ScanComment,
                Time = Time.Now,
            };
            _scans.Add(scan);
            if (!undo && LCA_Id == 0 && info.HUB_Id == 0)
                Advance(shi, info.Departure);
            // Once every scan of the shipment is undone, it goes back to the status it had before.
            if (undo && shi != null && _statusBefore.TryGetValue(shi.SHI_Id, out var before)
                && _scans.Where(x => x.SHI_Id == shi.SHI_Id).GroupBy(x => x.PAC_Id).All(g => g.Last().Undo))
            {
                _statusBefore.Remove(shi.SHI_Id);
                if (shi.ShipmentStatus.FirstOrDefault(x => x.SHS_Id == before) is ShipmentStatus status)
                    SetStatus(shi, status);
            }
            return scan.Id;
        }

        /// <summary>
        /// A scan at the customer (no hub) moves the shipment on to the status it stands for: picked
        /// up on a pickup scan, delivered on a delivery scan. A shipment already at or past that
        /// status keeps its own; its holders are told to sync.
        /// </summary>
        private void Advance(Shipment shi, bool pickup)
        {
            var target = shi?.ShipmentStatus.FirstOrDefault(x => pickup ? x.SHS_Pickup : x.SHS_Delivery);
            var current = shi?.ShipmentStatus.FirstOrDefault(x => x.SHS_Id == shi.SHI_SHS_Id);
            if (target == null || current?.SHS_Order >= target.SHS_Order)
                return;
            _statusBefore.TryAdd(shi.SHI_Id, shi.SHI_SHS_Id);
            SetStatus(shi, target);
        }

        private void SetStatus(Shipment shi, ShipmentStatus status)
        {
            shi.SHI_SHS_Id = status.SHS_Id;
            shi.SHS_Completed = status.SHS_Completed;
            Touch(shi);
            Push(ConnectionsFor(shi.SHI_RES_Id, shi.SHI_VHC_Id));
        }

        private ScanEntry LastScan(int PAC_Id, Func<ScanEntry, bool> where = null) =>
            _scans.LastOrDefault(x => x.PAC_Id == PAC_Id && (where == null || where(x)));

        private Dictionary<string, object> Delivery(Shipment shi, ShipmentPackage pac, string result, OnlineScanInfo info, int LCA_Id)
        {
            var from = shi.AddressFrom;
            var to = shi.AddressTo;
            return new Dictionary<string, object>
            {
                ["k2OFF_Id"] = shi.OFF_Id,
                ["k2PAC_Id"] = pac?.SPA_Id ?? 0,
                ["k2DEL_Id"] = int.TryParse(shi.SHI_DEL_Id, out var del) ? del : 0,
                ["k2SHI_Id"] = shi.SHI_Id,
                ["SHI_Id"] = shi.SHI_Id,
                ["SPA_Id"] = pac?.SPA_Id ?? 0,
                ["Result"] = result,
                ["DEL_FreightBill"] = shi.SHI_FreightBill,
                ["PAC_PackageId"] = pac?.SPA_PackageId,
                ["PAC_Weight"] = pac?.SPA_Weight ?? 0,
                ["PAC_Quantity"] = pac?.SPA_Quantity ?? 0,
                ["ADR_AddrLine1From"] = from?.ADR_AddrLine1,
                ["ADR_StreetFrom"] = from?.ADR_Street,
                ["ADR_ZipCodeFrom"] = from?.ADR_ZipCode,
                ["ADR_CityFrom"] = from?.ADR_City,
                ["ADR_PhoneFrom"] = from?.ADR_Phone,
                ["ADR_AddrLine1To"] = to?.ADR_AddrLine1,
                ["ADR_StreetTo"] = to?.ADR_Street,
                ["ADR_ZipCodeTo"] = to?.ADR_ZipCode,
                ["ADR_CityTo"] = to?.ADR_City,
                ["ADR_PhoneTo"] = to?.ADR_Phone,
                ["CUS_CustomerName"] = shi.SHI_Customer,
                ["CUS_CustomerNumber"] = shi.SHI_CustomerNumber,
                ["DEL_ReceiverReference"] = shi.SHI_ReceiverReference,
                ["DEL_SenderReference"] = shi.SHI_SenderReference,
                ["SHI_LatestDeliveryDateTime"] = shi.SHI_LatestDeliveryTime,
                ["SHI_EarliestPickupDateTime"] = shi.SHI_EarliestPickupTime,
                ["LCA_Id"] = LCA_Id,
                // The app reads the delivery's queries from this list; this server links no query to a delivery.
                ["QueryIds"] = new List<int>(),
                ["Packages"] = shi.ShipmentPackage.Select(p =>
                {
                    var last = LastScan(p.SPA_Id, x => x.HUB_Id == info.HUB_Id && x.Departure == info.Departure);
                    return new Dictionary<string, object>
                    {
                        ["k2OFF_Id"] = p.OFF_Id,
                        ["k2PAC_Id"] = p.SPA_Id,
                        ["PAC_PackageId"] = p.SPA_PackageId,
                        ["IsScannedHere"] = last != null && !last.Undo,
                        ["ScanTime"] = last?.Time.ToString("yyyy-MM-dd HH:mm"),
                        ["Departure"] = last?.Departure ?? false,
                        ["ScanComment"] = last?.Comment,
                        ["LCA_Id"] = last?.LCA_Id ?? 0,
                        ["PSC_Id"] = last?.Id ?? 0,
                    };
                }).ToList(),
            };
        }

        /// <summary>
        /// Finds the scanned package or freight bill. One match is registered as scanned (found
        /// elsewhere than on the scanning resource's list: misplaced); several are returned for the
        /// driver to pick; none registers an unknown scan.
        /// </summary>
        private string FindAndRegister(OnlineScanInfo info, ScanType type, int LCA_Id)
        {
            lock (_lock)
            {
                var found = Find(type, info.ScanText);
                var result = new Dictionary<string, object>
                {
                    ["PackageScanIds"] = new List<int>(),
                    ["FreightBillScanIds"] = new List<int>(),
                    ["Deliveries"] = new List<Dictionary<string, object>>(),
                };
                if (found.Count == 0)
                {
                    result["Result"] = "FoundNone";
                    result[type == ScanType.Package ? "k2UPS_Id" : "k2UFS_Id"] = Register(info, null, null, LCA_Id, false);
                }
                else if (found.Count > 1)
                {
                    result["Result"] = "FoundMultiple";
                    result["Deliveries"] = found.Select(x => Delivery(x.Shipment, x.Package, "FoundOne", info, LCA_Id)).ToList();
                }
                else
                {
                    var (shi, pac) = found[0];
                    bool own = (info.RES_Id > 0 && shi.SHI_RES_Id == info.RES_Id) || (info.VHC_Id > 0 && shi.SHI_VHC_Id == info.VHC_Id);
                    string r = own || LCA_Id > 0 ? "FoundOne" : "FoundMisplaced";
                    int id = Register(info, shi, pac, LCA_Id, false);
                    ((List<int>)result[pac != null ? "PackageScanIds" : "FreightBillScanIds"]).Add(id);
                    result["Result"] = r;
                    result["Deliveries"] = new List<Dictionary<string, object>> { Delivery(shi, pac, r, info, LCA_Id) };
                }
                return JsonSerializer.Serialize(result);
            }
        }

        public string OnlineScanFindAndUpdate(OnlineScanInfo info) => FindAndRegister(info, info.ScanType, 0);

        public string FindAndUpdateLoadCarrierPackageId(OnlineScanInfo info) => FindAndRegister(info, ScanType.Package, info.LCA_Id);

        public string OnlineScanUpdateSpecificPackage(OnlineScanInfo info)
        {
            lock (_lock)
            {
                var match = Packages().FirstOrDefault(x => x.Package.SPA_Id == info.PAC_Id);
                if (match.Package == null)
                    return "[]";
                return JsonSerializer.Serialize(new[] { Register(info, match.Shipment, match.Package, 0, info.UndoScan) });
            }
        }

        public string OnlineScanUpdateSpecificDelivery(OnlineScanInfo info)
        {
            lock (_lock)
            {
                var shi = Data.Shipments.FirstOrDefault(x => x.SHI_DEL_Id == info.DEL_Id);
                if (shi == null)
                    return "[]";
                return JsonSerializer.Serialize(new[] { Register(info, shi, null, 0, info.UndoScan) });
            }
        }

        public string RegisterPackageLoadCarrierScan(int OFF_Id, int PAC_Id, int LCA_Id, int PSC_Id)
        {
            lock (_lock)
            {
                var match = Packages().FirstOrDefault(x => x.Package.SPA_Id == PAC_Id);
                if (match.Package == null || !_loadCarriers.Any(x => x.LCA_Id == LCA_Id))
                    return "[]";
                return JsonSerializer.Serialize(new[] { Register(new OnlineScanInfo { PAC_OFF_Id = OFF_Id, PAC_Id = PAC_Id }, match.Shipment, match.Package, LCA_Id, false) });
            }
        }

        /// <summary>A load carrier with the packages whose latest scan put them on it.</summary>
        private LoadCarrier CountLoadCarrier(LoadCarrier lca)
        {
            var onIt = _scans.GroupBy(x => x.PAC_Id).Select(g => g.Last()).Where(x => x.PAC_Id > 0 && x.LCA_Id == lca.LCA_Id && !x.Undo).ToList();
            lca.PAC_Count = onIt.Count;
            lca.PSC_LastScanTime = _scans.Where(x => x.LCA_Id == lca.LCA_Id).Select(x => (DateTime?)x.Time).LastOrDefault();
            return lca;
        }

        private LoadCarrier NewLoadCarrier(int OFF_Id, string reference)
        {
            var lca = new LoadCarrier { OFF_Id = OFF_Id > 0 ? OFF_Id : Office.OFF_Id, LCA_Id = NextId(), LCA_ReferenceId = reference, LCA_DateCreated = Time.Now };
            _loadCarriers.Add(lca);
            return lca;
        }

        public string GetActiveLoadCarrier(int OFF_Id, string reference)
        {
            lock (_lock)
                return JsonSerializer.Serialize(CountLoadCarrier(_loadCarriers.LastOrDefault(x => x.LCA_ReferenceId == reference) ?? NewLoadCarrier(OFF_Id, reference)));
        }

        public string ResetLoadCarrier(int OFF_Id, string reference)
        {
            lock (_lock)
                return JsonSerializer.Serialize(CountLoadCarrier(NewLoadCarrier(OFF_Id, reference)));
        }

        public int CreateNewBatch(int OFF_Id)
        {
            lock (_lock)
            {
                int id = NextId();
                _batches.Add(id);
                return id;
            }
        }

        /// <summary>A print request for a batch this server made; 0 for any other batch.</summary>
        public int PrintRequest(int OFF_Id, int OFF_Id_Resource, int EMP_Id, int VHC_Id, int PRQ_HUB_Id, int batchId)
        {
            lock (_lock)
            {
                if (!_batches.Contains(batchId))
                    return 0;
                int id = NextId();
                _printRequests.Add(new { PRQ_Id = id, OFF_Id, OFF_Id_Resource, EMP_Id, VHC_Id, PRQ_HUB_Id, batchId, Scans = _scans.Count(x => x.Batch_Id == batchId) });
                return id;
            }
        }

        /// <summary>Moves a shipment to another resource or vehicle; both the old and the new holder sync.</summary>
        public bool AssignShipmentToAnotherResource(int OFF_Id, int SHI_Id, int VHC_OFF_Id, int VHC_Id, int RES_OFF_Id, int RES_Id)
        {
            List<string> push;
            lock (_lock)
            {
                var shi = Data.Shipments.FirstOrDefault(x => x.SHI_Id == SHI_Id);
                if (shi == null || (RES_Id > 0 ? !Data.Resources.Any(r => r.RES_Id == RES_Id) : !Data.Vehicles.Any(v => v.VHC_Id == VHC_Id)))
                    return false;
                push = ConnectionsFor(shi.SHI_RES_Id, shi.SHI_VHC_Id);
                shi.SHI_RES_Id = RES_Id;
                shi.SHI_RES_OFF_Id = RES_Id > 0 ? RES_OFF_Id : 0;
                shi.SHI_VHC_Id = VHC_Id;
                shi.SHI_VHC_OFF_Id = VHC_Id > 0 ? VHC_OFF_Id : 0;
                Touch(shi);
                push.AddRange(ConnectionsFor(RES_Id, VHC_Id));
            }
            Push(push.Distinct().ToList());
            return true;
        }

        /// <summary>The driver leaves the shipment at a terminal (recorded): it goes back to the office, off the driver's list.</summary>
        public bool ShipmentDeliveryAtTerminal(int OFF_Id, int SHI_Id, int HUB_OFF_Id, int HUB_Id, int RES_OFF_Id, int RES_Id, int VHC_Id)
        {
            List<string> push;
            lock (_lock)
            {
                var shi = Data.Shipments.FirstOrDefault(x => x.SHI_Id == SHI_Id);
                if (shi == null || !Data.Hubs.Any(h => h.HUB_Id == HUB_Id))
                    return false;
                _terminalDeliveries.Add(new { SHI_Id, HUB_OFF_Id, HUB_Id, RES_OFF_Id, RES_Id, VHC_Id, Time = Time.Now });
                push = ConnectionsFor(shi.SHI_RES_Id, shi.SHI_VHC_Id);
                shi.SHI_RES_Id = 0;
                shi.SHI_VHC_Id = 0;
                Touch(shi);
            }
            Push(push);
            return true;
        }
    }
}
