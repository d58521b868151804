/*
 * Holds one synced row with an id, two flags, a name and a description. The flag and text setters
 * ignore an equal value; otherwise they call RegisterChange, store the field and call
 * SetDataChanged, while the id setter writes XXX_Id directly. SerializeV2 writes every value, the
 * id included, to a BinarySerializer, and DeserializeV2 feeds values back through the setters.
 */
#pragma warning disable CA2211

using System.Text.Json;

namespace Cyritia.Main.Mobile.SyncData
{
  public class TimeFailureReason : SyncBase
  {
    protected int _TFR_Id; //1, 0
    protected bool _TFR_AvailableInMobileDevice; //2, false
    protected bool _TFR_Active; //3, false
    /// <summary>
    /// Both strings start as "", which equals the default passed in SerializeV2, rather than null.
    /// </summary>
    protected string _TFR_Name="";//4, "
    protected string _TFR_Description=""; //5, "

    public override SyncBase.Tables Table => SyncBase.Tables.TimeFailureReason;

    public int TFR_Id
    {
      get => XXX_Id;
      // Unlike the other setters, this one calls neither RegisterChange nor SetDataChanged.
      set => XXX_Id = value;
    }

    public bool TFR_AvailableInMobileDevice
    {
      get => _TFR_AvailableInMobileDevice;
      set
      {
        if (_TFR_AvailableInMobileDevice != value)
        {
          RegisterChange((int)PropertyNumbers.TFR_AvailableInMobileDevice, value, nameof(TFR_AvailableInMobileDevice));
          _TFR_AvailableInMobileDevice = value;
          SetDataChanged(true, nameof(TFR_AvailableInMobileDevice));
        }
      }
    }

    public bool TFR_Active
    {
      get => _TFR_Active;
      set
      {
        if (_TFR_Active != value)
        {
          RegisterChange((int)PropertyNumbers.TFR_Active, value, nameof(TFR_Active));
          _TFR_Active = value;
          SetDataChanged(true, nameof(TFR_Active));
        }
      }
    }

    public string TFR_Name
    {
      get => _TFR_Name;
      set
      {
        // Strings compare by value, and null versus "" counts as a change.
        if (_TFR_Name != value)
        {
          RegisterChange((int)PropertyNumbers.TFR_Name, value, nameof(TFR_Name));
          _TFR_Name = value;
          SetDataChanged(true, nameof(TFR_Name));
        }
      }
    }

    public string TFR_Description
    {
      get => _TFR_Description;
      set
      {
        if (_TFR_Description != value)
        {
          RegisterChange((int)PropertyNumbers.TFR_Description, value, nameof(TFR_Description));
          _TFR_Description = value;
          SetDataChanged(true, nameof(TFR_Description));
        }
      }
    }

    /// <summary>
    /// Not used in TimeFailures
    /// </summary>
    public static string Serialize(SerializeMethod method)
    {
      return "";
    }

    /// <summary>
    /// Not used in TimeFailures
    /// </summary>
    public static void Deserialize(SyncBase.ObjectData o, SerializeMethod method)
    {
    }

    public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
    {
      if (HasChanges(method, includeAll))
      {
        // Saved so that the table can be undone if nothing is written.
        long pos = bs.Position;
        long dataItems = bs.DataItemsSerialized;
        SerializeV2StartTable(bs);
        SerializeV2BasicTableData(bs, includeAll );

        // The id itself is written, under number 1 with default 0.
        SerializeV2Data(bs, (int)PropertyNumbers.TFR_Id, TFR_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.TFR_AvailableInMobileDevice, TFR_AvailableInMobileDevice, false, includeAll);

        SerializeV2Data(bs, (int)PropertyNumbers.TFR_Active, TFR_Active, false, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.TFR_Name, TFR_Name, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.TFR_Description, TFR_Description, "", includeAll);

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
      // Unknown numbers are ignored, and a wrong boxed type makes the cast throw
      // InvalidCastException.
      switch ((PropertyNumbers)propertyNumber)
      {
        case PropertyNumbers.TFR_Id:
          // The id arrives through the TFR_Id setter, so unlike the other cases it registers no
          // change.
          TFR_Id = (int)data;
          break;
        case PropertyNumbers.TFR_AvailableInMobileDevice:
          TFR_AvailableInMobileDevice = (bool)data;
          break;
        case PropertyNumbers.TFR_Active:
          TFR_Active = (bool)data;
          break;
        case PropertyNumbers.TFR_Name:
          TFR_Name = (string)data;
          break;
        case PropertyNumbers.TFR_Description:
          TFR_Description = (string)data;
          break;
      }
    }

    /// <summary>
    /// The class has no DateTime fields, so there is nothing to shift.
    /// </summary>
    public override void AdjustTimes(long ticks)
    {
    }

    /// <summary>
    /// RegisterChange and both V2 methods share these numbers, so renumbering would misread data
    /// written before.
    /// </summary>
    public enum PropertyNumbers {
      TFR_Id = 1, TFR_AvailableInMobileDevice = 2, TFR_Active = 3, TFR_Name = 4, TFR_Description = 5 }
  }
}
