/*
 * Holds one position fix and moves it in two formats: resource and vehicle ids, longitude,
 * latitude, altitude, direction, speed and time. The string path writes fields under the letter
 * codes A to H, and Deserialize reads them straight into the backing fields, bypassing the
 * setters. The binary path uses the PropertyNumbers values, and DeserializeV2 goes through the
 * setters, so each differing value is registered with RegisterChange. AdjustTimes shifts POS_Time
 * at most once per object, guarded by the inherited AdjustedTimes flag.
 */
using System;
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
    public class Position : SyncBase
    {
        /// <summary>
        /// These eight numbers are passed to RegisterChange and SerializeV2Data and matched in
        /// DeserializeV2. The two ACD fields have no number here.
        /// </summary>
        private enum PropertyNumbers
        {
            POS_RES_Id = 1,
            POS_VHC_Id = 2,
            POS_Longitude = 3,
            POS_Latitude = 4,
            POS_Altitude = 5,
            POS_Direction = 6,
            POS_Speed = 7,
            POS_Time = 8,
        }
        protected int _POS_RES_Id;
        protected int _POS_VHC_Id;
        protected int _POS_ACD_OFF_Id;
        protected int _POS_ACD_Id;
        protected decimal _POS_Longitude;
        protected decimal _POS_Latitude;
        protected decimal _POS_Altitude;
        protected decimal _POS_Direction;
        protected decimal _POS_Speed;
        protected DateTime _POS_Time;

        public override Tables Table { get { return Tables.Position; } }
        /// <summary>
        /// POS_Id reads and writes the inherited XXX_Id, so the two always hold the same value.
        /// </summary>
        public int POS_Id { get { return XXX_Id; } set { XXX_Id = value; } }
        public int POS_RES_Id
        {
            get { return _POS_RES_Id; }
            // A new value is passed to RegisterChange while the field still holds the old one,
            // then stored, then flagged with SetDataChanged. An equal value skips all three.
            set
            {
                if (_POS_RES_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_RES_Id, value, "POS_RES_Id");
                    _POS_RES_Id = value;
                    SetDataChanged(true, "POS_RES_Id");
                }
            }
        }
        public int POS_VHC_Id
        {
            get { return _POS_VHC_Id; }
            set
            {
                if (_POS_VHC_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_VHC_Id, value, "POS_VHC_Id");
                    _POS_VHC_Id = value;
                    SetDataChanged(true, "POS_VHC_Id");
                }
            }
        }
        /// <summary>
        /// Unlike the numbered properties, this setter only calls SetDataChanged; there is no
        /// property number to pass to RegisterChange.
        /// </summary>
        public int POS_ACD_OFF_Id
        {
            get { return _POS_ACD_OFF_Id; }
            set
            {
                if (_POS_ACD_OFF_Id != value)
                {
                    _POS_ACD_OFF_Id = value;
                    SetDataChanged(true, "POS_ACD_OFF_Id");
                }
            }
        }
        public int POS_ACD_Id
        {
            get { return _POS_ACD_Id; }
            set
            {
                if (_POS_ACD_Id != value)
                {
                    _POS_ACD_Id = value;
                    SetDataChanged(true, "POS_ACD_Id");
                }
            }
        }

        public decimal POS_Longitude
        {
            get { return _POS_Longitude; }
            set
            {
                if (_POS_Longitude != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_Longitude, value, "POS_Longitude");
                    _POS_Longitude = value;
                    SetDataChanged(true, "POS_Longitude");
                }
            }
        }
        public decimal POS_Latitude
        {
            get { return _POS_Latitude; }
            set
            {
                if (_POS_Latitude != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_Latitude, value, "POS_Latitude");
                    _POS_Latitude = value;
                    SetDataChanged(true, "POS_Latitude");
                }
            }
        }
        public decimal POS_Altitude
        {
            get { return _POS_Altitude; }
            set
            {
                if (_POS_Altitude != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_Altitude, value, "POS_Altitude");
                    _POS_Altitude = value;
                    SetDataChanged(true, "POS_Altitude");
                }
            }
        }
        public decimal POS_Direction
        {
            get { return _POS_Direction; }
            set
            {
                if (_POS_Direction != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_Direction, value, "POS_Direction");
                    _POS_Direction = value;
                    SetDataChanged(true, "POS_Direction");
                }
            }
        }
        public decimal POS_Speed
        {
            get { return _POS_Speed; }
            set
            {
                if (_POS_Speed != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_Speed, value, "POS_Speed");
                    _POS_Speed = value;
                    SetDataChanged(true, "POS_Speed");
                }
            }
        }
        public DateTime POS_Time
        {
            get { return _POS_Time; }
            set
            {
                if (_POS_Time != value)
                {
                    RegisterChange((int)PropertyNumbers.POS_Time, value, "POS_Time");
                    _POS_Time = value;
                    SetDataChanged(true, "POS_Time");
                }
            }
        }


        /// <summary>
        /// Returns an empty string, not an empty object, when there is nothing to send. That
        /// happens when neither Response nor SyncRequired is set, or, for ToServer, when
        /// CheckForLastSerilizeTimeAndSetTime returns false. The time check runs only for ToServer
        /// and only after the first test passes.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            if (!Response && !SyncRequired)
            {
                return "";
            }
            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
            {
                return "";
            }
            StringBuilder s = new StringBuilder();
            StartObject(s, "POS");
            SerializeId(s);
            // Without ContainsData only the object wrapper and the id are written.
            if (ContainsData)
            {
                // These letters are the codes Deserialize matches. The vehicle id goes last as H,
                // although it is number 2 in PropertyNumbers, so the two formats use different
                // orders.
                AddField(s, "A", POS_RES_Id);
                AddField(s, "B", POS_Longitude);
                AddField(s, "C", POS_Latitude);
                AddField(s, "D", POS_Altitude);
                AddField(s, "E", POS_Direction);
                AddField(s, "F", POS_Speed);
                AddField(s, "G", POS_Time);
                AddField(s, "H", POS_VHC_Id);
            }
            EndObject(s);
            return s.ToString();
        }


        /// <summary>
        /// _totalDeserializeItemCount counts every call, and _deserializeItemCount only calls whose
        /// object carries data.
        /// </summary>
        public bool Deserialize(ObjectData o, SerializeMethod method)
        {
            _totalDeserializeItemCount++;
            DeserializeId(o, method);
            if (ContainsData)
            {
                _deserializeItemCount++;
                // The fields are cleared first, so a code missing from o.Fields ends as zero, or
                // as the default DateTime for the time, rather than keeping its old value.
                // Example: an object with only A=5 leaves a speed of 0. These direct writes
                // register no change.
                _POS_RES_Id = 0;
                _POS_VHC_Id = 0;
                _POS_Longitude = 0;
                _POS_Latitude = 0;
                _POS_Altitude = 0;
                _POS_Direction = 0;
                _POS_Speed = 0;
                _POS_Time = new DateTime();
                foreach (FieldData f in o.Fields)
                {
                    // A code other than A to H matches no case and is skipped.
                    switch (f.Code)
                    {
                        case "A":
                            _POS_RES_Id = GetInt(f.Value);
                            break;
                        case "B":
                            _POS_Longitude = GetDecimal(f.Value);
                            break;
                        case "C":
                            _POS_Latitude = GetDecimal(f.Value);
                            break;
                        case "D":
                            _POS_Altitude = GetDecimal(f.Value);
                            break;
                        case "E":
                            _POS_Direction = GetDecimal(f.Value);
                            break;
                        case "F":
                            _POS_Speed = GetDecimal(f.Value);
                            break;
                        case "G":
                            _POS_Time = GetDateTime(f.Value);
                            break;
                        case "H":
                            _POS_VHC_Id = GetInt(f.Value);
                            break;
                    }
                }
            }
            // Only a response clears SyncRequired, and the method returns true in every path.
            if (Response)
            {
                SyncRequired = false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same frame as the other tables. Every numeric field is written with default 0,
        /// but POS_Time uses an overload that takes includeAll and os and no default value.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long StartPos = bs.Position;
                long StartCount = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_RES_Id, POS_RES_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_VHC_Id, POS_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_Longitude, POS_Longitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_Latitude, POS_Latitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_Altitude, POS_Altitude, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_Direction, POS_Direction, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_Speed, POS_Speed, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.POS_Time, POS_Time, includeAll, os);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If nothing added a data item, the position rewinds to StartPos, so the next
                // write begins where this table's start marker was.
                if (bs.DataItemsSerialized == StartCount)
                {
                    bs.Position = StartPos;
                }
                // Only a FileDiff pass sets SerializedToFile.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        /// <summary>
        /// Values go through the setters, so a differing value is registered as a change. A number
        /// not in PropertyNumbers is ignored. POS_Time is read through NewDateIfNull rather than a
        /// direct cast.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.POS_RES_Id:
                    POS_RES_Id = (int)data;
                    break;
                case PropertyNumbers.POS_VHC_Id:
                    POS_VHC_Id = (int)data;
                    break;
                case PropertyNumbers.POS_Longitude:
                    POS_Longitude = (decimal)data;
                    break;
                case PropertyNumbers.POS_Latitude:
                    POS_Latitude = (decimal)data;
                    break;
                case PropertyNumbers.POS_Altitude:
                    POS_Altitude = (decimal)data;
                    break;
                case PropertyNumbers.POS_Direction:
                    POS_Direction = (decimal)data;
                    break;
                case PropertyNumbers.POS_Speed:
                    POS_Speed = (decimal)data;
                    break;
                case PropertyNumbers.POS_Time:
                    POS_Time = NewDateIfNull(data);
                    break;
            }
        }
        /// <summary>
        /// Goes through the POS_Time setter, so a nonzero shift is registered as a change. Example:
        /// ticks of 36,000,000,000 (one hour at 10,000,000 ticks per second) move 08:00 to 09:00,
        /// and a second call changes nothing because AdjustedTimes is now true. With ticks of 0 the
        /// setter sees an equal value and registers nothing, but the flag is still set. AddTicks
        /// throws ArgumentOutOfRangeException if the result falls outside the DateTime range.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            if (!AdjustedTimes)
            {
                POS_Time = POS_Time.AddTicks(ticks);

                AdjustedTimes = true;
            }
        }
    }
}
