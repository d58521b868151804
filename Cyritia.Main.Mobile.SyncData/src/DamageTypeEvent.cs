/*
 * Links a damage type to a damage event for syncing through DTE_DAT_Id and DTE_DAE_Id, with its
 * own id in the base XXX_Id. The link setters register changes and mark the object changed. When
 * HasChanges allows, SerializeV2 writes the id and both links as one table block, and
 * DeserializeV2 sets all three back from their property numbers.
 */
namespace Cyritia.Main.Mobile.SyncData;

using NodaTime;

public class DamageTypeEvent : SyncBase
{
   public enum PropertyNumbers
   {
      DTE_Id = 1,
      DTE_DAT_Id = 2,
      DTE_DAE_Id = 3

   }

   public override SyncBase.Tables Table
   {
      get { return Tables.DamageTypeEvent; }
   }

   /// <summary>
   /// Backed by the base XXX_Id rather than _DTE_Id, and not change-tracked.
   /// </summary>
   public int DTE_Id
   {
      get { return XXX_Id; }
      set { XXX_Id = value; }
   }

   protected int _DTE_Id;

   public int DTE_DAT_Id
   {
      get { return _DTE_DAT_Id; }
      set
      {
         if (_DTE_DAT_Id != value)
         {
            RegisterChange((int)PropertyNumbers.DTE_DAT_Id, value, "DTE_DAT_Id");
            _DTE_DAT_Id = value;
            SetDataChanged(true, "DTE_DAT_Id");
         }
      }
   }

   protected int _DTE_DAT_Id;

   public int DTE_DAE_Id
   {
      get { return _DTE_DAE_Id; }
      set
      {
         // Equal values are skipped, so only a switch to another event id is registered.
         if (_DTE_DAE_Id != value)
         {
            RegisterChange((int)PropertyNumbers.DTE_DAE_Id, value, "DTE_DAE_Id");
            _DTE_DAE_Id = value;
            SetDataChanged(true, "DTE_DAE_Id");
         }
      }
   }

   protected int _DTE_DAE_Id;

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

      // Captured so the block can be rewound if none of the writes below adds a data item.
      long startPosition = bs.Position;
      long itemsSerialized = bs.DataItemsSerialized;

      SerializeV2StartTable(bs);
      SerializeV2BasicTableData(bs, includeAll);

      SerializeV2Data(bs, (int)PropertyNumbers.DTE_Id, DTE_Id, 0, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DTE_DAT_Id, DTE_DAT_Id, 0, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DTE_DAE_Id, DTE_DAE_Id, 0, includeAll);

      SerializeChanges(bs, method, os);

      SerializeV2EndTable(bs);

      if (bs.DataItemsSerialized == itemsSerialized)
         bs.Position = startPosition;

      if (method == SerializeMethod.FileDiff)
         SerializedToFile = true;
   }

   protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
   {
      switch ((PropertyNumbers)propertyNumber)
      {
         case PropertyNumbers.DTE_Id:
            DTE_Id = (int)data;
            break;

         case PropertyNumbers.DTE_DAT_Id:
            DTE_DAT_Id = (int)data;
            break;

         // A number matching none of the cases leaves the object unchanged.
         case PropertyNumbers.DTE_DAE_Id:
            DTE_DAE_Id = (int)data;
            break;
      }
   }
   
    public override void AdjustTimes(long ticks)
   {
   }
}
