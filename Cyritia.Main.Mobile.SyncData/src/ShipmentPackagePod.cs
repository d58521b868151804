/*
 * Holds one SPP row as a record that links three ids and can be synced between this device and a
 * peer in two formats. The tracked setters report each real change through RegisterChange and
 * SetDataChanged. Serialize and Deserialize exchange a text object whose fields are coded A to C,
 * while SerializeV2 and DeserializeV2 use a binary stream keyed by PropertyNumbers. The text
 * reader writes backing fields directly, while the binary reader goes through the setters, so only
 * binary reads are recorded as changes.
 */
using System;
using System.Text;
using Cyritia.Main.AdjustedTime;

namespace Cyritia.Main.Mobile.SyncData
{
	public class ShipmentPackagePod : SyncBase, IShipmentPodParent
	{
		// From table SPP
		protected int _SPP_SPA_Id;
		protected int _SPP_SHP_Id;
		protected int _SPP_SPL_Id;
		// Calculated columns
		protected int _SPP_ACD_OFF_Id;
		/// <summary>
		/// Calculated columns are set without RegisterChange, have no property number, and neither
		/// serializer writes them.
		/// </summary>
		protected int _SPP_ACD_Id;
		#region Enum PropertyNumbers
		/// <summary>
		/// These numbers tag each property in RegisterChange, SerializeV2 and the DeserializeV2
		/// switch, so both sides of an exchange must use the same values.
		/// </summary>
		public enum PropertyNumbers
		{
			SPP_SPA_Id = 1,
			SPP_SHP_Id = 2,
			SPP_SPL_Id = 3
		}
		#endregion
		#region "Constructors"
		#endregion

		public override SyncBase.Tables Table
		{
			get { return SyncBase.Tables.ShipmentPackagePod;}
		}
		#region Access FID

		public ShipmentPackage ShipmentPackage { get; set; }
		
		public ShipmentPackageScan ShipmentPackageScan { get; set; }
		
		public ShipmentPod ShipmentPod { get; set; }
		
		public int SPP_Id {
			get { return XXX_Id;}
			set { XXX_Id = value;}
		} 
		
		public int SPP_SPA_Id {
			get { return _SPP_SPA_Id;} 
			set { 
				// The setter does nothing unless the value really changes. RegisterChange runs
				// while the field still holds the old value, and SetDataChanged runs after the
				// store.
				if(_SPP_SPA_Id!=value){
					RegisterChange((int)ShipmentPackagePod.PropertyNumbers.SPP_SPA_Id,value,"SPP_SPA_Id");
					_SPP_SPA_Id = value;
					SetDataChanged(true, "SPP_SPA_Id"); 
				}
			}
		} 
				
		public int SPP_SHP_Id {
			get { return _SPP_SHP_Id;} 
			set { 
				if(_SPP_SHP_Id!=value){
					RegisterChange((int)ShipmentPackagePod.PropertyNumbers.SPP_SHP_Id,value,"SPP_SHP_Id");
					_SPP_SHP_Id = value;
					SetDataChanged(true, "SPP_SHP_Id"); 
				}
			}
		} 
				
		public int SPP_SPL_Id {
			get { return _SPP_SPL_Id;} 
			set { 
				if(_SPP_SPL_Id!=value){
					RegisterChange((int)ShipmentPackagePod.PropertyNumbers.SPP_SPL_Id,value,"SPP_SPL_Id");
					_SPP_SPL_Id = value;
					SetDataChanged(true, "SPP_SPL_Id"); 
				}
			}
		} 
				
		
		// Calculated column
		public int SPP_ACD_OFF_Id { get {return _SPP_ACD_OFF_Id;} 
				set { 
					if(_SPP_ACD_OFF_Id!=value){
						_SPP_ACD_OFF_Id = value;
						SetDataChanged(true, "SPP_ACD_OFF_Id"); } } } 
				
		// Calculated column
		public int SPP_ACD_Id { get {return _SPP_ACD_Id;} 
				set { 
					if(_SPP_ACD_Id!=value){
						_SPP_ACD_Id = value;
						SetDataChanged(true, "SPP_ACD_Id"); } } } 
				
		#endregion
		public string Serialize(SyncBase.SerializeMethod method)
		{
			// Nothing is written unless the record is a response, needs sync, or a File dump is
			// requested. A ToServer call must also pass CheckForLastSerilizeTimeAndSetTime, and
			// either refusal returns an empty string.
			if (!(this.Response || this.SyncRequired || method == SyncBase.SerializeMethod.File))
			{
				return "";
			}
			if (method == SyncBase.SerializeMethod.ToServer && !this.CheckForLastSerilizeTimeAndSetTime())
			{
				return "";
			}
			StringBuilder stringBuilder = new StringBuilder();
			SyncBase.StartObject(stringBuilder, "SPP");
			SerializeId(stringBuilder);
			// Without data only the id is emitted. Codes A, B and C must match the cases in
			// Deserialize.
			if (this.ContainsData || method == SyncBase.SerializeMethod.File)
			{
				SyncBase.AddField(stringBuilder, "A", this.SPP_SPA_Id);
				SyncBase.AddField(stringBuilder, "B", this.SPP_SHP_Id);
				SyncBase.AddField(stringBuilder, "C", this.SPP_SPL_Id);
			}
			SyncBase.EndObject(stringBuilder);
			return stringBuilder.ToString();
		}

		public void Deserialize(SyncBase.ObjectData o, SyncBase.SerializeMethod method)
		{
			SyncBase._totalDeserializeItemCount = SyncBase._totalDeserializeItemCount + 1;
			DeserializeId(o, method);
			if (this.ContainsData)
			{
				SyncBase._deserializeItemCount = SyncBase._deserializeItemCount + 1;
				// Zeroing first makes a code that is absent from the message read as 0. Unknown
				// codes fall through the switch and are ignored.
				_SPP_SPA_Id = 0;
				_SPP_SHP_Id = 0;
				_SPP_SPL_Id = 0;
				foreach (SyncBase.FieldData fieldData in o.Fields)
				{
					switch (fieldData.Code)
					{
						case "A":
							_SPP_SPA_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "B":
							_SPP_SHP_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "C":
							_SPP_SPL_Id = SyncBase.GetInt(fieldData.Value);
							break;
					}
				}
			}
			// Receiving a response clears the pending sync flag.
			if (this.Response)
			{
				this.SyncRequired = false;
			}
		}

		public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
		{
			if (HasChanges(method, includeAll))
			{
				// Position and item count are saved so that, if no data item was added, the stream
				// is rewound and the empty table start and end are dropped.
				var beforeBinarySerialize = bs.Position;
				var itemsBeforeBinarySerialize=bs.DataItemsSerialized;
				SerializeV2StartTable(bs);
				SerializeV2BasicTableData(bs, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPP_SPA_Id, SPP_SPA_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPP_SHP_Id, SPP_SHP_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPP_SPL_Id, SPP_SPL_Id, default(int), includeAll);
				SerializeChanges(bs, method, os);
				SerializeV2EndTable(bs);
				if (bs.DataItemsSerialized==itemsBeforeBinarySerialize)
					bs.Position = beforeBinarySerialize;
				if (method == SyncBase.SerializeMethod.FileDiff)
					SerializedToFile = true;
			}
		}

		protected override void DeserializeV2(int propertyNumber, object data, SyncBase.DeviceInformation os)
		{
			// Assigning through the setters records each incoming value as a change. Unboxing a
			// value of another type throws InvalidCastException, and unknown numbers are ignored.
			switch ((PropertyNumbers) propertyNumber)
			{
				case PropertyNumbers.SPP_SPA_Id:
					SPP_SPA_Id = (int) data;
					break;
				case PropertyNumbers.SPP_SHP_Id:
					SPP_SHP_Id = (int) data;
					break;
				case PropertyNumbers.SPP_SPL_Id:
					SPP_SPL_Id = (int) data;
					break;
			}
		}

		/// <summary>
		/// There are no DateTime fields here, so there is nothing to shift.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{
		}
	}
}
