/*
 * Holds one file attachment for syncing: its file name, raw bytes, comment, revoked flag, Guid and
 * several numeric links, with Shipment pointing at the owning shipment. Most setters ignore a
 * value equal to the current one. Otherwise they call RegisterChange with the field's
 * PropertyNumbers value and then SetDataChanged. SerializeV2 writes the numbered properties as one
 * table record into a shared BinarySerializer. DeserializeV2 sends each incoming property number
 * back through the same setters. CompareTo orders attachments by file name.
 */
using System;
using Cyritia.Main.Mobile.SyncData;
using NodaTime;

namespace Cyritia.Main.Mobile.SyncData
{
    public class Attachment : SyncBase, IComparable<Attachment>, IShipmentParent
    {
        /// <summary>
        /// These numbers are the keys that SerializeV2 writes and that DeserializeV2 switches on,
        /// so each value must stay fixed; renumbering would make existing data load into the wrong
        /// property.
        /// </summary>
        public enum PropertyNumbers
        {
            DEA_DEL_Id = 1,
            FileName = 2,
            DEA_Comment = 3,
            DEA_Revoked = 4,
            Data = 5,
            DEA_FFT_Id = 6,
            DEA_Guid = 7
        }

        protected string _DEA_Comment = "";
        protected int _DEA_DEL_Id = 0;
        protected bool _DEA_Revoked = false;
        protected int _DEA_FFT_Id;
        /// <summary>
        /// Public auto-property that backs DEA_FSF_Id; assigning it directly skips the equality
        /// check and SetDataChanged.
        /// </summary>
        public int _DEA_FSF_Id { get; set; }

        protected string _fileName { get; set; }
        protected byte[] _data { get; set; }

        protected string _DEA_Guid { get; set; }

        /// <summary>
        /// The id lives in the base class's XXX_Id, so this property adds no change registration of
        /// its own.
        /// </summary>
        public int DEA_Id
        {
            get { return this.XXX_Id; }
            set { this.XXX_Id = value; }
        }

        public int DEA_DEL_Id
        {
            get { return this._DEA_DEL_Id; }
            set
            {
                // Equal values are ignored, so writing back the current value neither registers a
                // change nor marks the object changed; RegisterChange runs while the field still
                // holds the old value.
                if (_DEA_DEL_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.DEA_DEL_Id, value, "DEA_DEL_Id");
                    _DEA_DEL_Id = value;
                    base.SetDataChanged(true, "DEA_DEL_Id");
                }
            }
        }

        public string DEA_Comment
        {
            get { return _DEA_Comment; }
            set
            {
                if (_DEA_Comment != value)
                {
                    RegisterChange((int)PropertyNumbers.DEA_Comment, value, "DEA_Comment");
                    _DEA_Comment = value;
                    base.SetDataChanged(true, "DEA_Comment");
                }
            }
        }

        public string DEA_Guid
        {
            get { return _DEA_Guid; }
            set
            {
                if (_DEA_Guid != value)
                {
                    RegisterChange((int)PropertyNumbers.DEA_Guid, value, "DEA_Guid");
                    _DEA_Guid = value;
                    base.SetDataChanged(true, "DEA_Guid");
                }
            }
        }

        public bool DEA_Revoked
        {
            get { return this._DEA_Revoked; }
            set
            {
                if (_DEA_Revoked != value)
                {
                    RegisterChange((int)PropertyNumbers.DEA_Revoked, value, "DEA_Revoked");
                    _DEA_Revoked = value;
                    base.SetDataChanged(true, "DEA_Revoked");
                }
            }
        }

        public int DEA_FFT_Id
        {
            get
            {
                return _DEA_FFT_Id;
            }
            set
            {
                if (_DEA_FFT_Id != value)
                {
                    RegisterChange((int)PropertyNumbers.DEA_FFT_Id, value, "DEA_FFT_Id");
                    _DEA_FFT_Id = value;
                    base.SetDataChanged(true, "DEA_FFT_Id");
                }
            }
        }

        /// <summary>
        /// This property has no PropertyNumbers entry and no RegisterChange call, and neither
        /// SerializeV2 nor DeserializeV2 touches it; a change only reaches SetDataChanged.
        /// </summary>
        public int DEA_FSF_Id
        {
            get { return this._DEA_FSF_Id; }
            set
            {
                if (_DEA_FSF_Id != value)
                {
                    _DEA_FSF_Id = value;
                    base.SetDataChanged(true, "DEA_FSF_Id");
                }
            }
        }
        /// <summary>
        /// Marks the object changed but calls no RegisterChange; the value still goes out through
        /// SerializeV2 under number 2.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    base.SetDataChanged(true, "FileName");
                }
            }
        }

        public byte[] Data
        {
            get { return _data; }
            set
            {
                // Byte arrays are compared by reference: a new array with the same contents counts
                // as a change, while editing the current array in place does not.
                if (_data != value)
                {
                    _data = value;
                    base.SetDataChanged(true, "Data");
                }
            }
        }

        public Shipment Shipment
        {
            get; set;
        }

        public override Tables Table
        {
            get { return Tables.Attachment; }
        }

        /// <summary>
        /// Each argument goes through its setter, so only values that differ from the field's
        /// initial value register a change; for example, a comment of "" and a DEL id of 0 leave
        /// those two fields untouched.
        /// </summary>
        public Attachment(string fileName, string DEA_Comment, byte[] data, int DEA_DEL_Id, int DEA_FFT_Id)
        {
            this.FileName = fileName;
            this.DEA_Comment = DEA_Comment;
            this.Data = data;
            this.DEA_DEL_Id = DEA_DEL_Id;
            this.DEA_FFT_Id = DEA_FFT_Id;
        }

        public Attachment()
        {
        }

        public int CompareTo(Attachment a)
        {
            // String.Compare is culture-sensitive and treats null as less than any string, so an
            // attachment with no file name sorts first; comparing "a.pdf" against "b.jpg" gives a
            // negative result.
            return String.Compare(_fileName, a._fileName);
        }

        public override int CompareTo(object obj)
        {
            Attachment a = obj as Attachment;
            // Null or a non-Attachment counts as equal instead of throwing.
            if (a == null) return 0;
            return this.CompareTo(a);
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // Position and item count are captured so the whole record can be rolled back if
                // the item count does not grow while it is written.
                long ps = bs.Position;
                long dataItemsCounter = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);

                SerializeV2Data(bs, (int)PropertyNumbers.DEA_DEL_Id, DEA_DEL_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DEA_Comment, DEA_Comment, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.FileName, FileName, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DEA_Revoked, DEA_Revoked, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DEA_Guid, DEA_Guid, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DEA_FFT_Id, DEA_FFT_Id, 0, includeAll);

                SerializeV2Data(bs, (int)PropertyNumbers.Data, Data, null, includeAll);

                SerializeChanges(bs, method, os);

                SerializeV2EndTable(bs);

                // Tarkistetaan, ettei serialisoitu mitään.
                if (bs.DataItemsSerialized == dataItemsCounter)
                {
                    // Jos ei mitään serialisoitu, ei oliota lisätä, eli palautetaan muistin osoitin alkuperäiseen.
                    bs.Position = ps;
                }
                // The flag is set for FileDiff even when the record was rolled back.
                if (method == SerializeMethod.FileDiff)
                {
                    this.SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // Numbers not listed in PropertyNumbers fall to the default case and are ignored.
            PropertyNumbers pn = (PropertyNumbers)propertyNumber;

            switch (pn)
            {
                default: break;
                // Values go through the setters, so a loaded value that differs from the current
                // one is registered as a change too; a boxed value of the wrong type throws
                // InvalidCastException.
                case PropertyNumbers.DEA_DEL_Id: this.DEA_DEL_Id = (int)data; break;
                case PropertyNumbers.DEA_Comment: DEA_Comment = (string)data; break;
                case PropertyNumbers.FileName: FileName = (string)data; break;
                // DEA_Revoked is read back here like the other serialized properties.
                case PropertyNumbers.DEA_Revoked: DEA_Revoked = (bool)data; break;
                case PropertyNumbers.DEA_FFT_Id: DEA_FFT_Id = (int)data; break;
                case PropertyNumbers.Data: Data = (byte[])data; break;
                case PropertyNumbers.DEA_Guid: DEA_Guid = (string)data; break;
            }
        }

        /// <summary>
        /// Empty: this class holds no time values to shift by ticks.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }
    }
}
