/*
 * Holds one hub record for syncing between device and server: code, name, external id, active and
 * mobile-availability flags, two POD-on-arrival flags and a longitude/latitude pair. Each value
 * setter except HUB_Id records a numbered change and marks the object changed, but only when the
 * new value differs. The same PropertyNumbers numbers tag the values that SerializeV2 writes to a
 * BinarySerializer, and DeserializeV2 reads them back through the setters. Hubs sort by name
 * through CompareTo, and AdjustTimes does nothing because the class holds no date or time values.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    public class Hub : SyncBase, IComparable<Hub>
    {

        /// <summary>
        /// Longitude and latitude start at 0 and the POD flags at false, which match the defaults
        /// passed to SerializeV2Data further down.
        /// </summary>
        protected decimal _HUB_Longitude = 0;
        protected decimal _HUB_Latitude = 0;
        protected bool _HUB_ForcePODOnArrival = false;
        protected bool _HUB_OptionalPODOnArrival = false;

        public override Tables Table { get { return Tables.Hub; } }

        /// <summary>
        /// The id lives in the shared XXX_Id field of SyncBase, so setting it calls neither
        /// RegisterChange nor SetDataChanged and is not recorded as a property change.
        /// </summary>
        public int HUB_Id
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
        public string HUB_Code
        {
            get
            {
                return _HUB_Code;
            }
            set
            {
                // Assigning the same value does nothing, so it neither records a change nor marks
                // the object changed. RegisterChange runs while _HUB_Code still holds the old
                // value, and SetDataChanged runs only after the new value is stored; every setter
                // below follows this order.
                if (_HUB_Code != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_Code, value, "HUB_Code");
                    _HUB_Code = value;
                    SetDataChanged(true, "HUB_Code");
                }
            }
        }
        public string HUB_Name
        {
            get
            {
                return _HUB_Name;
            }
            set
            {
                if (_HUB_Name != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_Name, value, "HUB_Name");
                    _HUB_Name = value;
                    SetDataChanged(true, "HUB_Name");
                }
            }
        }
        public string HUB_ExternalId
        {
            get
            {
                return _HUB_ExternalId;
            }
            set
            {
                if (_HUB_ExternalId != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_ExternalId, value, "HUB_ExternalId");
                    _HUB_ExternalId = value;
                    SetDataChanged(true, "HUB_ExternalId");
                }
            }
        }
        public bool HUB_Active
        {
            get
            {
                return _HUB_Active;
            }
            set
            {
                if (_HUB_Active != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_Active, value, "HUB_Active");
                    _HUB_Active = value;
                    SetDataChanged(true, "HUB_Active");
                }
            }
        }
        public bool HUB_AvailableInMobileDevice
        {
            get
            {
                return _HUB_AvailableInMobileDevice;
            }
            set
            {
                if (_HUB_AvailableInMobileDevice != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_AvailableInMobileDevice, value, "HUB_AvailableInMobileDevice");
                    _HUB_AvailableInMobileDevice = value;
                    SetDataChanged(true, "HUB_AvailableInMobileDevice");
                }
            }
        }
        public bool HUB_ForcePODOnArrival
        {
            get
            {
                return _HUB_ForcePODOnArrival;
            }
            set
            {
                if (_HUB_ForcePODOnArrival != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_ForcePODOnArrival, value, "HUB_ForcePODOnArrival");
                    _HUB_ForcePODOnArrival = value;
                    SetDataChanged(true, "HUB_ForcePODOnArrival");
                }
            }
        }
        public bool HUB_OptionalPODOnArrival
        {
            get
            {
                return _HUB_OptionalPODOnArrival;
            }
            set
            {
                if (_HUB_OptionalPODOnArrival != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_OptionalPODOnArrival, value, "HUB_OptionalPODOnArrival");
                    _HUB_OptionalPODOnArrival = value;
                    SetDataChanged(true, "HUB_OptionalPODOnArrival");
                }
            }
        }
        public decimal HUB_Longitude
        {
            get
            {
                return _HUB_Longitude;
            }
            set
            {
                // Decimal equality ignores trailing zeros, so setting 12.50 over 12.5 records no
                // change.
                if (_HUB_Longitude != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_Longitude, value, "HUB_Longitude");
                    _HUB_Longitude = value;
                    SetDataChanged(true, "HUB_Longitude");
                }
            }
        }
        public decimal HUB_Latitude
        {
            get
            {
                return _HUB_Latitude;
            }
            set
            {
                if (_HUB_Latitude != value)
                {
                    RegisterChange((int)PropertyNumbers.HUB_Latitude, value, "HUB_Latitude");
                    _HUB_Latitude = value;
                    SetDataChanged(true, "HUB_Latitude");
                }
            }
        }

        public int CompareTo(Hub h)
        {
            // Orders hubs by name with culture-sensitive String.Compare, where a null name sorts
            // before any non-null name; for example "Alpha" against "Beta" gives a negative
            // result.
            return String.Compare(this._HUB_Name, h._HUB_Name);
        }

        public override int CompareTo(object? obj)
        {
            Hub? h = obj as Hub;
            // Any argument that is not a Hub, null included, compares as equal and returns 0
            // instead of throwing.
            if (h == null)
            {
                return 0;
            }
            return CompareTo(h);
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            // Writes only when HasChanges(method, includeAll) returns true; otherwise the
            // serializer is left untouched.
            if (HasChanges(method, includeAll))
            {
                // Position and item count are saved before the table header, so an entry that ends
                // up with no written values can be undone afterwards.
                long pos = bs.Position;
                long di = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each value is tagged with its PropertyNumbers number, and the fourth argument
                // matches the field's initial value: "" for text, true for Active, 0 for
                // coordinates and false for the POD flags.
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_Code, HUB_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_Name, HUB_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_ExternalId, HUB_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_Active, HUB_Active, true, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_Longitude, HUB_Longitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_Latitude, HUB_Latitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_ForcePODOnArrival, HUB_ForcePODOnArrival, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.HUB_OptionalPODOnArrival, HUB_OptionalPODOnArrival, false, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If the count of serialized data items did not grow, the header and end marker
                // just written carry no values, so the position is rewound to drop them from the
                // output.
                if (bs.DataItemsSerialized == di)
                {
                    bs.Position = pos;
                }
                // Only the FileDiff method marks the object as written to file.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Maps a received property number back to its setter, so incoming values also go
            // through RegisterChange and SetDataChanged. The casts need data boxed as the exact
            // type, and numbers outside the enum are ignored.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.HUB_Code:
                    HUB_Code = (string)data;
                    break;
                case PropertyNumbers.HUB_Name:
                    HUB_Name = (string)data;
                    break;
                case PropertyNumbers.HUB_ExternalId:
                    HUB_ExternalId = (string)data;
                    break;
                case PropertyNumbers.HUB_Active:
                    HUB_Active = (bool)data;
                    break;
                case PropertyNumbers.HUB_AvailableInMobileDevice:
                    break;
                case PropertyNumbers.HUB_Longitude:
                    HUB_Longitude = (decimal)data;
                    break;
                case PropertyNumbers.HUB_Latitude:
                    HUB_Latitude = (decimal)data;
                    break;
                case PropertyNumbers.HUB_ForcePODOnArrival:
                    HUB_ForcePODOnArrival = (bool)data;
                    break;
                case PropertyNumbers.HUB_OptionalPODOnArrival:
                    HUB_OptionalPODOnArrival = (bool)data;
                    break;
            }
        }

        protected string _HUB_Code = "";
        protected string _HUB_Name = "";
        protected string _HUB_ExternalId = "";
        protected bool _HUB_Active = true;
        protected bool _HUB_AvailableInMobileDevice = true;

        /// <summary>
        /// Empty because a hub has no DateTime values to shift.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }

        #region "Serialisering"
        /// <summary>
        /// Numbers start at 1 and run in declaration order up to 9 for HUB_OptionalPODOnArrival.
        /// They are written to and read from the binary stream, so reordering or inserting members
        /// changes the meaning of stored or sent data.
        /// </summary>
        public enum PropertyNumbers
        {
            HUB_Code = 1,
            HUB_Name,
            HUB_ExternalId,
            HUB_Active,
            HUB_AvailableInMobileDevice,
            HUB_Longitude,
            HUB_Latitude,
            HUB_ForcePODOnArrival,
            HUB_OptionalPODOnArrival
        }
        #endregion //Serialisering
    }
}
