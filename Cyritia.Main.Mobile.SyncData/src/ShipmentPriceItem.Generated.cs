/*
 * Holds one synchronized shipment price row, tracks edits to its values, and writes them to or
 * reads them from two sync formats. A setter acts only when the new value differs: it calls
 * RegisterChange with the property's PropertyNumbers value, stores the value, then calls
 * SetDataChanged. The two ACD id setters skip RegisterChange. Serialize and Deserialize use a text
 * format in which each field has a single-letter code, while SerializeV2 and DeserializeV2 key
 * each field by PropertyNumbers. Copy rebuilds an instance through the setters, and
 * GetStringValueFromKey and GetMaterialSiteName turn stored values into display text.
 */
using System.Text;
using Cyritia.Main.Utility;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// The Shipment object reference is written by neither Serialize nor SerializeV2; only the
    /// SPI_SHI_Id key travels in the sync formats, so a receiver has to restore the link from that
    /// key.
    /// </summary>
    public class ShipmentPriceItem : SyncBase, IShipmentParent
    {
        public override Tables Table { get { return Tables.ShipmentPriceItem; } }

        // Mobile database relationships
		public Shipment Shipment { get; set; }

        #region Properties

		// ID
		public int SPI_Id { get { return XXX_Id; } set { XXX_Id = value; } }

		// References
		public int SPI_SHI_Id { get { return _SPI_SHI_Id; } set { if (_SPI_SHI_Id != value) { RegisterChange((int)PropertyNumbers.SPI_SHI_Id, value, "SPI_SHI_Id"); _SPI_SHI_Id = value; SetDataChanged(true, "SPI_SHI_Id"); } } }
		/// <summary>
		/// RegisterChange runs before the field is overwritten, and nothing happens when the new
		/// value equals the stored one, so assigning the same value twice records a single change.
		/// </summary>
		public int SPI_SAR_Id { get { return _SPI_SAR_Id; } set { if (_SPI_SAR_Id != value) { RegisterChange((int)PropertyNumbers.SPI_SAR_Id, value, "SPI_SAR_Id"); _SPI_SAR_Id = value; SetDataChanged(true, "SPI_SAR_Id"); } } }
		/// <summary>
		/// SPI_MAS_Id goes out only through SerializeV2. The letter-coded Serialize format has no
		/// code for it, and Deserialize leaves it as it was.
		/// </summary>
		public int SPI_MAS_Id { get { return _SPI_MAS_Id; } set { if (_SPI_MAS_Id != value) { RegisterChange((int)PropertyNumbers.SPI_MAS_Id, value, "SPI_MAS_Id"); _SPI_MAS_Id = value; SetDataChanged(true, "SPI_MAS_Id"); } } }
		/// <summary>
		/// The ACD ids call SetDataChanged but no RegisterChange, and PropertyNumbers has no entry
		/// for them, so neither sync format carries them; among the methods here only Copy carries
		/// them over.
		/// </summary>
		public int SPI_ACD_OFF_Id { get { return _SPI_ACD_OFF_Id; } set { if (_SPI_ACD_OFF_Id != value) { _SPI_ACD_OFF_Id = value; SetDataChanged(true, "SPI_ACD_OFF_Id"); } } }
		public int SPI_ACD_Id { get { return _SPI_ACD_Id; } set { if (_SPI_ACD_Id != value) { _SPI_ACD_Id = value; SetDataChanged(true, "SPI_ACD_Id"); } } }

		// Numbers
		public decimal SPI_Quantity { get { return _SPI_Quantity; } set { if (_SPI_Quantity != value) { RegisterChange((int)PropertyNumbers.SPI_Quantity, value, "SPI_Quantity"); _SPI_Quantity = value; SetDataChanged(true, "SPI_Quantity"); } } }
		public decimal SPI_Unit1Quantity { get { return _SPI_Unit1Quantity; } set { if (_SPI_Unit1Quantity != value) { RegisterChange((int)PropertyNumbers.SPI_Unit1Quantity, value, "SPI_Unit1Quantity"); _SPI_Unit1Quantity = value; SetDataChanged(true, "SPI_Unit1Quantity"); } } }
		public decimal SPI_Unit2Quantity { get { return _SPI_Unit2Quantity; } set { if (_SPI_Unit2Quantity != value) { RegisterChange((int)PropertyNumbers.SPI_Unit2Quantity, value, "SPI_Unit2Quantity"); _SPI_Unit2Quantity = value; SetDataChanged(true, "SPI_Unit2Quantity"); } } }

		// Texts
		public string SPI_Unit1Name { get { return _SPI_Unit1Name; } set { if (_SPI_Unit1Name != value) { RegisterChange((int)PropertyNumbers.SPI_Unit1Name, value, "SPI_Unit1Name"); _SPI_Unit1Name = value; SetDataChanged(true, "SPI_Unit1Name"); } } }
		/// <summary>
		/// Serialize writes this value under code H. Deserialize accepts it under both G and H, so
		/// when a payload holds both codes, whichever comes later in the field list wins.
		/// </summary>
		public string SPI_Unit2Name { get { return _SPI_Unit2Name; } set { if (_SPI_Unit2Name != value) { RegisterChange((int)PropertyNumbers.SPI_Unit2Name, value, "SPI_Unit2Name"); _SPI_Unit2Name = value; SetDataChanged(true, "SPI_Unit2Name"); } } }

		// Custom data
		public string SPI_ExtraId1 { get { return _SPI_ExtraId1; } set { if (_SPI_ExtraId1 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId1, value, "SPI_ExtraId1"); _SPI_ExtraId1 = value; SetDataChanged(true, "SPI_ExtraId1"); } } }
		public string SPI_ExtraId2 { get { return _SPI_ExtraId2; } set { if (_SPI_ExtraId2 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId2, value, "SPI_ExtraId2"); _SPI_ExtraId2 = value; SetDataChanged(true, "SPI_ExtraId2"); } } }
		public string SPI_ExtraId3 { get { return _SPI_ExtraId3; } set { if (_SPI_ExtraId3 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId3, value, "SPI_ExtraId3"); _SPI_ExtraId3 = value; SetDataChanged(true, "SPI_ExtraId3"); } } }
		public string SPI_ExtraId4 { get { return _SPI_ExtraId4; } set { if (_SPI_ExtraId4 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId4, value, "SPI_ExtraId4"); _SPI_ExtraId4 = value; SetDataChanged(true, "SPI_ExtraId4"); } } }
		public string SPI_ExtraId5 { get { return _SPI_ExtraId5; } set { if (_SPI_ExtraId5 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId5, value, "SPI_ExtraId5"); _SPI_ExtraId5 = value; SetDataChanged(true, "SPI_ExtraId5"); } } }
		public string SPI_ExtraId6 { get { return _SPI_ExtraId6; } set { if (_SPI_ExtraId6 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId6, value, "SPI_ExtraId6"); _SPI_ExtraId6 = value; SetDataChanged(true, "SPI_ExtraId6"); } } }
		public string SPI_ExtraId7 { get { return _SPI_ExtraId7; } set { if (_SPI_ExtraId7 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId7, value, "SPI_ExtraId7"); _SPI_ExtraId7 = value; SetDataChanged(true, "SPI_ExtraId7"); } } }
		/// <summary>
		/// SPI_ExtraId8 travels only through SerializeV2 and DeserializeV2.
		/// </summary>
		public string SPI_ExtraId8 { get { return _SPI_ExtraId8; } set { if (_SPI_ExtraId8 != value) { RegisterChange((int)PropertyNumbers.SPI_ExtraId8, value, "SPI_ExtraId8"); _SPI_ExtraId8 = value; SetDataChanged(true, "SPI_ExtraId8"); } } }

		// Bool
		public bool SPI_Active { get { return _SPI_Active; } set { if (_SPI_Active != value) { RegisterChange((int)PropertyNumbers.SPI_Active, value, "SPI_Active"); _SPI_Active = value; SetDataChanged(true, "SPI_Active"); } } }

		// Extra
		public string SPI_Code { get { return _SPI_Code; } set { if (_SPI_Code != value) { RegisterChange((int)PropertyNumbers.SPI_Code, value, "SPI_Code"); _SPI_Code = value; SetDataChanged(true, "SPI_Code"); } } }
		public string SPI_Name { get { return _SPI_Name; } set { if (_SPI_Name != value) { RegisterChange((int)PropertyNumbers.SPI_Name, value, "SPI_Name"); _SPI_Name = value; SetDataChanged(true, "SPI_Name"); } } }
		public string SPI_Descr { get { return _SPI_Descr; } set { if (_SPI_Descr != value) { RegisterChange((int)PropertyNumbers.SPI_Descr, value, "SPI_Descr"); _SPI_Descr = value; SetDataChanged(true, "SPI_Descr"); } } }
		public string SPI_ExternalId { get { return _SPI_ExternalId; } set { if (_SPI_ExternalId != value) { RegisterChange((int)PropertyNumbers.SPI_ExternalId, value, "SPI_ExternalId"); _SPI_ExternalId = value; SetDataChanged(true, "SPI_ExternalId"); } } }
		public string SPI_ExternalIdRequest { get { return _SPI_ExternalIdRequest; } set { if (_SPI_ExternalIdRequest != value) { RegisterChange((int)PropertyNumbers.SPI_ExternalIdRequest, value, "SPI_ExternalIdRequest"); _SPI_ExternalIdRequest = value; SetDataChanged(true, "SPI_ExternalIdRequest"); } } }

		#endregion

		#region Fields

		/// <summary>
		/// The backing fields are protected, and code that writes them directly, as Deserialize
		/// does, skips RegisterChange and SetDataChanged.
		/// </summary>
		protected int _SPI_ACD_OFF_Id;
		protected int _SPI_ACD_Id;
		protected int _SPI_SHI_Id;
		protected int _SPI_SAR_Id;
		protected int _SPI_MAS_Id;
		protected decimal _SPI_Quantity;
		protected decimal _SPI_Unit1Quantity;
		protected decimal _SPI_Unit2Quantity;
		protected bool _SPI_Active;

		/// <summary>
		/// Strings start as "" rather than null. This matches the "" defaults that SerializeV2
		/// compares against and the values Deserialize resets to.
		/// </summary>
		protected string _SPI_Unit1Name = "";
		protected string _SPI_Unit2Name = "";
		protected string _SPI_ExtraId1 = "";
		protected string _SPI_ExtraId2 = "";
		protected string _SPI_ExtraId3 = "";
		protected string _SPI_ExtraId4 = "";
		protected string _SPI_ExtraId5 = "";
		protected string _SPI_ExtraId6 = "";
		protected string _SPI_ExtraId7 = "";
		protected string _SPI_ExtraId8 = "";
		protected string _SPI_Code = "";
		protected string _SPI_Name = "";
		protected string _SPI_Descr = "";
		protected string _SPI_ExternalId = "";
		protected string _SPI_ExternalIdRequest = "";

		#endregion

		#region Enums

        /// <summary>
        /// These numbers identify each property in RegisterChange and in the V2 binary format, and
        /// they do not follow declaration order: SPI_MAS_Id is 22, after SPI_Active. Renumbering an
        /// entry would make DeserializeV2 map previously written numbers onto other properties.
        /// </summary>
        public enum PropertyNumbers
        {
            SPI_SHI_Id = 1,
            SPI_SAR_Id = 2,
            SPI_Quantity = 3,
            SPI_Unit1Quantity = 4,
            SPI_Unit2Quantity = 5,
            SPI_Unit1Name = 6,
            SPI_Unit2Name = 7,
            SPI_ExtraId1 = 8,
            SPI_ExtraId2 = 9,
            SPI_ExtraId3 = 10,
            SPI_ExtraId4 = 11,
            SPI_ExtraId5 = 12,
            SPI_ExtraId6 = 13,
            SPI_ExtraId7 = 14,
            SPI_ExtraId8 = 15,
            SPI_Code = 16,
            SPI_Name = 17,
            SPI_Descr = 18,
            SPI_ExternalId = 19,
            SPI_ExternalIdRequest = 20,
            SPI_Active = 21,
            SPI_MAS_Id = 22
        }

		#endregion
        
		#region Serialization

        /// <summary>
        /// Builds one letter-coded object for this record, or returns "" when there is nothing to
        /// send.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            // Unless the method is File, the record is skipped when it is neither a response nor
            // flagged SyncRequired. For example, Response false, SyncRequired false and method
            // ToServer give "".
            if (!Response && !SyncRequired && method != SerializeMethod.File) return "";
            // For ToServer, "" is also returned when CheckForLastSerilizeTimeAndSetTime returns
            // false. Because of short-circuit evaluation, that call happens only after the first
            // check has passed.
            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime()) return "";

            StringBuilder result = new StringBuilder();

            StartObject(result, "SPI");
            // The id is written even when no fields follow, so a record without ContainsData still
            // yields an object that holds only its id.
            SerializeId(result);
            
            if (ContainsData || method == SerializeMethod.File)
            {
                // B and G are not written, H carries Unit2Name, and SPI_MAS_Id and SPI_ExtraId8
                // have no letter. Any letter changed here has to change in the Deserialize switch
                // too, or the value will not round-trip.
                AddField(result, "A", SPI_SHI_Id);
                AddField(result, "C", SPI_Quantity);
                AddField(result, "D", SPI_Unit1Quantity);
                AddField(result, "E", SPI_Unit2Quantity);
                AddField(result, "F", SPI_Unit1Name);
                AddField(result, "H", SPI_Unit2Name);
                AddField(result, "I", SPI_ExtraId1);
                AddField(result, "J", SPI_Code);
                AddField(result, "K", SPI_Name);
                AddField(result, "L", SPI_Descr);
                AddField(result, "M", SPI_ExternalId);
                AddField(result, "N", SPI_Active);
                AddField(result, "O", SPI_ExtraId2);
                AddField(result, "P", SPI_ExtraId3);
                AddField(result, "Q", SPI_ExtraId4);
                AddField(result, "R", SPI_ExtraId5);
                AddField(result, "S", SPI_ExtraId6);
                AddField(result, "T", SPI_ExtraId7);
                AddField(result, "U", SPI_SAR_Id);
                AddField(result, "V", SPI_ExternalIdRequest);
            }

            EndObject(result);
            return result.ToString();
        }

        /// <summary>
        /// Fills this record from a parsed letter-coded object. The id is read first, and field
        /// values are applied only when ContainsData is true or the source is a file.
        /// </summary>
        public void Deserialize(SyncBase.ObjectData o, SerializeMethod method)
        {
            // Counts every object passed in, while _deserializeItemCount below counts only those
            // whose fields were applied.
            _totalDeserializeItemCount++;
            DeserializeId(o, method);

            if (ContainsData || method == SerializeMethod.File)
            {
                _deserializeItemCount++;
				
				// Every field is reset before the fields are read, so any code missing from the
				// payload ends up as zero, empty or false rather than keeping its old value.
				// Direct field writes bypass change registration and SetDataChanged, so loading
				// does not mark the record dirty. SPI_MAS_Id, SPI_ExtraId8 (no text code) and the two
				// ACD ids are not reset.
				_SPI_SHI_Id = 0;
				_SPI_SAR_Id = 0;
				_SPI_Quantity = 0;
				_SPI_Unit1Quantity = 0;
				_SPI_Unit2Quantity = 0;
				_SPI_Unit1Name = "";
				_SPI_Unit2Name = "";
				_SPI_ExtraId1 = "";
				_SPI_ExtraId2 = "";
				_SPI_ExtraId3 = "";
				_SPI_ExtraId4 = "";
				_SPI_ExtraId5 = "";
				_SPI_ExtraId6 = "";
				_SPI_ExtraId7 = "";
				_SPI_Code = "";
				_SPI_Name = "";
				_SPI_Descr = "";
				_SPI_ExternalId = "";
				_SPI_ExternalIdRequest = "";
				_SPI_Active = false;
				// A code not listed in the switch is ignored. GetInt, GetDecimal and GetBool
				// convert the text for numeric and bool fields, and text fields are stored as
				// received.
				foreach (SyncBase.FieldData field in o.Fields)
				{
					switch (field.Code)
                 { 
						case "A" : _SPI_SHI_Id = GetInt(field.Value); break;
						case "C" : _SPI_Quantity = GetDecimal(field.Value); break;
						case "D" : _SPI_Unit1Quantity = GetDecimal(field.Value); break;
						case "E" : _SPI_Unit2Quantity = GetDecimal(field.Value); break;
						case "F" : _SPI_Unit1Name = field.Value; break;
						// G and H both load SPI_Unit2Name, so a payload with either code fills it.
						case "G" : _SPI_Unit2Name = field.Value; break;
                    case "H": _SPI_Unit2Name = field.Value; break;
                    case "I" : _SPI_ExtraId1 = field.Value; break;
						case "J" : _SPI_Code = field.Value; break;
						case "K" : _SPI_Name = field.Value; break;
						case "L" : _SPI_Descr = field.Value; break;
						case "M" : _SPI_ExternalId = field.Value; break;
						case "N" : _SPI_Active = GetBool(field.Value); break;
						case "O" : _SPI_ExtraId2 = field.Value; break;
						case "P" : _SPI_ExtraId3 = field.Value; break;
						case "Q" : _SPI_ExtraId4 = field.Value; break;
						case "R" : _SPI_ExtraId5 = field.Value; break;
						case "S" : _SPI_ExtraId6 = field.Value; break;
						case "T" : _SPI_ExtraId7 = field.Value; break;
						case "U" : _SPI_SAR_Id = GetInt(field.Value); break;
						case "V" : _SPI_ExternalIdRequest = field.Value; break;
					}
				}
            }

            // Only a response clears SyncRequired, and it does so even when no fields were
            // applied; other input leaves the flag unchanged.
            if (Response) SyncRequired = false;
        }
        
		#endregion

		#region Serialization V2

        /// <summary>
        /// Appends a binary table entry for this record when HasChanges allows it. Each property is
        /// passed with its PropertyNumbers value and a default to compare against, and
        /// SerializeChanges then writes the registered changes.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The start position and item count are captured so that an entry which ends up
                // holding no data items can be rolled back.
                long startPos = bs.Position;
                long startItemCount = bs.DataItemsSerialized; 
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_SHI_Id, SPI_SHI_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_SAR_Id, SPI_SAR_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_MAS_Id, SPI_MAS_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Quantity, SPI_Quantity, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Unit1Quantity, SPI_Unit1Quantity, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Unit2Quantity, SPI_Unit2Quantity, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Unit1Name, SPI_Unit1Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Unit2Name, SPI_Unit2Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId1, SPI_ExtraId1, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId2, SPI_ExtraId2, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId3, SPI_ExtraId3, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId4, SPI_ExtraId4, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId5, SPI_ExtraId5, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId6, SPI_ExtraId6, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId7, SPI_ExtraId7, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExtraId8, SPI_ExtraId8, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Code, SPI_Code, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Name, SPI_Name, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Descr, SPI_Descr, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExternalId, SPI_ExternalId, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_ExternalIdRequest, SPI_ExternalIdRequest, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.SPI_Active, SPI_Active, false, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);

                // If the item count did not move, the position is rewound to startPos. The table
                // start and end markers written above are then dropped and overwritten by whatever
                // is written next.
                if(bs.DataItemsSerialized == startItemCount)
                    bs.Position = startPos;
                
                // Only FileDiff sets SerializedToFile; the other methods leave it unchanged.
                if (method == SerializeMethod.FileDiff)
                    SerializedToFile = true;
            }
        }

        /// <summary>
        /// Assigns through the public setters, unlike Deserialize, so each differing value goes
        /// through RegisterChange and SetDataChanged. Each cast needs the exact boxed type: a boxed
        /// int for a decimal property throws InvalidCastException. Numbers not listed are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.SPI_SHI_Id : SPI_SHI_Id = (int)data; break;
                case PropertyNumbers.SPI_SAR_Id : SPI_SAR_Id = (int)data; break;
                case PropertyNumbers.SPI_MAS_Id : SPI_MAS_Id = (int)data; break;
                case PropertyNumbers.SPI_Quantity : SPI_Quantity = (decimal)data; break;
                case PropertyNumbers.SPI_Unit1Quantity : SPI_Unit1Quantity = (decimal)data; break;
                case PropertyNumbers.SPI_Unit2Quantity : SPI_Unit2Quantity = (decimal)data; break;
                case PropertyNumbers.SPI_Unit1Name : SPI_Unit1Name = (string)data; break;
                case PropertyNumbers.SPI_Unit2Name : SPI_Unit2Name = (string)data; break;
                case PropertyNumbers.SPI_ExtraId1 : SPI_ExtraId1 = (string)data; break;
                case PropertyNumbers.SPI_ExtraId2 : SPI_ExtraId2 = (string)data; break;
                case PropertyNumbers.SPI_ExtraId3 : SPI_ExtraId3 = (string)data; break;
                case PropertyNumbers.SPI_ExtraId4 : SPI_ExtraId4 = (string)data; break;
                case PropertyNumbers.SPI_ExtraId5 : SPI_ExtraId5 = (string)data; break;
                case PropertyNumbers.SPI_ExtraId6 : SPI_ExtraId6 = (string)data; break;
                case PropertyNumbers.SPI_ExtraId7 : SPI_ExtraId7 = (string)data; break;
                case PropertyNumbers.SPI_ExtraId8 : SPI_ExtraId8 = (string)data; break;
                case PropertyNumbers.SPI_Code : SPI_Code = (string)data; break;
                case PropertyNumbers.SPI_Name : SPI_Name = (string)data; break;
                case PropertyNumbers.SPI_Descr : SPI_Descr = (string)data; break;
                case PropertyNumbers.SPI_ExternalId : SPI_ExternalId = (string)data; break;
                case PropertyNumbers.SPI_ExternalIdRequest : SPI_ExternalIdRequest = (string)data; break;
                case PropertyNumbers.SPI_Active : SPI_Active = (bool)data; break;
            }
        }

		#endregion

		#region Material site

		/// <summary>
		/// Scans dc.MaterialSites for the first site whose MAS_Id equals SPI_MAS_Id and returns its
		/// name, or "" if none matches, for example when SPI_MAS_Id is 0 and no site has id 0.
		/// </summary>
		public string GetMaterialSiteName(DataContainer dc)
		{
			foreach (MaterialSite matSite in dc.MaterialSites)
			{
				if (matSite.MAS_Id == SPI_MAS_Id)
					return matSite.MAS_Name;
			}
			return "";
		}

		#endregion

		#region Misc

		/// <summary>
		/// Does nothing, so none of this record's values are shifted by the tick offset.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{
		}

		#endregion

		#region Get functions

		/// <summary>
		/// Maps a property name to display text. Keys not listed, including SPI_Active, SPI_SHI_Id,
		/// SPI_SAR_Id, SPI_MAS_Id, SPI_ExternalId and SPI_ExternalIdRequest, fall through to "".
		/// </summary>
		public string GetStringValueFromKey(string key)
		{
			switch (key)
			{
				case "SPI_Quantity": return TypeUtils.CheckForNullDecimalTwoDecimalsStr(_SPI_Quantity); 
              case "SPI_Unit1Quantity": return TypeUtils.CheckForNullDecimalTwoDecimalsStr(_SPI_Unit1Quantity); 
              case "SPI_Unit2Quantity": return TypeUtils.CheckForNullDecimalTwoDecimalsStr(_SPI_Unit2Quantity); 
				case "SPI_Unit1Name": return _SPI_Unit1Name; 
				case "SPI_Unit2Name": return _SPI_Unit2Name; 
				case "SPI_ExtraId1": return _SPI_ExtraId1; 
				case "SPI_ExtraId2": return _SPI_ExtraId2; 
				case "SPI_ExtraId3": return _SPI_ExtraId3; 
				case "SPI_ExtraId4": return _SPI_ExtraId4; 
				case "SPI_ExtraId5": return _SPI_ExtraId5; 
				case "SPI_ExtraId6": return _SPI_ExtraId6; 
				case "SPI_ExtraId7": return _SPI_ExtraId7; 
				case "SPI_ExtraId8": return _SPI_ExtraId8; 
				case "SPI_Code": return _SPI_Code; 
				case "SPI_Name": return _SPI_Name; 
				case "SPI_Descr": return _SPI_Descr; 
				// SPI_Id is read from _XXX_Id and formatted with int.ToString, so an id of 42
				// gives "42".
				case "SPI_Id": return _XXX_Id.ToString(); 
			}
				return "";
		}

		#endregion

		#region Copy Functions
        
		/// <summary>
		/// Copies the base flags and every SPI value into a new instance, including the ACD ids
		/// that neither sync format carries. The values go through the setters, so any that differ
		/// from the new instance's defaults reach RegisterChange and SetDataChanged. DataChanged
		/// and DontRegisterChanges are assigned before those setters run.
		/// </summary>
		public ShipmentPriceItem Copy()
        {
			ShipmentPriceItem result = new ShipmentPriceItem();

			result.AdjustedTimes = this.AdjustedTimes;
			result.ChildrenSerializedToFile = this.ChildrenSerializedToFile;
			result.Confirmed = this.Confirmed;
			result.ContainsData = this.ContainsData;
			result.DataChanged = this.DataChanged;
			result.DontRegisterChanges = this.DontRegisterChanges;
			result.ExtraData = this.ExtraData;
            result.invariant = this.invariant;
            result.NotInDatabase = this.NotInDatabase;
			result.OFF_Id = this.OFF_Id;
			result.Response = this.Response;
			result.SerializedToFile = this.SerializedToFile;
			result.Shipment = this.Shipment;
			result.SPI_ACD_Id = this.SPI_ACD_Id;
			result.SPI_ACD_OFF_Id = this.SPI_ACD_OFF_Id;
			result.SPI_Active = this.SPI_Active;
			result.SPI_Code = this.SPI_Code;
			result.SPI_Name = this.SPI_Name;
			result.SPI_Descr = this.SPI_Descr;
			result.SPI_ExternalId = this.SPI_ExternalId;
			result.SPI_Id = this.SPI_Id;
			result.SPI_ExternalIdRequest = this.SPI_ExternalIdRequest;
			result.SPI_ExtraId1 = this.SPI_ExtraId1;
			result.SPI_ExtraId2 = this.SPI_ExtraId2;
			result.SPI_ExtraId3 = this.SPI_ExtraId3;
			result.SPI_ExtraId4 = this.SPI_ExtraId4;
			result.SPI_ExtraId5 = this.SPI_ExtraId5;
			result.SPI_ExtraId6 = this.SPI_ExtraId6;
			result.SPI_ExtraId7 = this.SPI_ExtraId7;
			result.SPI_ExtraId8 = this.SPI_ExtraId8;
			result.SPI_MAS_Id = this.SPI_MAS_Id;
			result.SPI_Quantity = this.SPI_Quantity;
			result.SPI_SAR_Id = this.SPI_SAR_Id;
			result.SPI_SHI_Id = this.SPI_SHI_Id;
			result.SPI_Unit1Name = this.SPI_Unit1Name;
			result.SPI_Unit1Quantity = this.SPI_Unit1Quantity;
			result.SPI_Unit2Name = this.SPI_Unit2Name;
			result.SPI_Unit2Quantity = this.SPI_Unit2Quantity;
			result.SyncRequired = this.SyncRequired;
			// XXX_Id is assigned again after SPI_Id has already written the same base value.
			result.XXX_Id = this.XXX_Id;

			return result;
		}

		#endregion
    }
}
