/*
 * Defines a two-property sync record, DSS_DSP_Id and DSS_Show, with change-tracked setters. It
 * also follows the shared V2 binary write-and-read pattern.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    public class DesignShipmentSetting : SyncBase
    {
        /// <summary>V2 binary serialization property numbers.</summary>
        public enum PropertyNumbers
        {
            DSS_DSP_Id = 1,
            DSS_Show = 2,
        }

        private int _DSS_DSP_Id;
        private bool _DSS_Show;

        public override Tables Table { get { return Tables.DesignShipmentSetting; } }

        /* Properties */

        public int DSS_Id
        {
            get { return XXX_Id; }
            set { XXX_Id = value; }
        }

        /// <summary>
        /// The setter registers change number 1 only when the value differs, then stores it and
        /// flags the change.
        /// </summary>
        public int DSS_DSP_Id
        {
            get { return _DSS_DSP_Id; }
            set { if (_DSS_DSP_Id != value) { RegisterChange(1, value, "DSS_DSP_Id"); _DSS_DSP_Id = value; SetDataChanged(true, "DSS_DSP_Id"); } }
        }

        public bool DSS_Show
        {
            get { return _DSS_Show; }
            set { if (_DSS_Show != value) { RegisterChange(2, value, "DSS_Show"); _DSS_Show = value; SetDataChanged(true, "DSS_Show"); } }
        }

        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                long PositionBeforeSerialization = bs.Position;
                long CountBeforeSerialization = bs.DataItemsSerialized;

                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DSS_DSP_Id, DSS_DSP_Id, 0, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.DSS_Show, DSS_Show, false, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);

                // If no data item was written, the stream position is rolled back to where this
                // table began.
                if (bs.DataItemsSerialized == CountBeforeSerialization)
                {
                    bs.Position = PositionBeforeSerialization;
                }

                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }

        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            // This switch has no default, so unknown property numbers simply fall through with no
            // effect.
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.DSS_DSP_Id:
                    DSS_DSP_Id = (int)data;
                    break;
                case PropertyNumbers.DSS_Show:
                    DSS_Show = (bool)data;
                    break;
            }
        }

        /// <summary>
        /// No DateTime values exist here, so time adjustment has nothing to do.
        /// </summary>
        public override void AdjustTimes(long ticks)
        {
        }

    }
}
