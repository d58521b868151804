/*
 * Holds one synchronized shipment project row and follows the same pattern as the other shipment
 * records. A setter acts only when the value differs: it calls RegisterChange, stores the value,
 * then calls SetDataChanged. Values are exchanged only through the binary V2 path keyed by
 * PropertyNumbers, because this class has no letter-coded Serialize or Deserialize.
 */
using Cyritia.Main.Utility;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// SerializeV2 does not write the Shipment reference; only SPR_SHI_Id carries the link to the
    /// shipment.
    /// </summary>
    public class ShipmentProject : SyncBase, IShipmentParent
    {
        public override Tables Table { get { return Tables.ShipmentProject; } }

        // Mobile database relationships
		public Shipment Shipment { get; set; }

        #region Properties

		// ID
		public int SPR_Id { get { return XXX_Id; } set { XXX_Id = value; } }

		// References
		public int SPR_SHI_Id { get { return _SPR_SHI_Id; } set { if (_SPR_SHI_Id != value) { RegisterChange((int)PropertyNumbers.SPR_SHI_Id, value, "SPR_SHI_Id"); _SPR_SHI_Id = value; SetDataChanged(true, "SPR_SHI_Id"); } } }

		// Texts
		public string SPR_Code { get { return _SPR_Code; } set { if (_SPR_Code != value) { RegisterChange((int)PropertyNumbers.SPR_Code, value, "SPR_Code"); _SPR_Code = value; SetDataChanged(true, "SPR_Code"); } } }
		public string SPR_Name { get { return _SPR_Name; } set { if (_SPR_Name != value) { RegisterChange((int)PropertyNumbers.SPR_Name, value, "SPR_Name"); _SPR_Name = value; SetDataChanged(true, "SPR_Name"); } } }

		// Bool
		public bool SPR_Revoked { get { return _SPR_Revoked; } set { if (_SPR_Revoked != value) { RegisterChange((int)PropertyNumbers.SPR_Revoked, value, "SPR_Revoked"); _SPR_Revoked = value; SetDataChanged(true, "SPR_Revoked"); } } }

		// Extra
		public string SPR_ExternalId { get { return _SPR_ExternalId; } set { if (_SPR_ExternalId != value) { RegisterChange((int)PropertyNumbers.SPR_ExternalId, value, "SPR_ExternalId"); _SPR_ExternalId = value; SetDataChanged(true, "SPR_ExternalId"); } } }
		public bool SPR_Default { get { return _SPR_Default; } set { if (_SPR_Default != value) { RegisterChange((int)PropertyNumbers.SPR_Default, value, "SPR_Default"); _SPR_Default = value; SetDataChanged(true, "SPR_Default"); } } }

		#endregion

		#region Fields

		protected int _SPR_SHI_Id;
		protected bool _SPR_Revoked;
		protected bool _SPR_Default;

		protected string _SPR_Code = "";
		protected string _SPR_Name = "";
		protected string _SPR_ExternalId = "";

		#endregion

		#region Enums

        /// <summary>
        /// SerializeV2 writes Revoked (6) before ExternalId (4) and Default (5). DeserializeV2
        /// picks the property by number, not by position, so changing a number here breaks reading
        /// of data written with the old number.
        /// </summary>
        public enum PropertyNumbers
        {
            SPR_SHI_Id = 1,
            SPR_Code = 2,
            SPR_Name = 3,
            SPR_ExternalId = 4,
            SPR_Default = 5,
            SPR_Revoked = 6
        }

		#endregion

		#region Serialization V2

        /// <summary>
        /// Writes a binary table entry only when HasChanges allows it.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long startPos = bs.Position;
                long startItemCount = bs.DataItemsSerialized; 
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPR_SHI_Id, SPR_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPR_Code, SPR_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPR_Name, SPR_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPR_Revoked, SPR_Revoked, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPR_ExternalId, SPR_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPR_Default, SPR_Default, false, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);

                // An entry that wrote no data items is rolled back by moving the position back to
                // startPos, so the table markers are overwritten by whatever is written next.
                if(bs.DataItemsSerialized == startItemCount)
                    bs.Position = startPos;
                
                // Only FileDiff marks the record as written to file.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        /// <summary>
        /// Assigns through the setters, so incoming values that differ are registered as changes.
        /// The casts need exact boxed types, such as bool for Revoked and Default, and unknown
        /// numbers are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SPR_SHI_Id : SPR_SHI_Id = (int)data; break;
                case PropertyNumbers.SPR_Code : SPR_Code = (string)data; break;
                case PropertyNumbers.SPR_Name : SPR_Name = (string)data; break;
                case PropertyNumbers.SPR_Revoked : SPR_Revoked = (bool)data; break;
                case PropertyNumbers.SPR_ExternalId : SPR_ExternalId = (string)data; break;
                case PropertyNumbers.SPR_Default : SPR_Default = (bool)data; break;
            }
        }

		#endregion

		#region Misc

		/// <summary>
		/// Does nothing, so no value of this record is shifted by the tick offset.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{
		}

		#endregion
    }
}
