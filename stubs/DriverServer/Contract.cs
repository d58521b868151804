// Part of the replacement server (stubs/DriverServer): the values the hub takes and gives, shaped
// as the app's own classes (OnlineScanInfo, LoadCarrier); LogonInformation and VersionInformation are
// the app's own files, compiled in (see the project file).
using System;

namespace DriverServer
{
    public enum ScanType { Shipment, Package }

    public struct OnlineScanInfo
    {
        public ScanType ScanType { get; set; }
        public bool Departure { get; set; }
        public int HUB_OFF_Id { get; set; }
        public int HUB_Id { get; set; }
        public int VHC_OFF_Id { get; set; }
        public int VHC_Id { get; set; }
        public int RES_OFF_Id { get; set; }
        public int RES_Id { get; set; }
        public string ScanText { get; set; }
        public bool UndoScan { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public int Batch_Id { get; set; }
        public string ScanComment { get; set; }
        public int PAC_OFF_Id { get; set; }
        public int PAC_Id { get; set; }
        public int DEL_OFF_Id { get; set; }
        public string DEL_Id { get; set; }
        public int LCA_Id { get; set; }
    }

    public class LoadCarrier
    {
        public int OFF_Id { get; set; }
        public int LCA_Id { get; set; }
        public string LCA_ReferenceId { get; set; }
        public DateTime LCA_DateCreated { get; set; }
        public int PAC_Count { get; set; }
        public DateTime? PSC_LastScanTime { get; set; }
    }

    /// <summary>The office part of the seed: what a logon tells the app about its office.</summary>
    public class OfficeSeed
    {
        public int OFF_Id { get; set; } = 1;
        public string OFF_Version { get; set; }
        public bool OFF_ChooseVehicle { get; set; }
        public bool OFF_ChooseVehicleIfSupplier { get; set; }
        public bool OFF_ShowOnlySuppliersVehicles { get; set; }
        public bool OFF_ChooseVehicleOptional { get; set; }
        public bool OFF_ChooseVehicleIfSupplierOptional { get; set; }
        public bool AssignToVehicle { get; set; }
        public bool AssignToDriver { get; set; }
        /// <summary>Oldest app version allowed to log on; 0.0.0 allows all.</summary>
        public VersionInformation MinimumAppVersion { get; set; } = new VersionInformation();
        public VersionInformation UpdateTargetVersion { get; set; } = new VersionInformation();
        public VersionInformation OptionalUpdateTargetVersion { get; set; } = new VersionInformation();
    }

    /// <summary>One scan registered by an online-scan call.</summary>
    public class ScanEntry
    {
        public int Id { get; set; }
        public int Batch_Id { get; set; }
        public int SHI_Id { get; set; }
        public int PAC_Id { get; set; }
        public int LCA_Id { get; set; }
        public int HUB_Id { get; set; }
        public int RES_Id { get; set; }
        public int VHC_Id { get; set; }
        public bool Departure { get; set; }
        public bool Undo { get; set; }
        public string ScanText { get; set; }
        public string Comment { get; set; }
        public DateTime Time { get; set; }
    }
}
