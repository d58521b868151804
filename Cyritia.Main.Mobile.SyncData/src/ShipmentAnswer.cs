/*
 * Holds one shipment answer record (foreign ids, a text and an optional yes/no answer, a decimal
 * position, an external id and a change time) and moves it through the binary V2 sync format. Each
 * property setter ignores assignments of an equal value; any other value is passed to
 * RegisterChange, then stored, then flagged through SetDataChanged. SerializeV2 writes the record
 * only when HasChanges allows it, and rolls the writer back if no data item was counted.
 * DeserializeV2 routes incoming values through the same setters, and AdjustTimes shifts the change
 * time once per instance.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ShipmentAnswer: SyncBase, IShipmentParent
    {
        /// <summary>
        /// Numbers that tag each property on the wire: SerializeV2 writes them and DeserializeV2
        /// switches on them, so a property must keep the same number on both sides.
        /// </summary>
        private enum PropertyNumbers
        {
            SHR_SHI_Id = 1,
            SHR_SHQ_Id = 2,
            SHR_RES_Id = 3,
            SHR_VHC_Id = 4,
            SHR_StringAnswer = 5,
            SHR_BooleanAnswer = 6,
            SHR_Latitude = 7,
            SHR_Longitude = 8,
            SHR_ExternalId = 9,
            SHR_Changed = 10,
        }

        protected int _SHR_SHI_Id;
        protected int _SHR_SHQ_Id;
        protected int _SHR_RES_Id;
        protected int _SHR_VHC_Id;
        /// <summary>
        /// String fields start as "" rather than null, which is the same value SerializeV2 passes
        /// as their default.
        /// </summary>
        protected string _SHR_StringAnswer = "";
        protected bool? _SHR_BooleanAnswer;
        protected decimal _SHR_Latitude;
        protected decimal _SHR_Longitude;
        protected string _SHR_ExternalId = "";
        protected DateTime _SHR_Changed;
        /// <summary>
        /// Identifies which sync table this record belongs to.
        /// </summary>
        public override SyncBase.Tables Table => SyncBase.Tables.ShipmentAnswer;
        #region properties
        public Shipment Shipment { get; set; }
        /// <summary>
        /// The record id is kept in the base class's XXX_Id, so SHR_Id is only another name for
        /// that value.
        /// </summary>
        public int SHR_Id
        {
            get => XXX_Id;
            set => XXX_Id = value;
        }
        /// <summary>
        /// Every setter below follows the same order: skip equal values, register the change with
        /// its property number and name, store the new value, then mark the data as changed, so
        /// reassigning the current value does nothing.
        /// </summary>
        public int SHR_SHI_Id
        {
            get => _SHR_SHI_Id;
            set
            {
                if (_SHR_SHI_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_SHI_Id, value, "SHR_SHI_Id");
                    _SHR_SHI_Id = value;
                    SetDataChanged(true, "SHR_SHI_Id");
                }
            }
        }
        public int SHR_SHQ_Id
        {
            get => _SHR_SHQ_Id;
            set
            {
                if (_SHR_SHQ_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_SHQ_Id, value, "SHR_SHQ_Id");
                    _SHR_SHQ_Id = value;
                    SetDataChanged(true, "SHR_SHQ_Id");
                }
            }
        }
        public int SHR_RES_Id
        {
            get => _SHR_RES_Id;
            set
            {
                if (_SHR_RES_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_RES_Id, value, "SHR_RES_Id");
                    _SHR_RES_Id = value;
                    SetDataChanged(true, "SHR_RES_Id");
                }
            }
        }
        public int SHR_VHC_Id
        {
            get => _SHR_VHC_Id;
            set
            {
                if (_SHR_VHC_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_VHC_Id, value, "SHR_VHC_Id");
                    _SHR_VHC_Id = value;
                    SetDataChanged(true, "SHR_VHC_Id");
                }
            }
        }
        public string SHR_StringAnswer
        {
            get => _SHR_StringAnswer;
            set
            {
                if (_SHR_StringAnswer != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_StringAnswer, value, "SHR_StringAnswer");
                    _SHR_StringAnswer = value;
                    SetDataChanged(true, "SHR_StringAnswer");
                }
            }
        }
        /// <summary>
        /// The nullable comparison treats null as different from both true and false, so clearing a
        /// false answer to null still registers a change.
        /// </summary>
        public bool? SHR_BooleanAnswer
        {
            get => _SHR_BooleanAnswer;
            set
            {
                if (_SHR_BooleanAnswer != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_BooleanAnswer, value, "SHR_BooleanAnswer");
                    _SHR_BooleanAnswer = value;
                    SetDataChanged(true, "SHR_BooleanAnswer");
                }
            }
        }
        /// <summary>
        /// Decimal equality compares by value, so 1.0 and 1.00 count as equal and do not register a
        /// change.
        /// </summary>
        public decimal SHR_Latitude
        {
            get => _SHR_Latitude;
            set
            {
                if (_SHR_Latitude != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_Latitude, value, "SHR_Latitude");
                    _SHR_Latitude = value;
                    SetDataChanged(true, "SHR_Latitude");
                }
            }
        }
        public decimal SHR_Longitude
        {
            get => _SHR_Longitude;
            set
            {
                if (_SHR_Longitude != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_Longitude, value, "SHR_Longitude");
                    _SHR_Longitude = value;
                    SetDataChanged(true, "SHR_Longitude");
                }
            }
        }
        public string SHR_ExternalId
        {
            get => _SHR_ExternalId;
            set
            {
                if (_SHR_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_ExternalId, value, "SHR_ExternalId");
                    _SHR_ExternalId = value;
                    SetDataChanged(true, "SHR_ExternalId");
                }
            }
        }
        public DateTime SHR_Changed
        {
            get => _SHR_Changed;
            set
            {
                if (_SHR_Changed != value)
                {
                    RegisterChange((int)PropertyNumbers.SHR_Changed, value, "SHR_Changed");
                    _SHR_Changed = value;
                    SetDataChanged(true, "SHR_Changed");
                }
            }
        }

        #endregion //properties
        /// <summary>
        /// Writes this record into bs only when HasChanges reports something to send for this
        /// method, or includeAll is set.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The writer position and its data-item counter are captured first so the whole
                // record can be undone if it turns out empty.
                var initialBSPosition = bs.Position;
                var initialItemsSerialized = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each property is written with its number, its current value and a default value,
                // together with includeAll.
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_SHI_Id, SHR_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_SHQ_Id, SHR_SHQ_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_RES_Id, SHR_RES_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_VHC_Id, SHR_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_StringAnswer, SHR_StringAnswer, "", includeAll);
                // The optional answer passes null as its default, matching the field's initial
                // state.
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_BooleanAnswer, SHR_BooleanAnswer, null, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_Latitude, SHR_Latitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_Longitude, SHR_Longitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_ExternalId, SHR_ExternalId, "", includeAll);
                // The change time is written through an overload that takes the device information
                // instead of a default value.
                SerializeV2Data(bs, (int)PropertyNumbers.SHR_Changed, SHR_Changed, includeAll, os);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If no data item was counted between start and end, the position goes back to
                // where this record began, so the next write starts there.
                if (bs.DataItemsSerialized == initialItemsSerialized)
                {
                    bs.Position = initialBSPosition;
                }
                // A file-diff pass marks the record as written to file whenever HasChanges let it
                // in, even if the record was then rolled back.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        /// <summary>
        /// Applies one decoded value by its property number through the public setters, so incoming
        /// values that differ are registered and flagged like local edits; a number not listed is
        /// ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, SyncBase.DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SHR_SHI_Id:
                    // The hard casts throw InvalidCastException if the boxed value is not exactly
                    // the property's type, for example a boxed long for an int.
                    SHR_SHI_Id = (int)data;
                    break;
                case PropertyNumbers.SHR_SHQ_Id:
                    SHR_SHQ_Id = (int)data;
                    break;
                case PropertyNumbers.SHR_RES_Id:
                    SHR_RES_Id = (int)data;
                    break;
                case PropertyNumbers.SHR_VHC_Id:
                    SHR_VHC_Id = (int)data;
                    break;
                case PropertyNumbers.SHR_StringAnswer:
                    SHR_StringAnswer = (string)data;
                    break;
                case PropertyNumbers.SHR_BooleanAnswer:
                    SHR_BooleanAnswer = (bool?)data;
                    break;
                case PropertyNumbers.SHR_Latitude:
                    SHR_Latitude = (decimal)data;
                    break;
                case PropertyNumbers.SHR_Longitude:
                    SHR_Longitude = (decimal)data;
                    break;
                case PropertyNumbers.SHR_ExternalId:
                    SHR_ExternalId = (string)data;
                    break;
                case PropertyNumbers.SHR_Changed:
                    // The change time goes through NewDateIfNull instead of a direct cast.
                    SHR_Changed = NewDateIfNull(data);
                    break;
            }
        }
        /// <summary>
        /// Shifts the change time by ticks once per instance; for ticks = 36,000,000,000 (one hour)
        /// the time moves one hour later, and a second call does nothing because AdjustedTimes is
        /// already set.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            if (!AdjustedTimes)
            {
                // AddTicks throws ArgumentOutOfRangeException if the result falls outside the
                // DateTime range, and because it goes through the setter the shift is registered
                // as a change.
                SHR_Changed = SHR_Changed.AddTicks(ticks);
                AdjustedTimes = true;
            }
        }
    }
}
