/*
 * Holds one decoded message: a type code and an optional payload, with the payload also readable
 * as UTF-8 text. BinaryMessageExtensions writes MessageType as a single byte, so each enum value
 * has to fit in a byte.
 */
using System.Text;

namespace Cyritia.Main.Mobile.Driver
{
    public class BinaryMessage
    {
        public BinaryMessage.MessageTypes MessageType { get; set; }

        public byte[]? Data { get; set; }

        public string? DataString
        {
            get
            {
                // A missing payload gives null, not an empty string.
                return this.Data == null ? (string) null : Encoding.UTF8.GetString(this.Data);
            }
        }

        /// <summary>
        /// The numeric values are what goes on the wire, so inserting or reordering members changes
        /// the byte sent for each later type.
        /// </summary>
        public enum MessageTypes
        {
            NoData,
            Corrupt,
            NotLoggedOn,
            Logon,
            VerifyLogon,
            Synchronize,
            AssignShipment,
            AssignShipmentToAnotherResource,
            AssignShipmentSearchAndAssignIfOneResult,
            UnassignShipment,
            GetDesign,
            GetUpdateTargetVersion,
            OnlineScanFindAndUpdate,
            OnlineScanUpdateSpecificDelivery,
            OnlineScanUpdateSpecificPackage,
            Error,
            ServerNotificationPush,
            GetOptionalUpdateTargetVersion,
            SynchronizeMissingResponse,
            Disconnect,
            ShipmentDeliveryAtTerminal,
            RegisterDeliveryAttachment,
            UpdateShipmentAddress,
            PrintRequest,
            CreateScanBatch,
            GetEmployees,
            GetVehicles,
            GetCustomerImage,
            /// <summary>
            /// Implicit numbering ends with GetCustomerImage at 27, so 28 and 29 have no named
            /// member.
            /// </summary>
            GetActiveLoadCarrier = 30, // 0x0000001E
            FindAndUpdateLoadCarrierPackageId = 31, // 0x0000001F
            ResetLoadCarrier = 32, // 0x00000020
        }
    }
}
