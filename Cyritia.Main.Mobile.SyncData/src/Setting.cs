/*
 * Holds one named setting row with description, value, external id and active flag for the sync
 * layer. Setters record only real changes through RegisterChange and SetDataChanged, and
 * DeserializeV2 assigns through them. SerializeV2 writes the row as a numbered table entry, which
 * is rewound away when no data item is written.
 */
using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace Cyritia.Main.Mobile.SyncData
{
	public class Setting : SyncBase
	{
		public override Tables Table { get { return Tables.Setting; } }

		protected string _SET_Name = "";

		protected string _SET_Descr = "";

		protected string _SET_Value = "";

		protected string _SET_ExternalId = "";

		/// <summary>
		/// Defaults to true, which is also the default passed for this property in SerializeV2.
		/// </summary>
		protected bool _SET_Active = true;

		public Setting() { }

		/// <summary>
		/// Exposes the base class XXX_Id under this table's name, without change tracking.
		/// </summary>
		public int SET_Id
		{
			get => XXX_Id;
			set => XXX_Id = value;
		}

		public string SET_Name
		{
			get
			{
				return _SET_Name;
			}

			set
			{
				// Equal values are ignored, so reassigning the same name leaves the change state
				// untouched; the other setters work the same way.
				if (_SET_Name != value)
				{
					RegisterChange((int)PropertyNumbers.SET_Name, value, nameof(SET_Name));
					_SET_Name = value;
					SetDataChanged(true, nameof(SET_Name));
				}
			}
		}

		public string SET_Descr
		{
			get
			{
				return _SET_Descr;
			}

			set
			{
				if (_SET_Descr != value)
				{
					RegisterChange((int)PropertyNumbers.SET_Descr, value, nameof(SET_Descr));
					_SET_Descr = value;
					SetDataChanged(true, nameof(SET_Descr));
				}
			}
		}

		public string SET_Value
		{
			get
			{
				return _SET_Value;
			}

			set
			{
				if (_SET_Value != value)
				{
					RegisterChange((int)PropertyNumbers.SET_Value, value, nameof(SET_Value));
					_SET_Value = value;
					SetDataChanged(true, nameof(SET_Value));
				}
			}
		}

		public string SET_ExternalId
		{
			get
			{
				return _SET_ExternalId;
			}

			set
			{
				if (_SET_ExternalId != value)
				{
					RegisterChange((int)PropertyNumbers.SET_ExternalId, value, nameof(SET_ExternalId));
					_SET_ExternalId = value;
					SetDataChanged(true, nameof(SET_ExternalId));
				}
			}
		}

		public bool SET_Active
		{
			get
			{
				return _SET_Active;
			}

			set
			{
				if (_SET_Active != value)
				{
					RegisterChange((int)PropertyNumbers.SET_Active, value, nameof(SET_Active));
					_SET_Active = value;
					SetDataChanged(true, nameof(SET_Active));
				}
			}
		}

		public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
		{
			if (HasChanges(method, includeAll))
			{
				var startPos = bs.Position;
				var itemsSerialized = bs.DataItemsSerialized;

				SerializeV2StartTable(bs);
				SerializeV2BasicTableData(bs, includeAll);

				// Written in declaration order, not number order: SET_Descr carries number 3 and
				// SET_Value number 2, so the number, not the position, ties each value to its
				// property.
				SerializeV2Data(bs, (int)PropertyNumbers.SET_Name, SET_Name, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SET_Descr, SET_Descr, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SET_Value, SET_Value, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SET_ExternalId, SET_ExternalId, "", includeAll);
				SerializeV2Data(bs, (int)PropertyNumbers.SET_Active, SET_Active, true, includeAll);

				SerializeChanges(bs, method, os);

				SerializeV2EndTable(bs);

				// No counted data item means the entry is rewound and dropped from the output.
				if (bs.DataItemsSerialized == itemsSerialized)
				{
					bs.Position = startPos;
				}

				if (method == SerializeMethod.FileDiff)
				{
					SerializedToFile = true;
				}
			}
		}

		protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
		{
			switch ((PropertyNumbers)propertyNumber)
			{
				case PropertyNumbers.SET_Name:
					SET_Name = (string)data;
					break;

				case PropertyNumbers.SET_Descr:
					SET_Descr = (string)data;
					break;

				case PropertyNumbers.SET_Value:
					SET_Value = (string)data;
					break;

				case PropertyNumbers.SET_ExternalId:
					SET_ExternalId = (string)data;
					break;

				case PropertyNumbers.SET_Active:
					// A null or non-bool value here throws when unboxed.
					SET_Active = (bool)data;
					break;
			}
		}

		/// <summary>
		/// Has no date fields, so there is nothing to shift.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{

		}

		/// <summary>
		/// Numbering shared by SerializeV2 and DeserializeV2; Value is 2 and Descr is 3, despite
		/// their declaration order.
		/// </summary>
		public enum PropertyNumbers { SET_Name = 1, SET_Value = 2, SET_Descr = 3, SET_ExternalId = 4, SET_Active = 5 };
	}
}
