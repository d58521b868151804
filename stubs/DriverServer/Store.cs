// Part of the replacement server (stubs/DriverServer): everything the server holds, in Cyritia.Main.Mobile.SyncData's own
// DataContainer, and the logon and sync rules the app relies on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace DriverServer
{
    public class Session
    {
        public string Guid { get; set; }
        public int Id { get; set; }
        public Resource Resource { get; set; }
        public Vehicle Vehicle { get; set; }
        public bool VehicleDevice => Vehicle != null && Resource == null;
        public int RES_Id => Resource?.RES_Id ?? 0;
        /// <summary>The vehicle device's own vehicle, or the one the driver last reported.</summary>
        public int VHC_Id { get; set; }
        public string ConnectionId { get; set; }
        /// <summary>Records this logon's device sent as new, with the device's identity numbers.</summary>
        public Dictionary<SyncBase, int> Created { get; } = new(ReferenceEqualityComparer.Instance);
        public Dictionary<(Tables, int), SyncBase> ByIdentity { get; } = new();
        /// <summary>Shipments the device holds from this server.</summary>
        public HashSet<int> SentShipments { get; } = new();
    }

    public enum SyncKind { Normal, MissingResponse, ForceFull }

    public partial class Store
    {
        private static readonly string[] FixedLists =
        {
            "DefaultStatusTypes", "Hubs", "MaterialSites", "MaterialSitePriceCollectionCalculations", "DefaultPodTypes",
            "DefaultDamageTypes", "DamageEvents", "DamageReasons", "DamageTypeEvents", "DamageEventReasons", "LooseItemTypes",
            "TimeFailureReasons", "Vehicles", "Resources", "Customers", "Queries", "Offices", "Settings"
        };

        public static readonly DeviceInformation Os = DeviceInformation.Android();

        private readonly object _lock = new();
        private readonly Dictionary<SyncBase, DateTime> _stamps = new(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<string, Session> _sessions = new();
        private DateTime _lastTick;
        private int _nextId;
        private int _nextSession;

        public DataContainer Data { get; } = new DataContainer();
        public OfficeSeed Office { get; private set; }
        public string Design { get; private set; } = "";
        public Dictionary<string, bool> DesignPropertiesSettings { get; private set; } = new();
        public DateTime FixedTime { get; private set; }

        /// <summary>Called with the connection ids of the sessions whose data changed outside their own sync.</summary>
        public Action<IReadOnlyList<string>> Push { get; set; } = _ => { };

        public Store(string seedPath)
        {
            Time.SetTimezoneInfo(TimeZoneInfo.Utc);
            using var doc = JsonDocument.Parse(File.ReadAllText(seedPath));
            var root = doc.RootElement;
            var now = Time.Now;
            Office = root.GetProperty("Office").Deserialize<OfficeSeed>();
            if (root.TryGetProperty("Design", out var design))
                Design = design.GetString();
            if (root.TryGetProperty("DesignPropertiesSettings", out var dps))
                DesignPropertiesSettings = dps.Deserialize<Dictionary<string, bool>>();
            Records.Fill(Data, root.GetProperty("Data"), now);

            var nodes = Records.Walk(Data);
            _nextId = nodes.Select(n => n.Record.XXX_Id).DefaultIfEmpty(0).Max() + 1;
            foreach (var shipment in Data.Shipments.ToList())
                PrepareShipment(shipment, null);
            foreach (var node in Records.Walk(Data).Where(n => n.Record.XXX_Id == 0))
                AcceptNew(null, node);
            FixedTime = Tick();
            foreach (var node in Records.Walk(Data))
                _stamps[node.Root] = FixedTime;
        }

        private DateTime Tick()
        {
            var t = Time.Now;
            _lastTick = t > _lastTick ? t : _lastTick.AddTicks(1);
            return _lastTick;
        }

        private int NextId() => _nextId++;

        private bool Newer(SyncBase rec, DateTime? since) => since == null || (_stamps.TryGetValue(rec, out var t) && t > since);

        private void Touch(SyncBase root) => _stamps[root] = Tick();

        public bool Owns(Session s, Shipment shi) =>
            (s.RES_Id > 0 && shi.SHI_RES_Id == s.RES_Id) || (s.VHC_Id > 0 && shi.SHI_VHC_Id == s.VHC_Id);

        private bool ForUser(Session s, int RES_Id, int VHC_Id) => s.VehicleDevice ? VHC_Id == s.VHC_Id : RES_Id == s.RES_Id;

        /// <summary>
        /// Gives a new record its id, its office and, for a device's record, remembers the device's
        /// identity number for the acknowledgement; re-indexes it in its list under the new id.
        /// </summary>
        private void AcceptNew(Session s, Node node)
        {
            var rec = node.Record;
            if (node.List != null)
                Records.Remove(node.List, rec);
            int identity = rec.IdentityId;
            rec.XXX_Id = NextId();
            if (rec.OFF_Id == 0)
                rec.OFF_Id = node.Root != rec && node.Root.OFF_Id != 0 ? node.Root.OFF_Id : Office.OFF_Id;
            rec.IdentityId = 0;
            if (node.List != null)
                Records.Add(node.List, rec);
            if (s != null && identity > 0)
            {
                s.Created[rec] = identity;
                s.ByIdentity[(rec.Table, identity)] = rec;
            }
            if (rec is Attachment a && string.IsNullOrEmpty(a.DEA_Guid))
                a.DEA_Guid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A shipment needs a delivery number, an order guid (its documents' id), its own status list (from the office's default status
        /// types), address ids and an owner. In the seed SHI_SHS_Id names a default status type.
        /// </summary>
        private void PrepareShipment(Shipment shi, Session owner)
        {
            if (shi.OFF_Id == 0)
                shi.OFF_Id = Office.OFF_Id;
            if (shi.SHI_Id == 0)
                shi.SHI_Id = NextId();
            if (string.IsNullOrWhiteSpace(shi.SHI_DEL_Id) || shi.SHI_DEL_Id == "0")
                shi.SHI_DEL_Id = shi.SHI_Id.ToString();
            if (string.IsNullOrEmpty(shi.SHI_ExternalId))
                shi.SHI_ExternalId = $"{shi.OFF_Id}-{shi.SHI_Id}";
            if (string.IsNullOrEmpty(shi.SHI_OrderGuid))
                shi.SHI_OrderGuid = Guid.NewGuid().ToString();
            if (shi.SHI_RES_Id == 0 && shi.SHI_VHC_Id == 0 && owner != null)
            {
                shi.SHI_RES_Id = owner.RES_Id;
                shi.SHI_VHC_Id = owner.VehicleDevice ? owner.VHC_Id : 0;
            }
            if (shi.ShipmentStatus.Count == 0)
            {
                int dst = shi.SHI_SHS_Id;
                foreach (var d in Data.DefaultStatusTypes.OrderBy(d => d.DST_Order))
                {
                    var shs = new ShipmentStatus { IdentityId = 0 };
                    shs.OFF_Id = shi.OFF_Id;
                    // A shipment's status is numbered as its status type: the app picks a status
                    // for several shipments by that one number (ItemsViewModel.SetStatusShipmentList).
                    shs.SHS_Id = d.DST_Id;
                    shs.SHS_SHI_Id = shi.SHI_Id;
                    shs.SHS_DST_Id = d.DST_Id;
                    shs.SHS_Arrived = d.DST_Arrived;
                    shs.SHS_Accepted = d.DST_Accepted;
                    shs.SHS_Rejected = d.DST_Rejected;
                    shs.SHS_Pickup = d.DST_Pickup;
                    shs.SHS_Delivery = d.DST_Delivery;
                    shs.SHS_Completed = d.DST_Completed;
                    shs.SHS_NewOrder = d.DST_NewOrder;
                    shs.SHS_UserOption = d.DST_UserOption;
                    shs.SHS_MessageRequired = d.DST_MessageRequired;
                    shs.SHS_Changes = d.DST_Changes;
                    shs.SHS_ChangesCustomerAgrees = d.DST_ChangesCustomerAgrees;
                    shs.SHS_Pod = d.DST_Pod;
                    shs.SHS_Code = d.DST_Code;
                    shs.SHS_Name = d.DST_Name;
                    shs.SHS_Descr = d.DST_Descr;
                    shs.SHS_Order = d.DST_Order;
                    shs.SHS_QueryEnabled = d.DST_QueryEnabled;
                    shi.ShipmentStatus.Add(shs);
                }
                var current = shi.ShipmentStatus.FirstOrDefault(x => x.SHS_DST_Id == dst) ?? shi.ShipmentStatus.FirstOrDefault();
                shi.SHI_SHS_Id = current?.SHS_Id ?? 0;
            }
            foreach (var p in shi.ShipmentPackage.ToList())
            {
                if (p.SPA_Id == 0)
                {
                    shi.ShipmentPackage.Remove(p);
                    p.IdentityId = 0;
                    p.SPA_Id = NextId();
                    shi.ShipmentPackage.Add(p);
                }
                if (p.OFF_Id == 0) p.OFF_Id = shi.OFF_Id;
                if (p.SPA_SHI_Id == 0) p.SPA_SHI_Id = shi.SHI_Id;
                if (string.IsNullOrEmpty(p.SPA_ExternalId)) p.SPA_ExternalId = $"{p.OFF_Id}-{p.SPA_Id}";
            }
            foreach (var a in new[] { shi.AddressFrom, shi.AddressTo, shi.DeliveryAddressFrom, shi.DeliveryAddressTo })
                if (a != null && a.XXX_Id == 0)
                {
                    a.IdentityId = 0;
                    a.OFF_Id = shi.OFF_Id;
                    a.XXX_Id = NextId();
                }
            if (shi.SHI_ADR_Id_From == 0) shi.SHI_ADR_Id_From = shi.AddressFrom?.XXX_Id ?? 0;
            if (shi.SHI_ADR_Id_To == 0) shi.SHI_ADR_Id_To = shi.AddressTo?.XXX_Id ?? 0;
            if (shi.SHI_ADR_Id_DeliveryFrom == 0) shi.SHI_ADR_Id_DeliveryFrom = (shi.DeliveryAddressFrom ?? shi.AddressFrom)?.XXX_Id ?? 0;
            if (shi.SHI_ADR_Id_DeliveryTo == 0) shi.SHI_ADR_Id_DeliveryTo = (shi.DeliveryAddressTo ?? shi.AddressTo)?.XXX_Id ?? 0;
        }

        #region Logon

        public LogonInformation Logon(string username, string password, int major, int minor, int build)
        {
            lock (_lock)
            {
                var res = Data.Resources.FirstOrDefault(r => r.RES_Active && string.Equals(r.RES_Username, username, StringComparison.OrdinalIgnoreCase) && r.RES_Password == password);
                var vhc = res == null ? Data.Vehicles.FirstOrDefault(v => v.VHC_Active && string.Equals(v.VHC_Username, username, StringComparison.OrdinalIgnoreCase) && v.VHC_Password == password) : null;
                if (res == null && vhc == null)
                {
                    // An empty guid is the app's wrong-password answer.
                    return new LogonInformation { ACD_Guid = "" };
                }
                var s = new Session { Guid = Guid.NewGuid().ToString(), Id = ++_nextSession, Resource = res, Vehicle = vhc, VHC_Id = vhc?.VHC_Id ?? 0 };
                _sessions[s.Guid] = s;
                var o = Office;
                return new LogonInformation
                {
                    ACD_OFF_Id = o.OFF_Id,
                    ACD_Id = s.Id,
                    RES_OFF_Id = res?.OFF_Id ?? 0,
                    RES_Id = res?.RES_Id ?? 0,
                    VHC_OFF_Id = vhc?.OFF_Id ?? 0,
                    VHC_Id = vhc?.VHC_Id ?? 0,
                    ACD_Guid = s.Guid,
                    Name = res?.RES_Name ?? vhc.VHC_Name,
                    Number = res?.RES_ShortId ?? vhc.VHC_Number,
                    ExternalSupplierId = res?.RES_ExternalSupplierId ?? vhc.VHC_ExternalSupplierId,
                    VehicleDevice = s.VehicleDevice,
                    OFF_ChooseVehicle = o.OFF_ChooseVehicle,
                    OFF_ChooseVehicleIfSupplier = o.OFF_ChooseVehicleIfSupplier,
                    OFF_ShowOnlySuppliersVehicles = o.OFF_ShowOnlySuppliersVehicles,
                    OFF_ChooseVehicleOptional = o.OFF_ChooseVehicleOptional,
                    OFF_ChooseVehicleIfSupplierOptional = o.OFF_ChooseVehicleIfSupplierOptional,
                    OFF_Version = o.OFF_Version,
                    OFF_ScanPermission = Data.Settings.FirstOrDefault(x => x.SET_Active && x.SET_Name == "ScanPermission")?.SET_Value?.Trim() is not ("0" or "false"),
                    AssignToVehicle = o.AssignToVehicle,
                    AssignToDriver = o.AssignToDriver,
                    OFF_Major = o.MinimumAppVersion.Major,
                    OFF_Minor = o.MinimumAppVersion.Minor,
                    OFF_Build = o.MinimumAppVersion.Build,
                };
            }
        }

        public Session FindSession(string guid)
        {
            lock (_lock)
                return guid != null && _sessions.TryGetValue(guid, out var s) ? s : null;
        }

        public string GetVehicles(Session s)
        {
            lock (_lock)
            {
                int supplier = s.Resource?.RES_ExternalSupplierId ?? 0;
                var list = Data.Vehicles.Where(v => v.VHC_Active && (!Office.OFF_ShowOnlySuppliersVehicles || supplier == 0 || v.VHC_ExternalSupplierId == supplier));
                return JsonSerializer.Serialize(list.Select(v => new { v.OFF_Id, v.VHC_Id, v.VHC_Name, v.VHC_RegNo, v.VHC_Number, v.VHC_ExternalSupplierId }));
            }
        }

        public string GetEmployees(Session s)
        {
            lock (_lock)
                return JsonSerializer.Serialize(Data.Resources.Where(r => r.RES_Active && r.RES_Driver)
                    .Select(r => new { r.OFF_Id, r.RES_Id, r.RES_Name, r.RES_ShortId, r.RES_ExternalSupplierId }));
        }

        public string GetCustomerImage(int OFF_Id, int IMG_Id)
        {
            lock (_lock)
            {
                var img = Data.CustomerImages.FirstOrDefault(i => i.IMG_Id == IMG_Id && (OFF_Id == 0 || i.OFF_Id == OFF_Id));
                return img == null ? "" : JsonSerializer.Serialize(new { img.OFF_Id, img.IMG_Id, img.IMG_Name, img.IMG_Data, img.IMG_Width, img.IMG_Height });
            }
        }

        #endregion Logon

        #region Synchronize

        /// <summary>
        /// Takes in what the device sent (new records get server ids), then answers with what the
        /// device lacks: everything for its user on a first or forced sync, what changed since the
        /// device's last answer otherwise, and only its own records' acknowledgements for a
        /// missing-response call.
        /// </summary>
        public byte[] Synchronize(Session s, byte[] data, SyncKind kind)
        {
            List<string> push;
            byte[] reply;
            lock (_lock)
            {
                var td = new TableData();
                int offset = 0;
                var times = SyncBase.DeserializeV2(td, data, ref offset, SerializeMethod.ToServer, Os);
                if (times == null)
                    return null;
                // A record this device already sent (its answer was lost) is found again by its id.
                Remap(s, td);
                var changes = new List<SyncBase>();
                Data.DeserializeV2CreateObjects(td, SerializeMethod.ToServer, changes, Office.OFF_Id, s.Id, Os);
                var touched = new HashSet<SyncBase>(changes, ReferenceEqualityComparer.Instance);
                foreach (var node in Records.Walk(Data).Where(n => n.Record.XXX_Id == 0))
                {
                    AcceptNew(s, node);
                    touched.Add(node.Record);
                    TakeInNew(s, node);
                }
                push = new List<string>();
                foreach (var node in Records.Walk(Data).Where(n => touched.Contains(n.Record)))
                {
                    Touch(node.Root);
                    // A shipment changed by this device but held by others makes them sync.
                    if (node.Root is Shipment shi)
                        push.AddRange(_sessions.Values.Where(o => o != s && o.ConnectionId != null && Owns(o, shi)).Select(o => o.ConnectionId));
                }
                Console.WriteLine($"{kind} from session {s.Id}: {data.Length} bytes, tables {string.Join(",", td.Tables.Select(t => t.Table))}, {touched.Count} records taken in");
                var since = kind == SyncKind.ForceFull ? null : times.DynamicSyncTime;
                bool sendFixed = kind != SyncKind.MissingResponse && (kind == SyncKind.ForceFull || times.FixedSyncTime == null || times.FixedSyncTime < FixedTime);
                reply = Reply(s, since, sendFixed, kind == SyncKind.MissingResponse);
            }
            if (push.Count > 0)
                Push(push.Distinct().ToList());
            return reply;
        }

        private void Remap(Session s, TableData td)
        {
            foreach (var child in td.Tables)
            {
                if (child.Key != null && child.Key.XXX_Id == 0 && child.Key.IdentityId > 0 && s.ByIdentity.TryGetValue((child.Table, child.Key.IdentityId), out var rec))
                    child.Key = new Key(child.Key.OFF_Id, rec.XXX_Id, child.Key.IdentityId);
                Remap(s, child);
            }
        }

        /// <summary>What a new record from a device sets off on the server.</summary>
        private void TakeInNew(Session s, Node node)
        {
            switch (node.Record)
            {
                case Shipment shi:
                    // A new order: delivery number, statuses, address ids; it belongs to its maker.
                    PrepareShipment(shi, s);
                    break;
                case ShipmentStatusLog ssl when node.Root is Shipment shi && !ssl.SSL_Deleted:
                    var status = shi.ShipmentStatus.FirstOrDefault(x => x.SHS_Id == ssl.SSL_SHS_Id);
                    if (status != null && shi.ShipmentStatusLog.Where(x => !x.SSL_Deleted).All(x => x.SSL_LogTime <= ssl.SSL_LogTime))
                    {
                        shi.SHI_SHS_Id = status.SHS_Id;
                        shi.SHS_Completed = status.SHS_Completed;
                    }
                    break;
                case ShipmentPriceItem spi when node.Root is Shipment shi:
                    // A price item added on the device is an active row of the shipment's article.
                    var article = shi.ShipmentArticle.FirstOrDefault(x => x.SAR_Id == spi.SPI_SAR_Id);
                    spi.SPI_Active = true;
                    if (string.IsNullOrEmpty(spi.SPI_Name)) spi.SPI_Name = article?.SAR_Name;
                    if (string.IsNullOrEmpty(spi.SPI_Code)) spi.SPI_Code = article?.SAR_Code;
                    break;
                case LooseItem dlb:
                    dlb.DLB_Active = true;
                    break;
                case ResourceStatusLog rsl when !rsl.RSL_Outgoing:
                    if (!s.VehicleDevice)
                        s.VHC_Id = rsl.RSL_VHC_Id;
                    // The office confirms the status; an outgoing status log is the device's current one.
                    var confirmed = new ResourceStatusLog { IdentityId = 0 };
                    confirmed.OFF_Id = rsl.OFF_Id;
                    confirmed.XXX_Id = NextId();
                    confirmed.RSL_RES_Id = rsl.RSL_RES_Id;
                    confirmed.RSL_VHC_Id = rsl.RSL_VHC_Id;
                    confirmed.RSL_RST_Id = rsl.RSL_RST_Id;
                    confirmed.RSL_LogTime = rsl.RSL_LogTime;
                    confirmed.RSL_Outgoing = true;
                    Data.ResourceStatusLog.Add(confirmed);
                    Touch(confirmed);
                    break;
            }
        }

        private byte[] Reply(Session s, DateTime? since, bool sendFixed, bool ownOnly)
        {
            var nodes = Records.Walk(Data);
            var roots = new HashSet<SyncBase>(ReferenceEqualityComparer.Instance);
            foreach (var n in nodes)
                if (s.Created.ContainsKey(n.Record) && (ownOnly || Newer(n.Root, since)))
                    roots.Add(n.Root);
            var revoked = new List<Shipment>();
            if (!ownOnly)
            {
                roots.UnionWith(Data.Shipments.Where(x => Owns(s, x) && Newer(x, since)));
                // The customers of the shipments sent (matched by SHI_CustomerId, as the app does).
                roots.UnionWith(Data.ShipmentCustomers.Where(c => roots.OfType<Shipment>().Any(x => x.SHI_CustomerId == c.CUS_Id.ToString())));
                roots.UnionWith(Data.FreeTextMessages.Where(x => ForUser(s, x.FTM_RES_Id, x.FTM_VHC_Id) && Newer(x, since)));
                roots.UnionWith(Data.ResourceStatusLog.Where(x => ForUser(s, x.RSL_RES_Id, x.RSL_VHC_Id) && Newer(x, since)));
                foreach (var id in s.SentShipments.ToList())
                {
                    var shi = Data.Shipments.FirstOrDefault(x => x.SHI_Id == id);
                    if (shi != null && !Owns(s, shi))
                    {
                        revoked.Add(shi);
                        roots.Add(shi);
                        s.SentShipments.Remove(id);
                    }
                }
            }

            var reply = new DataContainer();
            var dataLists = Records.Lists(Data);
            var replyLists = Records.Lists(reply);
            for (int i = 0; i < dataLists.Count; i++)
            {
                bool isFixed = FixedLists.Contains(dataLists[i].Name);
                foreach (var rec in dataLists[i].List.Cast<object>())
                    if (isFixed ? sendFixed : rec is SyncBase sb && roots.Contains(sb))
                        Records.Add(replyLists[i].List, rec);
            }

            // The device finds its own new records by its identity numbers; nobody else's are sent.
            var own = nodes.Where(n => roots.Contains(n.Root) && s.Created.ContainsKey(n.Record)).Select(n => n.Record).ToList();
            foreach (var rec in own)
                rec.IdentityId = s.Created[rec];
            foreach (var shi in revoked)
                shi.SAS_Revoked = true;
            try
            {
                var bs = reply.SerializeV2(true, sendFixed, SerializeMethod.FromServer, Tick(), FixedTime, Os);
                foreach (var shi in reply.Shipments)
                    if (!revoked.Contains(shi))
                        s.SentShipments.Add(shi.SHI_Id);
                return bs.GetBinaryData();
            }
            finally
            {
                foreach (var rec in own)
                    rec.IdentityId = 0;
                foreach (var shi in revoked)
                    shi.SAS_Revoked = false;
            }
        }

        #endregion Synchronize

        #region Office side

        private Resource FindUserResource(string user) =>
            Data.Resources.FirstOrDefault(r => string.Equals(r.RES_Username, user, StringComparison.OrdinalIgnoreCase));

        private Vehicle FindUserVehicle(string user) =>
            Data.Vehicles.FirstOrDefault(v => string.Equals(v.VHC_Username, user, StringComparison.OrdinalIgnoreCase));

        /// <summary>Connection ids of the logged-on sessions a change of these owners concerns.</summary>
        private List<string> ConnectionsFor(int RES_Id, int VHC_Id) =>
            _sessions.Values.Where(s => s.ConnectionId != null && ((RES_Id > 0 && s.RES_Id == RES_Id) || (VHC_Id > 0 && s.VHC_Id == VHC_Id)))
                .Select(s => s.ConnectionId).Distinct().ToList();

        /// <summary>Adds a shipment (seed format) for a user and tells the user's devices to sync.</summary>
        public Shipment AddShipment(string user, JsonElement json)
        {
            List<string> push;
            Shipment shi;
            lock (_lock)
            {
                var res = FindUserResource(user);
                var vhc = res == null ? FindUserVehicle(user) : null;
                if (res == null && vhc == null)
                    return null;
                shi = (Shipment)Records.Create(typeof(Shipment), json, Time.Now);
                if (shi.OFF_Id == 0)
                    shi.OFF_Id = Office.OFF_Id;
                shi.SHI_RES_Id = res?.RES_Id ?? 0;
                shi.SHI_VHC_Id = vhc?.VHC_Id ?? 0;
                PrepareShipment(shi, null);
                Data.Shipments.Add(shi);
                push = AcceptOfficeChange(shi);
            }
            Push(push);
            return shi;
        }

        // The office's new records get their ids and the shipment its change time; returns the holder's connections to tell.
        private List<string> AcceptOfficeChange(Shipment shi)
        {
            foreach (var node in Records.Walk(Data).Where(n => n.Record.XXX_Id == 0))
                AcceptNew(null, node);
            Touch(shi);
            return ConnectionsFor(shi.SHI_RES_Id, shi.SHI_VHC_Id);
        }

        /// <summary>Adds a change (seed format) to a shipment, as the office records one, and tells its holder's devices to sync.</summary>
        public ShipmentChange AddShipmentChange(int SHI_Id, JsonElement json)
        {
            List<string> push;
            ShipmentChange shc;
            lock (_lock)
            {
                var shi = Data.Shipments.FirstOrDefault(x => x.SHI_Id == SHI_Id);
                if (shi == null)
                    return null;
                shc = (ShipmentChange)Records.Create(typeof(ShipmentChange), json, Time.Now);
                shc.SCH_SHI_Id = SHI_Id;
                shi.ShipmentChange.Add(shc);
                push = AcceptOfficeChange(shi);
            }
            Push(push);
            return shc;
        }

        /// <summary>Adds a dispatch chat message for a user and tells the user's devices to sync.</summary>
        public FreeTextMessage AddMessage(string user, string text, string from)
        {
            List<string> push;
            FreeTextMessage ftm;
            lock (_lock)
            {
                var res = FindUserResource(user);
                var vhc = res == null ? FindUserVehicle(user) : null;
                if (res == null && vhc == null)
                    return null;
                ftm = new FreeTextMessage { IdentityId = 0 };
                ftm.OFF_Id = Office.OFF_Id;
                ftm.FTM_Id = NextId();
                ftm.FTM_RES_Id = res?.RES_Id ?? 0;
                ftm.FTM_VHC_Id = vhc?.VHC_Id ?? 0;
                ftm.FTM_Outgoing = true;
                ftm.FTM_Text = text;
                ftm.FTM_FirstAndLastName = from ?? "Dispatch";
                ftm.FTM_Created = Time.Now;
                Data.FreeTextMessages.Add(ftm);
                Touch(ftm);
                push = ConnectionsFor(ftm.FTM_RES_Id, ftm.FTM_VHC_Id);
            }
            Push(push);
            return ftm;
        }

        public object Dump()
        {
            lock (_lock)
                return new
                {
                    Office,
                    Sessions = _sessions.Values.Select(s => new { s.Id, s.Guid, s.RES_Id, s.VHC_Id, s.VehicleDevice, Connected = s.ConnectionId != null, Created = s.Created.Count }),
                    Lists = Records.Lists(Data).Where(l => l.List.Count > 0).ToDictionary(l => l.Name,
                        l => l.List.Cast<object>().Select(r => r is SyncBase sb ? (object)Records.Dump(sb) : r).ToList()),
                    Scans = _scans,
                    LoadCarriers = _loadCarriers,
                    Batches = _batches,
                    PrintRequests = _printRequests,
                    TerminalDeliveries = _terminalDeliveries,
                };
        }

        #endregion Office side
    }
}
