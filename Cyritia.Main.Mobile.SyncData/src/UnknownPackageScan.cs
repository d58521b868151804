/*
 * Holds a synced row of ids, two flags, package and external ids, a log time, coordinates and a
 * comment, in two formats. The text format writes single-letter field codes into a StringBuilder,
 * and Deserialize reads them back straight into the fields. The binary V2 format writes numbered
 * properties to a BinarySerializer, and DeserializeV2 reads them back through the setters. Most
 * setters report changes through RegisterChange and SetDataChanged. AdjustTimes shifts the log
 * time by a tick offset only once.
 */
#pragma warning disable CA2211
using System;

namespace Cyritia.Main.Mobile.SyncData
{
  public class UnknownPackageScan : SyncBase, IShipmentPodParent
  {


    protected int _UPS_ACD_OFF_Id;
    protected int _UPS_ACD_Id;
    protected int _UPS_SHP_Id;
    protected int _UPS_DST_Id;
    protected int _UPS_HUB_Id;
    protected int _UPS_RES_OFF_Id;
    protected int _UPS_RES_Id;
    protected int _UPS_VHC_OFF_Id;
    protected int _UPS_VHC_Id;

    protected bool _UPS_Departure;

    protected bool _UPS_Undo;

    protected string _UPS_PackageId = "";

    protected string _UPS_ExternalId = "";
    protected string _UPS_Comment = "";

    /// <summary>
    /// Starts as new DateTime(), which is DateTime.MinValue, the same value Deserialize resets it
    /// to.
    /// </summary>
    protected DateTime _UPS_LogTime;

    protected decimal _UPS_Latitude;
    protected decimal _UPS_Longitude;




    #region Public Methods

    public override SyncBase.Tables Table => SyncBase.Tables.UnknownPackageScan;

    /// <summary>
    /// A plain auto-property: neither serializer writes it, and setting it registers no change.
    /// </summary>
    public ShipmentPod ShipmentPod { get; set; }


    /// <summary>
    /// Kept in XXX_Id, which this class does not declare, and set with no change tracking.
    /// </summary>
    public int UPS_Id
    {
      get => XXX_Id;
      set => XXX_Id = value;
    }


    public int UPS_SHP_Id
    {
      get => _UPS_SHP_Id;
      set
      {
        // Every tracked setter here follows this pattern: an equal value is ignored; otherwise
        // RegisterChange gets the new value while the field still holds the old one, then the
        // field is stored and SetDataChanged flags the row. The name strings are literals, not
        // nameof, so renaming a property needs them updated by hand.
        if (_UPS_SHP_Id != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_SHP_Id, value, "UPS_SHP_Id");
          _UPS_SHP_Id = value;
          SetDataChanged(true, "UPS_SHP_Id");
        }
      }
    }


    public int UPS_DST_Id
    {
      get => _UPS_DST_Id;
      set
      {
        if (_UPS_DST_Id != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_DST_Id, value, "UPS_DST_Id");
          _UPS_DST_Id = value;
          SetDataChanged(true, "UPS_DST_Id");
        }
      }
    }


    public int UPS_HUB_Id
    {
      get => _UPS_HUB_Id;
      set
      {
        if (_UPS_HUB_Id != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_HUB_Id, value, "UPS_HUB_Id");
          _UPS_HUB_Id = value;
          SetDataChanged(true, "UPS_HUB_Id");
        }
      }
    }


    public int UPS_RES_OFF_Id
    {
      get => _UPS_RES_OFF_Id;
      set
      {
        if (_UPS_RES_OFF_Id != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_RES_OFF_Id, value, "UPS_RES_OFF_Id");
          _UPS_RES_OFF_Id = value;
          SetDataChanged(true, "UPS_RES_OFF_Id");
        }
      }
    }


    public int UPS_RES_Id
    {
      get => _UPS_RES_Id;
      set
      {
        if (_UPS_RES_Id != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_RES_Id, value, "UPS_RES_Id");
          _UPS_RES_Id = value;
          SetDataChanged(true, "UPS_RES_Id");
        }
      }
    }


    public int UPS_VHC_OFF_Id
    {
      get => _UPS_VHC_OFF_Id;
      set
      {
        if (_UPS_VHC_OFF_Id != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_VHC_OFF_Id, value, "UPS_VHC_OFF_Id");
          _UPS_VHC_OFF_Id = value;
          SetDataChanged(true, "UPS_VHC_OFF_Id");
        }
      }
    }


    public int UPS_VHC_Id
    {
      get => _UPS_VHC_Id;
      set
      {
        if (_UPS_VHC_Id != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_VHC_Id, value, "UPS_VHC_Id");
          _UPS_VHC_Id = value;
          SetDataChanged(true, "UPS_VHC_Id");
        }
      }
    }

    /// <summary>
    /// This contains the new Appct for bookending scans, where the UPS.Appt is set by the database
    /// to the last Appt on the Arrival and null on others scans
    /// </summary>
    public int UPS_ACD_OFF_Id
    {
      get => _UPS_ACD_OFF_Id;
      set
      {
        // Only SetDataChanged fires here: there is no RegisterChange call and no PropertyNumbers
        // entry, and neither serializer writes this value.
        if (_UPS_ACD_OFF_Id != value)
        {
          _UPS_ACD_OFF_Id = value;
          SetDataChanged(true, "UPS_ACD_OFF_Id");
        }
      }
    }

    public int UPS_ACD_Id
    {
      get => _UPS_ACD_Id;
      set
      {
        if (_UPS_ACD_Id != value)
        {
          _UPS_ACD_Id = value;
          SetDataChanged(true, "UPS_ACD_Id");
        }
      }
    }


    public bool UPS_Departure
    {
      get => _UPS_Departure;
      set
      {
        if (_UPS_Departure != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_Departure, value, "UPS_Departure");
          _UPS_Departure = value;
          SetDataChanged(true, "UPS_Departure");
        }
      }
    }


    public bool UPS_Undo
    {
      get => _UPS_Undo;
      set
      {
        if (_UPS_Undo != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_Undo, value, "UPS_Undo");
          _UPS_Undo = value;
          SetDataChanged(true, "UPS_Undo");
        }
      }
    }



    public string UPS_PackageId
    {
      get => _UPS_PackageId;
      set
      {
        if (_UPS_PackageId != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_PackageId, value, "UPS_PackageId");
          _UPS_PackageId = value;
          SetDataChanged(true, "UPS_PackageId");
        }
      }
    }




    public string UPS_ExternalId
    {
      get => _UPS_ExternalId;
      set
      {
        if (_UPS_ExternalId != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_ExternalId, value, "UPS_ExternalId");
          _UPS_ExternalId = value;
          SetDataChanged(true, "UPS_ExternalId");
        }
      }
    }



    public string UPS_Comment
    {
      get => _UPS_Comment;
      set
      {
        if (_UPS_Comment != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_Comment, value, "UPS_Comment");
          _UPS_Comment = value;
          SetDataChanged(true, "UPS_Comment");
        }
      }
    }




    public DateTime UPS_LogTime
    {
      get => _UPS_LogTime;
      set
      {
        // DateTime equality compares ticks only, so a value that differs only in Kind is not a
        // change.
        if (_UPS_LogTime != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_LogTime, value, "UPS_LogTime");
          _UPS_LogTime = value;
          SetDataChanged(true, "UPS_LogTime");
        }
      }
    }


    public decimal UPS_Latitude
    {
      get => _UPS_Latitude;
      set
      {
        // Decimal equality ignores scale, so assigning 1.00m over 1.0m is not a change.
        if (_UPS_Latitude != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_Latitude, value, "UPS_Latitude");
          _UPS_Latitude = value;
          SetDataChanged(true, "UPS_Latitude");
        }
      }
    }

    public decimal UPS_Longitude
    {
      get => _UPS_Longitude;
      set
      {
        if (_UPS_Longitude != value)
        {
          RegisterChange((int)PropertyNumbers.UPS_Longitude, value, "UPS_Longitude");
          _UPS_Longitude = value;
          SetDataChanged(true, "UPS_Longitude");
        }
      }
    }


    #endregion Public Methods


    #region Public Methods

        public string Serialize(SerializeMethod method)
    {
      // Nothing is written unless the row is a response, needs sync, or is going to File; for
      // example, Response false, SyncRequired false and ToServer returns "".
      if (!Response && !SyncRequired && method != SerializeMethod.File)
        return "";

      // For ToServer, CheckForLastSerilizeTimeAndSetTime must also return true, or the row is
      // skipped on this pass.
      if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
        return "";

      var sb = new System.Text.StringBuilder();

      StartObject(sb, "UPS");
      // The id is written even when no field payload follows.
      SerializeId(sb);

      // Fields go out only when ContainsData holds or the target is File; latitude, longitude,
      // comment and the ACD ids have no code in this format.
      if (ContainsData || method == SerializeMethod.File)
      {
        AddField(sb, "A", UPS_SHP_Id);
        AddField(sb, "B", UPS_DST_Id);
        AddField(sb, "C", UPS_HUB_Id);
        AddField(sb, "D", UPS_RES_OFF_Id);
        AddField(sb, "E", UPS_RES_Id);
        AddField(sb, "F", UPS_VHC_OFF_Id);
        AddField(sb, "G", UPS_VHC_Id);
        AddField(sb, "H", UPS_Departure);
        AddField(sb, "I", UPS_PackageId);
        AddField(sb, "J", UPS_ExternalId);
        AddField(sb, "K", UPS_LogTime);
        AddField(sb, "M", UPS_Undo);
      }

      EndObject(sb);

      return sb.ToString();
    }

    public void Deserialize(SyncBase.ObjectData o, SerializeMethod method)
    {
      // Counts every call; _deserializeItemCount below counts only the calls that carry field
      // data.
      _totalDeserializeItemCount++;

      DeserializeId(o, method);

      if (ContainsData || method == SerializeMethod.File)
      {
        _deserializeItemCount++;

        // Fields are reset first, so a code missing from o.Fields leaves 0, false, "" or MinValue
        // instead of the old value. Writes go to the fields, so no RegisterChange is made.
        // Comment, coordinates and ACD ids are not reset and keep their values.
        _UPS_SHP_Id = 0;
        _UPS_DST_Id = 0;
        _UPS_HUB_Id = 0;
        _UPS_RES_OFF_Id = 0;
        _UPS_RES_Id = 0;
        _UPS_VHC_OFF_Id = 0;
        _UPS_VHC_Id = 0;
        _UPS_Departure = false;
        _UPS_Undo = false;
        _UPS_PackageId = "";
        _UPS_ExternalId = "";


        _UPS_LogTime = new DateTime();


        foreach (var d in o.Fields)
        {
          // Unknown codes are ignored, and if a code repeats, the last one wins.
          switch (d.Code)
          {
            case "A":
              _UPS_SHP_Id = GetInt(d.Value);
              break;

            case "B":
              _UPS_DST_Id = GetInt(d.Value);
              break;

            case "C":
              _UPS_HUB_Id = GetInt(d.Value);
              break;

            case "D":
              _UPS_RES_OFF_Id = GetInt(d.Value);
              break;

            case "E":
              _UPS_RES_Id = GetInt(d.Value);
              break;

            case "F":
              _UPS_VHC_OFF_Id = GetInt(d.Value);
              break;

            case "G":
              _UPS_VHC_Id = GetInt(d.Value);
              break;

            case "H":
              _UPS_Departure = GetBool(d.Value);
              break;

            case "I":
              _UPS_PackageId = d.Value;
              break;

            case "J":
              _UPS_ExternalId = d.Value;
              break;

            case "K":
              _UPS_LogTime = GetDateTime(d.Value);
              break;

            case "M":
              _UPS_Undo = GetBool(d.Value);
              break;
          }
        }
      }

      // Once a response has been applied, the row no longer needs syncing.
      if (Response)
      {
        SyncRequired = false;
      }

      // Flags the row as changed on every call, under the name Deserialize, even when no field
      // data was read.
      SetDataChanged(true, "Deserialize");
    }

    public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
    {
      if (HasChanges(method, includeAll))
      {
        // Position and item count are saved so that an empty table can be undone below.
        long pos = bs.Position;
        long dataItems = bs.DataItemsSerialized;
        SerializeV2StartTable(bs);
        SerializeV2BasicTableData(bs, includeAll );

        SerializeV2Data(bs, (int)PropertyNumbers.UPS_SHP_Id, UPS_SHP_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_DST_Id, UPS_DST_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_HUB_Id, UPS_HUB_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_RES_OFF_Id, UPS_RES_OFF_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_RES_Id, UPS_RES_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_VHC_OFF_Id, UPS_VHC_OFF_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_VHC_Id, UPS_VHC_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_Departure, UPS_Departure, false, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_Undo, UPS_Undo, false, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_PackageId, UPS_PackageId, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_ExternalId, UPS_ExternalId, "", includeAll);
        // The log time uses an overload that takes the device information and no default value.
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_LogTime, UPS_LogTime, includeAll, os);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_Latitude, UPS_Latitude, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_Longitude, UPS_Longitude, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.UPS_Comment, UPS_Comment, "", includeAll);

        SerializeChanges(bs, method, os);
        SerializeV2EndTable(bs);
        // An unchanged item count means no data went out, so the writer rewinds to where the table
        // began and the next write overwrites its markers.
        if (bs.DataItemsSerialized == dataItems)
          bs.Position = pos;
        // Only FileDiff marks the row as written to file.
        if (method == SerializeMethod.FileDiff)
          SerializedToFile = true;
      }
    }

    protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
    {
      // Unlike Deserialize, each value goes through its setter, so a differing value is registered
      // as a change. Unknown numbers are ignored, and a wrong boxed type throws
      // InvalidCastException.
      switch ((PropertyNumbers)propertyNumber)
      {
        case PropertyNumbers.UPS_SHP_Id:
          UPS_SHP_Id = (int)data;
          break;
        case PropertyNumbers.UPS_DST_Id:
          UPS_DST_Id = (int)data;
          break;
        case PropertyNumbers.UPS_HUB_Id:
          UPS_HUB_Id = (int)data;
          break;
        case PropertyNumbers.UPS_RES_OFF_Id:
          UPS_RES_OFF_Id = (int)data;
          break;
        case PropertyNumbers.UPS_RES_Id:
          UPS_RES_Id = (int)data;
          break;
        case PropertyNumbers.UPS_VHC_OFF_Id:
          UPS_VHC_OFF_Id = (int)data;
          break;
        case PropertyNumbers.UPS_VHC_Id:
          UPS_VHC_Id = (int)data;
          break;
        case PropertyNumbers.UPS_Departure:
          UPS_Departure = (bool)data;
          break;
        case PropertyNumbers.UPS_Undo:
          UPS_Undo = (bool)data;
          break;
        case PropertyNumbers.UPS_PackageId:
          UPS_PackageId = (string)data;
          break;
        case PropertyNumbers.UPS_ExternalId:
          UPS_ExternalId = (string)data;
          break;
        case PropertyNumbers.UPS_LogTime:
          UPS_LogTime = NewDateIfNull(data);
          break;
        case PropertyNumbers.UPS_Latitude:
          // Unboxing needs an exact boxed decimal, so a boxed double here would throw.
          UPS_Latitude = (decimal)data;
          break;
        case PropertyNumbers.UPS_Longitude:
          UPS_Longitude = (decimal)data;
          break;
        case PropertyNumbers.UPS_Comment:
          UPS_Comment = (string)data;
          break;
      }
    }

    public override void AdjustTimes(long ticks)
    {
      // AdjustedTimes stops a second shift: with ticks = 36,000,000,000 (one hour), a log time of
      // 10:00 becomes 11:00, and a second call leaves it at 11:00.
      if (!AdjustedTimes)
      {
        // Assigned through the setter, so the shift is registered as a change; AddTicks throws
        // ArgumentOutOfRangeException if the result leaves the DateTime range.
        UPS_LogTime = UPS_LogTime.AddTicks(ticks);
        AdjustedTimes = true;
      }
    }


    #endregion Public Methods

    /// <summary>
    /// Numbers for RegisterChange and the V2 stream, separate from the letter codes of the text
    /// format; changing one would misread data written with the old number.
    /// </summary>
    public enum PropertyNumbers {
      UPS_SHP_Id = 1, UPS_DST_Id = 2, UPS_HUB_Id = 3, UPS_RES_OFF_Id = 4, UPS_RES_Id = 5, UPS_VHC_OFF_Id = 6, UPS_VHC_Id = 7, UPS_Departure = 8, 
      UPS_Undo = 9, UPS_PackageId = 10, UPS_ExternalId = 11, UPS_LogTime = 12, UPS_Latitude = 13, UPS_Longitude = 14, UPS_Comment = 15 }
  }
}
