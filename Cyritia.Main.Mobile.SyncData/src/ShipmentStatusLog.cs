/*
 * Holds one log entry that links a shipment to a status with a log time. It is synchronised like
 * ShipmentStatus, with tracked setters, a letter-coded text format and a numbered binary format.
 * Only four properties take part in serialization. The two ACD ids and the ShipmentStatus
 * reference stay local to the object. AdjustTimes shifts the log time at most once per object.
 */
using System;
using System.Text;



namespace Cyritia.Main.Mobile.SyncData
{
	public class ShipmentStatusLog : SyncBase, IShipmentParent
	{
		protected int _SSL_SHI_Id = 0;
		protected int _SSL_SHS_Id = 0;
		protected int _SSL_ACD_OFF_Id = 0;
		protected int _SSL_ACD_Id = 0;
		protected bool _SSL_Deleted = false;
		protected DateTime _SSL_LogTime = default(DateTime);
		/// <summary>
		/// ShipmentStatus is a public field with no change tracking, and neither serializer writes
		/// it.
		/// </summary>
		public ShipmentStatus ShipmentStatus;

		public override Tables Table
		{
			get
			{
				return Tables.ShipmentStatusLog;
			}
		}


		public Shipment Shipment {get; set;}

		/// <summary>
		/// SSL_Id reads and writes the id kept by SyncBase in XXX_Id, without change tracking.
		/// </summary>
		public int SSL_Id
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
		public int SSL_SHI_Id
		{
			get
			{
				return _SSL_SHI_Id;
			}
			set
			{
				if(_SSL_SHI_Id != value)
				{
					RegisterChange((int) PropertyNumbers.SSL_SHI_Id, value, "SSL_SHI_Id");
					_SSL_SHI_Id = value;
					SetDataChanged(true, "SSL_SHI_Id");
				}
			}
		}
		public int SSL_SHS_Id
		{
			get
			{
				return _SSL_SHS_Id;
			}
			set
			{
				if(_SSL_SHS_Id != value)
				{
					RegisterChange((int) PropertyNumbers.SSL_SHS_Id, value, "SSL_SHS_Id");
					_SSL_SHS_Id = value;
					SetDataChanged(true, "SSL_SHS_Id");
				}
			}
		}
		/// <summary>
		/// This setter skips RegisterChange and the property has no PropertyNumbers entry. The
		/// value only raises SetDataChanged and is never written by either serializer. The same
		/// applies to SSL_ACD_Id.
		/// </summary>
		public int SSL_ACD_OFF_Id
		{
			get
			{
				return _SSL_ACD_OFF_Id;
			}
			set
			{
				if(_SSL_ACD_OFF_Id != value)
				{
					// Not supported!;
					_SSL_ACD_OFF_Id = value;
					SetDataChanged(true, "SSL_ACD_OFF_Id");
				}
			}
		}
		public int SSL_ACD_Id
		{
			get
			{
				return _SSL_ACD_Id;
			}
			set
			{
				if(_SSL_ACD_Id != value)
				{
					// Not supported!;
					_SSL_ACD_Id = value;
					SetDataChanged(true, "SSL_ACD_Id");
				}
			}
		}
		
		
		
		public bool SSL_Deleted
		{
			get
			{
				return _SSL_Deleted;
			}
			set
			{
				if(_SSL_Deleted != value)
				{
					RegisterChange((int) PropertyNumbers.SSL_Deleted, value, "SSL_Deleted");
					_SSL_Deleted = value;
					SetDataChanged(true, "SSL_Deleted");
				}
			}
		}
		public DateTime SSL_LogTime
		{
			get
			{
				return _SSL_LogTime;
			}
			set
			{
				if(_SSL_LogTime != value)
				{
					RegisterChange((int) PropertyNumbers.SSL_LogTime, value, "SSL_LogTime");
					_SSL_LogTime = value;
					SetDataChanged(true, "SSL_LogTime");
				}
			}
		}
		/// <summary>
		/// Only the four tracked properties are numbered here. These numbers are the keys used by
		/// SerializeV2Data and DeserializeV2.
		/// </summary>
		public enum PropertyNumbers
        {
	     SSL_SHI_Id = 1,
		 SSL_SHS_Id = 2,
		 SSL_Deleted = 3,
		 SSL_LogTime = 4
        };

		/// <summary>
		/// Uses the same gating as ShipmentStatus.Serialize: skipped unless it is a response,
		/// SyncRequired is set or the method is File. ToServer is also subject to the time check.
		/// </summary>
		public string Serialize(SerializeMethod method)
		{
			if(Response == false && SyncRequired == false && method != SerializeMethod.File)
			{
				return "";
			}

			if(method == SerializeMethod.ToServer && CheckForLastSerilizeTimeAndSetTime() == false)
			{
				return "";
			}
			StringBuilder _str = new StringBuilder();

			StartObject(_str, "SSL");
			SerializeId(_str);

			if(ContainsData || method == SerializeMethod.File)
			{
		 		AddField(_str, "A", SSL_SHI_Id);
		 		AddField(_str, "B", SSL_SHS_Id);
		 		AddField(_str, "C", SSL_LogTime);
		 		AddField(_str, "E", SSL_Deleted);
			}
			
			EndObject(_str);
			
			return _str.ToString();
		}

		public void Deserialize(ObjectData o, SerializeMethod method)
		{
			_totalDeserializeItemCount++;

        	DeserializeId(o, method);

			// Unlike ShipmentStatus.Deserialize, this also resets and reads the fields when the
			// method is File, even if ContainsData is false.
			if(ContainsData || method == SerializeMethod.File)
			{
				_deserializeItemCount++;
		 		_SSL_SHI_Id = 0;
		 		_SSL_SHS_Id = 0;
		 		_SSL_Deleted = false;
		 		_SSL_LogTime = default(DateTime);

				// Any code other than A, B, C or E is ignored.
				foreach(FieldData f in o.Fields)
				{
					switch(f.Code)
					{
		 				case "A":
		 					_SSL_SHI_Id = GetInt(f.Value);
		 					break;
		 				case "B":
		 					_SSL_SHS_Id = GetInt(f.Value);
		 					break;
		 				case "C":
		 					_SSL_LogTime = GetDateTime(f.Value);
		 					break;
		 				case "E":
		 					_SSL_Deleted = GetBool(f.Value);
		 					break;
					}
				}
			}

			if(Response)
				SyncRequired = false;

			SetDataChanged(true, "Deserialize");
		}

		public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
		{
			if (HasChanges(method, includeAll))
			{
				long position = bs.Position;
				long currentCount = bs.DataItemsSerialized;

				SerializeV2StartTable(bs);

				SerializeV2BasicTableData(bs, includeAll);

				SerializeV2Data(bs, (int) PropertyNumbers.SSL_SHI_Id, SSL_SHI_Id, 0, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SSL_SHS_Id, SSL_SHS_Id, 0, includeAll);
				SerializeV2Data(bs, (int) PropertyNumbers.SSL_Deleted, SSL_Deleted, false, includeAll);
				// The log time uses the DateTime overload, which takes the DeviceInformation
				// instead of a default.
				SerializeV2Data(bs, (int) PropertyNumbers.SSL_LogTime, SSL_LogTime, includeAll, os);
 			
				SerializeChanges(bs, method, os);
				SerializeV2EndTable(bs);

				// If the table added no items, the stream is rewound to discard it.
				if(bs.DataItemsSerialized == currentCount)
    			{
					bs.Position = position;
				}
				
				if(method == SerializeMethod.FileDiff)
				{
					SerializedToFile = true;
 				}
			}
		}

		/// <summary>
		/// Assigns through the setters, so changes are tracked. An unknown property number is
		/// ignored.
		/// </summary>
		protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
		{
			switch((PropertyNumbers)propertyNumber)
			{
		 		case PropertyNumbers.SSL_SHI_Id:
		 			SSL_SHI_Id = (int)data;
		 			break;
		 		case PropertyNumbers.SSL_SHS_Id:
		 			SSL_SHS_Id = (int)data;
		 			break;
		 		case PropertyNumbers.SSL_Deleted:
		 			SSL_Deleted = (bool)data;
		 			break;
		 		case PropertyNumbers.SSL_LogTime:
		 			SSL_LogTime = NewDateIfNull(data);
		 			break;
			}
		}

		/// <summary>
		/// The AdjustedTimes flag makes the shift happen only once. For example, ticks of
		/// 36,000,000,000 (one hour at 100 ns per tick) moves 08:00 to 09:00 on the first call, and
		/// later calls change nothing. The new value goes through the setter, so it is recorded
		/// with RegisterChange. AddTicks throws ArgumentOutOfRangeException if the result falls
		/// outside the DateTime range.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{
			if(AdjustedTimes == false)
			{
	 			SSL_LogTime = SSL_LogTime.AddTicks(ticks);
				AdjustedTimes = true;
			}
		}

	}
}
