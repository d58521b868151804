/*
 * Holds one shipment package for sync and tracks which of its values have changed. Most setters
 * skip equal values, call RegisterChange with the property's number while the old value is still
 * in the field, and then flag the object with SetDataChanged. There are two wire formats. The text
 * format (Serialize/Deserialize) is keyed by letter codes A–U, and the binary format
 * (SerializeV2/DeserializeV2) is keyed by PropertyNumbers. Deserialize writes backing fields
 * directly and so registers no changes, while DeserializeV2 goes through the setters. Scan status
 * is cached in _scanned and computed by the virtual GetScanStatus only after ClearScanStatusCache
 * has emptied the cache.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyritia.Main.AdjustedTime;

using Cyritia.Main.Utility;

using System.Linq;

namespace Cyritia.Main.Mobile.SyncData
{
	#pragma warning disable 1591

	public class ShipmentPackage : SyncBase, IShipmentParent
	{
		#region declarations
		/// <summary>
		/// These two ids have no property number, appear in neither serializer, and their setters
		/// only call SetDataChanged, so a change here is never registered with RegisterChange.
		/// </summary>
		protected int _SPA_ACD_OFF_Id;
		protected int _SPA_ACD_Id;
		protected int _SPA_SHI_Id;
		/// <summary>
		/// A new object starts with quantity 0, but Deserialize resets it to 1 before reading
		/// fields, so a text record without an "L" field gives quantity 1.
		/// </summary>
		protected int _SPA_Quantity;
		protected decimal _SPA_Weight;
		protected decimal _SPA_Volume;
		protected decimal _SPA_LoadMeter;
		protected decimal _SPA_Area;
		protected decimal _SPA_Width;
		protected decimal _SPA_Height;
		protected decimal _SPA_Depth;
		protected decimal _SPA_ExtraDimension1;
		protected decimal _SPA_ExtraDimension2;
		protected decimal _SPA_ExtraDimension3;
		protected decimal _SPA_ExtraDimension4;
		protected decimal _SPA_ExtraDimension5;
		/// <summary>
		/// Both flags start false, matching the false default passed to SerializeV2Data and the
		/// reset value in Deserialize.
		/// </summary>
		protected bool _SPA_Revoked;
		protected bool _SPA_Abandoned;
		/// <summary>
		/// Only the binary format carries this id, as property 30; the text format neither writes
		/// nor resets it.
		/// </summary>
		protected int _SPA_LCA_Id;
		/// <summary>
		/// String fields start as "" rather than null, matching the "" default passed to
		/// SerializeV2Data, so GetStringValueFromKey returns "" rather than null for an untouched
		/// object.
		/// </summary>
		protected string _SPA_ExtraId1 = "";
		protected string _SPA_ExtraId2 = "";
		protected string _SPA_ExtraId3 = "";
		protected string _SPA_ExtraId4 = "";
		protected string _SPA_ExtraId5 = "";
		protected string _SPA_Text = "";
		protected string _SPA_PackageType = "";
		protected string _SPA_GoodsType = "";
		protected string _SPA_PackageId = "";
		protected string _SPA_ExternalId = "";
		protected string _SPA_ExternalIdRequest = "";
		protected string _SPA_AlertMessage = "";
		protected string _SPA_Guid = "";
		/// <summary>
		/// Public list created empty with the object; no method in this class reads or fills it.
		/// </summary>
		public List<ShipmentPackageScan> PackageScans = new List<ShipmentPackageScan>();

		#endregion
		/// <summary>
		/// These numbers are the keys passed to RegisterChange and SerializeV2Data and switched on
		/// in DeserializeV2, so a number changed in one place must be changed in all three. Numbers
		/// were added out of field order: Area is 24, but it is written right after LoadMeter (5).
		/// </summary>
		public enum PropertyNumbers
		{
			SPA_SHI_Id = 1,
			SPA_Quantity = 2,
			SPA_Weight = 3,
			SPA_Volume = 4,
			SPA_LoadMeter = 5,
			SPA_Width = 6,
			SPA_Height = 7,
			SPA_Depth = 8,
			SPA_ExtraDimension1 = 9,
			SPA_ExtraDimension2 = 10,
			SPA_ExtraDimension3 = 11,
			SPA_ExtraDimension4 = 12,
			SPA_ExtraDimension5 = 13,
			SPA_Text = 14,
			SPA_PackageType = 15,
			SPA_GoodsType = 16,
			SPA_PackageId = 17,
			SPA_Revoked = 18,
			SPA_ExternalId = 19,
            SPA_Abandoned = 20,
            SPA_ExternalIdRequest = 21,
			SPA_AlertMessage = 22,
			SPA_Guid = 23,
			SPA_Area = 24,
			SPA_ExtraId1 = 25,
			SPA_ExtraId2 = 26,
			SPA_ExtraId3 = 27,
			SPA_ExtraId4 = 28,
			SPA_ExtraId5 = 29,
			SPA_LCA_Id = 30,
		}

        /// <summary>
        /// Has the package been scanned?
        /// </summary>
        private bool? _scanned = false;

		/// <summary>
		/// Tells the base sync logic which table this object belongs to.
		/// </summary>
		public override SyncBase.Tables Table
        {
            get { return SyncBase.Tables.ShipmentPackage; }
        }

        /// <summary>
        /// The shipment that this package belongs to.
        /// </summary>
        public Shipment Shipment { get; set; }

        #region Properties
        /// <summary>
        /// Stores the id in the base XXX_Id, with no equality check or change registration in this
        /// setter.
        /// </summary>
        public int SPA_Id { get { return this.XXX_Id; } set { this.XXX_Id = value; } }
        public int SPA_SHI_Id
        {
            get { return _SPA_SHI_Id; }
            // The pattern shared by the tracked setters is compare, then RegisterChange, then
            // assign, then SetDataChanged. Assigning an equal value does nothing, and
            // RegisterChange runs before the field is overwritten.
            set { if (_SPA_SHI_Id != value) { RegisterChange(1, value, "SPA_SHI_Id"); _SPA_SHI_Id = value; SetDataChanged(true, "SPA_SHI_Id"); } }
        }
        public int SPA_ACD_OFF_Id
        {
            get { return _SPA_ACD_OFF_Id; }
            // Unlike the numbered properties, this setter only flags the data as changed and
            // records no property number.
            set { if (_SPA_ACD_OFF_Id != value) { _SPA_ACD_OFF_Id = value; SetDataChanged(true, "SPA_ACD_OFF_Id"); } }
        }
        public int SPA_ACD_Id
        {
            get { return _SPA_ACD_Id; }
            set { if (_SPA_ACD_Id != value) { _SPA_ACD_Id = value; SetDataChanged(true, "SPA_ACD_Id"); } }
        }
        public int SPA_Quantity
        {
            get { return _SPA_Quantity; }
            // Registered as property 2, the same key that SerializeV2Data and DeserializeV2 use
            // for quantity.
            set { if (_SPA_Quantity != value) { RegisterChange(2, value, "SPA_Quantity"); _SPA_Quantity = value; SetDataChanged(true, "SPA_Quantity"); } }
        }
        public decimal SPA_Weight
        {
            get { return _SPA_Weight; }
            set { if (_SPA_Weight != value) { RegisterChange(3, value, "SPA_Weight"); _SPA_Weight = value; SetDataChanged(true, "SPA_Weight"); } }
        }
        public decimal SPA_Volume
        {
            get { return _SPA_Volume; }
            set { if (_SPA_Volume != value) { RegisterChange(4, value, "SPA_Volume"); _SPA_Volume = value; SetDataChanged(true, "SPA_Volume"); } }
        }
        public decimal SPA_LoadMeter
        {
            get { return _SPA_LoadMeter; }
            set { if (_SPA_LoadMeter != value) { RegisterChange(5, value, "SPA_LoadMeter"); _SPA_LoadMeter = value; SetDataChanged(true, "SPA_LoadMeter"); } }
        }
        public decimal SPA_Area
        {
            get { return _SPA_Area; }
            // Registered as 24, not next to LoadMeter's 5, because of the enum's numbering.
            set { if (_SPA_Area != value) { RegisterChange(24, value, "SPA_Area"); _SPA_Area = value; SetDataChanged(true, "SPA_Area"); } }
        }
        public decimal SPA_Width
        {
            get { return _SPA_Width; }
            set { if (_SPA_Width != value) { RegisterChange(6, value, "SPA_Width"); _SPA_Width = value; SetDataChanged(true, "SPA_Width"); } }
        }        
        public decimal SPA_Height
        {
            get { return _SPA_Height; }
            set { if (_SPA_Height != value) { RegisterChange(7, value, "SPA_Height"); _SPA_Height = value; SetDataChanged(true, "SPA_Height"); } }
        }
        public decimal SPA_Depth
        {
            get { return _SPA_Depth; }
            set { if (_SPA_Depth != value) { RegisterChange(8, value, "SPA_Depth"); _SPA_Depth = value; SetDataChanged(true, "SPA_Depth"); } }
        }
        public decimal SPA_ExtraDimension1
        {
            get { return _SPA_ExtraDimension1; }
            set { if (_SPA_ExtraDimension1 != value) { RegisterChange(9, value, "SPA_ExtraDimension1"); _SPA_ExtraDimension1 = value; SetDataChanged(true, "SPA_ExtraDimension1"); } }
        }
        public decimal SPA_ExtraDimension2
        {
            get { return _SPA_ExtraDimension2; }
            set { if (_SPA_ExtraDimension2 != value) { RegisterChange(10, value, "SPA_ExtraDimension2"); _SPA_ExtraDimension2 = value; SetDataChanged(true, "SPA_ExtraDimension2"); } }
        }
        public decimal SPA_ExtraDimension3
        {
            get { return _SPA_ExtraDimension3; }
            set { if (_SPA_ExtraDimension3 != value) { RegisterChange(11, value, "SPA_ExtraDimension3"); _SPA_ExtraDimension3 = value; SetDataChanged(true, "SPA_ExtraDimension3"); } }
        }
        public decimal SPA_ExtraDimension4
        {
            get { return _SPA_ExtraDimension4; }
            set { if (_SPA_ExtraDimension4 != value) { RegisterChange(12, value, "SPA_ExtraDimension4"); _SPA_ExtraDimension4 = value; SetDataChanged(true, "SPA_ExtraDimension4"); } }
        }
        public decimal SPA_ExtraDimension5
        {
            get { return _SPA_ExtraDimension5; }
            set { if (_SPA_ExtraDimension5 != value) { RegisterChange(13, value, "SPA_ExtraDimension5"); _SPA_ExtraDimension5 = value; SetDataChanged(true, "SPA_ExtraDimension5"); } }
        }
        public string SPA_ExtraId1
        {
            get { return _SPA_ExtraId1; }
            // String != compares by value, so assigning equal text is a no-op, but null and "" are
            // different and assigning null to "" registers a change.
            set { if (_SPA_ExtraId1 != value) { RegisterChange(25, value, "SPA_ExtraId1"); _SPA_ExtraId1 = value; SetDataChanged(true, "SPA_ExtraId1"); } }
        }
        public string SPA_ExtraId2
        {
            get { return _SPA_ExtraId2; }
            set { if (_SPA_ExtraId2 != value) { RegisterChange(26, value, "SPA_ExtraId2"); _SPA_ExtraId2 = value; SetDataChanged(true, "SPA_ExtraId2"); } }
        }
        public string SPA_ExtraId3
        {
            get { return _SPA_ExtraId3; }
            set { if (_SPA_ExtraId3 != value) { RegisterChange(27, value, "SPA_ExtraId3"); _SPA_ExtraId3 = value; SetDataChanged(true, "SPA_ExtraId3"); } }
        }
        public string SPA_ExtraId4
        {
            get { return _SPA_ExtraId4; }
            set { if (_SPA_ExtraId4 != value) { RegisterChange(28, value, "SPA_ExtraId4"); _SPA_ExtraId4 = value; SetDataChanged(true, "SPA_ExtraId4"); } }
        }
        public string SPA_ExtraId5
        {
            get { return _SPA_ExtraId5; }
            set { if (_SPA_ExtraId5 != value) { RegisterChange(29, value, "SPA_ExtraId5"); _SPA_ExtraId5 = value; SetDataChanged(true, "SPA_ExtraId5"); } }
        }
        public string SPA_Text
        {
            get { return _SPA_Text; }
            set { if (_SPA_Text != value) { RegisterChange(14, value, "SPA_Text"); _SPA_Text = value; SetDataChanged(true, "SPA_Text"); } }
        }
        public string SPA_PackageType
        {
            get { return _SPA_PackageType; }
            set { if (_SPA_PackageType != value) { RegisterChange(15, value, "SPA_PackageType"); _SPA_PackageType = value; SetDataChanged(true, "SPA_PackageType"); } }
        }
        public string SPA_GoodsType
        {
            get { return _SPA_GoodsType; }
            set { if (_SPA_GoodsType != value) { RegisterChange(16, value, "SPA_GoodsType"); _SPA_GoodsType = value; SetDataChanged(true, "SPA_GoodsType"); } }
        }
        public string SPA_PackageId
        {
            get { return _SPA_PackageId; }
            set { if (_SPA_PackageId != value) { RegisterChange(17, value, "SPA_PackageId"); _SPA_PackageId = value; SetDataChanged(true, "SPA_PackageId"); } }
        }
        public bool SPA_Revoked
        {
            get { return _SPA_Revoked; }
            // Revoked and Abandoned are numbered 18 and 20, with ExternalId as 19 between them.
            set { if (_SPA_Revoked != value) { RegisterChange(18, value, "SPA_Revoked"); _SPA_Revoked = value; SetDataChanged(true, "SPA_Revoked"); } }
        }
        public bool SPA_Abandoned
        {
            get { return _SPA_Abandoned; }
            set { if (_SPA_Abandoned != value) { RegisterChange(20, value, "SPA_Abandoned"); _SPA_Abandoned = value; SetDataChanged(true, "SPA_Abandoned"); } }
        }
        public string SPA_ExternalId
        {
            get { return _SPA_ExternalId; }
            set { if (_SPA_ExternalId != value) { RegisterChange(19, value, "SPA_ExternalId"); _SPA_ExternalId = value; SetDataChanged(true, "SPA_ExternalId"); } }
        }
        public string SPA_ExternalIdRequest
        {
            get { return _SPA_ExternalIdRequest; }
            set { if (_SPA_ExternalIdRequest != value) { RegisterChange(21, value, "SPA_ExternalIdRequest"); _SPA_ExternalIdRequest = value; SetDataChanged(true, "SPA_ExternalIdRequest"); } }
        }
        public string SPA_AlertMessage
        {
            get { return _SPA_AlertMessage; }
            set { if (_SPA_AlertMessage != value) { RegisterChange(22, value, "SPA_AlertMessage"); _SPA_AlertMessage = value; SetDataChanged(true, "SPA_AlertMessage"); } }
        }
        public string SPA_Guid
        {
            get { return _SPA_Guid; }
            set { if (_SPA_Guid != value) { RegisterChange(23, value, "SPA_Guid"); _SPA_Guid = value; SetDataChanged(true, "SPA_Guid"); } }
        }
        public int SPA_LCA_Id
        {
            get { return _SPA_LCA_Id; }
            // Uses the literal 30, which equals PropertyNumbers.SPA_LCA_Id.
            set { if (_SPA_LCA_Id != value) { RegisterChange(30, value, "SPA_LCA_Id"); _SPA_LCA_Id = value; SetDataChanged(true, "SPA_LCA_Id"); } }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Builds the text record for this package, or returns "" to skip it. Only fields A–U are
        /// written; Area, the ExtraIds, ExternalIdRequest, AlertMessage, Guid and LCA_Id are absent
        /// from this format.
        /// </summary>
        public string Serialize(SerializeMethod method)
		{
            // For example, an object with Response and SyncRequired both false returns "" for
            // ToServer, but still writes a full record for File.
            if(!Response && !SyncRequired && method != SerializeMethod.File)
            {// Do not include information that was included on line of data from MOX, unless writing everything to a file.
                return "";
            }
            else if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
            {// Data has already been serialized within a defined period.
                return "";
            }

            StringBuilder sb = new StringBuilder();
			SyncBase.StartObject(sb, "SPA");//SYNC_SHIPMENT_PACKAGE
			// The id is written even when no fields follow, so the receiver can still match the
			// object.
			SerializeId(sb);

			// Fields are added only when the object holds data or the target is a file; otherwise
			// the record has just the object tag and the id.
			if (ContainsData || method == SerializeMethod.File)
			{
				SyncBase.AddField(sb, "A", this.SPA_SHI_Id); //SYNC_SHIPMENT_ID
				// Decimals go through the instance AddField, while ints, strings and bools use the
				// static SyncBase.AddField.
				this.AddField(sb, "B", this.SPA_Weight);	//SYNC_SHIPMENT_WEIGHT
				this.AddField(sb, "C", this.SPA_Volume);	//SYNC_SHIPMENT_VOLUME
				this.AddField(sb, "D", this.SPA_Width); //SYNC_SHIPMENT_PACKAGE_WIDTH
				this.AddField(sb, "E", this.SPA_Height);	//SYNC_SHIPMENT_PACKAGE_HEIGHT
				this.AddField(sb, "F", this.SPA_Depth);//SYNC_SHIPMENT_PACKAGE_DEPTH
				SyncBase.AddField(sb, "G", this.SPA_Text); //SYNC_PACKAGE_TEXT
				SyncBase.AddField(sb, "H", this.SPA_PackageId); //SYNC_PACKAGE_ID
				SyncBase.AddField(sb, "I", this.SPA_Revoked);	//SYNC_SHIPMENT_PACKAGE_REVOKED
				SyncBase.AddField(sb, "K", SPA_ExternalId); //SYNC_SHIPMENT_PACKAGE_EXTERNAL_ID
				SyncBase.AddField(sb, "L", this.SPA_Quantity);	//SYNC_SHIPMENT_PACKAGE_QTY
				this.AddField(sb, "M", this.SPA_LoadMeter);	//SYNC_SHIPMENT_PACKAGE_LDM
				this.AddField(sb, "N", this.SPA_ExtraDimension1);   //SYNC_SHIPMENT_PACKAGE_EXTRA_DIM_1
				this.AddField(sb, "O", this.SPA_ExtraDimension2);   //SYNC_SHIPMENT_PACKAGE_EXTRA_DIM_2
				this.AddField(sb, "P", this.SPA_ExtraDimension3);   //SYNC_SHIPMENT_PACKAGE_EXTRA_DIM_3
				this.AddField(sb, "Q", this.SPA_ExtraDimension4);   //SYNC_SHIPMENT_PACKAGE_EXTRA_DIM_4
				this.AddField(sb, "R", this.SPA_ExtraDimension5);   //SYNC_SHIPMENT_PACKAGE_EXTRA_DIM_5
				SyncBase.AddField(sb, "S", this.SPA_PackageType);   //SYNC_SHIPMENT_PACKAGE_TYPE
				SyncBase.AddField(sb, "T", this.SPA_GoodsType); //SYNC_SHIPMENT_PACKAGE_GOODS_TYPE
                // U is the last code; Deserialize must read the same letter for each field.
                SyncBase.AddField(sb, "U", this.SPA_Abandoned);   //SYNC_SHIPMENT_PACKAGE_ABANDONED
            }
			SyncBase.EndObject(sb);
			return sb.ToString();
		}

        /// <summary>
        /// Reads a text record made by Serialize. Every call increments _totalDeserializeItemCount,
        /// but only records that contain data increment _deserializeItemCount and touch the fields.
        /// </summary>
        public void Deserialize(SyncBase.ObjectData o, SerializeMethod method)
		{
			_totalDeserializeItemCount++;
			this.DeserializeId(o, method);
			if (ContainsData)
			{
				_deserializeItemCount++;
				// Fields are reset before reading so that codes missing from the record do not
				// keep stale values. Quantity resets to 1, and the rest reset to 0, "" or false.
				// The backing fields are written directly, so no change is registered.
				_SPA_SHI_Id = 0;
				_SPA_Quantity =  1;
				_SPA_Weight = 0;
				_SPA_Volume = 0;
				_SPA_LoadMeter = 0;
				_SPA_Width=0;
				_SPA_Height=0;
				_SPA_Depth=0;
				_SPA_ExtraDimension1 = 0;
				_SPA_ExtraDimension2 = 0;
				_SPA_ExtraDimension3 = 0;
				_SPA_ExtraDimension4 = 0;
				_SPA_ExtraDimension5 = 0;
				_SPA_Text ="";
				_SPA_PackageType ="";
				_SPA_GoodsType ="";
				_SPA_PackageId ="";
				_SPA_ExternalId = "";
				_SPA_Revoked = false;
                _SPA_Abandoned = false;
				// Unknown codes fall through the switch and are ignored. If a code appears twice,
				// the later value wins because fields are read in order.
				foreach (SyncBase.FieldData field in o.Fields)
				{
					switch (field.Code)
					{
						case "A": _SPA_SHI_Id = SyncBase.GetInt(field.Value); break;
						case "B": _SPA_Weight = this.GetDecimal(field.Value); break;
						case "C": this._SPA_Volume = this.GetDecimal(field.Value); break;
						case "D": this._SPA_Width = this.GetDecimal(field.Value); break;
						case "E": this._SPA_Height=this.GetDecimal(field.Value); break;
						case "F": this._SPA_Depth = this.GetDecimal(field.Value); break;
						case "G": _SPA_Text = field.Value; break;
						case "H": _SPA_PackageId = field.Value; break;
						case "I": this._SPA_Revoked = SyncBase.GetBool(field.Value); break;
						case "K": this._SPA_ExternalId = field.Value; break;
						case "L": _SPA_Quantity = SyncBase.GetInt(field.Value); break;
						case "M": _SPA_LoadMeter = GetDecimal(field.Value); break;
	                    case "N": _SPA_ExtraDimension1 = this.GetDecimal(field.Value); break;
	                    case "O": _SPA_ExtraDimension2 = this.GetDecimal(field.Value); break;
	                    case "P": _SPA_ExtraDimension3 = this.GetDecimal(field.Value); break;
	                    case "Q": _SPA_ExtraDimension4 = this.GetDecimal(field.Value); break;
	                    case "R": _SPA_ExtraDimension5 = this.GetDecimal(field.Value); break;
						case "S": this._SPA_PackageType = field.Value; break;
						case "T": this._SPA_GoodsType = field.Value; break;
	                    case "U": this._SPA_Abandoned = SyncBase.GetBool(field.Value); break;
	                }
				}
			}
			// For a response, SyncRequired is cleared even when the record carried no data.
			if (this.Response)
			{
				SyncRequired = false;
			}
		}

        /// <summary>
        /// Writes this package to the binary stream, but only if HasChanges returns true for this
        /// method and includeAll. Each SerializeV2Data call pairs a property number with its value
        /// and a default equal to the field's initial value.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The position and item count are saved before writing so an empty table can be
                // discarded afterwards.
                long posStart = bs.Position;
                long changesStart = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                //CORE
                SerializeV2Data(bs, 1, SPA_SHI_Id, 0, includeAll);
                // The write order here differs from the number order (Area, 24, comes after 5), so
                // readers must go by number, not by position.
                SerializeV2Data(bs, 2, SPA_Quantity, 0, includeAll);
                SerializeV2Data(bs, 3, SPA_Weight, 0, includeAll);
                SerializeV2Data(bs, 4, SPA_Volume, 0, includeAll);
                SerializeV2Data(bs, 5, SPA_LoadMeter, 0, includeAll);
                SerializeV2Data(bs, 24, SPA_Area, 0, includeAll);
                SerializeV2Data(bs, 6, SPA_Width, 0, includeAll);
                SerializeV2Data(bs, 7, SPA_Height, 0, includeAll);
                SerializeV2Data(bs, 8, SPA_Depth, 0, includeAll);
                SerializeV2Data(bs, 9, SPA_ExtraDimension1, 0, includeAll);
                SerializeV2Data(bs, 10, SPA_ExtraDimension2, 0, includeAll);
                SerializeV2Data(bs, 11, SPA_ExtraDimension3, 0, includeAll);
                SerializeV2Data(bs, 12, SPA_ExtraDimension4, 0, includeAll);
                SerializeV2Data(bs, 13, SPA_ExtraDimension5, 0, includeAll);
                SerializeV2Data(bs, 25, SPA_ExtraId1, "", includeAll);
                SerializeV2Data(bs, 26, SPA_ExtraId2, "", includeAll);
                SerializeV2Data(bs, 27, SPA_ExtraId3, "", includeAll);
                SerializeV2Data(bs, 28, SPA_ExtraId4, "", includeAll);
                SerializeV2Data(bs, 29, SPA_ExtraId5, "", includeAll);
                SerializeV2Data(bs, 14, SPA_Text, "", includeAll);
                SerializeV2Data(bs, 15, SPA_PackageType, "", includeAll);
                SerializeV2Data(bs, 16, SPA_GoodsType, "", includeAll);
                SerializeV2Data(bs, 17, SPA_PackageId, "", includeAll);
                SerializeV2Data(bs, 18, SPA_Revoked, false, includeAll);
                SerializeV2Data(bs, 20, SPA_Abandoned, false, includeAll);
                SerializeV2Data(bs, 19, SPA_ExternalId, "", includeAll);
                SerializeV2Data(bs, 21, SPA_ExternalIdRequest, "", includeAll);
                SerializeV2Data(bs, 22, SPA_AlertMessage, "", includeAll);
                SerializeV2Data(bs, 23, SPA_Guid, "", includeAll);
                // Same as the literal 30 used in the SPA_LCA_Id setter.
                SerializeV2Data(bs, (int)PropertyNumbers.SPA_LCA_Id, SPA_LCA_Id, 0, includeAll);

                // Pending changes are written inside the table, after all the property values and
                // before the end marker.
                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // If no data item was counted after the start position, the stream position is
                // rewound so that later writes overwrite the start and end markers just written.
                // For example, with 10 items before and 10 after, the table is dropped.
                if (bs.DataItemsSerialized == changesStart)
                    bs.Position = posStart;
                // For FileDiff this flag is set whenever this branch runs, including when the
                // table was rewound.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        /// <summary>
        /// Applies one binary value through the public setters, so each differing value is
        /// registered with RegisterChange and flagged with SetDataChanged. The casts unbox, so data
        /// must be the exact boxed type: a boxed long for SPA_SHI_Id throws InvalidCastException.
        /// Unknown numbers are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                //CORE
                case PropertyNumbers.SPA_SHI_Id: this.SPA_SHI_Id = (int)data; break;
                // Quantity is not reset to 1 here, unlike in the text Deserialize; an unsent
                // quantity keeps its current value.
                case PropertyNumbers.SPA_Quantity: this.SPA_Quantity = (int)data; break;
                case PropertyNumbers.SPA_Weight: this.SPA_Weight = (decimal)data; break;
                case PropertyNumbers.SPA_Volume: this.SPA_Volume = (decimal)data; break;
                case PropertyNumbers.SPA_LoadMeter: this.SPA_LoadMeter = (decimal)data; break;
                case PropertyNumbers.SPA_Area: this.SPA_Area = (decimal)data; break;
                case PropertyNumbers.SPA_Width: this.SPA_Width = (decimal)data; break;
                case PropertyNumbers.SPA_Height: this.SPA_Height = (decimal)data; break;
                case PropertyNumbers.SPA_Depth: this.SPA_Depth = (decimal)data; break;
                case PropertyNumbers.SPA_ExtraDimension1: this.SPA_ExtraDimension1 = (decimal)data; break;
                case PropertyNumbers.SPA_ExtraDimension2: this.SPA_ExtraDimension2 = (decimal)data; break;
                case PropertyNumbers.SPA_ExtraDimension3: this.SPA_ExtraDimension3 = (decimal)data; break;
                case PropertyNumbers.SPA_ExtraDimension4: this.SPA_ExtraDimension4 = (decimal)data; break;
                case PropertyNumbers.SPA_ExtraDimension5: this.SPA_ExtraDimension5 = (decimal)data; break;
                // A null string passes the cast and then differs from "", so it is registered as a
                // change.
                case PropertyNumbers.SPA_ExtraId1: this.SPA_ExtraId1 = (string)data; break;
                case PropertyNumbers.SPA_ExtraId2: this.SPA_ExtraId2 = (string)data; break;
                case PropertyNumbers.SPA_ExtraId3: this.SPA_ExtraId3 = (string)data; break;
                case PropertyNumbers.SPA_ExtraId4: this.SPA_ExtraId4 = (string)data; break;
                case PropertyNumbers.SPA_ExtraId5: this.SPA_ExtraId5 = (string)data; break;
                case PropertyNumbers.SPA_Text: this.SPA_Text = (string)data; break;
                case PropertyNumbers.SPA_PackageType: this.SPA_PackageType = (string)data; break;
                case PropertyNumbers.SPA_GoodsType: this.SPA_GoodsType = (string)data; break;
                case PropertyNumbers.SPA_PackageId: this.SPA_PackageId = (string)data; break;
                case PropertyNumbers.SPA_Revoked: this.SPA_Revoked = (bool)data; break;
                case PropertyNumbers.SPA_Abandoned: this.SPA_Abandoned = (bool)data; break;
                case PropertyNumbers.SPA_ExternalId: this.SPA_ExternalId = (string)data; break;
                case PropertyNumbers.SPA_ExternalIdRequest: this.SPA_ExternalIdRequest = (string)data; break;
                case PropertyNumbers.SPA_AlertMessage: this.SPA_AlertMessage = (string)data; break;
                case PropertyNumbers.SPA_Guid: this.SPA_Guid = (string)data; break;
                case PropertyNumbers.SPA_LCA_Id: this.SPA_LCA_Id = (int)data; break;
            }
        }
        #endregion




        /// <summary>
        /// SPA rejected?
        /// </summary>        
        public bool SPA_SCA_Rejected(DataContainer dataContainer)
        {
            // Only packages without an external id (null, empty or whitespace) can be rejected.
            // Packages that have one always return false.
            if (String.IsNullOrWhiteSpace(_SPA_ExternalId))
            {
                // Returns true at the first handled ShipmentChange whose SCH_PAC_Id equals this
                // package's SPA_Id, and false if none matches or the list is empty.
                foreach (ShipmentChange o in dataContainer.ShipmentChanges)
                {
                    if (o.SCH_Handled && o.SCH_PAC_Id == this.SPA_Id) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Has the package been scanned?
        /// </summary>
        public bool Scanned
        {
            // _scanned starts as false rather than null, so GetScanStatus is not consulted until
            // ClearScanStatusCache has set the cache to null.
            get
            {
                if (!this._scanned.HasValue)
                    this._scanned = this.GetScanStatus();
                // Once computed, the value stays cached until the next clear.
                return this._scanned.GetValueOrDefault(false);
            }
        }

        /// <summary>
        /// Get Scanned status.
        /// </summary>
        public virtual bool GetScanStatus() { return false; }

        /// <summary>
        /// Clear Scan Cache
        /// </summary>
        public void ClearScanStatusCache(bool recurse)
        {
            // Emptying the cache makes the next Scanned read call GetScanStatus again.
            this._scanned = null;
            // With recurse, the parent shipment's cache is cleared too, passing false; with no
            // Shipment set, only this package is cleared.
            if (recurse && this.Shipment != null)
                this.Shipment.ClearScanStatusCache(false);
        }
        /// <summary>
        /// Overrides the base time adjustment with a no-op; this class has no time fields to shift.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
            return;
        }

		/// <summary>
		/// Returns a display string for a property name, matched with nameof so renames stay in
		/// step. Numeric values go through TypeUtils, with decimals using the two-decimal
		/// formatter, and strings come straight from their backing fields. Keys not listed, such as
		/// SPA_SHI_Id, SPA_Revoked, SPA_ExternalId, SPA_Guid or SPA_LCA_Id, return "".
		/// </summary>
		public string GetStringValueFromKey(string key)
		{
			switch (key)
			{
				case nameof(SPA_Quantity):
					// Reads the backing field, whereas the decimal cases below read the
					// properties; both give the same value.
					return TypeUtils.CheckForNullIntegerStr(_SPA_Quantity);
				case nameof(SPA_Weight):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_Weight);
				case nameof(SPA_Volume):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_Volume);
				case nameof(SPA_LoadMeter):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_LoadMeter);
				case nameof(SPA_Area):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_Area);
				case nameof(SPA_Width):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_Width);
				case nameof(SPA_Height):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_Height);
				case nameof(SPA_Depth):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_Depth);
				case nameof(SPA_ExtraDimension1):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_ExtraDimension1);
				case nameof(SPA_ExtraDimension2):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_ExtraDimension2);
				case nameof(SPA_ExtraDimension3):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_ExtraDimension3);
				case nameof(SPA_ExtraDimension4):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_ExtraDimension4);
				case nameof(SPA_ExtraDimension5):
					return TypeUtils.CheckForNullDecimalTwoDecimalsStr(SPA_ExtraDimension5);
				case nameof(SPA_ExtraId1):
					return this._SPA_ExtraId1;
				case nameof(SPA_ExtraId2):
					return this._SPA_ExtraId2;
				case nameof(SPA_ExtraId3):
					return this._SPA_ExtraId3;
				case nameof(SPA_ExtraId4):
					return this._SPA_ExtraId4;
				case nameof(SPA_ExtraId5):
					return this._SPA_ExtraId5;
				case nameof(SPA_Text):
					return this._SPA_Text;
				case nameof(SPA_PackageType):
					return this._SPA_PackageType;
				case nameof(SPA_GoodsType):
					return this._SPA_GoodsType;
				case nameof(SPA_PackageId):
					return this._SPA_PackageId;
				case nameof(SPA_AlertMessage):
					return this._SPA_AlertMessage;
				// Unknown or unsupported keys return "" rather than throwing.
				default:
					return "";
			}
		}
	}

    #pragma warning restore 1591
}
