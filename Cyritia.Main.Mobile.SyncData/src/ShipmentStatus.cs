/*
 * Holds one shipment status record for mobile synchronisation and moves it in and out of two wire
 * formats. Each property setter passes a real change to RegisterChange and SetDataChanged from
 * SyncBase, keyed by the PropertyNumbers values. Serialize and Deserialize handle a text format in
 * which each property has a one-letter field code, so the two methods must use the same letter for
 * the same property. SerializeV2 writes a binary table through BinarySerializer, and DeserializeV2
 * reads it back one property number at a time. Deserialize ends by marking the object changed,
 * while DeserializeV2 reaches that state through the setters.
 */
using System;
using System.Text;



namespace Cyritia.Main.Mobile.SyncData
{
	public class ShipmentStatus : SyncBase, IShipmentParent
	{
		/// <summary>
		/// The initial values match the defaults later handed to SerializeV2Data. _SHS_QueryEnabled
		/// is the only flag that starts true.
		/// </summary>
		protected int _SHS_SHI_Id = 0;
		protected int _SHS_DST_Id = 0;
		protected bool _SHS_Arrived = false;
		protected bool _SHS_Accepted = false;
		protected bool _SHS_Rejected = false;
		protected bool _SHS_Pickup = false;
		protected bool _SHS_Delivery = false;
		protected bool _SHS_Completed = false;
		protected bool _SHS_NewOrder = false;
		protected bool _SHS_UserOption = false;
		protected bool _SHS_MessageRequired = false;
		protected bool _SHS_Changes = false;
		protected bool _SHS_ChangesCustomerAgrees = false;
        protected bool _SHS_Pod = false;
        protected bool _SHS_QueryEnabled = true;
        protected string _SHS_Code = "";
        protected string _SHS_Name = "";
        protected string _SHS_Descr = "";
        protected string _SHS_ExternalId = "";
		protected DateTime _SHS_Time = default(DateTime);
		protected DateTime _SHS_LogTime = default(DateTime);
		protected int _SHS_Order = 0;

		/// <summary>
		/// Tells SyncBase which table this record belongs to. It always returns the same constant.
		/// </summary>
		public override Tables Table
		{
			get
			{
				return Tables.ShipmentStatus;
			}
		}


		/// <summary>
		/// Shipment is a plain reference with no change tracking, and neither serializer writes it.
		/// </summary>
		public Shipment Shipment {get; set;}

		/// <summary>
		/// SHS_Id reads and writes the id kept by SyncBase in XXX_Id and does not call
		/// RegisterChange or SetDataChanged.
		/// </summary>
		public int SHS_Id
		{
			get
			{
				return XXX_Id;
			}
			set
			{
				XXX_Id = value;
			}
		}
		/// <summary>
		/// Every tracked setter follows one pattern. An equal value is ignored, so repeating an
		/// assignment records nothing. Otherwise RegisterChange runs while the field still holds
		/// the old value, then the field is updated, then SetDataChanged is raised with the
		/// property name.
		/// </summary>
		public int SHS_SHI_Id
		{
			get
			{
				return _SHS_SHI_Id;
			}
			set
			{
				if(_SHS_SHI_Id != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_SHI_Id, value, "SHS_SHI_Id");
					_SHS_SHI_Id = value;
					SetDataChanged(true, "SHS_SHI_Id");
				}
			}
		}
		public int SHS_DST_Id
		{
			get
			{
				return _SHS_DST_Id;
			}
			set
			{
				if(_SHS_DST_Id != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_DST_Id, value, "SHS_DST_Id");
					_SHS_DST_Id = value;
					SetDataChanged(true, "SHS_DST_Id");
				}
			}
		}
		
		
		
		public bool SHS_Arrived
		{
			get
			{
				return _SHS_Arrived;
			}
			set
			{
				if(_SHS_Arrived != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Arrived, value, "SHS_Arrived");
					_SHS_Arrived = value;
					SetDataChanged(true, "SHS_Arrived");
				}
			}
		}
		public bool SHS_Accepted
		{
			get
			{
				return _SHS_Accepted;
			}
			set
			{
				if(_SHS_Accepted != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Accepted, value, "SHS_Accepted");
					_SHS_Accepted = value;
					SetDataChanged(true, "SHS_Accepted");
				}
			}
		}
		public bool SHS_Rejected
		{
			get
			{
				return _SHS_Rejected;
			}
			set
			{
				if(_SHS_Rejected != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Rejected, value, "SHS_Rejected");
					_SHS_Rejected = value;
					SetDataChanged(true, "SHS_Rejected");
				}
			}
		}
		public bool SHS_Pickup
		{
			get
			{
				return _SHS_Pickup;
			}
			set
			{
				if(_SHS_Pickup != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Pickup, value, "SHS_Pickup");
					_SHS_Pickup = value;
					SetDataChanged(true, "SHS_Pickup");
				}
			}
		}
		public bool SHS_Delivery
		{
			get
			{
				return _SHS_Delivery;
			}
			set
			{
				if(_SHS_Delivery != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Delivery, value, "SHS_Delivery");
					_SHS_Delivery = value;
					SetDataChanged(true, "SHS_Delivery");
				}
			}
		}
		public bool SHS_Completed
		{
			get
			{
				return _SHS_Completed;
			}
			set
			{
				if(_SHS_Completed != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Completed, value, "SHS_Completed");
					_SHS_Completed = value;
					SetDataChanged(true, "SHS_Completed");
				}
			}
		}
		public bool SHS_NewOrder
		{
			get
			{
				return _SHS_NewOrder;
			}
			set
			{
				if(_SHS_NewOrder != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_NewOrder, value, "SHS_NewOrder");
					_SHS_NewOrder = value;
					SetDataChanged(true, "SHS_NewOrder");
				}
			}
		}
		public bool SHS_UserOption
		{
			get
			{
				return _SHS_UserOption;
			}
			set
			{
				if(_SHS_UserOption != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_UserOption, value, "SHS_UserOption");
					_SHS_UserOption = value;
					SetDataChanged(true, "SHS_UserOption");
				}
			}
		}
		public bool SHS_MessageRequired
		{
			get
			{
				return _SHS_MessageRequired;
			}
			set
			{
				if(_SHS_MessageRequired != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_MessageRequired, value, "SHS_MessageRequired");
					_SHS_MessageRequired = value;
					SetDataChanged(true, "SHS_MessageRequired");
				}
			}
		}
		public bool SHS_Changes
		{
			get
			{
				return _SHS_Changes;
			}
			set
			{
				if(_SHS_Changes != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Changes, value, "SHS_Changes");
					_SHS_Changes = value;
					SetDataChanged(true, "SHS_Changes");
				}
			}
		}
		public bool SHS_ChangesCustomerAgrees
		{
			get
			{
				return _SHS_ChangesCustomerAgrees;
			}
			set
			{
				if(_SHS_ChangesCustomerAgrees != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_ChangesCustomerAgrees, value, "SHS_ChangesCustomerAgrees");
					_SHS_ChangesCustomerAgrees = value;
					SetDataChanged(true, "SHS_ChangesCustomerAgrees");
				}
			}
		}
		public bool SHS_Pod
		{
			get
			{
				return _SHS_Pod;
			}
			set
			{
				if(_SHS_Pod != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Pod, value, "SHS_Pod");
					_SHS_Pod = value;
					SetDataChanged(true, "SHS_Pod");
				}
			}
		}
        public bool SHS_QueryEnabled
        {
            get
            {
                return _SHS_QueryEnabled;
            }
            set
            {
                if (_SHS_QueryEnabled != value)
                {
                    RegisterChange((int)PropertyNumbers.SHS_QueryEnabled, value, "SHS_QueryEnabled");
                    _SHS_QueryEnabled = value;
                    SetDataChanged(true, "SHS_QueryEnabled");
                }
            }
        }
        /// <summary>
        /// For strings, != compares contents, so assigning an equal but separate string instance is
        /// still a no-op.
        /// </summary>
        public string SHS_Code
        {
            get
            {
                return _SHS_Code;
            }
            set
            {
                if (_SHS_Code != value)
                {
                    RegisterChange((int)PropertyNumbers.SHS_Code, value, "SHS_Code");
                    _SHS_Code = value;
                    SetDataChanged(true, "SHS_Code");
                }
            }
        }
        public string SHS_Name
        {
            get
            {
                return _SHS_Name;
            }
            set
            {
                if (_SHS_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.SHS_Name, value, "SHS_Name");
                    _SHS_Name = value;
                    SetDataChanged(true, "SHS_Name");
                }
            }
        }
        public string SHS_Descr
        {
            get
            {
                return _SHS_Descr;
            }
            set
            {
                if (_SHS_Descr != value)
                {
                    RegisterChange((int)PropertyNumbers.SHS_Descr, value, "SHS_Descr");
                    _SHS_Descr = value;
                    SetDataChanged(true, "SHS_Descr");
                }
            }
        }
        public string SHS_ExternalId
        {
            get
            {
                return _SHS_ExternalId;
            }
            set
            {
                if (_SHS_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.SHS_ExternalId, value, "SHS_ExternalId");
                    _SHS_ExternalId = value;
                    SetDataChanged(true, "SHS_ExternalId");
                }
            }
        }
        /// <summary>
        /// DateTime != compares ticks only, so a value that differs only in its Kind counts as
        /// equal and is not recorded.
        /// </summary>
        public DateTime SHS_Time
		{
			get
			{
				return _SHS_Time;
			}
			set
			{
				if(_SHS_Time != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Time, value, "SHS_Time");
					_SHS_Time = value;
					SetDataChanged(true, "SHS_Time");
				}
			}
		}
		public DateTime SHS_LogTime
		{
			get
			{
				return _SHS_LogTime;
			}
			set
			{
				if(_SHS_LogTime != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_LogTime, value, "SHS_LogTime");
					_SHS_LogTime = value;
					SetDataChanged(true, "SHS_LogTime");
				}
			}
		}
		public int SHS_Order
		{
			get
			{
				return _SHS_Order;
			}
			set
			{
				if(_SHS_Order != value)
				{
					RegisterChange((int) PropertyNumbers.SHS_Order, value, "SHS_Order");
					_SHS_Order = value;
					SetDataChanged(true, "SHS_Order");
				}
			}
		}
        /// <summary>
        /// These numbers are the keys used by RegisterChange, SerializeV2Data and DeserializeV2.
        /// Renumbering an entry would make data written earlier map to a different property.
        /// </summary>
        public enum PropertyNumbers
        {
	     SHS_SHI_Id = 1,
		 SHS_DST_Id = 2,
		 SHS_Arrived = 3,
		 SHS_Accepted = 4,
		 SHS_Rejected = 5,
		 SHS_Pickup = 6,
		 SHS_Delivery = 7,
		 SHS_Completed = 8,
		 SHS_NewOrder = 9,
		 SHS_UserOption = 10,
		 SHS_MessageRequired = 11,
		 SHS_Changes = 12,
		 SHS_ChangesCustomerAgrees = 13,
         SHS_Pod = 14,
         SHS_Code = 15,
         SHS_Name = 16,
         SHS_Descr = 17,
         SHS_ExternalId = 18,
         SHS_Time = 19,
		 SHS_LogTime = 20,
		 SHS_Order = 21,
         SHS_QueryEnabled = 22
        };

		/// <summary>
		/// Builds the text form of the record, or returns an empty string when there is nothing to
		/// send.
		/// </summary>
		public string Serialize(SerializeMethod method)
		{
			// A record that is neither a response nor marked SyncRequired is skipped, except when
			// writing to a file. For example, with method File and both flags false, the record is
			// still written.
			if(Response == false && SyncRequired == false && method != SerializeMethod.File)
			{
				return "";
			}

			// Only for ToServer, CheckForLastSerilizeTimeAndSetTime can also suppress the output.
			// Its name indicates that a successful check also stamps the time.
			if(method == SerializeMethod.ToServer && CheckForLastSerilizeTimeAndSetTime() == false)
			{
				return "";
			}
			StringBuilder _str = new StringBuilder();

			// The object header and id are always written once the gates pass, even when no data
			// fields follow.
			StartObject(_str, "SHS");
			SerializeId(_str);

			// Data fields are added only when ContainsData is set or when writing a file.
			// Otherwise the output carries just the id.
			if(ContainsData || method == SerializeMethod.File)
			{
		 		// The letters here must match the cases in Deserialize. Changing one side alone
		 		// would leave that property empty after a round trip.
		 		AddField(_str, "A", SHS_SHI_Id);
		 		AddField(_str, "B", SHS_DST_Id);
		 		AddField(_str, "D", SHS_Time);
		 		AddField(_str, "E", SHS_LogTime);
		 		AddField(_str, "G", SHS_Rejected);
		 		AddField(_str, "H", SHS_Accepted);
		 		AddField(_str, "I", SHS_Completed);
		 		AddField(_str, "J", SHS_UserOption);
		 		AddField(_str, "K", SHS_Order);
		 		AddField(_str, "L", SHS_Name);
		 		AddField(_str, "M", SHS_Changes);
		 		AddField(_str, "N", SHS_ChangesCustomerAgrees);
				AddField(_str, "O", SHS_Pod);
                AddField(_str, "P", SHS_Code);
                AddField(_str, "Q", SHS_Descr);
                AddField(_str, "R", SHS_ExternalId);
                AddField(_str, "S", SHS_Pickup);
		 		AddField(_str, "T", SHS_Delivery);
		 		AddField(_str, "U", SHS_NewOrder);
		 		AddField(_str, "V", SHS_Arrived);
		 		AddField(_str, "X", SHS_MessageRequired);
			}
			
			EndObject(_str);
			
			return _str.ToString();
		}

		/// <summary>
		/// Reads one text object into the fields, writing the backing fields directly. Unlike
		/// DeserializeV2, this bypasses RegisterChange and the per-property SetDataChanged calls.
		/// </summary>
		public void Deserialize(ObjectData o, SerializeMethod method)
		{
			// _totalDeserializeItemCount counts every object seen, and _deserializeItemCount
			// counts only those whose fields were read.
			_totalDeserializeItemCount++;

        	DeserializeId(o, method);

			// The id is read first, and ContainsData is then used to decide whether fields follow.
			if(ContainsData)
			{
				_deserializeItemCount++;
		 		// These fields are reset first so that any field missing from the input ends at
		 		// its default rather than keeping a stale value. For example, an object carrying
		 		// only "A" leaves every other reset field at 0, false or an empty string.
		 		_SHS_SHI_Id = 0;
		 		_SHS_DST_Id = 0;
		 		_SHS_Time = default(DateTime);
		 		_SHS_LogTime = default(DateTime);
		 		_SHS_Rejected = false;
		 		_SHS_Arrived = false;
		 		_SHS_Accepted = false;
		 		_SHS_Completed = false;
		 		_SHS_NewOrder = false;
		 		_SHS_Pickup = false;
		 		_SHS_Delivery = false;
		 		_SHS_UserOption = false;
		 		_SHS_MessageRequired = false;
		 		_SHS_Order = 0;
		 		_SHS_Name = "";
		 		_SHS_Code = "";
		 		_SHS_Descr = "";
		 		_SHS_ExternalId = "";
		 		_SHS_Changes = false;
		 		_SHS_ChangesCustomerAgrees = false;
				_SHS_Pod = false;

				// A code with no matching case is ignored, because the switch has no default
				// branch.
				foreach(FieldData f in o.Fields)
				{
					switch(f.Code)
					{
		 				case "A":
		 					// Numbers, dates and flags go through the SyncBase helpers GetInt,
		 					// GetDateTime and GetBool.
		 					_SHS_SHI_Id = GetInt(f.Value);
		 					break;
		 				case "B":
		 					_SHS_DST_Id = GetInt(f.Value);
		 					break;
		 				case "D":
		 					_SHS_Time = GetDateTime(f.Value);
		 					break;
		 				case "E":
		 					_SHS_LogTime = GetDateTime(f.Value);
		 					break;
		 				case "G":
		 					_SHS_Rejected = GetBool(f.Value);
		 					break;
		 				case "H":
		 					_SHS_Accepted = GetBool(f.Value);
		 					break;
		 				case "I":
		 					_SHS_Completed = GetBool(f.Value);
		 					break;
		 				case "J":
		 					_SHS_UserOption = GetBool(f.Value);
		 					break;
		 				case "K":
		 					_SHS_Order = GetInt(f.Value);
		 					break;
		 				case "L":
		 					// String fields take the raw field value unchanged.
		 					_SHS_Name = f.Value;
		 					break;
		 				case "M":
		 					_SHS_Changes = GetBool(f.Value);
		 					break;
		 				case "N":
		 					_SHS_ChangesCustomerAgrees = GetBool(f.Value);
		 					break;
						case "O":
							_SHS_Pod = GetBool(f.Value);
							break;
                        case "P":
                            _SHS_Code = f.Value;
                            break;
                        case "Q":
                            _SHS_Descr = f.Value;
                            break;
                        case "R":
                            _SHS_ExternalId = f.Value;
                            break;
                        case "S":
                            _SHS_Pickup = GetBool(f.Value);
                            break;
		 				case "T":
		 					_SHS_Delivery = GetBool(f.Value);
		 					break;
		 				case "U":
		 					_SHS_NewOrder = GetBool(f.Value);
		 					break;
		 				case "V":
		 					_SHS_Arrived = GetBool(f.Value);
		 					break;
		 				case "X":
		 					_SHS_MessageRequired = GetBool(f.Value);
		 					break;
					}
				}
			}

			// A response from the other side clears SyncRequired, so the record is not queued for
			// sending again.
			if(Response)
				SyncRequired = false;

			// This runs whether or not ContainsData was set.
			SetDataChanged(true, "Deserialize");
		}

		/// <summary>
		/// Writes the record as one binary table when HasChanges reports something to send for this
		/// method and includeAll setting.
		/// </summary>
		public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
		{
			if (HasChanges(method, includeAll))
			{
				// The stream position and item count are saved so the whole table can be discarded
				// if nothing is written into it.
				long position = bs.Position;
				long currentCount = bs.DataItemsSerialized;

				SerializeV2StartTable(bs);

				SerializeV2BasicTableData(bs, includeAll);

				// The fourth argument is the default for each property, matching the field
				// initializers above. For SHS_QueryEnabled it is true.
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_SHI_Id, SHS_SHI_Id, 0, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_DST_Id, SHS_DST_Id, 0, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Arrived, SHS_Arrived, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Accepted, SHS_Accepted, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Rejected, SHS_Rejected, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Pickup, SHS_Pickup, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Delivery, SHS_Delivery, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Completed, SHS_Completed, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_NewOrder, SHS_NewOrder, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_UserOption, SHS_UserOption, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_MessageRequired, SHS_MessageRequired, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Changes, SHS_Changes, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_ChangesCustomerAgrees, SHS_ChangesCustomerAgrees, false, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Pod, SHS_Pod, false, includeAll);
				
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_QueryEnabled, SHS_QueryEnabled, true, includeAll);
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Code, SHS_Code, "", includeAll);
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Name, SHS_Name, "", includeAll);
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Descr, SHS_Descr, "", includeAll);
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_ExternalId, SHS_ExternalId, "", includeAll);
 				// DateTime properties use an overload that takes the DeviceInformation instead of
 				// a default value.
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Time, SHS_Time, includeAll, os);
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_LogTime, SHS_LogTime, includeAll, os);
 				SerializeV2Data(bs, (int) PropertyNumbers.SHS_Order, SHS_Order, 0, includeAll);
 			
				// SerializeChanges runs after all property values and before the table is closed.
				SerializeChanges(bs, method, os);
				SerializeV2EndTable(bs);

				// If the item count did not grow, the position is moved back to where the table
				// started. For example, a count of 12 before and 12 after drops the start and end
				// markers just written.
				if(bs.DataItemsSerialized == currentCount)
    			{
					bs.Position = position;
				}
				
				// Only FileDiff sets SerializedToFile. The other methods leave it as it was.
				if(method == SerializeMethod.FileDiff)
				{
					SerializedToFile = true;
 				}
			}
		}

		/// <summary>
		/// Called once per property read from a binary table. It assigns through the public
		/// setters, so each differing value is passed to RegisterChange and SetDataChanged.
		/// </summary>
		protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
		{
			// A property number with no case here is ignored.
			switch((PropertyNumbers)propertyNumber)
			{
		 		case PropertyNumbers.SHS_SHI_Id:
		 			// An unboxing cast requires data to be exactly a boxed int; any other boxed
		 			// type throws InvalidCastException.
		 			SHS_SHI_Id = (int)data;
		 			break;
		 		case PropertyNumbers.SHS_DST_Id:
		 			SHS_DST_Id = (int)data;
		 			break;
		 		case PropertyNumbers.SHS_Arrived:
		 			SHS_Arrived = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_Accepted:
		 			SHS_Accepted = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_Rejected:
		 			SHS_Rejected = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_Pickup:
		 			SHS_Pickup = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_Delivery:
		 			SHS_Delivery = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_Completed:
		 			SHS_Completed = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_NewOrder:
		 			SHS_NewOrder = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_UserOption:
		 			SHS_UserOption = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_MessageRequired:
		 			SHS_MessageRequired = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_Changes:
		 			SHS_Changes = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_ChangesCustomerAgrees:
		 			SHS_ChangesCustomerAgrees = (bool)data;
		 			break;
		 		case PropertyNumbers.SHS_Pod:
		 			SHS_Pod = (bool)data;
		 			break;
 				case PropertyNumbers.SHS_QueryEnabled:
 					SHS_QueryEnabled = (bool)data;
 					break;
 				case PropertyNumbers.SHS_Code:
 					SHS_Code = (string)data;
 					break;
 				case PropertyNumbers.SHS_Name:
 					SHS_Name = (string)data;
 					break;
 				case PropertyNumbers.SHS_Descr:
 					SHS_Descr = (string)data;
 					break;
 				case PropertyNumbers.SHS_ExternalId:
 					SHS_ExternalId = (string)data;
 					break;
 				case PropertyNumbers.SHS_Time:
 					// Both dates go through NewDateIfNull rather than a direct cast.
 					SHS_Time = NewDateIfNull(data);
 					break;
 				case PropertyNumbers.SHS_LogTime:
 					SHS_LogTime = NewDateIfNull(data);
 					break;
 				case PropertyNumbers.SHS_Order:
 					SHS_Order = (int)data;
 					break;
			}
		}

		public override void AdjustTimes(long ticks)
		{

		}

	}
}
