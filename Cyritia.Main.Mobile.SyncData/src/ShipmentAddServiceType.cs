/*
 * Holds one service type for a shipment as a syncable record: a shipment id, a name, a
 * description, an external id, and default and revoked flags. Its setters record each real change
 * under a PropertyNumbers entry. It is written either as a lettered text object or through the
 * binary SerializeV2 path. Deserialize fills the backing fields directly, while DeserializeV2
 * applies values through the setters.
 */
using System.Text;
using System.Runtime.InteropServices.Marshalling;
using NodaTime;
using Cyritia.Main.AdjustedTime;
using static Cyritia.Main.Mobile.SyncData.Shipment;

namespace Cyritia.Main.Mobile.SyncData
{
	public class ShipmentAddServiceType : SyncBase, IShipmentParent
	{
		protected int _SAT_SHI_Id;
		protected string _SAT_Name = "";
		protected string _SAT_Descr = "";
		protected string _SAT_ExternalId = "";
		/// <summary>
		/// Written and read only by the binary path; the text Serialize and Deserialize leave it
		/// alone, so a text load keeps its earlier value.
		/// </summary>
		protected bool _SAT_Default;
		protected bool _SAT_Revoked;

		public override Tables Table
		{
			get
			{
				return Tables.ShipmentAddServiceType;
			}
		}

		public Shipment Shipment { get; set; }

		public int SAT_Id { get { return XXX_Id; } set { XXX_Id = value; } }

		/// <summary>
		/// Equal values are ignored; otherwise the change is registered under its number and the
		/// property is flagged as changed.
		/// </summary>
		public int SAT_SHI_Id { get { return _SAT_SHI_Id; } set { if (_SAT_SHI_Id != value) { RegisterChange((int)PropertyNumbers.SAT_SHI_Id, value); _SAT_SHI_Id = value; SetDataChanged(true, nameof(SAT_SHI_Id)); } } }
		public string SAT_Name { get { return _SAT_Name; } set { if (_SAT_Name != value) { RegisterChange((int)PropertyNumbers.SAT_Name, value); _SAT_Name = value; SetDataChanged(true, nameof(SAT_Name)); } } }
		public string SAT_Descr { get { return _SAT_Descr; } set { if (_SAT_Descr != value) { RegisterChange((int)PropertyNumbers.SAT_Descr, value); _SAT_Descr = value; SetDataChanged(true, nameof(SAT_Descr)); } } }
		public string SAT_ExternalId { get { return _SAT_ExternalId; } set { if (_SAT_ExternalId != value) { RegisterChange((int)PropertyNumbers.SAT_ExternalId, value); _SAT_ExternalId = value; SetDataChanged(true, nameof(SAT_ExternalId)); } } }
		public bool SAT_Default { get { return _SAT_Default; } set { if (_SAT_Default != value) { RegisterChange((int)PropertyNumbers.SAT_Default, value); _SAT_Default = value; SetDataChanged(true, nameof(SAT_Default)); } } }
		public bool SAT_Revoked { get { return _SAT_Revoked; } set { if (_SAT_Revoked != value) { RegisterChange((int)PropertyNumbers.SAT_Revoked, value); _SAT_Revoked = value; SetDataChanged(true, nameof(SAT_Revoked)); } } }

		public string Serialize(SerializeMethod method)
		{
			// Output is skipped unless this is a response, a sync is pending, or the target is a
			// file; server output is also gated by CheckForLastSerilizeTimeAndSetTime.
			if ((Response == false) && !SyncRequired && (method != SerializeMethod.File))
			{
				return "";
			}
			if ((method == SerializeMethod.ToServer) && !CheckForLastSerilizeTimeAndSetTime())
			{
				return "";
			}

			StringBuilder r = new StringBuilder();

			StartObject(r, "SAT");

			SerializeId(r);

			// Letter codes must match the cases in Deserialize; codes E and F skip over E, and
			// SAT_Default has no code.
			if (ContainsData || method == SerializeMethod.File)
			{
				AddField(r, "A", SAT_SHI_Id);
				AddField(r, "B", SAT_Name);
				AddField(r, "C", SAT_Descr);
				AddField(r, "D", SAT_ExternalId);
				AddField(r, "F", SAT_Revoked);
			}

			EndObject(r);
			return r.ToString();
		}

		public void Deserialize(ObjectData o, SerializeMethod method)
		{
			_totalDeserializeItemCount++;

			DeserializeId(o, method);
			if (ContainsData)
			{
				_deserializeItemCount++;

				// Resetting the backing fields bypasses change tracking, and any field missing
				// from the input ends empty, zero or false.
				_SAT_SHI_Id = 0;
				_SAT_Name = "";
				_SAT_Descr = "";
				_SAT_ExternalId = "";
				_SAT_Revoked = false;

				// Unknown codes are ignored, and a repeated code keeps its last value.
				foreach (FieldData f in o.Fields)
				{
					switch (f.Code)
					{
						case "A":
							{
								_SAT_SHI_Id = GetInt(f.Value);
								break;
							}
						case "B":
							{
								_SAT_Name = f.Value;
								break;
							}
						case "C":
							{
								_SAT_Descr = f.Value;
								break;
							}
						case "D":
							{
								_SAT_ExternalId = f.Value;
								break;
							}
						case "F":
							{
								_SAT_Revoked = GetBool(f.Value);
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
				// If nothing is written between these two snapshots, the stream is rewound to
				// posStart, discarding the table markers.
				long posStart = bs.Position;
				long dataCount = bs.DataItemsSerialized;

				SerializeV2StartTable(bs);

				SerializeV2BasicTableData(bs, includeAll);

				SerializeV2Data(bs, (int)PropertyNumbers.SAT_SHI_Id, SAT_SHI_Id, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SAT_Name, SAT_Name, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SAT_Descr, SAT_Descr, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SAT_ExternalId, SAT_ExternalId, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SAT_Default, SAT_Default, false, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SAT_Revoked, SAT_Revoked, false, includeAll);

				SerializeChanges(bs, method, os);
				SerializeV2EndTable(bs);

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
			// Applying values through the setters registers each one that differs as a change.
			// Each cast needs the exact boxed type, or it throws InvalidCastException.
			switch ((PropertyNumbers)propertyNumber)
			{
				case PropertyNumbers.SAT_SHI_Id:
				{
					SAT_SHI_Id =(int)data;
					break;
				}
				case PropertyNumbers.SAT_Name:
				{
					SAT_Name =(string)data;
					break;
				}
				case PropertyNumbers.SAT_Descr:
				{
					SAT_Descr =(string)data;
					break;
				}
				case PropertyNumbers.SAT_ExternalId:
				{
					SAT_ExternalId =(string)data;
					break;
				}
				case PropertyNumbers.SAT_Default:
				{
					SAT_Default =(bool)data;
					break;
				}
				case PropertyNumbers.SAT_Revoked:
				{
					SAT_Revoked =(bool)data;
					break;
				}
			}
		}

		/// <summary>
		/// The numeric values, not their order here, identify fields in the binary stream;
		/// SAT_Default is 6 although SerializeV2 writes it before SAT_Revoked.
		/// </summary>
		public enum PropertyNumbers
		{
			SAT_SHI_Id = 1,
			SAT_Name = 2,
			SAT_Descr = 3,
			SAT_ExternalId = 4,
			SAT_Revoked = 5,
			SAT_Default=6
		}

		/// <summary>
		/// The record has no time fields, so there is nothing to shift.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{

		}
	}
}
