/*
 * Holds one office's dispatch email address, dispatch phone number and two dispatch flags as a
 * record that can be synced. Each setter does nothing when the new value equals the current one.
 * Otherwise it calls RegisterChange with the property's number and the new value, stores the
 * field, then calls SetDataChanged. DeserializeV2 feeds incoming values back through those same
 * setters, keyed by the same numbers that SerializeV2 writes, so PropertyNumbers is the key shared
 * by both directions. With no time fields, AdjustTimes has nothing to shift.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    public class Office : SyncBase
    {
        /// <summary>
        /// These numbers are passed to RegisterChange and SerializeV2Data and matched in
        /// DeserializeV2. Renumbering one makes a received value land in a different property.
        /// </summary>
        private enum PropertyNumbers
        {
            OFF_EmailAddressDispatch = 1,
            OFF_PhoneNoDispatch = 2,
            OFF_DispatchConnectShipmentsByVehicle = 3,
            OFF_DispatchConnectShipmentsByDriver = 4
        }
        private string _OFF_EmailAddressDispatch;
        private string _OFF_PhoneNoDispatch;
        // Dispatch Configurations
        private bool _OFF_DispatchConnectShipmentsByVehicle;
        private bool _OFF_DispatchConnectShipmentsByDriver;

        public override Tables Table { get { return Tables.Office; } }

        public string OFF_PhoneNoDispatch
        {
            get { return _OFF_PhoneNoDispatch; }
            // An assignment equal to the current value skips all three calls, so re-applying an
            // unchanged value registers nothing. RegisterChange runs before the field is
            // overwritten, so the old value is still in the field during that call.
            set
            {
                if (_OFF_PhoneNoDispatch != value)
                {
                    RegisterChange((int)PropertyNumbers.OFF_PhoneNoDispatch, value, "OFF_PhoneNoDispatch");
                    _OFF_PhoneNoDispatch = value;
                    SetDataChanged(true, "OFF_PhoneNoDispatch");
                }
            }
        }

        public string OFF_EmailAddressDispatch
        {
            get { return _OFF_EmailAddressDispatch; }
            set
            {
                if (_OFF_EmailAddressDispatch != value)
                {
                    RegisterChange((int)PropertyNumbers.OFF_EmailAddressDispatch, value, "OFF_EmailAddressDispatch");
                    _OFF_EmailAddressDispatch = value;
                    SetDataChanged(true, "OFF_EmailAddressDispatch");
                }
            }
        }

        public bool OFF_DispatchConnectShipmentsByVehicle
        {
            get { return _OFF_DispatchConnectShipmentsByVehicle; }
            set
            {
                if (_OFF_DispatchConnectShipmentsByVehicle != value)
                {
                    RegisterChange((int)PropertyNumbers.OFF_DispatchConnectShipmentsByVehicle, value, "OFF_DispatchConnectShipmentsByVehicle");
                    _OFF_DispatchConnectShipmentsByVehicle = value;
                    SetDataChanged(true, "OFF_DispatchConnectShipmentsByVehicle");
                }
            }
        }

        public bool OFF_DispatchConnectShipmentsByDriver
        {
            get { return _OFF_DispatchConnectShipmentsByDriver; }
            set
            {
                if (_OFF_DispatchConnectShipmentsByDriver != value)
                {
                    RegisterChange((int)PropertyNumbers.OFF_DispatchConnectShipmentsByDriver, value, "OFF_DispatchConnectShipmentsByDriver");
                    _OFF_DispatchConnectShipmentsByDriver = value;
                    SetDataChanged(true, "OFF_DispatchConnectShipmentsByDriver");
                }
            }
        }

        public override void AdjustTimes(long ticks) { }

        /// <summary>
        /// A number with no case is ignored. Values go through the public setters, so a received
        /// value that differs is registered and flagged like a local edit. The (bool) casts throw
        /// if data is null or not a boxed bool.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers)propertyNumber)
            {
                case PropertyNumbers.OFF_EmailAddressDispatch:
                    OFF_EmailAddressDispatch = (string)data;
                    break;
                case PropertyNumbers.OFF_PhoneNoDispatch:
                    OFF_PhoneNoDispatch = (string)data;
                    break;
                case PropertyNumbers.OFF_DispatchConnectShipmentsByVehicle:
                    OFF_DispatchConnectShipmentsByVehicle = (bool)data;
                    break;
                case PropertyNumbers.OFF_DispatchConnectShipmentsByDriver:
                    OFF_DispatchConnectShipmentsByDriver = (bool)data;
                    break;
            }
        }

        /// <summary>
        /// Writes nothing at all unless HasChanges approves. Otherwise it frames the record between
        /// SerializeV2StartTable and SerializeV2EndTable, with the basic table data, the four
        /// properties and SerializeChanges in between.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (HasChanges(method, includeAll))
            {
                // The position and item count are captured before the start marker is written, so
                // an empty table can be rolled back below.
                long StartPos = bs.Position;
                long StartCount = bs.DataItemsSerialized;
                SerializeV2StartTable(bs);
                SerializeV2BasicTableData(bs, includeAll);
                // Each value is paired with a default: "" for the two strings and false for the
                // two flags.
                SerializeV2Data(bs, (int)PropertyNumbers.OFF_EmailAddressDispatch, OFF_EmailAddressDispatch, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.OFF_PhoneNoDispatch, OFF_PhoneNoDispatch, "", includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.OFF_DispatchConnectShipmentsByVehicle, OFF_DispatchConnectShipmentsByVehicle, false, includeAll);
                SerializeV2Data(bs, (int)PropertyNumbers.OFF_DispatchConnectShipmentsByDriver, OFF_DispatchConnectShipmentsByDriver, false, includeAll);
                SerializeChanges(bs, method, os);
                SerializeV2EndTable(bs);
                // If no call in between added a data item, the stream position returns to where
                // the start marker began, so the next write starts there. Example: StartCount 40
                // and still 40 after the end marker rewinds the stream; 41 keeps the table.
                if (bs.DataItemsSerialized == StartCount)
                {
                    bs.Position = StartPos;
                }
                // Only a FileDiff pass sets SerializedToFile; other methods leave it as it was.
                if (method == SerializeMethod.FileDiff)
                {
                    SerializedToFile = true;
                }
            }
        }
    }
}
