namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    /// <summary>
    /// Driver-side proof of delivery. One POD taken for several shipments is registered on each
    /// shipment as its own copy.
    /// </summary>
    public class ShipmentPod : SyncData.ShipmentPod
    {
        #region Public Methods

        /// <summary>
        /// A new record with this POD's values; the shipment link and the child lists (package
        /// pods, scans, damages) are not copied, so each copy gets its own.
        /// </summary>
        public ShipmentPod CopyPOD()
        {
            return new ShipmentPod
            {
                OFF_Id = OFF_Id,
                SHP_SPT_Id = SHP_SPT_Id,
                SHP_SPT_Id_Sub = SHP_SPT_Id_Sub,
                SHP_DPT_Id = SHP_DPT_Id,
                SHP_DPT_Id_Sub = SHP_DPT_Id_Sub,
                SHP_PackageCount = SHP_PackageCount,
                SHP_Name = SHP_Name,
                SHP_Descr = SHP_Descr,
                SHP_Comment = SHP_Comment,
                SHP_Image = SHP_Image,
                SHP_Date = SHP_Date,
                SHP_Time = SHP_Time,
                AdjustedTimes = AdjustedTimes,
                SHP_Signature = SHP_Signature,
                SHP_Latitude = SHP_Latitude,
                SHP_Longitude = SHP_Longitude
            };
        }

        #endregion Public Methods
    }
}
