/*
 * Holds one scan damage record with two owned child lists, damage attachments and damage packages,
 * and syncs them only through the binary format, since the text Serialize and Deserialize do
 * nothing. SerializeV2 writes the children inside the parent's table block, before the parent's
 * own values. ClearChanges and GetChanges pass down to the children when asked to recurse. While a
 * stream is read, DeserializeV2GetOrCreateChildObject finds a child by key or builds a detached
 * one, and DeserializeV2AddChildObject then attaches a new one to its list; DeserializeV2 sets the
 * parent's own values through its setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyritia.Main.AdjustedTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ScanDamage : SyncBase
    {
        /// <summary>
        /// These numbers key the binary values in SerializeV2 and DeserializeV2. For all but 10 and
        /// 11, they also key the RegisterChange calls in the setters.
        /// </summary>
        public enum PropertyNumbers : int
        {
            SCD_SHI_Id = 1,
            SCD_SPA_Id = 2,
            SCD_DAT_Id = 3,
            SCD_RES_OFF_Id = 4,
            SCD_RES_Id = 5,
            SCD_VHC_OFF_Id = 6,
            SCD_VHC_Id = 7,
            SCD_Comment = 8,
            SCD_Image = 9,

            SCD_DAE_Id = 10,
            SCD_DAR_Id = 11,

            SCD_Latitude = 12,
            SCD_Longitude = 13,
        }

        protected int _SCD_SHI_Id;
        protected int _SCD_SPA_Id;
        protected int _SCD_DAT_Id;
        protected int _SCD_DAE_Id;
        protected int _SCD_DAR_Id;
        protected int _SCD_RES_OFF_Id;
        protected int _SCD_RES_Id;
        protected int _SCD_VHC_OFF_Id;
        protected int _SCD_VHC_Id;
        protected string _SCD_Comment = "";
        protected byte[] _SCD_Image;
        protected decimal _SCD_Longitude;
        protected decimal _SCD_Latitude;
        /// <summary>
        /// Both lists are created in the constructor with this record as parent, and children found
        /// or created while reading are added to them.
        /// </summary>
        public ObjectListWithParent<DamageAttachment, SyncBase> DamageAttachments;
        public ObjectListWithParent<ShipmentDamagePackage, SyncBase> DamagePackages;

        public override Tables Table { get { return Tables.ScanDamage; } }
        public ScanDamage()
        {
            DamageAttachments = new ObjectListWithParent<DamageAttachment, SyncBase>(this);
            DamagePackages = new ObjectListWithParent<ShipmentDamagePackage, SyncBase>(this);
        }
        public int SCD_Id { get { return XXX_Id; } set { XXX_Id = value; } }
        /// <summary>
        /// Each setter ignores an equal value; otherwise it registers the change under the matching
        /// property number, stores the value and marks the object changed.
        /// </summary>
        public int SCD_SHI_Id { get { return _SCD_SHI_Id; } set { if (_SCD_SHI_Id != value) { RegisterChange(1, value, "SCD_SHI_Id"); _SCD_SHI_Id = value; SetDataChanged(true, "SCD_SHI_Id"); } } }
        public int SCD_SPA_Id { get { return _SCD_SPA_Id; } set { if (_SCD_SPA_Id != value) { RegisterChange(2, value, "SCD_SPA_Id"); _SCD_SPA_Id = value; SetDataChanged(true, "SCD_SPA_Id"); } } }
        public int SCD_DAT_Id { get { return _SCD_DAT_Id; } set { if (_SCD_DAT_Id != value) { RegisterChange(3, value, "SCD_DAT_Id"); _SCD_DAT_Id = value; SetDataChanged(true, "SCD_DAT_Id"); } } }
        public int SCD_RES_OFF_Id { get { return _SCD_RES_OFF_Id; } set { if (_SCD_RES_OFF_Id != value) { RegisterChange(4, value, "SCD_RES_OFF_Id"); _SCD_RES_OFF_Id = value; SetDataChanged(true, "SCD_RES_OFF_Id"); } } }
        public int SCD_RES_Id { get { return _SCD_RES_Id; } set { if (_SCD_RES_Id != value) { RegisterChange(5, value, "SCD_RES_Id"); _SCD_RES_Id = value; SetDataChanged(true, "SCD_RES_Id"); } } }
        public int SCD_VHC_OFF_Id { get { return _SCD_VHC_OFF_Id; } set { if (_SCD_VHC_OFF_Id != value) { RegisterChange(6, value, "SCD_VHC_OFF_Id"); _SCD_VHC_OFF_Id = value; SetDataChanged(true, "SCD_VHC_OFF_Id"); } } }
        public int SCD_VHC_Id { get { return _SCD_VHC_Id; } set { if (_SCD_VHC_Id != value) { RegisterChange(7, value, "SCD_VHC_Id"); _SCD_VHC_Id = value; SetDataChanged(true, "SCD_VHC_Id"); } } }
        /// <summary>
        /// The nullable setters store null as 0, so the getter never returns null, and they skip
        /// RegisterChange. An int compared with null is always unequal, so setting null when the
        /// field is already 0 still marks the object changed while the value stays 0.
        /// </summary>
        public int? SCD_DAE_Id { get { return _SCD_DAE_Id; } set { if (_SCD_DAE_Id != value) { _SCD_DAE_Id = value ?? 0; SetDataChanged(true, "SCD_DAE_Id"); } } }
        public int? SCD_DAR_Id { get { return _SCD_DAR_Id; } set { if (_SCD_DAR_Id != value) { _SCD_DAR_Id = value ?? 0; SetDataChanged(true, "SCD_DAR_Id"); } } }
        /// <summary>
        /// Arrays are compared by reference, so assigning a new array with the same bytes counts as
        /// a change, while editing the current array in place does not.
        /// </summary>
        public byte[] SCD_Image { get { return this._SCD_Image; } set { if (_SCD_Image != value) { RegisterChange(9, value, "SCD_Image"); _SCD_Image = value; SetDataChanged(true, "SCD_Image"); } } }
        public string SCD_Comment { get { return this._SCD_Comment; } set { if (_SCD_Comment != value) { RegisterChange(8, value, "SCD_Comment"); _SCD_Comment = value; SetDataChanged(true, "SCD_Comment"); } } }

        public decimal SCD_Latitude { get { return this._SCD_Latitude; } set { if (_SCD_Latitude != value) { RegisterChange(12, value, "SCD_Latitude"); _SCD_Latitude = value; SetDataChanged(true, "SCD_Latitude"); } } }
        public decimal SCD_Longitude { get { return this._SCD_Longitude; } set { if (_SCD_Longitude != value) { RegisterChange(13, value, "SCD_Longitude"); _SCD_Longitude = value; SetDataChanged(true, "SCD_Longitude"); } } }

        public static string Serialize(SerializeMethod method)
        {
            // Skal ikke serilalizeres
            return "";
        }

        public static void Deserialize(ObjectData o, SerializeMethod method)
        {
            // Skal ikke serilalizeres
        }

        /// <summary>
        /// Writes nothing unless HasChanges is true. Children are written into the same serializer
        /// after the basic table data and before the parent's values, so the count check at the end
        /// also sees whatever the children add.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long serPos = bs.Position;
                long serObjectCount = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                foreach (DamageAttachment o in DamageAttachments) { o.SerializeV2(bs, method, includeAll, os); }
                foreach (ShipmentDamagePackage p in DamagePackages) { p.SerializeV2(bs, method, includeAll, os); }

                SerializeV2Data(bs, 1, SCD_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, 2, SCD_SPA_Id, 0, includeAll);
                SerializeV2Data(bs, 3, SCD_DAT_Id, 0, includeAll);
                SerializeV2Data(bs, 10, SCD_DAE_Id, 0, includeAll);
                SerializeV2Data(bs, 11, SCD_DAR_Id, 0, includeAll);
                SerializeV2Data(bs, 4, SCD_RES_OFF_Id, 0, includeAll);
                SerializeV2Data(bs, 5, SCD_RES_Id, 0, includeAll);
                SerializeV2Data(bs, 6, SCD_VHC_OFF_Id, 0, includeAll);
                SerializeV2Data(bs, 7, SCD_VHC_Id, 0, includeAll);
                SerializeV2Data(bs, 7, SCD_VHC_Id, 0, includeAll);
                // The image is written only for ToServer and is left out for every other method.
                if (method == SerializeMethod.ToServer)
                {
                    SerializeV2Data(bs, 9, SCD_Image, (byte[])null, includeAll);
                }

                SerializeV2Data(bs, 8, SCD_Comment, "", includeAll);
                SerializeV2Data(bs, 12, SCD_Latitude, 0m, includeAll);
                SerializeV2Data(bs, 13, SCD_Longitude, 0m, includeAll);

                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // Rewinds to the start of the block when DataItemsSerialized did not move. For
                // example, a block starting at 200 with a count of 8 that still shows 8 after
                // EndTable returns Position to 200.
                if (bs.DataItemsSerialized == serObjectCount)
                {
                    bs.Position = serPos;
                }
                if (method == SerializeMethod.FileDiff) { SerializedToFile = true; }
            }
        }

        /// <summary>
        /// Values pass through the setters, so most register a change, while the two nullable ids
        /// only mark data changed. Casts are direct, so a boxed value of another type throws
        /// InvalidCastException. Unknown numbers are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SCD_SHI_Id: SCD_SHI_Id = (int)data; break;
                case PropertyNumbers.SCD_SPA_Id: SCD_SPA_Id = (int)data; break;
                case PropertyNumbers.SCD_DAT_Id: SCD_DAT_Id = (int)data; break;
                case PropertyNumbers.SCD_DAE_Id: SCD_DAE_Id = (int)data; break;
                case PropertyNumbers.SCD_DAR_Id: SCD_DAR_Id = (int)data; break;
                case PropertyNumbers.SCD_RES_OFF_Id: SCD_RES_OFF_Id = (int)data; break;
                case PropertyNumbers.SCD_RES_Id: SCD_RES_Id = (int)data; break;
                case PropertyNumbers.SCD_VHC_OFF_Id: SCD_VHC_OFF_Id = (int)data; break;
                case PropertyNumbers.SCD_VHC_Id: SCD_VHC_Id = (int)data; break;
                case PropertyNumbers.SCD_Image: SCD_Image = (byte[])data; break;
                case PropertyNumbers.SCD_Comment: SCD_Comment = (string)data; break;
                case PropertyNumbers.SCD_Latitude: SCD_Latitude = (decimal)data; break;
                case PropertyNumbers.SCD_Longitude: SCD_Longitude = (decimal)data; break;
                default: return;
            }
        }

        /// <summary>
        /// Clears this record's own changes first, then, when recursive, those of each attachment
        /// and each package with the same type.
        /// </summary>
        public override void ClearChanges(TypeOfClearChanges type, bool recursive)
        {
            base.ClearChanges(type, recursive);
            if (recursive)
            {
                foreach (DamageAttachment a in DamageAttachments) { a.ClearChanges(type, recursive); }
                foreach (ShipmentDamagePackage p in DamagePackages) { p.ClearChanges(type, recursive); }
            }
        }

        /// <summary>
        /// The record's own changes come first, then all attachment changes, then all package
        /// changes. Without recursion only the record's own changes are returned.
        /// </summary>
        public override List<DataChange> GetChanges(TypeOfChanges type, bool recursive)
        {
            List<DataChange> list = new List<DataChange>();
            list.AddRange(base.GetChanges(type, recursive));
            if (recursive)
            {
                foreach (DamageAttachment a in DamageAttachments) { list.AddRange(a.GetChanges(type, recursive)); }
                foreach (ShipmentDamagePackage p in DamagePackages) { list.AddRange(p.GetChanges(type, recursive)); }
            }
            return list;
        }

        /// <summary>
        /// For the two child tables, an existing child with the key is returned and Exists is set
        /// to true. Otherwise a new child is made through ObjectCreator.InjectedObjectOrDefault,
        /// given the key's identity and the passed ACD ids, and returned with Exists false without
        /// being added to any list. Other tables yield null.
        /// </summary>
        protected override SyncBase DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
        {
            switch (tableData.Table)
            {
                case Tables.DamageAttachment:
                    if (DamageAttachments.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return DamageAttachments[tableData.Key];
                    }
                    tableData.Exists = false;
                    DamageAttachment da = ObjectCreator.InjectedObjectOrDefault.CreateDamageAttachmentObject();
                    da.SetIdentityFromKey(tableData.Key);
                    da.DAA_ACD_OFF_Id = ACD_OFF_Id;
                    da.DAA_ACD_Id = ACD_Id;
                    return da;

                case Tables.ShipmentDamagePackage:
                    if (DamagePackages.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return DamagePackages[tableData.Key];
                    }
                    tableData.Exists = false;
                    ShipmentDamagePackage sdp = ObjectCreator.InjectedObjectOrDefault.CreateShipmentDamagePackageObject();
                    sdp.SetIdentityFromKey(tableData.Key);
                    sdp.SDP_ACD_OFF_Id = ACD_OFF_Id;
                    sdp.SDP_ACD_Id = ACD_Id;
                    return sdp;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true at once for a child that already exists. Otherwise a DamageAttachment or
        /// ShipmentDamagePackage is added to its list, Exists is set and the method returns false.
        /// Any other type is left unattached and also returns false.
        /// </summary>
        protected override bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes)
        {
            if (tableData.Exists) { return true; }
            if (syncObject is DamageAttachment)
            {
                DamageAttachment a = syncObject as DamageAttachment;
                DamageAttachments.Add(a);
                tableData.Exists = true;
            }
            if (syncObject is ShipmentDamagePackage)
            {
                ShipmentDamagePackage p = syncObject as ShipmentDamagePackage;
                DamagePackages.Add(p);
                tableData.Exists = true;
            }
            return false;
        }

        /// <summary>
        /// This record has no DateTime values, so nothing is shifted, and the children are not
        /// visited.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }
    }
}
