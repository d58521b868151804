/*
 * Holds one image or file attached to a shipment damage record, with links to the damage and to an
 * attachment id, a file name, a comment and the image bytes; ShipmentDamage points at the owning
 * damage object. The numbered setters skip equal values and otherwise call RegisterChange before
 * updating the field and calling SetDataChanged. SerializeV2 writes the ids, file name and comment
 * on every send, but writes the image bytes only for SerializeMethod.ToServer. DeserializeV2
 * accepts all five numbered properties, including the image.
 */
using Cyritia.Main.Mobile.SyncData;
using NodaTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public class DamageAttachment : SyncBase, IShipmentDamage
    {
        protected int _DAA_DAM_Id = 0;
        protected int _DAA_DEA_Id = 0;
        /// <summary>
        /// _DAA_ACD_OFF_Id and _DAA_ACD_Id have no PropertyNumbers entry, so SerializeV2 does not
        /// write them and DeserializeV2 does not read them.
        /// </summary>
        protected int _DAA_ACD_OFF_Id = 0;
        protected int _DAA_ACD_Id = 0;
        protected string _DAA_FileName;
        protected byte[] _DAA_Image;
        protected string _DAA_Comment;

        public override Tables Table
        {
            get { return Tables.DamageAttachment; }
        }

        /// <summary>
        /// Plain auto-property; assigning the owning damage does not mark this object changed.
        /// </summary>
        public ShipmentDamage ShipmentDamage
        {
            get; set;
        }

        public int DAA_Id
        {
            get { return this.XXX_Id; }
            set { this.XXX_Id = value; }
        }

        /// <summary>
        /// Damage link, sent as property 1; a value equal to the current one is ignored.
        /// </summary>
        public int DAA_DAM_Id
        {
            get { return _DAA_DAM_Id; }
            set
            {
                if (_DAA_DAM_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.DAA_DAM_Id, value, "DAA_DAM_Id");
                    _DAA_DAM_Id = value;
                    SetDataChanged(true, "DAA_DAM_Id");
                }
            }
        }

        public int DAA_DEA_Id
        {
            get { return this._DAA_DEA_Id; }
            set
            {
                if (_DAA_DEA_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.DAA_DEA_Id, value, "DAA_DEA_Id");
                    _DAA_DEA_Id = value;
                    SetDataChanged(true, "DAA_DEA_Id");
                }
            }
        }

        /// <summary>
        /// Compared by reference: a new array with identical bytes still registers a change, but
        /// edits made inside the current array do not.
        /// </summary>
        public byte[] DAA_Image
        {
            get { return _DAA_Image; }
            set
            {
                if (_DAA_Image != value)
                {
                    RegisterChange((int)PropertyNumbers.DAA_Image, value, "DAA_Image");
                    _DAA_Image = value;
                    SetDataChanged(true, "DAA_Image");
                }
            }
        }

        public string DAA_FileName
        {
            get { return _DAA_FileName; }
            set
            {
                if (_DAA_FileName != value)
                {
                    RegisterChange((int)PropertyNumbers.DAA_FileName, value, "DAA_FileName");
                    _DAA_FileName = value;
                    SetDataChanged(true, "DAA_FileName");
                }
            }
        }

        public string DAA_Comment
        {
            get { return _DAA_Comment; }
            set
            {
                if (_DAA_Comment != value)
                {
                    RegisterChange((int)PropertyNumbers.DAA_Comment, value, "DAA_Comment");
                    _DAA_Comment = value;
                    SetDataChanged(true, "DAA_Comment");
                }
            }
        }

        /// <summary>
        /// Only SetDataChanged is called, with no RegisterChange, since this id has no property
        /// number.
        /// </summary>
        public int DAA_ACD_OFF_Id
        {
            get { return this._DAA_ACD_OFF_Id; }
            set
            {
                if (_DAA_ACD_OFF_Id != value)
                {
                    _DAA_ACD_OFF_Id = value;
                    SetDataChanged(true, "DAA_ACD_OFF_Id");
                }
            }
        }

        public int DAA_ACD_Id
        {
            get { return this._DAA_ACD_Id; }
            set
            {
                if (_DAA_ACD_Id != value)
                {
                    _DAA_ACD_Id = value;
                    SetDataChanged(true, "DAA_ACD_Id");
                }
            }
        }

        /// <summary>
        /// Each argument goes through its setter, so a non-null file name, comment or image
        /// registers a change on the new object; passing null for these fields, which start as
        /// null, registers nothing.
        /// </summary>
        public DamageAttachment(string fileName, string comment, byte[] data)
        {
            this.DAA_FileName = fileName;
            this.DAA_Comment = comment;
            this.DAA_Image = data;
        }

        public DamageAttachment()
        {
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long ps = bs.Position;
                long dataItemsCounter = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                // The two ids use 0 as their default and the strings use "", while the string
                // fields themselves start as null.
                SerializeV2Data(bs, (int)PropertyNumbers.DAA_DAM_Id, DAA_DAM_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DAA_DEA_Id, DAA_DEA_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DAA_FileName, DAA_FileName, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DAA_Comment, DAA_Comment, "", includeAll);
                
                // Vain jos palvelimelle menossa, sillä kuvat ovat jääneet jo tahallaan pois tallentimienkin päästä (koska ei ole käyttöä, kun mukana on mobile data hakemistosta)
                if (method == SerializeMethod.ToServer) 
                    SerializeV2Data(bs, (int)PropertyNumbers.DAA_Image, DAA_Image, null, includeAll); // tätä kuvadataa ei mielellään kauhean usein lähetettäisi

                // Change data follows the properties and still lands inside this record.
                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // Tarkistetaan, ettei serialisoitu mitään.
                if (bs.DataItemsSerialized == dataItemsCounter)
                {
                    // Jos ei mitään serialisoitu, ei oliota lisätä, eli palautetaan muistin osoitin alkuperäiseen.
                    bs.Position = ps;
                }
                // The FileDiff flag is set even when the record was rolled back.
                if (method == SerializeMethod.FileDiff)
                {
                    this.SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Unknown numbers fall to the default case and are dropped.
            PropertyNumbers pn = (PropertyNumbers)propertyNumber;

            switch (pn)
            {
                default: break;

                case PropertyNumbers.DAA_DAM_Id: DAA_DAM_Id = (int)data; break;
                case PropertyNumbers.DAA_DEA_Id: DAA_DEA_Id = (int)data; break;
                case PropertyNumbers.DAA_FileName: DAA_FileName = (string)data; break;
                case PropertyNumbers.DAA_Comment: DAA_Comment = (string)data; break;
                // The image is read whatever method produced the data, even though SerializeV2
                // writes it only for ToServer.
                case PropertyNumbers.DAA_Image: DAA_Image = (byte[])data; break;

            }
        }

        /// <summary>
        /// Empty: no time values are held here.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }

        /// <summary>
        /// Declared at the end of the class but used throughout; number 4 is the image, the one
        /// property that SerializeV2 sends conditionally.
        /// </summary>
        public enum PropertyNumbers
        {
            DAA_DAM_Id = 1,
            DAA_DEA_Id = 2,
            DAA_FileName = 3,
            DAA_Image = 4,
            DAA_Comment = 5
        }
    }
}
