/*
 * Holds one answer row for the sync layer: four integer references, a string or nullable boolean
 * answer, a coordinate pair and a change time. Each setter reports a real change to the SyncBase
 * tracking, calling RegisterChange before the field is written and SetDataChanged after it.
 * DeserializeV2 assigns through those same setters, so incoming values are tracked too.
 * SerializeV2 writes the row as a numbered table entry, and AdjustTimes shifts the change time
 * once.
 */
using System;
using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace Cyritia.Main.Mobile.SyncData
{
	public class ScanQueryAnswer : SyncBase
	{
		public override Tables Table { get { return Tables.ScanQueryAnswer; } }

		protected int _SQA_SHI_Id;

		protected int _SQA_SHQ_Id;

		protected int _SQA_RES_Id;

		protected int _SQA_VHC_Id;

		/// <summary>
		/// Starts as an empty string, the same value passed as this property's default in
		/// SerializeV2.
		/// </summary>
		protected string _SQA_StringAnswer = "";

		/// <summary>
		/// Null means no boolean answer; null is also the default given to SerializeV2Data for it.
		/// </summary>
		protected bool? _SQA_BooleanAnswer;

		protected decimal _SQA_Latitude;

		protected decimal _SQA_Longitude;

		protected DateTime _SQA_Changed;

		public ScanQueryAnswer() { }

		/// <summary>
		/// Maps the row id onto the base class XXX_Id, with no change tracking of its own.
		/// </summary>
		public int SQA_Id
		{
			get => XXX_Id;
			set => XXX_Id = value;
		}

		public int SQA_SHI_Id
		{
			get
			{
				return _SQA_SHI_Id;
			}

			set
			{
				// Skipping equal values means assigning the current value neither registers a
				// change nor marks the row changed; every setter below follows this compare,
				// register, store, flag order.
				if (_SQA_SHI_Id != value)
				{
					// RegisterChange runs before the field is overwritten, while the getter still
					// returns the old value.
					RegisterChange((int)PropertyNumbers.SQA_SHI_Id, value, nameof(SQA_SHI_Id));
					_SQA_SHI_Id = value;
					SetDataChanged(true, nameof(SQA_SHI_Id));
				}
			}
		}

		public int SQA_SHQ_Id
		{
			get
			{
				return _SQA_SHQ_Id;
			}

			set
			{
				if (_SQA_SHQ_Id != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_SHQ_Id, value, nameof(SQA_SHQ_Id));
					_SQA_SHQ_Id = value;
					SetDataChanged(true, nameof(SQA_SHQ_Id));
				}
			}
		}

		public int SQA_RES_Id
		{
			get
			{
				return _SQA_RES_Id;
			}

			set
			{
				if (_SQA_RES_Id != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_RES_Id, value, nameof(SQA_RES_Id));
					_SQA_RES_Id = value;
					SetDataChanged(true, nameof(SQA_RES_Id));
				}
			}
		}

		public int SQA_VHC_Id
		{
			get
			{
				return _SQA_VHC_Id;
			}

			set
			{
				if (_SQA_VHC_Id != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_VHC_Id, value, nameof(SQA_VHC_Id));
					_SQA_VHC_Id = value;
					SetDataChanged(true, nameof(SQA_VHC_Id));
				}
			}
		}

		public string SQA_StringAnswer
		{
			get
			{
				return _SQA_StringAnswer;
			}

			set
			{
				if (_SQA_StringAnswer != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_StringAnswer, value, nameof(SQA_StringAnswer));
					_SQA_StringAnswer = value;
					SetDataChanged(true, nameof(SQA_StringAnswer));
				}
			}
		}

		public bool? SQA_BooleanAnswer
		{
			get
			{
				return _SQA_BooleanAnswer;
			}

			set
			{
				if (_SQA_BooleanAnswer != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_BooleanAnswer, value, nameof(SQA_BooleanAnswer));
					_SQA_BooleanAnswer = value;
					SetDataChanged(true, nameof(SQA_BooleanAnswer));
				}
			}
		}

		public decimal SQA_Latitude
		{
			get
			{
				return _SQA_Latitude;
			}

			set
			{
				if (_SQA_Latitude != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_Latitude, value, nameof(SQA_Latitude));
					_SQA_Latitude = value;
					SetDataChanged(true, nameof(SQA_Latitude));
				}
			}
		}

		public decimal SQA_Longitude
		{
			get
			{
				return _SQA_Longitude;
			}

			set
			{
				if (_SQA_Longitude != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_Longitude, value, nameof(SQA_Longitude));
					_SQA_Longitude = value;
					SetDataChanged(true, nameof(SQA_Longitude));
				}
			}
		}

		public DateTime SQA_Changed
		{
			get
			{
				return _SQA_Changed;
			}

			set
			{
				if (_SQA_Changed != value)
				{
					RegisterChange((int)PropertyNumbers.SQA_Changed, value, nameof(SQA_Changed));
					_SQA_Changed = value;
					SetDataChanged(true, nameof(SQA_Changed));
				}
			}
		}

		public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
		{
			// Nothing is written when HasChanges reports no changes for this method and includeAll
			// setting.
			if (HasChanges(method, includeAll))
			{
				// Position and item count are saved so that an entry which ends up holding no data
				// items can be discarded.
				var startPos = bs.Position;
				var itemsSerialized = bs.DataItemsSerialized;

				SerializeV2StartTable(bs);
				SerializeV2BasicTableData(bs, includeAll);

				// Each property is written under its PropertyNumbers value together with the
				// default given here; these numbers must match the cases in DeserializeV2.
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_SHI_Id, SQA_SHI_Id, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_SHQ_Id, SQA_SHQ_Id, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_RES_Id, SQA_RES_Id, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_VHC_Id, SQA_VHC_Id, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_StringAnswer, SQA_StringAnswer, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_BooleanAnswer, SQA_BooleanAnswer, null, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_Latitude, SQA_Latitude, 0, includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_Longitude, SQA_Longitude, 0, includeAll);
				// The change time uses an overload that takes the device information instead of a
				// default value.
				SerializeV2Data(bs, (int)PropertyNumbers.SQA_Changed, SQA_Changed, includeAll, os);

				SerializeChanges(bs, method, os);

				SerializeV2EndTable(bs);

				// If no data item was counted between start and end, the position is rewound,
				// dropping the table start and end markers written above.
				if (bs.DataItemsSerialized == itemsSerialized)
				{
					bs.Position = startPos;
				}

				// Only a FileDiff pass flags the row as written to file.
				if (method == SerializeMethod.FileDiff)
				{
					SerializedToFile = true;
				}
			}
		}

		protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
		{
			// Property numbers not listed here fall through without effect; each value is unboxed
			// to its exact type, so a boxed value of another type throws InvalidCastException.
			switch ((PropertyNumbers)propertyNumber)
			{
				case PropertyNumbers.SQA_SHI_Id:
					SQA_SHI_Id = (int)data;
					break;

				case PropertyNumbers.SQA_SHQ_Id:
					SQA_SHQ_Id = (int)data;
					break;

				case PropertyNumbers.SQA_RES_Id:
					SQA_RES_Id = (int)data;
					break;

				case PropertyNumbers.SQA_VHC_Id:
					SQA_VHC_Id = (int)data;
					break;

				case PropertyNumbers.SQA_StringAnswer:
					SQA_StringAnswer = (string)data;
					break;

				case PropertyNumbers.SQA_BooleanAnswer:
					SQA_BooleanAnswer = (bool?)data;
					break;

				case PropertyNumbers.SQA_Latitude:
					SQA_Latitude = (decimal)data;
					break;

				case PropertyNumbers.SQA_Longitude:
					SQA_Longitude = (decimal)data;
					break;

				case PropertyNumbers.SQA_Changed:
					SQA_Changed = NewDateIfNull(data);
					break;
			}
		}

		public override void AdjustTimes(long ticks)
		{
			// AdjustedTimes keeps the shift from being applied twice: two calls with 3600 ticks
			// still move SQA_Changed by only 3600 ticks. The shift goes through the setter, so a
			// nonzero tick count registers a change.
			if (!AdjustedTimes)
			{
				SQA_Changed = SQA_Changed.AddTicks(ticks);
				AdjustedTimes = true;
			}
		}

		/// <summary>
		/// DeserializeV2 maps incoming data by these numbers, so renumbering would make existing
		/// serialized data land in different properties.
		/// </summary>
		enum PropertyNumbers { SQA_SHI_Id = 1, SQA_SHQ_Id = 2, SQA_RES_Id = 3, SQA_VHC_Id = 4, SQA_StringAnswer = 5, SQA_BooleanAnswer = 6, SQA_Latitude = 7, SQA_Longitude = 8, SQA_Changed = 9 };
	}
}
