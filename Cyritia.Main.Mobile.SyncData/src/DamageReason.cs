/*
 * Holds one damage reason record for syncing: name, description, sort order and active flag, with
 * the id in the base XXX_Id. Tracked setters register each real change and mark the object
 * changed. SerializeV2 writes the four values as one table block, and DeserializeV2 applies
 * incoming values through the same setters. The two availability flags live only in memory and are
 * neither tracked nor serialized.
 */
namespace Cyritia.Main.Mobile.SyncData;

using NodaTime;

public class DamageReason : SyncBase
{
   /// <summary>
   /// Numbers for each property; here the id is 1 and the name is 2, a different order from
   /// DamageEvent.
   /// </summary>
   public enum PropertyNumbers
   {
      DAR_Id = 1,
      DAR_Name = 2,
      DAR_Descr = 3,
      DAR_Order = 4,
      DAR_Active = 5
   }

   public override SyncBase.Tables Table
   {
      get { return Tables.DamageReason; }
   }

   /// <summary>
   /// Maps onto the base XXX_Id with no change registration, and SerializeV2 has no DAR_Id entry
   /// among its property writes.
   /// </summary>
   public int DAR_Id
   {
      get { return XXX_Id; }
      set { XXX_Id = value; }
   }

   public string DAR_Name
   {
      get { return _DAR_Name; }
      set
      {
         if (_DAR_Name != value)
         {
            RegisterChange((int)PropertyNumbers.DAR_Name, value, "DAR_Name");
            _DAR_Name = value;
            SetDataChanged(true, "DAR_Name");
         }
      }
   }

   public string DAR_Descr
   {
      get { return _DAR_Descr; }
      set
      {
         if (_DAR_Descr != value)
         {
            RegisterChange((int)PropertyNumbers.DAR_Descr, value, "DAR_Descr");
            _DAR_Descr = value;
            SetDataChanged(true, "DAR_Descr");
         }
      }
   }

   public int DAR_Order
   {
      get { return _DAR_Order; }
      set
      {
         // Setting DAR_Order from 0 to 4 calls RegisterChange(4, 4, "DAR_Order") while the field
         // still reads 0, then stores 4 and calls SetDataChanged.
         if (_DAR_Order != value)
         {
            RegisterChange((int)PropertyNumbers.DAR_Order, value, "DAR_Order");
            _DAR_Order = value;
            SetDataChanged(true, "DAR_Order");
         }
      }
   }

   public bool DAR_Active
   {
      get { return _DAR_Active; }
      set
      {
         if (_DAR_Active != value)
         {
            RegisterChange((int)PropertyNumbers.DAR_Active, value, "DAR_Active");
            _DAR_Active = value;
            SetDataChanged(true, "DAR_Active");
         }
      }
   }

   protected string _DAR_Name = "";
   protected string _DAR_Descr = "";
   protected int _DAR_Order;
   /// <summary>
   /// Records start active, the same true that SerializeV2 passes as the DAR_Active default.
   /// </summary>
   protected bool _DAR_Active = true;
   protected bool _DAR_AvailableInMobileDevice=false;
   protected bool _DAR_AvailableInTerminalApp;
   
   public bool DAR_AvailableInMobileDevice
    {
        get { return _DAR_AvailableInMobileDevice; }
        set
        {
            if (_DAR_AvailableInMobileDevice != value)
            {
                _DAR_AvailableInMobileDevice = value;
            }
        }
    }

    public bool DAR_AvailableInTerminalApp
    {
        get { return _DAR_AvailableInTerminalApp; }
        set
        {
            if (_DAR_AvailableInTerminalApp != value)
            {
                _DAR_AvailableInTerminalApp = value;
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
      if (!HasChanges(method, includeAll))
         return;

      long startPosition = bs.Position;
      long itemsSerialized = bs.DataItemsSerialized;

      SerializeV2StartTable(bs);
      SerializeV2BasicTableData(bs, includeAll);

      SerializeV2Data(bs, (int)PropertyNumbers.DAR_Name, DAR_Name, "", includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAR_Descr, DAR_Descr, "", includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAR_Order, DAR_Order, 0, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DAR_Active, DAR_Active, true, includeAll);

      SerializeChanges(bs, method, os);

      SerializeV2EndTable(bs);

      // When no new data item was written, the position goes back to before the table start, so
      // the empty block is dropped.
      if (bs.DataItemsSerialized == itemsSerialized)
         bs.Position = startPosition;

      if (method == SerializeMethod.FileDiff)
         SerializedToFile = true;
   }

   /// <summary>
   /// Only the four named properties are handled, so a DAR_Id number or any other number is
   /// ignored. Data of the wrong type throws on the cast.
   /// </summary>
   protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
   {
      switch ((PropertyNumbers)propertyNumber)
      {
        case PropertyNumbers.DAR_Name:
            DAR_Name = (string)data;
            break;

        case PropertyNumbers.DAR_Descr:
            DAR_Descr = (string)data;
            break;

        case PropertyNumbers.DAR_Order:
            DAR_Order = (int)data;
            break;

        case PropertyNumbers.DAR_Active:
            DAR_Active = (bool)data;
            break;
        }
   }
   
    public override void AdjustTimes(long ticks)
   {
   }
}
