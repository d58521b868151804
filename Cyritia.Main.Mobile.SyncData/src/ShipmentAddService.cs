/*
 * Holds one added service on a shipment as a syncable record, linked to a shipment id and a
 * service type id. It has two wire forms: a text object whose fields are keyed by letter codes,
 * and a binary form whose fields are keyed by PropertyNumbers. The public setters record each real
 * change and flag the record as changed. Deserialize writes the backing fields directly, so it
 * records no changes, while DeserializeV2 goes through the setters. The matching service type is
 * looked up on demand in the parent Shipment's list.
 */
using System.Linq;
using System.Text;
using System.Runtime.InteropServices.Marshalling;
using NodaTime;
using Cyritia.Main.AdjustedTime;
using static Cyritia.Main.Mobile.SyncData.Shipment;

namespace Cyritia.Main.Mobile.SyncData
{
	public class ShipmentAddService : SyncBase, IShipmentParent
	{
		protected int _SHA_ACD_OFF_Id;
		protected int _SHA_ACD_Id;
		protected int _SHA_SHI_Id;
		protected int _SHA_SAT_Id;
		protected decimal _SHA_Number;
		protected string _SHA_Code = "";
		protected string _SHA_Descr = "";
		protected string _SHA_ExternalId = "";
		protected string _SHA_ExternalIdRequest = "";
		/// <summary>
		/// Starts true, which matches the default passed for it in SerializeV2, but Deserialize
		/// resets it to false before reading fields.
		/// </summary>
		protected bool _SHA_Active = true;
		/// <summary>
		/// Cache for the ShipmentAddServiceType property; it stays null until a lookup finds a
		/// match.
		/// </summary>
		protected ShipmentAddServiceType _shipmentAddServiceType;

		public override Tables Table
		{
			get
			{
				return Tables.ShipmentAddService;
			}
		}

		public Shipment Shipment { get; set; }

		public int SHA_Id { get { return XXX_Id; } set { XXX_Id = value; } }

		/// <summary>
		/// Each setter does nothing when the value is unchanged; otherwise it registers the new
		/// value under its PropertyNumbers entry before storing it, then flags the named property
		/// as changed.
		/// </summary>
		public int SHA_SHI_Id { get { return _SHA_SHI_Id; } set { if (_SHA_SHI_Id != value) { RegisterChange((int)PropertyNumbers.SHA_SHI_Id, value); _SHA_SHI_Id = value; SetDataChanged(true, nameof(SHA_SHI_Id)); } } }
		public int SHA_SAT_Id { get { return _SHA_SAT_Id; } set { if (_SHA_SAT_Id != value) { RegisterChange((int)PropertyNumbers.SHA_SAT_Id, value); _SHA_SAT_Id = value; SetDataChanged(true, nameof(SHA_SAT_Id)); } } }
		/// <summary>
		/// These two ids have no PropertyNumbers entry, so their setters register no change and
		/// neither serializer writes them.
		/// </summary>
		public int SHA_ACD_OFF_Id { get { return _SHA_ACD_OFF_Id; } set { if (_SHA_ACD_OFF_Id != value) { _SHA_ACD_OFF_Id = value; SetDataChanged(true, nameof(SHA_ACD_OFF_Id)); } } }
		public int SHA_ACD_Id { get { return _SHA_ACD_Id; } set { if (_SHA_ACD_Id != value) { _SHA_ACD_Id = value; SetDataChanged(true, nameof(SHA_ACD_Id)); } } }
		public decimal SHA_Number { get { return _SHA_Number; } set { if (_SHA_Number != value) { RegisterChange((int)PropertyNumbers.SHA_Number, value); _SHA_Number = value; SetDataChanged(true, nameof(SHA_Number)); } } }
		public string SHA_Code { get { return _SHA_Code; } set { if (_SHA_Code != value) { RegisterChange((int)PropertyNumbers.SHA_Code, value); _SHA_Code = value; SetDataChanged(true, nameof(SHA_Code)); } } }
		public string SHA_Descr { get { return _SHA_Descr; } set { if (_SHA_Descr != value) { RegisterChange((int)PropertyNumbers.SHA_Descr, value); _SHA_Descr = value; SetDataChanged(true, nameof(SHA_Descr)); } } }
		public string SHA_ExternalId { get { return _SHA_ExternalId; } set { if (_SHA_ExternalId != value) { RegisterChange((int)PropertyNumbers.SHA_ExternalId, value); _SHA_ExternalId = value; SetDataChanged(true, nameof(SHA_ExternalId)); } } }
		public string SHA_ExternalIdRequest { get { return _SHA_ExternalIdRequest; } set { if (_SHA_ExternalIdRequest != value) { RegisterChange((int)PropertyNumbers.SHA_ExternalIdRequest, value); _SHA_ExternalIdRequest = value; SetDataChanged(true, nameof(SHA_ExternalIdRequest)); } } }
		public bool SHA_Active { get { return _SHA_Active; } set { if (_SHA_Active != value) { RegisterChange((int)PropertyNumbers.SHA_Active, value); _SHA_Active = value; SetDataChanged(true, nameof(SHA_Active)); } } }

		public string Serialize(SerializeMethod method)
		{
			// Nothing is produced unless this is a response, a sync is pending, or the target is a
			// file.
			if ((Response == false) && !SyncRequired && (method != SerializeMethod.File))
			{
				return "";
			}
			// For the server, CheckForLastSerilizeTimeAndSetTime is a further gate; when it
			// returns false the record is skipped for this pass.
			if ((method == SerializeMethod.ToServer) && !CheckForLastSerilizeTimeAndSetTime())
			{
				return "";
			}

			StringBuilder r = new StringBuilder();

			StartObject(r, "SHA");

			SerializeId(r);

			// Without data only the wrapper and the id are written. The letter codes here must
			// match the cases in Deserialize; code D is used by neither.
			if (ContainsData || method == SerializeMethod.File)
			{
				AddField(r, "A", SHA_SHI_Id);
				AddField(r, "B", SHA_SAT_Id);
				AddField(r, "C", SHA_Number);
				AddField(r, "E", SHA_ExternalId);
				AddField(r, "F", SHA_Code);
				AddField(r, "G", SHA_ExternalIdRequest);
				AddField(r, "H", SHA_Active);
				AddField(r, "I", SHA_Descr);
			}

			EndObject(r);
			// Once a response has been written, the pending sync is cleared.
			if (Response)
			{
				SyncRequired = false;
			}
			return r.ToString();
		}

		/// <summary>
		/// Fields absent from the incoming object fall back to the values reset below, not to the
		/// earlier values.
		/// </summary>
		public void Deserialize(ObjectData o, SerializeMethod method)
		{
			_totalDeserializeItemCount++;

			DeserializeId(o, method);
			if (ContainsData)
			{
				_deserializeItemCount++;

				// These resets go to the backing fields directly, so they register no change and
				// raise no SetDataChanged, and a field missing from the input ends at zero, empty
				// or false.
				_SHA_SHI_Id = 0;
				_SHA_SAT_Id = 0;
				_SHA_Number = 0;
				_SHA_ExternalId = "";
				_SHA_ExternalIdRequest = "";
				_SHA_Code = "";
				_SHA_Descr = "";
				_SHA_Active =false;

				// Codes not listed are ignored, and a code that appears twice keeps its last
				// value.
				foreach (FieldData f in o.Fields)
				{
					switch (f.Code)
					{
						case "A":
							{
								_SHA_SHI_Id = GetInt(f.Value);
								break;
							}
						case "B":
							{
								_SHA_SAT_Id = GetInt(f.Value);
								break;
							}
						case "C":
							{
								_SHA_Number = GetDecimal(f.Value);
								break;
							}
						case "E":
							{
								_SHA_ExternalId = f.Value;
								break;
							}
						case "F":
							{
								_SHA_Code = f.Value;
								break;
							}
						case "G":
							{
								_SHA_ExternalIdRequest = f.Value;
								break;
							}
						case "H":
							{
								_SHA_Active = GetBool(f.Value);
								break;
							}
						case "I":
							{
								_SHA_Descr = f.Value;
								break;
							}
					}
				}
			}
			if (Response)
			{
				SyncRequired = false;
			}
		}

		public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
		{
			if (HasChanges(method, includeAll))
			{
				// Position and item count are captured so that an empty table can be rolled back.
				long posStart = bs.Position;
				long dataCount = bs.DataItemsSerialized;

				SerializeV2StartTable(bs);

				SerializeV2BasicTableData(bs, includeAll);

				// The fourth argument is each field's default: 0, 0.0M, an empty string, or true
				// for SHA_Active.
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_SHI_Id, SHA_SHI_Id, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_SAT_Id, SHA_SAT_Id, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_Number, SHA_Number, 0.0M, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_Code, SHA_Code, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_Descr, SHA_Descr, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_ExternalId, SHA_ExternalId, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_ExternalIdRequest, SHA_ExternalIdRequest, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SHA_Active, SHA_Active, true, includeAll);

				SerializeChanges(bs, method, os);
				SerializeV2EndTable(bs);

				// If no data item was added, the stream is rewound to posStart, which drops the
				// table start and end markers written above.
				if (bs.DataItemsSerialized == dataCount)
				{
					bs.Position = posStart;
				}
				if (method == SerializeMethod.FileDiff)
				{
					SerializedToFile = true;
				}
			}
		}

		protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
		{
			// Values go through the public setters, so each value that differs is registered as a
			// change and flagged. Each cast must match the boxed type exactly; an int boxed as a
			// long, for example, throws InvalidCastException. Unknown numbers are ignored.
			switch ((PropertyNumbers)propertyNumber)
			{
				case PropertyNumbers.SHA_SHI_Id:
				{
					SHA_SHI_Id =(int)data;
					break;
				}
				case PropertyNumbers.SHA_SAT_Id:
				{
					SHA_SAT_Id =(int)data;
					break;
				}
				case PropertyNumbers.SHA_Number:
				{
					SHA_Number =(decimal)data;
					break;
				}
				case PropertyNumbers.SHA_Code:
				{
					SHA_Code =(string)data;
					break;
				}
				case PropertyNumbers.SHA_Descr:
				{
					SHA_Descr =(string)data;
					break;
				}
				case PropertyNumbers.SHA_ExternalId:
				{
					SHA_ExternalId =(string)data;
					break;
				}
				case PropertyNumbers.SHA_ExternalIdRequest:
				{
					SHA_ExternalIdRequest =(string)data;
					break;
				}
				case PropertyNumbers.SHA_Active:
				{
					SHA_Active =(bool)data;
					break;
				}
			}
		}

		/// <summary>
		/// These numbers identify fields both in RegisterChange and in the binary stream, and
		/// DeserializeV2 maps them back. Renumbering one would make data written under the old
		/// number load into the wrong field.
		/// </summary>
		public enum PropertyNumbers
		{
			SHA_SHI_Id = 1,
			SHA_SAT_Id = 2,
			SHA_Number = 3,
			SHA_Code = 4,
			SHA_Descr = 5,
			SHA_ExternalId = 6,
			SHA_ExternalIdRequest = 7,
			SHA_Active = 8
		}

		/// <summary>
		/// The record holds no time values, so there is nothing to shift.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{

		}

        /// <summary>
        /// Finds the first service type in Shipment's list whose SAT_Id equals SHA_SAT_Id and
        /// caches it. A miss returns null and is retried on the next read. A cached hit is kept
        /// even if SHA_SAT_Id changes later. Shipment must be set whenever the cache is empty.
        /// </summary>
        public ShipmentAddServiceType ShipmentAddServiceType { 
			get {
				if (_shipmentAddServiceType == null) {
					_shipmentAddServiceType = Shipment.ShipmentAddServiceType.FirstOrDefault(x => x.SAT_Id == SHA_SAT_Id);
				}
				return _shipmentAddServiceType;
			} 
		}
	}
}
