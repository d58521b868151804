/*
 * Holds one damage record as a change-tracked sync object with two child lists, attachments and
 * packages, and moves it between a text format, a binary format and in-memory lookups. Each
 * tracked setter reports a real change through RegisterChange and SetDataChanged, and the
 * inherited tracking and the HasChanges gate in SerializeV2 build on that. Serialize and
 * Deserialize use single-letter field codes for a subset of the properties, while SerializeV2 and
 * DeserializeV2 use the PropertyNumbers values and cover more of them. While reading binary data,
 * DeserializeV2GetOrCreateChildObject finds or creates a child and records whether it is already
 * held, and DeserializeV2AddChildObject then adds only the children not yet held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

using Cyritia.Main;
using Cyritia.Main.Mobile.SyncData;
using Cyritia.Main.AdjustedTime;

using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ShipmentDamage : Cyritia.Main.Mobile.SyncData.SyncBase, IShipmentParent, IShipmentPodParent
    {
	    /// <summary>
	    /// Integer keys start at 0, and Deserialize resets the ones it knows back to 0 before
	    /// reading fields, so an absent field also leaves 0.
	    /// </summary>
	    protected int _DAM_SHI_Id;
	    protected int _DAM_SPA_Id;
	    protected int _DAM_SHP_Id;
	    protected int _DAM_DAT_Id;
	    protected int _DAM_RES_OFF_Id;
	    protected int _DAM_RES_Id;
	    protected int _DAM_VHC_OFF_Id;
	    protected int _DAM_VHC_Id;
	    protected int _DAM_ACD_OFF_Id;
	    protected int _DAM_ACD_Id;
	    /// <summary>
	    /// These two are plain Int32 although their properties are Nullable&lt;Int32&gt;, so null
	    /// is stored as 0 and the getters never return null.
	    /// </summary>
	    protected Int32 _DAM_DAE_Id;
	    protected Int32 _DAM_DAR_Id;
        /// <summary>
        /// Held by reference, and the setter compares array references, not contents.
        /// </summary>
        protected byte[] _DAM_Image;
        protected int[] _DAM_PackageIds;
		
	    /// <summary>
	    /// Strings start empty rather than null, and Deserialize resets them to empty again.
	    /// </summary>
	    protected string _DAM_Comment="";
	    protected string _DAM_ExternalId="";
	    protected string _DAM_ExternalIdRequest="";
	    protected string _DAM_ExternalShipmentId="";
	    protected string _DAM_ExternalPackageId="";
	    /// <summary>
	    /// These three flags start true, matching the true default passed beside them in
	    /// SerializeV2; Deserialize resets only _DAM_Active, and it resets it to false.
	    /// </summary>
	    protected bool _DAM_Active=true;
	    protected bool _DAM_DAT_AvailableInMobile=true;
	    protected bool _DAM_DAT_AvailableInTerminalApp=true;
	    protected decimal _DAM_Longitude;
	    protected decimal _DAM_Latitude;

        /// <summary>
        /// Numeric identifiers that RegisterChange, SerializeV2 and DeserializeV2 use for each
        /// tracked property. Changing a value changes what SerializeV2 writes and which case
        /// DeserializeV2 picks for incoming data. DAM_ACD_OFF_Id and DAM_ACD_Id have no entry, and
        /// no SerializeV2Data call here writes them.
        /// </summary>
        public enum PropertyNumbers
        {
	        DAM_SHI_Id = 1,
	        DAM_SPA_Id = 2,
	        DAM_SHP_Id = 3,
	        DAM_DAT_Id = 4,
	        DAM_RES_OFF_Id = 5,
	        DAM_RES_Id = 6,
	        DAM_VHC_OFF_Id = 7,
	        DAM_VHC_Id = 8,
	        DAM_Comment = 9,
	        DAM_ExternalId = 10,
	        DAM_ExternalShipmentId = 11,
	        DAM_ExternalPackageId = 12,
	        DAM_Active = 13,
            DAM_Image = 14,
            DAM_ExternalIdRequest = 15,
	        DAM_DAE_Id = 16,
	        DAM_DAR_Id = 17,
	        DAM_DAT_AvailableInMobile = 18,
            DAM_DAT_AvailableInTerminalApp = 19,
	        DAM_Latitude = 20,
	        DAM_Longitude = 21,
        };

        /// <summary>
        /// Both child lists are created with this object as their parent, so a new instance never
        /// has null lists; Copy later replaces them with the source's list instances.
        /// </summary>
        public ShipmentDamage() 
        {
            DamageAttachments = new ObjectListWithParent<DamageAttachment, SyncBase>(this);
            DamagePackages = new ObjectListWithParent<ShipmentDamagePackage, SyncBase>(this);
        }

        public override SyncBase.Tables Table
        {
            get { return SyncBase.Tables.ShipmentDamage; }
        }

	/// <summary>
	/// Plain references with no change tracking, so setting them never reaches RegisterChange or
	/// SetDataChanged.
	/// </summary>
	public Shipment Shipment { get; set; }
	public ShipmentPod ShipmentPod { get; set; }
		

        /// <summary>
        /// Alias over the inherited XXX_Id, with no backing field of its own.
        /// </summary>
        public int DAM_Id {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        /// <summary>
        /// Pattern for the tracked setters: an unchanged value does nothing. Otherwise
        /// RegisterChange gets the property number, the new value and the name while the field
        /// still holds the old value, then the field is written and SetDataChanged flags the
        /// change. For example, setting 7 twice in a row registers one change.
        /// </summary>
        public int DAM_SHI_Id
        {
            get { return _DAM_SHI_Id; }    
            set
            {
                if (_DAM_SHI_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_SHI_Id, value, "DAM_SHI_Id");
                    _DAM_SHI_Id = value;
                    SetDataChanged(true, "DAM_SHI_Id");
                }
            }
        }

        public int DAM_SPA_Id
        {
            get { return _DAM_SPA_Id; }    
            set
            {
                if (_DAM_SPA_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_SPA_Id, value, "DAM_SPA_Id");
                    _DAM_SPA_Id = value;
                    SetDataChanged(true, "DAM_SPA_Id");
                }
            }
        }

        public int DAM_SHP_Id
        {
            get { return _DAM_SHP_Id; }    
            set
            {
                if (_DAM_SHP_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_SHP_Id, value, "DAM_SHP_Id");
                    _DAM_SHP_Id = value;
                    SetDataChanged(true, "DAM_SHP_Id");
                }
            }
        }

        public int DAM_DAT_Id
        {
            get { return _DAM_DAT_Id; }    
            set
            {
                if (_DAM_DAT_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_DAT_Id, value, "DAM_DAT_Id");
                    _DAM_DAT_Id = value;
                    SetDataChanged(true, "DAM_DAT_Id");
                }
            }
        }

        public int DAM_RES_OFF_Id
        {
            get { return _DAM_RES_OFF_Id; }    
            set
            {
                if (_DAM_RES_OFF_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_RES_OFF_Id, value, "DAM_RES_OFF_Id");
                    _DAM_RES_OFF_Id = value;
                    SetDataChanged(true, "DAM_RES_OFF_Id");
                }
            }
        }

        public int DAM_RES_Id
        {
            get { return _DAM_RES_Id; }    
            set
            {
                if (_DAM_RES_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_RES_Id, value, "DAM_RES_Id");
                    _DAM_RES_Id = value;
                    SetDataChanged(true, "DAM_RES_Id");
                }
            }
        }

        public int DAM_VHC_OFF_Id
        {
            get { return _DAM_VHC_OFF_Id; }    
            set
            {
                if (_DAM_VHC_OFF_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_VHC_OFF_Id, value, "DAM_VHC_OFF_Id");
                    _DAM_VHC_OFF_Id = value;
                    SetDataChanged(true, "DAM_VHC_OFF_Id");
                }
            }
        }

        public int DAM_VHC_Id
        {
            get { return _DAM_VHC_Id; }    
            set
            {
                if (_DAM_VHC_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_VHC_Id, value, "DAM_VHC_Id");
                    _DAM_VHC_Id = value;
                    SetDataChanged(true, "DAM_VHC_Id");
                }
            }
        }

        /// <summary>
        /// This setter and the one for DAM_ACD_Id call SetDataChanged but never RegisterChange, and
        /// neither value is written by the Serialize or SerializeV2 code in this class.
        /// </summary>
        public int DAM_ACD_OFF_Id
        {
            get { return _DAM_ACD_OFF_Id; }    
            set
            {
                if (_DAM_ACD_OFF_Id != value)
                {
                    _DAM_ACD_OFF_Id = value;
                    SetDataChanged(true, "DAM_ACD_OFF_Id");
                }
            }
        }

        public int DAM_ACD_Id
        {
            get { return _DAM_ACD_Id; }    
            set
            {
                if (_DAM_ACD_Id != value)
                {
                    _DAM_ACD_Id = value;
                    SetDataChanged(true, "DAM_ACD_Id");
                }
            }
        }

        /// <summary>
        /// The conditional turns null into 0 before it is stored, and the getter wraps the stored
        /// int, so reading back never gives null. Like DAM_DAR_Id, this setter skips RegisterChange
        /// and only calls SetDataChanged.
        /// </summary>
        public Nullable<Int32> DAM_DAE_Id
        {
            get { return _DAM_DAE_Id; }
            set
            {
                if (_DAM_DAE_Id != value)
                {
                    _DAM_DAE_Id = value == null ? 0 : value.GetValueOrDefault();
                    SetDataChanged(true, "DAM_DAE_Id");
                }
            }
        }

        public Nullable<Int32> DAM_DAR_Id
        {
            get { return _DAM_DAR_Id; }
            set
            {
                if (_DAM_DAR_Id != value)
                {
                    _DAM_DAR_Id = value == null ? 0 : value.GetValueOrDefault();
                    SetDataChanged(true, "DAM_DAR_Id");
                }
            }
        }

        /// <summary>
        /// The comparison is by reference: a new array with the same bytes counts as a change,
        /// while editing the current array in place is never seen by this setter.
        /// </summary>
        public byte[] DAM_Image
        {
            get { return _DAM_Image; }
            set
            {
                if (_DAM_Image != value)
                {
                    RegisterChange((int)PropertyNumbers.DAM_Image, value, "DAM_Image");
                    _DAM_Image = value;
                    SetDataChanged(true, "DAM_Image");
                }
            }
        }

        /// <summary>
        /// string != compares contents, so an equal string from elsewhere is not a change; null
        /// differs from the initial empty string and is registered.
        /// </summary>
        public string DAM_Comment
        {
            get { return _DAM_Comment; }    
            set
            {
                if (_DAM_Comment != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_Comment, value, "DAM_Comment");
                    _DAM_Comment = value;
                    SetDataChanged(true, "DAM_Comment");
                }
            }
        }

        public string DAM_ExternalId
        {
            get { return _DAM_ExternalId; }    
            set
            {
                if (_DAM_ExternalId != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_ExternalId, value, "DAM_ExternalId");
                    _DAM_ExternalId = value;
                    SetDataChanged(true, "DAM_ExternalId");
                }
            }
        }

        public string DAM_ExternalIdRequest
        {
            get { return _DAM_ExternalIdRequest; }    
            set
            {
                if (_DAM_ExternalIdRequest != value)
                {
                    RegisterChange((int)PropertyNumbers.DAM_ExternalIdRequest, value, "DAM_ExternalIdRequest");
                    _DAM_ExternalIdRequest = value;
                    SetDataChanged(true, "DAM_ExternalIdRequest");
                }
            }
        }

        public string DAM_ExternalShipmentId
        {
            get { return _DAM_ExternalShipmentId; }    
            set
            {
                if (_DAM_ExternalShipmentId != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_ExternalShipmentId, value, "DAM_ExternalShipmentId");
                    _DAM_ExternalShipmentId = value;
                    SetDataChanged(true, "DAM_ExternalShipmentId");
                }
            }
        }

        public string DAM_ExternalPackageId
        {
            get { return _DAM_ExternalPackageId; }    
            set
            {
                if (_DAM_ExternalPackageId != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_ExternalPackageId, value, "DAM_ExternalPackageId");
                    _DAM_ExternalPackageId = value;
                    SetDataChanged(true, "DAM_ExternalPackageId");
                }
            }
        }

        public bool DAM_Active
        {
            get { return _DAM_Active; }    
            set
            {
                if (_DAM_Active != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_Active, value, "DAM_Active");
                    _DAM_Active = value;
                    SetDataChanged(true, "DAM_Active");
                }
            }
        }

        public bool DAM_DAT_AvailableInMobile
        {
            get { return _DAM_DAT_AvailableInMobile; }    
            set
            {
                if (_DAM_DAT_AvailableInMobile != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_DAT_AvailableInMobile, value, "DAM_DAT_AvailableInMobile");
                    _DAM_DAT_AvailableInMobile = value;
                    SetDataChanged(true, "DAM_DAT_AvailableInMobile");
                }
            }
        }

        public bool DAM_DAT_AvailableInTerminalApp
        {
            get { return _DAM_DAT_AvailableInTerminalApp; }    
            set
            {
                if (_DAM_DAT_AvailableInTerminalApp != value)
                {
	                RegisterChange((int)PropertyNumbers.DAM_DAT_AvailableInTerminalApp, value, "DAM_DAT_AvailableInTerminalApp");
                    _DAM_DAT_AvailableInTerminalApp = value;
                    SetDataChanged(true, "DAM_DAT_AvailableInTerminalApp");
                }
            }
        }

        /// <summary>
        /// decimal equality is by value, so setting 1.0m and then 1.00m registers no second change.
        /// </summary>
        public decimal DAM_Latitude
        {
            get { return _DAM_Latitude; }    
            set
            {
                if (_DAM_Latitude != value)
                {
                    RegisterChange((int)PropertyNumbers.DAM_Latitude, value, "DAM_Latitude");
                    _DAM_Latitude = value;
                    SetDataChanged(true, "DAM_Latitude");
                }
            }
        }

        public decimal DAM_Longitude
        {
            get { return _DAM_Longitude; }    
            set
            {
                if (_DAM_Longitude != value)
                {
                    RegisterChange((int)PropertyNumbers.DAM_Longitude, value, "DAM_Longitude");
                    _DAM_Longitude = value;
                    SetDataChanged(true, "DAM_Longitude");
                }
            }
        }

        /// <summary>
        /// Public fields, so they can be reassigned as a whole, which Copy does.
        /// </summary>
        public ObjectListWithParent<DamageAttachment, SyncBase> DamageAttachments;
        public ObjectListWithParent<ShipmentDamagePackage, SyncBase> DamagePackages;
        
        /// <summary>
        /// Text form. Returns an empty string unless this object is a response, needs sync, or is
        /// written to a file. For ToServer it also returns empty when
        /// CheckForLastSerilizeTimeAndSetTime is false, and that call is reached only for objects
        /// that passed the first check.
        /// </summary>
        public string Serialize(SerializeMethod method)
        {
            if (!this.Response && !this.SyncRequired && method != SerializeMethod.File)
            {
                return "";
            }

            if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
            {
                return "";
            }

            // The SDA object always carries the id. The field block is added only when
            // ContainsData is set or the method is File, so otherwise only the id goes out.
            StringBuilder sb=new StringBuilder();
            StartObject(sb,"SDA");
            
            SerializeId(sb);
            
            if (ContainsData || method == SerializeMethod.File)
            {          
	            // These letter codes must match the cases in Deserialize. Only these thirteen
	            // properties travel in this format: the image, the coordinates, the DAE and DAR
	            // ids, the request id and the availability flags do not.
	            AddField(sb, "A", DAM_SHI_Id);
	            AddField(sb, "B", DAM_DAT_Id);
	            AddField(sb, "C", DAM_RES_OFF_Id);
	            AddField(sb, "D", DAM_RES_Id);
	            AddField(sb, "E", DAM_VHC_OFF_Id);
	            AddField(sb, "F", DAM_VHC_Id);
	            AddField(sb, "G", DAM_Comment);
	            AddField(sb, "H", DAM_ExternalId);
	            AddField(sb, "I", DAM_Active);
	            AddField(sb, "K", DAM_SHP_Id);
	            AddField(sb, "L", DAM_ExternalShipmentId);
	            AddField(sb, "M", DAM_SPA_Id);
	            AddField(sb, "N", DAM_ExternalPackageId);
            }
                        
            EndObject(sb);
            
            // Writing a response clears SyncRequired, and Response itself stays set.
            if (this.Response)
            {
                this.SyncRequired = false;
            }            

            return sb.ToString();
        }

        /// <summary>
        /// Reads the text form that Serialize produces. Both counters are shared state:
        /// _totalDeserializeItemCount counts every call, and _deserializeItemCount counts only
        /// calls where ContainsData is true after DeserializeId.
        /// </summary>
        public void Deserialize(Cyritia.Main.Mobile.SyncData.SyncBase.ObjectData o, SerializeMethod method)
        {
            _totalDeserializeItemCount++;

            DeserializeId(o, method);
            
            if (ContainsData)
            {
                _deserializeItemCount++;
	            // Every text-format field is reset before the loop, so a field missing from the
	            // input ends at 0, empty or false rather than keeping its old value. For example,
	            // input holding only A=5 leaves DAM_SHI_Id at 5, the other listed ids at 0 and
	            // DAM_Active false. Writing the backing fields directly bypasses RegisterChange
	            // and SetDataChanged, so loaded values are not recorded as local changes.
	            _DAM_SHI_Id = 0;
	            _DAM_SPA_Id = 0;
	            _DAM_SHP_Id = 0;
	            _DAM_DAT_Id = 0;
	            _DAM_RES_OFF_Id = 0;
	            _DAM_RES_Id = 0;
	            _DAM_VHC_OFF_Id = 0;
	            _DAM_VHC_Id = 0;
	            _DAM_Comment="";
	            _DAM_ExternalId="";
	            _DAM_ExternalShipmentId="";
	            _DAM_ExternalPackageId="";
	            _DAM_Active=false;

                foreach (FieldData fd in o.Fields)
                {
                    // Unknown codes fall through the switch and are ignored, and a repeated code
                    // keeps its last value.
                    switch (fd.Code)
                    {
                        case "A":
                            _DAM_SHI_Id = GetInt(fd.Value);
                            break;
                        case "B":
                            _DAM_DAT_Id = GetInt(fd.Value);
                            break;
                        case "C":
                            _DAM_RES_OFF_Id = GetInt(fd.Value);
                            break;
                        case "D":
                            _DAM_RES_Id = GetInt(fd.Value);
                            break;
                        case "E":
                            _DAM_VHC_OFF_Id = GetInt(fd.Value);
                            break;
                        case "F":
                            _DAM_VHC_Id = GetInt(fd.Value);
                            break;
                        case "G":
                            _DAM_Comment = fd.Value;
                            break;
                        case "H":
                            _DAM_ExternalId = fd.Value;
                            break;
                        case "I":
                            _DAM_Active = GetBool(fd.Value);
                            break;
                        case "K":
                            _DAM_SHP_Id = GetInt(fd.Value);
                            break;
                        case "L":
                            _DAM_ExternalShipmentId = fd.Value;
                            break;
                        case "M":
                            _DAM_SPA_Id = GetInt(fd.Value);
                            break;
                        case "N":
                            _DAM_ExternalPackageId = fd.Value;
                            break;
                    }
                }
            }
            
            // As in Serialize, an incoming response clears SyncRequired.
            if (this.Response)
            {
                this.SyncRequired = false;
            }
        }

        /// <summary>
        /// Binary form. An object with no changes for this method, unless includeAll is set, writes
        /// nothing at all.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (!this.HasChanges(method, includeAll))
            {
                return; 
            }

            // Records where this object's block begins and how many items the serializer had
            // written, so an empty block can be rewound further down.
            long checkPosition = bs.Position;
            long dataItemsSerialized = bs.DataItemsSerialized;
            
            SerializeV2StartTable(bs);
            
            SerializeV2BasicTableData(bs, includeAll);

            // Children are written inside this object's table block, before the parent's own
            // properties, and each child applies its own HasChanges gate.
            foreach(DamageAttachment item in DamageAttachments)
            {
                item.SerializeV2(bs, method, includeAll, os);
            }

            foreach(ShipmentDamagePackage item in DamagePackages)
            {
                item.SerializeV2(bs, method, includeAll, os);
            }

            // Each call passes the property number, the current value, a default (0, empty string,
            // true or null) and includeAll. The defaults line up with the field initializers.
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_SHI_Id,	    DAM_SHI_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_SPA_Id,	    DAM_SPA_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_SHP_Id,	    DAM_SHP_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_DAT_Id,	    DAM_DAT_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_DAE_Id,	    DAM_DAE_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_DAR_Id,	    DAM_DAR_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_RES_OFF_Id,    DAM_RES_OFF_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_RES_Id,	    DAM_RES_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_VHC_OFF_Id,	DAM_VHC_OFF_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_VHC_Id,	    DAM_VHC_Id,	  0, includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_VHC_Id,	    DAM_VHC_Id,	  0, includeAll);
            // The image is written only when sending to the server.
            if(method == SerializeMethod.ToServer)
            {
                base.SerializeV2Data(bs, (int)PropertyNumbers.DAM_Image, DAM_Image,	 null, includeAll);
            }
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_Comment,	    DAM_Comment,	  "", includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_ExternalId,   DAM_ExternalId,	  "", includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_ExternalIdRequest,	DAM_ExternalIdRequest,	  "", includeAll);
            SerializeV2Data(bs, (int)PropertyNumbers.DAM_ExternalShipmentId,	    DAM_ExternalShipmentId,	  "", includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_ExternalPackageId,            DAM_ExternalPackageId,	  "", includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_Active,	    DAM_Active,	  true, includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_DAT_AvailableInMobile,	    DAM_DAT_AvailableInMobile,	  true, includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_DAT_AvailableInTerminalApp,	    DAM_DAT_AvailableInTerminalApp,	  true, includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_Latitude,	    DAM_Latitude,	  0, includeAll);
	        SerializeV2Data(bs, (int)PropertyNumbers.DAM_Longitude,	    DAM_Longitude,	  0, includeAll);

            SerializeChanges(bs, method, os);
            
            SerializeV2EndTable(bs);

            // If the serializer's item count did not change, the position goes back to the start
            // of the block, so later writes overwrite whatever the start, basic-data and end calls
            // wrote. For example, a count of 40 before and 40 after drops the block, while 41
            // after keeps it.
            if (bs.DataItemsSerialized == dataItemsSerialized)
            {
                bs.Position = checkPosition;
            }
            
            // Only FileDiff output marks the object as written to file; other methods leave
            // SerializedToFile unchanged.
            if (method == SerializeMethod.FileDiff)
            {
                this.SerializedToFile = true;
            }
        }

        /// <summary>
        /// Applies one decoded property through the public setters, so unlike Deserialize, each
        /// real change reaches SetDataChanged, and also RegisterChange where that setter calls it.
        /// The value-type casts are unboxing casts, so data must hold exactly the property's type
        /// or the cast throws. Numbers not in the enum are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers) propertyNumber)
            {
				case PropertyNumbers.DAM_SHI_Id:
                    DAM_SHI_Id = (int)data;
                    break;
				case PropertyNumbers.DAM_SPA_Id:
                    DAM_SPA_Id = (int)data;
                    break;
				case PropertyNumbers.DAM_SHP_Id:
                    DAM_SHP_Id = (int)data;
                    break;
				case PropertyNumbers.DAM_DAT_Id:
                    DAM_DAT_Id = (int)data;
                    break;
		        // The int is widened to Nullable<Int32> for the setter, so a value read here is
		        // never null.
		        case PropertyNumbers.DAM_DAE_Id:
                    DAM_DAE_Id = (int)data;
                    break;
		        case PropertyNumbers.DAM_DAR_Id:
                    DAM_DAR_Id = (int)data;
                    break;
				case PropertyNumbers.DAM_RES_OFF_Id:
                    DAM_RES_OFF_Id = (int)data;
                    break;
				case PropertyNumbers.DAM_RES_Id:
                    DAM_RES_Id = (int)data;
                    break;
				case PropertyNumbers.DAM_VHC_OFF_Id:
                    DAM_VHC_OFF_Id = (int)data;
                    break;
				case PropertyNumbers.DAM_VHC_Id:
                    DAM_VHC_Id = (int)data;
                    break;
                case PropertyNumbers.DAM_Image:
                    DAM_Image = (byte[])data;
                    break;
				case PropertyNumbers.DAM_Comment:
                    DAM_Comment = (string)data;
                    break;
				case PropertyNumbers.DAM_ExternalId:
                    DAM_ExternalId = (string)data;
                    break;
				case PropertyNumbers.DAM_ExternalIdRequest:
                    DAM_ExternalIdRequest = (string)data;
                    break;
				case PropertyNumbers.DAM_ExternalShipmentId:
                    DAM_ExternalShipmentId = (string)data;
                    break;
				case PropertyNumbers.DAM_ExternalPackageId:
                    DAM_ExternalPackageId = (string)data;
                    break;
				case PropertyNumbers.DAM_Active:
                    DAM_Active = (bool)data;
                    break;
		        case PropertyNumbers.DAM_DAT_AvailableInMobile:
                    DAM_DAT_AvailableInMobile = (bool)data;
                    break;
		        case PropertyNumbers.DAM_DAT_AvailableInTerminalApp:
                    DAM_DAT_AvailableInTerminalApp = (bool)data;
                    break;
		        case PropertyNumbers.DAM_Latitude:
                    DAM_Latitude = (decimal)data;
                    break;
		        case PropertyNumbers.DAM_Longitude:
                    DAM_Longitude = (decimal)data;
                    break;
            }
        }
        
        /// <summary>
        /// Finds the first resource whose RES_Id and OFF_Id both match this record's pair, and
        /// returns an empty string when there is no match.
        /// </summary>
        public string ResourceName(DataContainer dc)
        {
            Resource e = dc.Resources.FirstOrDefault(x => x.RES_Id == this.DAM_RES_Id && x.OFF_Id == this.DAM_RES_OFF_Id);
            if (e != null)
            {
                return e.RES_Name;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Same lookup for vehicles, matched on DAM_VHC_Id and DAM_VHC_OFF_Id.
        /// </summary>
        public string VehicleName(DataContainer dc)
        {
            Vehicle e = dc.Vehicles.FirstOrDefault(x => x.VHC_Id == this.DAM_VHC_Id && x.OFF_Id == this.DAM_VHC_OFF_Id);
            if (e != null)
            {
                return e.VHC_Name;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Matches the damage type on DAM_DAT_Id together with the inherited OFF_Id, because the
        /// class holds no separate OFF id for DAT.
        /// </summary>
        public string DAT_Type(DataContainer dc)
        {
            DefaultDamageType e = dc.DefaultDamageTypes.FirstOrDefault(x => x.DAT_Id == this.DAM_DAT_Id && x.OFF_Id == this.OFF_Id);
            if (e != null)
            {
                return e.DAT_Name;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Clears this object's own changes through the base first, then those of every child in
        /// both lists when recursive is true. With recursive false, the children keep their
        /// changes.
        /// </summary>
        public override void ClearChanges(TypeOfClearChanges type, bool recursive)
        {
            base.ClearChanges(type, recursive);
            
            if (recursive)
            {            
                foreach (DamageAttachment o in DamageAttachments)
                {
                    o.ClearChanges(type, recursive);
                }

                foreach (ShipmentDamagePackage o in DamagePackages)
                {
                    o.ClearChanges(type, recursive);
                }
            }
            
        }
        
        /// <summary>
        /// Builds a fresh list in a fixed order: this object's changes, then every attachment's,
        /// then every package's. A non-recursive call returns only this object's changes.
        /// </summary>
        public override List<DataChange> GetChanges(TypeOfChanges type, bool recursive)
        {
            List<DataChange> changes = new List<DataChange>();
            changes.AddRange(base.GetChanges(type, recursive));
            
            if (recursive)
            { 
                foreach (DamageAttachment o in DamageAttachments)
                {
                    changes.AddRange(o.GetChanges(type, recursive));
                }

                foreach (ShipmentDamagePackage o in DamagePackages)
                {
                    changes.AddRange(o.GetChanges(type, recursive));
                }
            }
            
            return changes;
        }

        /// <summary>
        /// Second step of reading a child, after DeserializeV2GetOrCreateChildObject has set
        /// tableData.Exists. Returns true for a child that is already held and leaves the lists
        /// untouched. Otherwise it adds a DamageAttachment or ShipmentDamagePackage to its list,
        /// marks it as existing and returns false. An object of any other type is not added, and
        /// Exists stays false.
        /// </summary>
        protected override bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes)
        {
            if (tableData.Exists)
            {
                return true;
            }
            
            if (syncObject is DamageAttachment)
            {
                var item = syncObject as DamageAttachment;
                DamageAttachments.Add(item);
                tableData.Exists = true;
            }
            
            if (syncObject is ShipmentDamagePackage)
            {
                var item = syncObject as ShipmentDamagePackage;
                DamagePackages.Add(item);
                tableData.Exists = true;
            }
            
            return false;
        }

        /// <summary>
        /// Looks up a child by key in the list for its table, or creates one through the injected
        /// object creator. A new child takes its identity from the key and the ACD pair passed in,
        /// is flagged Exists = false and is not added here, because DeserializeV2AddChildObject
        /// does that. Any other table returns null.
        /// </summary>
        protected override SyncBase DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
        {
            switch(tableData.Table)
            {
                case Tables.DamageAttachment:
                    if (DamageAttachments.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return DamageAttachments[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        var obj = ObjectCreator.InjectedObjectOrDefault.CreateDamageAttachmentObject();
                        obj.SetIdentityFromKey(tableData.Key);
                        obj.DAA_ACD_OFF_Id = ACD_OFF_Id;
                        obj.DAA_ACD_Id = ACD_Id;
                        return obj;
                    }
                case Tables.ShipmentDamagePackage:
                    if (DamagePackages.Contains(tableData.Key))
                    {
                        tableData.Exists = true;
                        return DamagePackages[tableData.Key];
                    }
                    else
                    {
                        tableData.Exists = false;
                        var obj = ObjectCreator.InjectedObjectOrDefault.CreateShipmentDamagePackageObject();
                        obj.SetIdentityFromKey(tableData.Key);
                        obj.SDP_ACD_OFF_Id = ACD_OFF_Id;
                        obj.SDP_ACD_Id = ACD_Id;
                        return obj;
                    }
            }
            
            return null;
        }

        /// <summary>
        /// No time values are held here, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(Int64 ticks)
        {
        }

        /// <summary>
        /// Copies through the property setters, so on the new object every value that differs from
        /// its defaults passes through RegisterChange and SetDataChanged. DataChanged is assigned
        /// afterwards, so the copy ends with the source's flag. The copy is shallow: both child
        /// lists, the image array and the Shipment and ShipmentPod references are the same
        /// instances as the source's, so a child changed through one object is changed for the
        /// other.
        /// </summary>
        public ShipmentDamage Copy()
        {
			ShipmentDamage o=new ShipmentDamage();
			
			o.AdjustedTimes = this.AdjustedTimes;
			o.ChildrenSerializedToFile = this.ChildrenSerializedToFile;
			o.Confirmed = this.Confirmed;
			o.ContainsData = this.ContainsData;
			o.DamageAttachments = this.DamageAttachments;
			o.DamagePackages = this.DamagePackages;
			o.DAM_ACD_Id = this.DAM_ACD_Id;
			o.DAM_ACD_OFF_Id = this.DAM_ACD_OFF_Id;
			o.DAM_Active = this.DAM_Active;
			o.DAM_Comment = this.DAM_Comment;
			o.DAM_DAE_Id = this.DAM_DAE_Id;
			o.DAM_DAR_Id = this.DAM_DAR_Id;
			o.DAM_DAT_AvailableInMobile = this.DAM_DAT_AvailableInMobile;
			o.DAM_DAT_AvailableInTerminalApp = this.DAM_DAT_AvailableInTerminalApp;
			o.DAM_DAT_Id = this.DAM_DAT_Id;
			o.DAM_ExternalId = this.DAM_ExternalId;
			o.DAM_ExternalIdRequest = this.DAM_ExternalIdRequest;
			o.DAM_ExternalPackageId = this.DAM_ExternalPackageId;
			o.DAM_ExternalShipmentId = this.DAM_ExternalShipmentId;
			o.DAM_Id = this.DAM_Id;
			o.DAM_Image = this.DAM_Image;
			o.DAM_Latitude = this.DAM_Latitude;
			o.DAM_Longitude = this.DAM_Longitude;
			o.DAM_RES_Id = this.DAM_RES_Id;
			o.DAM_RES_OFF_Id = this.DAM_RES_OFF_Id;
			o.DAM_SHI_Id = this.DAM_SHI_Id;
			o.DAM_SHP_Id = this.DAM_SHP_Id;
			o.DAM_SPA_Id = this.DAM_SPA_Id;
			o.DAM_VHC_Id = this.DAM_VHC_Id;
			o.DAM_VHC_OFF_Id = this.DAM_VHC_OFF_Id;
			o.DataChanged = this.DataChanged;
			o.DontRegisterChanges = this.DontRegisterChanges;
			o.ExtraData = this.ExtraData;
			o.invariant = this.invariant;
			o.NotInDatabase = this.NotInDatabase;
			o.OFF_Id = this.OFF_Id;
			o.Response = this.Response;
			o.SerializedToFile = this.SerializedToFile;
			o.Shipment = this.Shipment;
			o.ShipmentPod = this.ShipmentPod;
			o.SyncRequired = this.SyncRequired;
			o.XXX_Id = this.XXX_Id;

			return o;
            
        }

    }
}
