/*
 * Plain record with no logic: integer id fields, SHI_ shipment and order numbers, a freight bill
 * and two first address lines, one From and one To. RES_Id and VHC_Id each sit beside their own
 * _OFF_Id field.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data
{
    public class AssignShipmentInformation
    {
        public int OFF_Id { get; set; }


        public int SHI_Id { get; set; }


        public int RES_OFF_Id { get; set; }


        public int RES_Id { get; set; }


        public int VHC_OFF_Id { get; set; }


        public int VHC_Id { get; set; }


        public int SHI_SMT_Id { get; set; }


        public int SHI_ShipmentId { get; set; }


        public int SHI_OrderId { get; set; }


        public string SHI_FreightBill { get; set; }


        public string ADR_AddrLine1From { get; set; }


        public string ADR_AddrLine1To { get; set; }
    }
}
