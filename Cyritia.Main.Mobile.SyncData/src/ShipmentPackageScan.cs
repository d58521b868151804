/*
 * Holds one SPL scan record and syncs it in a text format and a binary format. The record holds
 * ids of related rows, departure and undo flags, an external id, a log time, coordinates and a
 * comment. Each tracked setter acts only on a real change: it reports the change through
 * RegisterChange before storing and through SetDataChanged after. Serialize and Deserialize
 * exchange a text object with letter codes that covers only part of the fields. Latitude,
 * longitude, comment and LCA id travel only through SerializeV2 and DeserializeV2, which key every
 * field by PropertyNumbers. AdjustTimes shifts the log time once per record.
 */
using Cyritia.Main.AdjustedTime;
using System;
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
	public class ShipmentPackageScan : SyncBase, IShipmentPodParent
	{
		// From table SPL
		protected string _SPL_ExternalId="";
		protected int _SPL_SPA_Id;
		protected int _SPL_SHP_Id;
		protected int _SPL_SHS_Id;
		protected int _SPL_HUB_Id;
		protected int _SPL_RES_OFF_Id;
		protected int _SPL_RES_Id;
		protected int _SPL_VHC_OFF_Id;
		protected int _SPL_VHC_Id;
		protected bool _SPL_Departure;
		protected bool _SPL_Undo;
		protected DateTime _SPL_LogTime;
		protected decimal _SPL_Latitude;
		protected decimal _SPL_Longitude;
		protected string _SPL_Comment="";
		protected int _SPL_LCA_Id;
		// Calculated columns
		protected int _SPL_ACD_OFF_Id;
		/// <summary>
		/// Calculated columns bypass RegisterChange, have no property number, and are written by
		/// neither serializer.
		/// </summary>
		protected int _SPL_ACD_Id;
		#region Enum PropertyNumbers
		/// <summary>
		/// Each number tags its property in RegisterChange, in SerializeV2 and in the DeserializeV2
		/// switch, so renumbering one changes how exchanged binary data is routed.
		/// </summary>
		public enum PropertyNumbers
		{
			SPL_SPA_Id = 1,
			SPL_SHP_Id = 2,
			SPL_SHS_Id = 3,
			SPL_HUB_Id = 4,
			SPL_RES_OFF_Id = 5,
			SPL_RES_Id = 6,
			SPL_VHC_OFF_Id = 7,
			SPL_VHC_Id = 8,
			SPL_Departure = 9,
			SPL_Undo = 10,
			SPL_ExternalId = 11,
			SPL_LogTime = 12,
			SPL_Latitude = 13,
			SPL_Longitude = 14,
			SPL_Comment = 15,
			SPL_LCA_Id = 16
		}
		#endregion
		#region "Constructors"
		#endregion

		public override SyncBase.Tables Table
		{
			get { return SyncBase.Tables.ShipmentPackageScan;}
		}
		#region Access FID

		public ShipmentPackage ShipmentPackage { get; set; }
		
		public ShipmentPod ShipmentPod{ get; set;}
		
		/// <summary>
		/// The row id is stored in the base member XXX_Id; this property only exposes it under the
		/// SPL name.
		/// </summary>
		public int SPL_Id {
			get { return XXX_Id;}
			set { XXX_Id = value;}
		} 
		
		public int SPL_SPA_Id {
			get { return _SPL_SPA_Id;} 
			set { 
				// The value is stored only if it differs. RegisterChange sees the new value while
				// the field still holds the old one, and SetDataChanged then marks the record.
				// Every tracked setter below follows this order.
				if(_SPL_SPA_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_SPA_Id,value,"SPL_SPA_Id");
					_SPL_SPA_Id = value;
					SetDataChanged(true, "SPL_SPA_Id"); 
				}
			}
		} 
				
		public int SPL_SHP_Id {
			get { return _SPL_SHP_Id;} 
			set { 
				if(_SPL_SHP_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_SHP_Id,value,"SPL_SHP_Id");
					_SPL_SHP_Id = value;
					SetDataChanged(true, "SPL_SHP_Id"); 
				}
			}
		} 
				
		public int SPL_SHS_Id {
			get { return _SPL_SHS_Id;} 
			set { 
				if(_SPL_SHS_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_SHS_Id,value,"SPL_SHS_Id");
					_SPL_SHS_Id = value;
					SetDataChanged(true, "SPL_SHS_Id"); 
				}
			}
		} 
				
		public int SPL_HUB_Id {
			get { return _SPL_HUB_Id;} 
			set { 
				if(_SPL_HUB_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_HUB_Id,value,"SPL_HUB_Id");
					_SPL_HUB_Id = value;
					SetDataChanged(true, "SPL_HUB_Id"); 
				}
			}
		} 
				
		public int SPL_RES_OFF_Id {
			get { return _SPL_RES_OFF_Id;} 
			set { 
				if(_SPL_RES_OFF_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_RES_OFF_Id,value,"SPL_RES_OFF_Id");
					_SPL_RES_OFF_Id = value;
					SetDataChanged(true, "SPL_RES_OFF_Id"); 
				}
			}
		} 
				
		public int SPL_RES_Id {
			get { return _SPL_RES_Id;} 
			set { 
				if(_SPL_RES_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_RES_Id,value,"SPL_RES_Id");
					_SPL_RES_Id = value;
					SetDataChanged(true, "SPL_RES_Id"); 
				}
			}
		} 
				
		public int SPL_VHC_OFF_Id {
			get { return _SPL_VHC_OFF_Id;} 
			set { 
				if(_SPL_VHC_OFF_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_VHC_OFF_Id,value,"SPL_VHC_OFF_Id");
					_SPL_VHC_OFF_Id = value;
					SetDataChanged(true, "SPL_VHC_OFF_Id"); 
				}
			}
		} 
				
		public int SPL_VHC_Id {
			get { return _SPL_VHC_Id;} 
			set { 
				if(_SPL_VHC_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_VHC_Id,value,"SPL_VHC_Id");
					_SPL_VHC_Id = value;
					SetDataChanged(true, "SPL_VHC_Id"); 
				}
			}
		} 
				
		// Calculated column
		public int SPL_ACD_OFF_Id { get {return _SPL_ACD_OFF_Id;} 
				// Calculated column: it marks data as changed but records no property change, so
				// binary diffs carry none of its updates.
				set { 
					if(_SPL_ACD_OFF_Id!=value){
						_SPL_ACD_OFF_Id = value;
						SetDataChanged(true, "SPL_ACD_OFF_Id"); } } } 
				
		// Calculated column
		public int SPL_ACD_Id { get {return _SPL_ACD_Id;} 
				set { 
					if(_SPL_ACD_Id!=value){
						_SPL_ACD_Id = value;
						SetDataChanged(true, "SPL_ACD_Id"); } } } 
				
		public bool SPL_Departure {
			get { return _SPL_Departure;} 
			set { 
				if(_SPL_Departure!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_Departure,value,"SPL_Departure");
					_SPL_Departure = value;
					SetDataChanged(true, "SPL_Departure"); 
				}
			}
		}
				
		public bool SPL_Undo {
			get { return _SPL_Undo;} 
			set { 
				if(_SPL_Undo!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_Undo,value,"SPL_Undo");
					_SPL_Undo = value;
					SetDataChanged(true, "SPL_Undo"); 
				}
			}
		}
				
		public string SPL_ExternalId {
			get { return _SPL_ExternalId;} 
			set { 
				// String != compares contents, so assigning an equal string does nothing. Null and
				// "" count as different, so swapping one for the other registers a change.
				if(_SPL_ExternalId!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_ExternalId,value,"SPL_ExternalId");
					_SPL_ExternalId = value;
					SetDataChanged(true, "SPL_ExternalId"); 
				}
			}
		}
				
		public string SPL_Comment {
			get { return _SPL_Comment;} 
			set { 
				if(_SPL_Comment!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_Comment,value,"SPL_Comment");
					_SPL_Comment = value;
					SetDataChanged(true, "SPL_Comment"); 
				}
			}
		}
				
		public System.DateTime SPL_LogTime {
			get { return _SPL_LogTime;} 
			set { 
				// DateTime equality compares ticks and ignores Kind, so assigning the same instant
				// with only a different Kind is not treated as a change.
				if(_SPL_LogTime!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_LogTime,value,"SPL_LogTime");
					_SPL_LogTime = value;
					SetDataChanged(true, "SPL_LogTime"); 
				}
			}
		}
				
		public decimal SPL_Latitude {
			get { return _SPL_Latitude;} 
			set { 
				// Decimal equality ignores scale: assigning 1.00 over a stored 1.0 counts as no
				// change and is not registered.
				if(_SPL_Latitude!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_Latitude,value,"SPL_Latitude");
					_SPL_Latitude = value;
					SetDataChanged(true, "SPL_Latitude"); 
				}
			}
		}
				
		public decimal SPL_Longitude {
			get { return _SPL_Longitude;} 
			set { 
				if(_SPL_Longitude!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_Longitude,value,"SPL_Longitude");
					_SPL_Longitude = value;
					SetDataChanged(true, "SPL_Longitude"); 
				}
			}
		}
				
		public int SPL_LCA_Id {
			get { return _SPL_LCA_Id;} 
			set { 
				if(_SPL_LCA_Id!=value){
					RegisterChange((int)ShipmentPackageScan.PropertyNumbers.SPL_LCA_Id,value,"SPL_LCA_Id");
					_SPL_LCA_Id = value;
					SetDataChanged(true, "SPL_LCA_Id"); 
				}
			}
		}
				
		#endregion
		
		/// <summary>
		/// field for external barcode when scanning unknown code
		/// </summary>
		public string ExternalPackageId { get; set; }
		
		public override void AdjustTimes(long ticks)
		{
			// The AdjustedTimes flag limits the shift to one per record, so calling again cannot
			// move the time twice. For example, ticks of 36,000,000,000 move 08:00 to 09:00. The
			// shift goes through the setter, so it is registered as a change. AddTicks throws
			// ArgumentOutOfRangeException if the result leaves the DateTime range.
			if (!AdjustedTimes)
			{
				SPL_LogTime = SPL_LogTime.AddTicks(ticks);
				AdjustedTimes = true;
			}
		}
		public string Serialize(SyncBase.SerializeMethod method)
		{
			// Output is empty unless the record is a response, needs sync, or a File dump is
			// requested. A ToServer call that fails CheckForLastSerilizeTimeAndSetTime is also
			// empty.
			if (!(this.Response || this.SyncRequired || method == SyncBase.SerializeMethod.File))
			{
				return "";
			}
			if (method == SyncBase.SerializeMethod.ToServer && !this.CheckForLastSerilizeTimeAndSetTime())
			{
				return "";
			}
			StringBuilder stringBuilder = new StringBuilder();
			SyncBase.StartObject(stringBuilder, "SPL");
			SerializeId(stringBuilder);
			// Here A is the shipment id and B the package id, the reverse of the Pod record's
			// codes. F is not used, and latitude, longitude, comment and LCA id are not written,
			// so those four reach a peer only through SerializeV2.
			if (this.ContainsData || method == SyncBase.SerializeMethod.File)
			{
				SyncBase.AddField(stringBuilder, "A", this.SPL_SHP_Id);
				SyncBase.AddField(stringBuilder, "B", this.SPL_SPA_Id);
				SyncBase.AddField(stringBuilder, "C", this.SPL_RES_OFF_Id);
				SyncBase.AddField(stringBuilder, "D", this.SPL_RES_Id);
				SyncBase.AddField(stringBuilder, "E", this.SPL_LogTime);
				SyncBase.AddField(stringBuilder, "G", this.SPL_SHS_Id);
				SyncBase.AddField(stringBuilder, "H", this.SPL_HUB_Id);
				SyncBase.AddField(stringBuilder, "I", this.SPL_VHC_OFF_Id);
				SyncBase.AddField(stringBuilder, "J", this.SPL_VHC_Id);
				SyncBase.AddField(stringBuilder, "K", this.SPL_Departure);
				SyncBase.AddField(stringBuilder, "L", this.SPL_ExternalId);
				SyncBase.AddField(stringBuilder, "M", this.SPL_Undo);
			}
			SyncBase.EndObject(stringBuilder);
			return stringBuilder.ToString();
		}

		public void Deserialize(SyncBase.ObjectData o, SyncBase.SerializeMethod method)
		{
			SyncBase._totalDeserializeItemCount = SyncBase._totalDeserializeItemCount + 1;
			DeserializeId(o, method);
			// A File read fills fields even when ContainsData is false.
			if (this.ContainsData || method == SyncBase.SerializeMethod.File)
			{
				SyncBase._deserializeItemCount = SyncBase._deserializeItemCount + 1;
				// These fields are reset so that a code missing from the message reads as its
				// default.
				this._SPL_SHP_Id = 0;
				this._SPL_SPA_Id = 0;
				this._SPL_RES_OFF_Id = 0;
				this._SPL_RES_Id = 0;
				this._SPL_VHC_OFF_Id = 0;
				this._SPL_VHC_Id = 0;
				this._SPL_SHS_Id = 0;
				this._SPL_HUB_Id = 0;
				this._SPL_Departure = false;
				this._SPL_Undo = false;
				this._SPL_ExternalId = "";
				// new DateTime() is DateTime.MinValue. Latitude, longitude, comment and LCA id are
				// not reset and keep whatever they held before.
				this._SPL_LogTime = new DateTime();
				// Values go straight into backing fields and bypass RegisterChange, so a text read
				// is not recorded per property. A repeated code overwrites the earlier one, and
				// unknown codes are ignored.
				foreach (SyncBase.FieldData fieldData in o.Fields)
				{
					switch (fieldData.Code)
					{
						case "A":
							this._SPL_SHP_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "B":
							this._SPL_SPA_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "C":
							this._SPL_RES_OFF_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "D":
							this._SPL_RES_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "E":
							this._SPL_LogTime = SyncBase.GetDateTime(fieldData.Value);
							break;
						case "G":
							this._SPL_SHS_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "H":
							this._SPL_HUB_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "I":
							this._SPL_VHC_OFF_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "J":
							this._SPL_VHC_Id = SyncBase.GetInt(fieldData.Value);
							break;
						case "K":
							this._SPL_Departure = SyncBase.GetBool(fieldData.Value);
							break;
						case "L":
							// The external id is kept as received, with no conversion.
							this._SPL_ExternalId = fieldData.Value;
							break;
						case "M":
							this._SPL_Undo = SyncBase.GetBool(fieldData.Value);
							break;
					}
				}
			}
			if (this.Response)
			{
				this.SyncRequired = false;
			}
			// The record is marked changed after every call, even when no field branch ran.
			SetDataChanged(true, "Deserialize");
		}

		public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
		{
			if (HasChanges(method, includeAll))
			{
				// Saving position and item count lets an entry that added no data items be
				// rewound, which drops the empty table start and end.
				var beforeBinarySerialize = bs.Position;
				var itemsBeforeBinarySerialize=bs.DataItemsSerialized;
				SerializeV2StartTable(bs);
				SerializeV2BasicTableData(bs, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_SPA_Id, SPL_SPA_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_SHP_Id, SPL_SHP_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_SHS_Id, SPL_SHS_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_HUB_Id, SPL_HUB_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_RES_OFF_Id, SPL_RES_OFF_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_RES_Id, SPL_RES_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_VHC_OFF_Id, SPL_VHC_OFF_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_VHC_Id, SPL_VHC_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_Departure, SPL_Departure, default(bool), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_Undo, SPL_Undo, default(bool), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_ExternalId, SPL_ExternalId, "", includeAll);
				// The log time uses an overload that takes the device information and no default
				// value to compare against.
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_LogTime, SPL_LogTime, includeAll, os);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_Latitude, SPL_Latitude, default(decimal), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_Longitude, SPL_Longitude, default(decimal), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_LCA_Id, SPL_LCA_Id, default(int), includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SPL_Comment, SPL_Comment, "", includeAll);
				SerializeChanges(bs, method, os);
				SerializeV2EndTable(bs);
				if (bs.DataItemsSerialized==itemsBeforeBinarySerialize)
					bs.Position = beforeBinarySerialize;
				// A FileDiff pass flags the record as written to file.
				if (method == SyncBase.SerializeMethod.FileDiff)
					SerializedToFile = true;
			}
		}

		protected override void DeserializeV2(int propertyNumber, object data, SyncBase.DeviceInformation os)
		{
			// Values pass through the setters, so each one is registered as a change. A mismatched
			// boxed type throws InvalidCastException, and unknown numbers are ignored.
			switch ((PropertyNumbers) propertyNumber)
			{
				case PropertyNumbers.SPL_SPA_Id:
					SPL_SPA_Id = (int) data;
					break;
				case PropertyNumbers.SPL_SHP_Id:
					SPL_SHP_Id = (int) data;
					break;
				case PropertyNumbers.SPL_SHS_Id:
					SPL_SHS_Id = (int) data;
					break;
				case PropertyNumbers.SPL_HUB_Id:
					SPL_HUB_Id = (int) data;
					break;
				case PropertyNumbers.SPL_RES_OFF_Id:
					SPL_RES_OFF_Id = (int) data;
					break;
				case PropertyNumbers.SPL_RES_Id:
					SPL_RES_Id = (int) data;
					break;
				case PropertyNumbers.SPL_VHC_OFF_Id:
					SPL_VHC_OFF_Id = (int) data;
					break;
				case PropertyNumbers.SPL_VHC_Id:
					SPL_VHC_Id = (int) data;
					break;
				case PropertyNumbers.SPL_Departure:
					SPL_Departure = (bool) data;
					break;
				case PropertyNumbers.SPL_Undo:
					SPL_Undo = (bool) data;
					break;
				case PropertyNumbers.SPL_ExternalId:
					SPL_ExternalId = (string) data;
					break;
				case PropertyNumbers.SPL_LogTime:
					// Unlike the other cases, the log time goes through NewDateIfNull rather than
					// a direct cast.
					SPL_LogTime = NewDateIfNull(data);
					break;
				case PropertyNumbers.SPL_Latitude:
					SPL_Latitude = (decimal) data;
					break;
				case PropertyNumbers.SPL_Longitude:
					SPL_Longitude = (decimal) data;
					break;
				case PropertyNumbers.SPL_LCA_Id:
					SPL_LCA_Id = (int) data;
					break;
				case PropertyNumbers.SPL_Comment:
					// Casting null to string succeeds, so a null comment is stored and registered
					// unless the field is already null.
					SPL_Comment = (string) data;
					break;
			}
		}
	}
}
