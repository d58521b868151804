/*
 * Holds one damage event record for syncing: name, description, sort order, active flag and a
 * force-reason flag, with the id kept in the base class's XXX_Id. Each tracked setter reports a
 * real change through RegisterChange and then SetDataChanged. SerializeV2 writes the record as one
 * table block keyed by PropertyNumbers, and DeserializeV2 applies incoming values by the same
 * numbers through the setters. The two availability flags are plain fields that are neither
 * tracked nor written.
 */
namespace Cyritia.Main.Mobile.SyncData;

using NodaTime;

public class DamageEvent : SyncBase
{
   /// <summary>
   /// Numbers that identify each property to RegisterChange, SerializeV2 and DeserializeV2; here
   /// the id is 5 and the name is 1.
   /// </summary>
   public enum PropertyNumbers
   {
      DAE_Name = 1,
      DAE_Descr = 2,
      DAE_Order = 3,
      DAE_Active = 4,
      DAE_Id = 5,
      DAE_ForceReason = 6

   }

   public override SyncBase.Tables Table
   {
      get { return Tables.DamageEvent; }
   }

   /// <summary>
   /// Reads and writes the base XXX_Id directly, with no change registration.
   /// </summary>
   public int DAE_Id
   {
      get { return XXX_Id; }
      set { XXX_Id = value; }
   }

   public string DAE_Name
   {
      get { return _DAE_Name; }
      set
      {
         // Equal values return early, so setting the same name twice records nothing;
         // RegisterChange runs while the field still holds the old value.
         if (_DAE_Name != value)
         {
            RegisterChange((int)PropertyNumbers.DAE_Name, value, "DAE_Name");
            _DAE_Name = value;
            SetDataChanged(true, "DAE_Name");
         }
      }
   }

   public string DAE_Descr
   {
      get { return _DAE_Descr; }
      set
      {
         if (_DAE_Descr != value)
         {
            RegisterChange((int)PropertyNumbers.DAE_Descr, value, "DAE_Descr");
            _DAE_Descr = value;
            SetDataChanged(true, "DAE_Descr");
         }
      }
   }

   public int DAE_Order
   {
      get { return _DAE_Order; }
      set
      {
         if (_DAE_Order != value)
         {
            RegisterChange((int)PropertyNumbers.DAE_Order, value, "DAE_Order");
            _DAE_Order = value;
            SetDataChanged(true, "DAE_Order");
         }
      }
   }

   public bool DAE_Active
   {
      get { return _DAE_Active; }
      set
      {
         if (_DAE_Active != value)
         {
            RegisterChange((int)PropertyNumbers.DAE_Active, value, "DAE_Active");
            _DAE_Active = value;
            SetDataChanged(true, "DAE_Active");
         }
      }
   }

   public bool DAE_ForceReason
   {
       get { return _DAE_ForceReason; }
       set
       {
           if (_DAE_ForceReason != value)
           {
               RegisterChange((int)PropertyNumbers.DAE_ForceReason, value, "DAE_ForceReason");
               _DAE_ForceReason = value;
               SetDataChanged(true, "DAE_ForceReason");
           }
       }
   }

   protected string _DAE_Name = "";
   protected string _DAE_Descr = "";
   protected int _DAE_Order;
   /// <summary>
   /// New records start active, matching the true default that SerializeV2 passes for DAE_Active.
   /// </summary>
   protected bool _DAE_Active = true;
   protected bool _DAE_ForceReason;
   protected bool _DAE_AvailableInMobileDevice=false;
   protected bool _DAE_AvailableInTerminalApp;
   
   /// <summary>
   /// These setters only store the value: no change is registered and SerializeV2 does not write
   /// them.
   /// </summary>
   public bool DAE_AvailableInMobileDevice
    {
        get { return _DAE_AvailableInMobileDevice; }
        set
        {
            if (_DAE_AvailableInMobileDevice != value)
            {
                _DAE_AvailableInMobileDevice = value;
            }
        }
    }

    public bool DAE_AvailableInTerminalApp
    {
        get { return _DAE_AvailableInTerminalApp; }
        set
        {
            if (_DAE_AvailableInTerminalApp != value)
            {
                _DAE_AvailableInTerminalApp = value;
            }
        }
    }
   
   public static string Serialize(SyncBase.SerializeMethod method)
   {
      return "";
   }

   public static void Deserialize(SyncBase.ObjectData o, SyncBase.SerializeMethod method)
   {
   }

   public void SerializeV2(BinarySerializer bs, SyncBase.SerializeMethod method, bool includeAll, SyncBase.DeviceInformation os)
   {
      // Returns at once when HasChanges reports nothing to send for this method and includeAll.
      if (!HasChanges(method, includeAll))
         return;

      // Position and item count are captured so that an empty table block can be undone below.
      long startPosition = bs.Position;
      long itemsSerialized = bs.DataItemsSerialized;

      SerializeV2StartTable(bs);
      SerializeV2BasicTableData(bs, includeAll);

      SerializeV2Data(bs, (int)PropertyNumbers.DAE_Name, DAE_Name, "", includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAE_Descr, DAE_Descr, "", includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAE_Order, DAE_Order, 0, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAE_Active, DAE_Active, true, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAE_ForceReason, DAE_ForceReason, false, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAE_Id, DAE_Id, 0, includeAll);

      SerializeChanges(bs, method, os);

      SerializeV2EndTable(bs);

      // If no data item was added, the position rewinds to before SerializeV2StartTable, so the
      // next write goes over the table markers.
      if (bs.DataItemsSerialized == itemsSerialized)
         bs.Position = startPosition;

      if (method == SerializeMethod.FileDiff)
         SerializedToFile = true;
   }

   /// <summary>
   /// Casts data to the property's type, so a value of another type throws InvalidCastException.
   /// Numbers with no case, DAE_Id among them, change nothing. Because values go through the
   /// setters, applied values are also registered as changes.
   /// </summary>
   protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
   {
      switch ((PropertyNumbers)propertyNumber)
      {
        case PropertyNumbers.DAE_Name:
            DAE_Name = (string)data;
            break;

        case PropertyNumbers.DAE_Descr:
            DAE_Descr = (string)data;
            break;

        case PropertyNumbers.DAE_Order:
            DAE_Order = (int)data;
            break;

        case PropertyNumbers.DAE_Active:
            DAE_Active = (bool)data;
            break;

        case PropertyNumbers.DAE_ForceReason:
            DAE_ForceReason = (bool)data;
            break;
        }
   }
   
    public override void AdjustTimes(long ticks)
   {
   }
}
