// Part of the replacement server (stubs/DriverServer): what it holds outlives a restart, as a real
// server's database does. With a state file the server writes its records (Cyritia.Main.Mobile.SyncData's own File format)
// and its logons there when it stops, and takes them back over the seed when it starts again, so a
// device keeps its logon and its data across the restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace DriverServer
{
    public partial class Store
    {
        private class SavedSession
        {
            public string Guid { get; set; }
            public int Id { get; set; }
            public int RES_Id { get; set; }
            public int DeviceVHC_Id { get; set; }
            public int VHC_Id { get; set; }
            public List<int> SentShipments { get; set; }
        }

        private class SavedState
        {
            public int NextId { get; set; }
            public int NextSession { get; set; }
            public List<SavedSession> Sessions { get; set; }
            public byte[] Data { get; set; }
            public DateTime FixedTime { get; set; }
            /// <summary>When each top-level record last changed, by "table/office/id".</summary>
            public Dictionary<string, DateTime> Stamps { get; set; }
        }

        private static string Stamp(SyncBase root) => $"{root.Table}/{root.OFF_Id}/{root.XXX_Id}";

        public void Save(string path)
        {
            lock (_lock)
            {
                var state = new SavedState
                {
                    NextId = _nextId,
                    NextSession = _nextSession,
                    Sessions = _sessions.Values.Select(s => new SavedSession
                    {
                        Guid = s.Guid, Id = s.Id, RES_Id = s.RES_Id, DeviceVHC_Id = s.Vehicle?.VHC_Id ?? 0, VHC_Id = s.VHC_Id,
                        SentShipments = s.SentShipments.ToList(),
                    }).ToList(),
                    Data = Data.SerializeV2(SerializeMethod.File, Os).GetBinaryData(),
                    FixedTime = FixedTime,
                    Stamps = _stamps.GroupBy(x => Stamp(x.Key)).ToDictionary(g => g.Key, g => g.Max(x => x.Value)),
                };
                File.WriteAllText(path, JsonSerializer.Serialize(state));
            }
        }

        /// <summary>
        /// The saved records update the seed's (matched by id; credentials stay the seed's) and add
        /// those made since; each keeps the time it last changed, so devices get only what they lack.
        /// </summary>
        public void Load(string path)
        {
            lock (_lock)
            {
                var state = JsonSerializer.Deserialize<SavedState>(File.ReadAllText(path));
                Data.DeserializeV2(state.Data, SerializeMethod.File, new List<SyncBase>(), 0, 0, true, Os);
                FixedTime = state.FixedTime;
                foreach (var node in Records.Walk(Data))
                {
                    // Records made by the load got identity numbers (a device's could match them):
                    // indexed again without.
                    if (node.Record.IdentityId != 0 && node.List != null)
                    {
                        Records.Remove(node.List, node.Record);
                        node.Record.IdentityId = 0;
                        Records.Add(node.List, node.Record);
                    }
                    node.Record.IdentityId = 0;
                    _stamps[node.Root] = state.Stamps.TryGetValue(Stamp(node.Root), out var t) ? t : Tick();
                }
                _nextId = state.NextId;
                _nextSession = state.NextSession;
                foreach (var saved in state.Sessions)
                {
                    var s = new Session
                    {
                        Guid = saved.Guid, Id = saved.Id, VHC_Id = saved.VHC_Id,
                        Resource = Data.Resources.FirstOrDefault(r => saved.RES_Id > 0 && r.RES_Id == saved.RES_Id),
                        Vehicle = Data.Vehicles.FirstOrDefault(v => saved.DeviceVHC_Id > 0 && v.VHC_Id == saved.DeviceVHC_Id),
                    };
                    s.SentShipments.UnionWith(saved.SentShipments);
                    _sessions[s.Guid] = s;
                }
            }
        }
    }
}
