/*
 * Holds one synced row of four integer ids and a comment, and keeps its own id in XXX_Id, which
 * this class does not declare. Each setter ignores an equal value. Otherwise it calls
 * RegisterChange, stores the field, then calls SetDataChanged. SerializeV2 writes the values under
 * their property numbers, and DeserializeV2 feeds them back through the same setters.
 */
#pragma warning disable CA2211

using System.Text.Json;

namespace Cyritia.Main.Mobile.SyncData
{
  public class TimeFailureExplanation : SyncBase
  {
    protected int _TFE_RES_Id; //1
    protected int _TFE_VHC_Id; //2
    protected int _TFE_SHI_Id; //3
    protected int _TFE_TFR_Id; //4
    protected string _TFE_Comment; //5

    public override SyncBase.Tables Table => SyncBase.Tables.TimeFailureExplanation;

    public int TFE_Id
    {
      get => XXX_Id;
      set => XXX_Id = value;
    }

    public int TFE_RES_Id
    {
      get => _TFE_RES_Id;
      set
      {
        // Reassigning the current value makes no calls, so no change is registered.
        if (_TFE_RES_Id != value)
        {
          // RegisterChange runs while the field still holds the old value.
          RegisterChange((int)PropertyNumbers.TFE_RES_Id, value, nameof(TFE_RES_Id));
          _TFE_RES_Id = value;
          SetDataChanged(true, nameof(TFE_RES_Id));
        }
      }
    }

    public int TFE_VHC_Id
    {
      get => _TFE_VHC_Id;
      set
      {
        if (_TFE_VHC_Id != value)
        {
          RegisterChange((int)PropertyNumbers.TFE_VHC_Id, value, nameof(TFE_VHC_Id));
          _TFE_VHC_Id = value;
          SetDataChanged(true, nameof(TFE_VHC_Id));
        }
      }
    }

    public int TFE_SHI_Id
    {
      get => _TFE_SHI_Id;
      set
      {
        if (_TFE_SHI_Id != value)
        {
          RegisterChange((int)PropertyNumbers.TFE_SHI_Id, value, nameof(TFE_SHI_Id));
          _TFE_SHI_Id = value;
          SetDataChanged(true, nameof(TFE_SHI_Id));
        }
      }
    }

    public int TFE_TFR_Id
    {
      get => _TFE_TFR_Id;
      set
      {
        if (_TFE_TFR_Id != value)
        {
          RegisterChange((int)PropertyNumbers.TFE_TFR_Id, value, nameof(TFE_TFR_Id));
          _TFE_TFR_Id = value;
          SetDataChanged(true, nameof(TFE_TFR_Id));
        }
      }
    }

    public string TFE_Comment
    {
      get => _TFE_Comment;
      set
      {
        // Strings compare by value, so an equal copy is no change, but null versus "" is one; the
        // field starts as null because it has no initializer.
        if (_TFE_Comment != value)
        {
          RegisterChange((int)PropertyNumbers.TFE_Comment, value, nameof(TFE_Comment));
          _TFE_Comment = value;
          SetDataChanged(true, nameof(TFE_Comment));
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
        // Position and item count are saved so that an empty table can be undone below.
        long pos = bs.Position;
        long dataItems = bs.DataItemsSerialized;
        SerializeV2StartTable(bs);
        SerializeV2BasicTableData(bs, includeAll );

        SerializeV2Data(bs, (int)PropertyNumbers.TFE_RES_Id, TFE_RES_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.TFE_VHC_Id, TFE_VHC_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.TFE_SHI_Id, TFE_SHI_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.TFE_TFR_Id, TFE_TFR_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.TFE_Comment, TFE_Comment, "", includeAll);

        SerializeChanges(bs, method, os);
        SerializeV2EndTable(bs);
        // If no data item was written, the writer is rewound to where the table began, so the next
        // write overwrites this table's start and end markers.
        if (bs.DataItemsSerialized == dataItems)
          bs.Position = pos;
        // Only FileDiff marks the row as written to file.
        if (method == SerializeMethod.FileDiff)
          SerializedToFile = true;
      }
    }

    protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
    {
      // Unknown numbers are ignored, and a boxed value of the wrong type makes the cast throw
      // InvalidCastException.
      switch ((PropertyNumbers)propertyNumber)
      {
        case PropertyNumbers.TFE_RES_Id:
          // Assigning through the setters means a differing incoming value is registered as a
          // change.
          TFE_RES_Id = (int)data;
          break;
        case PropertyNumbers.TFE_VHC_Id:
          TFE_VHC_Id = (int)data;
          break;
        case PropertyNumbers.TFE_SHI_Id:
          TFE_SHI_Id = (int)data;
          break;
        case PropertyNumbers.TFE_TFR_Id:
          TFE_TFR_Id = (int)data;
          break;
        case PropertyNumbers.TFE_Comment:
          TFE_Comment = (string)data;
          break;
      }
    }

    /// <summary>
    /// The class holds no DateTime fields, so there is nothing to shift.
    /// </summary>
    public override void AdjustTimes(long ticks)
    {
    }

    /// <summary>
    /// RegisterChange, SerializeV2 and DeserializeV2 share these numbers, so changing one would
    /// misread data written with the old number.
    /// </summary>
    public enum PropertyNumbers {
      TFE_RES_Id = 1, TFE_VHC_Id = 2, TFE_SHI_Id = 3, TFE_TFR_Id = 4, TFE_Comment = 5 }
  }
}

#pragma warning restore CA2211
