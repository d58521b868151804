/*
 * Plain record of settable values with no logic: ACD_, RES_ and VHC_ ids, each paired with a
 * matching _OFF_Id field, the ACD_Guid, Number and Name strings, an external supplier id, and
 * boolean flags about choosing vehicles, scan permission and assigning to a vehicle or driver.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data
{
    public class LogonInformation
    {
        public int ACD_OFF_Id { get; set; }


        public int ACD_Id { get; set; }


        public int RES_OFF_Id { get; set; }


        public int RES_Id { get; set; }


        public int VHC_OFF_Id { get; set; }


        public int VHC_Id { get; set; }


        public string ACD_Guid { get; set; }


        public string Number { get; set; }


        public string Name { get; set; }


        public int ExternalSupplierId { get; set; }


        public bool VehicleDevice { get; set; }


        public bool OFF_ChooseVehicle { get; set; }


        public bool OFF_ChooseVehicleIfSupplier { get; set; }


        public bool OFF_ShowOnlySuppliersVehicles { get; set; }


        public bool OFF_ChooseVehicleOptional { get; set; }


        public bool OFF_ChooseVehicleIfSupplierOptional { get; set; }


        public string OFF_Version { get; set; }


        public bool OFF_ScanPermission { get; set; }


        public bool AssignToVehicle { get; set; }


        public bool AssignToDriver { get; set; }


        /// <summary>
        /// The version is held twice, as the OFF_Version string and as the separate OFF_Major,
        /// OFF_Minor and OFF_Build integers, and nothing here keeps the two in step.
        /// </summary>
        public int OFF_Major { get; set; }


        public int OFF_Minor { get; set; }


        public int OFF_Build { get; set; }
    }
}
