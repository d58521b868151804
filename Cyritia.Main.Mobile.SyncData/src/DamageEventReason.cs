/*
 * Links a damage event to a damage reason for syncing by holding the ids DER_DAE_Id and
 * DER_DAR_Id, with its own id in the base XXX_Id. The link setters report changes through
 * RegisterChange and SetDataChanged. SerializeV2 writes all three ids as one table block, and
 * DeserializeV2 sets them back by property number.
 */
namespace Cyritia.Main.Mobile.SyncData;

using NodaTime;

public class DamageEventReason : SyncBase
{
   public enum PropertyNumbers
   {
      DER_Id = 1,
      DER_DAE_Id = 2,
      DER_DAR_Id = 3

   }

   public override SyncBase.Tables Table
   {
      get { return Tables.DamageEventReason; }
   }

   /// <summary>
   /// Backed by the base XXX_Id, not by _DER_Id, and setting it registers no change.
   /// </summary>
   public int DER_Id
   {
      get { return XXX_Id; }
      set { XXX_Id = value; }
   }

   protected int _DER_Id;

   public int DER_DAE_Id
   {
      get { return _DER_DAE_Id; }
      set
      {
         // An equal value returns early; otherwise the change is registered before the field is
         // updated.
         if (_DER_DAE_Id != value)
         {
            RegisterChange((int)PropertyNumbers.DER_DAE_Id, value, "DER_DAE_Id");
            _DER_DAE_Id = value;
            SetDataChanged(true, "DER_DAE_Id");
         }
      }
   }

   protected int _DER_DAE_Id;

   public int DER_DAR_Id
   {
      get { return _DER_DAR_Id; }
      set
      {
         if (_DER_DAR_Id != value)
         {
            RegisterChange((int)PropertyNumbers.DER_DAR_Id, value, "DER_DAR_Id");
            _DER_DAR_Id = value;
            SetDataChanged(true, "DER_DAR_Id");
         }
      }
   }

   protected int _DER_DAR_Id;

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

      SerializeV2Data(bs, (int)PropertyNumbers.DER_Id, DER_Id, 0, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DER_DAE_Id, DER_DAE_Id, 0, includeAll);
      SerializeV2Data(bs, (int)PropertyNumbers.DER_DAR_Id, DER_DAR_Id, 0, includeAll);

      SerializeChanges(bs, method, os);

      SerializeV2EndTable(bs);

      // A block that added no data item is rewound, so nothing is left in the output for this
      // object.
      if (bs.DataItemsSerialized == itemsSerialized)
         bs.Position = startPosition;

      if (method == SerializeMethod.FileDiff)
         SerializedToFile = true;
   }

   /// <summary>
   /// Unlike DamageEvent, the id is applied here too, as DER_Id number 1. Each data must be a boxed
   /// int, or the cast throws.
   /// </summary>
   protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
   {
      switch ((PropertyNumbers)propertyNumber)
      {
         case PropertyNumbers.DER_Id:
            DER_Id = (int)data;
            break;

         case PropertyNumbers.DER_DAE_Id:
            DER_DAE_Id = (int)data;
            break;

         case PropertyNumbers.DER_DAR_Id:
            DER_DAR_Id = (int)data;
            break;
      }
   }
   
    public override void AdjustTimes(long ticks)
   {
   }
}
