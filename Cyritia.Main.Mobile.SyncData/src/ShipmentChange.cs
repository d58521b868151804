/*
 * Keeps one shipment change record as a synced object, with its id fields, its flags and a child
 * list of ShipmentChangeValue objects. It can be read and written in two formats: a text format
 * that uses letter codes for six of the fields (Serialize/Deserialize), and a binary format that
 * uses the numbers in PropertyNumbers for fifteen fields (SerializeV2/DeserializeV2). Property
 * setters do nothing when the value is unchanged. Some of them first call RegisterChange with
 * their property number, and every setter then flags DataChanged. Children are found by Key,
 * created through ObjectCreator when missing, and written, read and gathered together with the
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
	public class ShipmentChange : SyncBase, IShipmentParent
	{
		public override SyncBase.Tables Table => SyncBase.Tables.ShipmentChange;

		public ShipmentChange()
		{
			// The child list is created with this instance as its parent, so values added later
			// hang off this change; the ShipmentChangeValues setter can still replace the list.
			this._shipmentChangeValues = new ObjectListWithParent<ShipmentChangeValue, ShipmentChange>(this);
		}

		public Shipment Shipment { get; set; }

		/// <summary>
		/// The record id is stored in the base XXX_Id, and unlike the other properties setting it
		/// records no change and flags no DataChanged.
		/// </summary>
		public int SCH_Id
		{
			get
			{
				return this.XXX_Id;
			}
			set
			{
				this.XXX_Id = value;
			}
		}

		public int SCH_SHI_Id
		{
			get
			{
				return this._SCH_SHI_Id;
			}
			set
			{
				// Assigning the value already held does nothing, so no change is registered and
				// DataChanged is not set.
				if (this._SCH_SHI_Id != value)
				{
					// RegisterChange runs before the field is assigned, so at that moment the
					// field still holds the old value; the number passed equals
					// PropertyNumbers.SCH_SHI_Id, and the next four setters follow the same
					// pattern with 2 to 5.
					this.RegisterChange(1, value, "SCH_SHI_Id");
					this._SCH_SHI_Id = value;
					this.SetDataChanged(true, "SCH_SHI_Id");
				}
			}
		}

		public int SCH_RES_OFF_Id
		{
			get
			{
				return this._SCH_RES_OFF_Id;
			}
			set
			{
				if (this._SCH_RES_OFF_Id != value)
				{
					this.RegisterChange(2, value, "SCH_RES_OFF_Id");
					this._SCH_RES_OFF_Id = value;
					this.SetDataChanged(true, "SCH_RES_OFF_Id");
				}
			}
		}

		public int SCH_RES_Id
		{
			get
			{
				return this._SCH_RES_Id;
			}
			set
			{
				if (this._SCH_RES_Id != value)
				{
					this.RegisterChange(3, value, "SCH_RES_Id");
					this._SCH_RES_Id = value;
					this.SetDataChanged(true, "SCH_RES_Id");
				}
			}
		}

		public int SCH_VHC_OFF_Id
		{
			get
			{
				return this._SCH_VHC_OFF_Id;
			}
			set
			{
				if (this._SCH_VHC_OFF_Id != value)
				{
					this.RegisterChange(4, value, "SCH_VHC_OFF_Id");
					this._SCH_VHC_OFF_Id = value;
					this.SetDataChanged(true, "SCH_VHC_OFF_Id");
				}
			}
		}

		public int SCH_VHC_Id
		{
			get
			{
				return this._SCH_VHC_Id;
			}
			set
			{
				if (this._SCH_VHC_Id != value)
				{
					this.RegisterChange(5, value, "SCH_VHC_Id");
					this._SCH_VHC_Id = value;
					this.SetDataChanged(true, "SCH_VHC_Id");
				}
			}
		}

		public int SCH_ACD_OFF_Id
		{
			get
			{
				return this._SCH_ACD_OFF_Id;
			}
			set
			{
				// From this setter through SCH_AddServiceQuantity, setters skip RegisterChange and
				// only flag DataChanged.
				if (this._SCH_ACD_OFF_Id != value)
				{
					this._SCH_ACD_OFF_Id = value;
					this.SetDataChanged(true, "SCH_ACD_OFF_Id");
				}
			}
		}

		public int SCH_ACD_Id
		{
			get
			{
				return this._SCH_ACD_Id;
			}
			set
			{
				if (this._SCH_ACD_Id != value)
				{
					this._SCH_ACD_Id = value;
					this.SetDataChanged(true, "SCH_ACD_Id");
				}
			}
		}

		public int SCH_PAT_Id
		{
			get
			{
				return this._SCH_PAT_Id;
			}
			set
			{
				if (this._SCH_PAT_Id != value)
				{
					this._SCH_PAT_Id = value;
					this.SetDataChanged(true, "SCH_PAT_Id");
				}
			}
		}

		public int SCH_PAS_Id
		{
			get
			{
				return this._SCH_PAS_Id;
			}
			set
			{
				if (this._SCH_PAS_Id != value)
				{
					this._SCH_PAS_Id = value;
					this.SetDataChanged(true, "SCH_PAS_Id");
				}
			}
		}

		public int SCH_PIT_Id
		{
			get
			{
				return this._SCH_PIT_Id;
			}
			set
			{
				if (this._SCH_PIT_Id != value)
				{
					this._SCH_PIT_Id = value;
					this.SetDataChanged(true, "SCH_PIT_Id");
				}
			}
		}

		public int SCH_PAC_Id
		{
			get
			{
				return this._SCH_PAC_Id;
			}
			set
			{
				if (this._SCH_PAC_Id != value)
				{
					this._SCH_PAC_Id = value;
					this.SetDataChanged(true, "SCH_PAC_Id");
				}
			}
		}

		public int SCH_DAM_Id
		{
			get
			{
				return this._SCH_DAM_Id;
			}
			set
			{
				if (this._SCH_DAM_Id != value)
				{
					this._SCH_DAM_Id = value;
					this.SetDataChanged(true, "SCH_DAM_Id");
				}
			}
		}

		public int SCH_DEA_Id
		{
			get
			{
				return this._SCH_DEA_Id;
			}
			set
			{
				if (this._SCH_DEA_Id != value)
				{
					this._SCH_DEA_Id = value;
					this.SetDataChanged(true, "SCH_DEA_Id");
				}
			}
		}

		public int SCH_DLB_Id
		{
			get
			{
				return this._SCH_DLB_Id;
			}
			set
			{
				if (this._SCH_DLB_Id != value)
				{
					this._SCH_DLB_Id = value;
					this.SetDataChanged(true, "SCH_DLB_Id");
				}
			}
		}

		public decimal SCH_AddServiceQuantity
		{
			get
			{
				return this._SCH_AddServiceQuantity;
			}
			set
			{
				// Decimal comparison is numeric, so setting 1.00m while 1.0m is stored counts as
				// no change, and the stored scale stays as it was.
				if (this._SCH_AddServiceQuantity != value)
				{
					this._SCH_AddServiceQuantity = value;
					this.SetDataChanged(true, "SCH_AddServiceQuantity");
				}
			}
		}

		public bool SCH_Handled
		{
			get
			{
				return this._SCH_Handled;
			}
			set
			{
				if (this._SCH_Handled != value)
				{
					// SCH_Handled registers as 7 and SCH_CustomerAgrees as 6, which matches their
					// PropertyNumbers values rather than the order in which the setters are
					// declared.
					this.RegisterChange(7, value, "SCH_Handled");
					this._SCH_Handled = value;
					this.SetDataChanged(true, "SCH_Handled");
				}
			}
		}

		public bool SCH_CustomerAgrees
		{
			get
			{
				return this._SCH_CustomerAgrees;
			}
			set
			{
				if (this._SCH_CustomerAgrees != value)
				{
					this.RegisterChange(6, value, "SCH_CustomerAgrees");
					this._SCH_CustomerAgrees = value;
					this.SetDataChanged(true, "SCH_CustomerAgrees");
				}
			}
		}

		public ObjectListWithParent<ShipmentChangeValue, ShipmentChange> ShipmentChangeValues
		{
			get
			{
				return this._shipmentChangeValues;
			}
			// Copy passes this list reference to the new object, so an original and its copy share
			// one child list.
			set
			{
				this._shipmentChangeValues = value;
			}
		}

		/// <summary>
		/// Builds the text form as one SCH object with the children's text nested inside it, or
		/// returns an empty result when the gates below stop it.
		/// </summary>
		public string Serialize(SyncBase.SerializeMethod method)
		{
			string text = "";
			StringBuilder stringBuilder = new StringBuilder();
			// Children are serialized before the gates, so their text is built even when this
			// method then returns without an SCH object.
			foreach (ShipmentChangeValue shipmentChangeValue in this._shipmentChangeValues)
			{
				stringBuilder.Append(shipmentChangeValue.Serialize(method));
			}
			// Outside File mode an object is written only when it is a Response or has
			// SyncRequired set.
			if (!this.Response && !this.SyncRequired && method != SyncBase.SerializeMethod.File)
			{
				return text;
			}
			// For ToServer the time check can suppress output; that method name suggests it also
			// records the time when it lets the write go ahead.
			if (method == SyncBase.SerializeMethod.ToServer && !this.CheckForLastSerilizeTimeAndSetTime())
			{
				return text;
			}
			StringBuilder stringBuilder2 = new StringBuilder();
			SyncBase.StartObject(stringBuilder2, "SCH");
			base.SerializeId(stringBuilder2);
			// Only these six fields have letter codes in the text format; the other id fields, the
			// quantity and SCH_Handled are carried only by SerializeV2.
			if (this.ContainsData || method == SyncBase.SerializeMethod.File)
			{
				SyncBase.AddField(stringBuilder2, "A", this._SCH_SHI_Id);
				SyncBase.AddField(stringBuilder2, "B", this._SCH_RES_Id);
				SyncBase.AddField(stringBuilder2, "C", this._SCH_CustomerAgrees);
				SyncBase.AddField(stringBuilder2, "M", this._SCH_RES_OFF_Id);
				SyncBase.AddField(stringBuilder2, "Q", this._SCH_VHC_OFF_Id);
				SyncBase.AddField(stringBuilder2, "R", this._SCH_VHC_Id);
			}
			// Child text is appended before EndObject, so children are nested inside this SCH
			// object.
			stringBuilder2.Append(stringBuilder);
			SyncBase.EndObject(stringBuilder2);
			return stringBuilder2.ToString();
		}

		public void Deserialize(SyncBase.ObjectData obj, SyncBase.SerializeMethod method)
		{
			SyncBase._totalDeserializeItemCount += 1;
			base.DeserializeId(obj, method);
			// ContainsData is read after DeserializeId has run, and without it only the children
			// are processed.
			if (this.ContainsData)
			{
				SyncBase._deserializeItemCount += 1;
				// Backing fields are reset and then assigned directly, so a code missing from obj
				// leaves 0 or false instead of the old value, and no change is registered. The
				// fields outside the text format are not touched.
				this._SCH_SHI_Id = 0;
				this._SCH_RES_OFF_Id = 0;
				this._SCH_RES_Id = 0;
				this._SCH_VHC_OFF_Id = 0;
				this._SCH_VHC_Id = 0;
				this._SCH_CustomerAgrees = false;
				foreach (SyncBase.FieldData fieldData in obj.Fields)
				{
					string code = fieldData.Code;
					// Unknown codes are skipped without error.
					switch (code)
					{
					case "A":
						this._SCH_SHI_Id = SyncBase.GetInt(fieldData.Value);
						break;
					case "B":
						this._SCH_RES_Id = SyncBase.GetInt(fieldData.Value);
						break;
					case "C":
						this._SCH_CustomerAgrees = SyncBase.GetBool(fieldData.Value);
						break;
					case "M":
						this._SCH_RES_OFF_Id = SyncBase.GetInt(fieldData.Value);
						break;
					case "Q":
						this._SCH_VHC_OFF_Id = SyncBase.GetInt(fieldData.Value);
						break;
					case "R":
						this._SCH_VHC_Id = SyncBase.GetInt(fieldData.Value);
						break;
					}
				}
			}
			foreach (SyncBase.ObjectData objectData in obj.Objects)
			{
				if (objectData.Name == "SCV")
				{
					// A temporary child is built only to read its id and get its Key. If a child
					// with that Key already exists, the temporary one is dropped and the existing
					// child receives the data.
					ShipmentChangeValue shipmentChangeValue = ObjectCreator.InjectedObjectOrDefault.CreateShipmentChangeValueObject();
					shipmentChangeValue.DeserializeId(objectData, method);
					Key key = shipmentChangeValue.Key;
					if (this._shipmentChangeValues.Contains(key))
					{
						shipmentChangeValue = this._shipmentChangeValues[key];
					}
					else
					{
						this._shipmentChangeValues.Add(shipmentChangeValue);
					}
					shipmentChangeValue.Deserialize(objectData, method);
				}
			}
			// A response clears SyncRequired once it has been applied.
			if (this.Response)
			{
				this.SyncRequired = false;
			}
		}

		/// <summary>
		/// Writes one binary table for this change and its children. If nothing inside it counted
		/// as a data item, the writer is rewound so the empty table disappears.
		/// </summary>
		public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
		{
			if (!this.HasChanges(method, includeAll))
			{
				return;
			}
			// These are saved before StartTable. For example, if DataItemsSerialized is 40 here
			// and still 40 after EndTable, Position goes back to this value and the start and end
			// markers are overwritten by whatever is written next.
			long position = bs.Position;
			long dataItemsSerialized = bs.DataItemsSerialized;
			this.SerializeV2StartTable(bs);
			this.SerializeV2BasicTableData(bs, includeAll);
			// Each call passes the PropertyNumbers value, the current value and its default.
			// SCH_ACD_OFF_Id and SCH_ACD_Id are not written in this format.
			this.SerializeV2Data(bs, 1, new int?(this.SCH_SHI_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 2, new int?(this.SCH_RES_OFF_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 3, new int?(this.SCH_RES_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 4, new int?(this.SCH_VHC_OFF_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 5, new int?(this.SCH_VHC_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 6, new bool?(this.SCH_CustomerAgrees), new bool?(false), includeAll);
			this.SerializeV2Data(bs, 7, new bool?(this.SCH_Handled), new bool?(false), includeAll);
			this.SerializeV2Data(bs, 8, new int?(this.SCH_PAT_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 9, new int?(this.SCH_PAS_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 10, new int?(this.SCH_PIT_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 11, new int?(this.SCH_PAC_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 12, new int?(this.SCH_DAM_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 13, new int?(this.SCH_DLB_Id), new int?(0), includeAll);
			this.SerializeV2Data(bs, 14, new decimal?(this.SCH_AddServiceQuantity), new decimal?(0m), includeAll);
			this.SerializeV2Data(bs, 15, new int?(this.SCH_DEA_Id), new int?(0), includeAll);
			foreach (ShipmentChangeValue shipmentChangeValue in this._shipmentChangeValues)
			{
				shipmentChangeValue.SerializeV2(bs, method, includeAll, os);
			}
			// Registered changes are written after the fields and the children, inside the same
			// table.
			this.SerializeChanges(bs, method, os);
			this.SerializeV2EndTable(bs);
			if (bs.DataItemsSerialized == dataItemsSerialized)
			{
				bs.Position = position;
			}
			// SerializedToFile is set for FileDiff even when the table was rewound away.
			if (method == SyncBase.SerializeMethod.FileDiff)
			{
				this.SerializedToFile = true;
			}
		}

		/// <summary>
		/// Values are applied through the public setters, so each one goes through change
		/// detection, RegisterChange where the setter has it, and DataChanged. The casts need the
		/// exact boxed type: property 1 arriving as a boxed long would throw InvalidCastException.
		/// Unknown numbers are ignored.
		/// </summary>
		protected override void DeserializeV2(int propertyNumber, object data, SyncBase.DeviceInformation os)
		{
			switch ((PropertyNumbers)propertyNumber)
			{
			case PropertyNumbers.SCH_SHI_Id:
				this.SCH_SHI_Id = (int)data;
				return;
			case PropertyNumbers.SCH_RES_OFF_Id:
				this.SCH_RES_OFF_Id = (int)data;
				return;
			case PropertyNumbers.SCH_RES_Id:
				this.SCH_RES_Id = (int)data;
				return;
			case PropertyNumbers.SCH_VHC_OFF_Id:
				this.SCH_VHC_OFF_Id = (int)data;
				return;
			case PropertyNumbers.SCH_VHC_Id:
				this.SCH_VHC_Id = (int)data;
				return;
			case PropertyNumbers.SCH_CustomerAgrees:
				this.SCH_CustomerAgrees = (bool)data;
				return;
			case PropertyNumbers.SCH_Handled:
				this.SCH_Handled = (bool)data;
				return;
			case PropertyNumbers.SCH_PAT_Id:
				this.SCH_PAT_Id = (int)data;
				return;
			case PropertyNumbers.SCH_PAS_Id:
				this.SCH_PAS_Id = (int)data;
				return;
			case PropertyNumbers.SCH_PIT_Id:
				this.SCH_PIT_Id = (int)data;
				return;
			case PropertyNumbers.SCH_PAC_Id:
				this.SCH_PAC_Id = (int)data;
				return;
			case PropertyNumbers.SCH_DAM_Id:
				this.SCH_DAM_Id = (int)data;
				return;
			case PropertyNumbers.SCH_DLB_Id:
				this.SCH_DLB_Id = (int)data;
				return;
			case PropertyNumbers.SCH_AddServiceQuantity:
				this.SCH_AddServiceQuantity = (decimal)data;
				return;
			case PropertyNumbers.SCH_DEA_Id:
				this.SCH_DEA_Id = (int)data;
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Returns this object's own changes first, followed by each child's changes in list order,
		/// passing type and recursive on unchanged.
		/// </summary>
		public override List<DataChange> GetChanges(SyncBase.TypeOfChanges type, bool recursive)
		{
			List<DataChange> list = new List<DataChange>();
			list.AddRange(base.GetChanges(type, recursive));
			foreach (ShipmentChangeValue shipmentChangeValue in this._shipmentChangeValues)
			{
				list.AddRange(shipmentChangeValue.GetChanges(type, recursive));
			}
			return list;
		}

		/// <summary>
		/// Paired with DeserializeV2GetOrCreateChildObject: a child that already existed returns
		/// true at once. A new ShipmentChangeValue is added and marked Exists, so a repeated call
		/// returns true. Any other type returns false without being added.
		/// </summary>
		protected override bool DeserializeV2AddChildObject(SyncBase.TableData tableData, SyncBase syncObject, SyncBase.SerializeMethod method, List<SyncBase> changes)
		{
			if (tableData.Exists)
			{
				return true;
			}
			if (!(syncObject is ShipmentChangeValue))
			{
				return false;
			}
			ShipmentChangeValue item = syncObject as ShipmentChangeValue;
			this.ShipmentChangeValues.Add(item);
			tableData.Exists = true;
			return false;
		}

		/// <summary>
		/// Returns null for tables other than ShipmentChangeValue. An existing child is returned
		/// with Exists set to true. Otherwise a new child is built from the key and the passed ACD
		/// ids but not yet added; DeserializeV2AddChildObject adds it later because Exists is
		/// false.
		/// </summary>
		protected override SyncBase DeserializeV2GetOrCreateChildObject(SyncBase.TableData tableData, int ACD_OFF_Id, int ACD_Id)
		{
			if (tableData.Table != SyncBase.Tables.ShipmentChangeValue)
			{
				return null;
			}
			if (this.ShipmentChangeValues.Contains(tableData.Key))
			{
				tableData.Exists = true;
				return this.ShipmentChangeValues[tableData.Key];
			}
			tableData.Exists = false;
			ShipmentChangeValue shipmentChangeValue = ObjectCreator.InjectedObjectOrDefault.CreateShipmentChangeValueObject();
			shipmentChangeValue.SetIdentityFromKey(tableData.Key);
			shipmentChangeValue.SCV_ACD_OFF_Id = ACD_OFF_Id;
			shipmentChangeValue.SCV_ACD_Id = ACD_Id;
			return shipmentChangeValue;
		}

		/// <summary>
		/// No field of this class holds a time, so there is nothing to shift.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{
		}

		/// <summary>
		/// DBNull.Value becomes -1, and any other value must be a boxed decimal. A null reference
		/// is not DBNull, so unboxing it throws NullReferenceException.
		/// </summary>
		public static decimal DecimalOrMinusOne(object data)
		{
			if (data == DBNull.Value)
			{
				return decimal.MinusOne;
			}
			return (decimal)data;
		}

		/// <summary>
		/// Same rule as DecimalOrMinusOne, but the value must be a boxed int.
		/// </summary>
		public static int IntOrMinusOne(object data)
		{
			if (data == DBNull.Value)
			{
				return -1;
			}
			return (int)data;
		}

		/// <summary>
		/// Adds the child as given, without setting its ids, and always returns true.
		/// </summary>
		public bool AddChangedValue(ShipmentChangeValue scv)
		{
			this.ShipmentChangeValues.Add(scv);
			return true;
		}

		/// <summary>
		/// Builds a new child that takes OFF_Id and SCH_Id from this change at call time; a later
		/// change to SCH_Id is not carried over to it. The child is created directly rather than
		/// through ObjectCreator, and the method always returns true.
		/// </summary>
		public bool AddChangedValue(ShipmentChangeValue.CET_ChangeElementType CET_Id, int ADR_Id, int SPI_Id, int SPA_Id, int DLB_Id, object value)
		{
			ShipmentChangeValue shipmentChangeValue = new ShipmentChangeValue();
			shipmentChangeValue.OFF_Id = this._OFF_Id;
			shipmentChangeValue.SCV_SCH_Id = this.SCH_Id;
			shipmentChangeValue.SCV_CET_Id = (int)CET_Id;
			shipmentChangeValue.SCV_ADR_Id = ADR_Id;
			shipmentChangeValue.SCV_SPI_Id = SPI_Id;
			shipmentChangeValue.SCV_SPA_Id = SPA_Id;
			shipmentChangeValue.SCV_DLB_Id = DLB_Id;
			shipmentChangeValue.SCV_Value = value;
			this.ShipmentChangeValues.Add(shipmentChangeValue);
			return true;
		}

		/// <summary>
		/// The object initializer assigns through the public setters in the listed order.
		/// DontRegisterChanges and DataChanged are copied before the SCH_ values, so every SCH_
		/// value that differs from the fresh default then runs its setter's change logic on the new
		/// object. Shipment and the child list are shared by reference.
		/// </summary>
		public ShipmentChange Copy()
		{
			return new ShipmentChange
			{
				AdjustedTimes = this.AdjustedTimes,
				ChildrenSerializedToFile = this.ChildrenSerializedToFile,
				Confirmed = this.Confirmed,
				ContainsData = this.ContainsData,
				DataChanged = this.DataChanged,
				DontRegisterChanges = this.DontRegisterChanges,
				ExtraData = this.ExtraData,
				invariant = this.invariant,
				NotInDatabase = this.NotInDatabase,
				OFF_Id = this.OFF_Id,
				Response = this.Response,
				SCH_ACD_Id = this.SCH_ACD_Id,
				SCH_ACD_OFF_Id = this.SCH_ACD_OFF_Id,
				SCH_AddServiceQuantity = this.SCH_AddServiceQuantity,
				SCH_CustomerAgrees = this.SCH_CustomerAgrees,
				SCH_DAM_Id = this.SCH_DAM_Id,
				SCH_DEA_Id = this.SCH_DEA_Id,
				SCH_DLB_Id = this.SCH_DLB_Id,
				SCH_Handled = this.SCH_Handled,
				SCH_Id = this.SCH_Id,
				SCH_PAC_Id = this.SCH_PAC_Id,
				SCH_PAS_Id = this.SCH_PAS_Id,
				SCH_PAT_Id = this.SCH_PAT_Id,
				SCH_PIT_Id = this.SCH_PIT_Id,
				SCH_RES_Id = this.SCH_RES_Id,
				SCH_RES_OFF_Id = this.SCH_RES_OFF_Id,
				SCH_SHI_Id = this.SCH_SHI_Id,
				SCH_VHC_Id = this.SCH_VHC_Id,
				SCH_VHC_OFF_Id = this.SCH_VHC_OFF_Id,
				SerializedToFile = this.SerializedToFile,
				Shipment = this.Shipment,
				ShipmentChangeValues = this.ShipmentChangeValues,
				SyncRequired = this.SyncRequired,
				XXX_Id = this.XXX_Id
			};
		}

		/// <summary>
		/// Set in the constructor and replaced only through the ShipmentChangeValues setter.
		/// </summary>
		protected ObjectListWithParent<ShipmentChangeValue, ShipmentChange> _shipmentChangeValues;

		/// <summary>
		/// Backing fields for the tracked properties. Deserialize writes them directly so that
		/// reading text data does not itself count as a change.
		/// </summary>
		protected int _SCH_SHI_Id;

		protected int _SCH_RES_OFF_Id;

		protected int _SCH_RES_Id;

		protected int _SCH_VHC_OFF_Id;

		protected int _SCH_VHC_Id;

		protected int _SCH_ACD_OFF_Id;

		protected int _SCH_ACD_Id;

		protected int _SCH_PAT_Id;

		protected int _SCH_PAS_Id;

		protected int _SCH_PIT_Id;

		protected int _SCH_PAC_Id;

		protected int _SCH_DAM_Id;

		protected int _SCH_DEA_Id;

		protected int _SCH_DLB_Id;

		protected decimal _SCH_AddServiceQuantity;

		protected bool _SCH_Handled;

		protected bool _SCH_CustomerAgrees;

		/// <summary>
		/// Property numbers used by SerializeV2, DeserializeV2 and RegisterChange. Members after
		/// the first count up implicitly, so SCH_DEA_Id is 15, and inserting a member in the middle
		/// would renumber every member after it.
		/// </summary>
		public enum PropertyNumbers
		{
			SCH_SHI_Id = 1,
			SCH_RES_OFF_Id,
			SCH_RES_Id,
			SCH_VHC_OFF_Id,
			SCH_VHC_Id,
			SCH_CustomerAgrees,
			SCH_Handled,
			SCH_PAT_Id,
			SCH_PAS_Id,
			SCH_PIT_Id,
			SCH_PAC_Id,
			SCH_DAM_Id,
			SCH_DLB_Id,
			SCH_AddServiceQuantity,
			SCH_DEA_Id
		}
	}
}
