using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using System.Linq;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    /// <summary>
    /// Driver-side consignment address link. The linked shipments are looked up by id in the
    /// current data container, so each is null while that shipment is not on the device.
    /// </summary>
    public class ShipmentConsignmentAddress : SyncData.ShipmentConsignmentAddress
    {
        #region Public Properties

        public Shipment ChildShipment => FindShipment(CAR_SHI_Id_Child);

        public Shipment ConsignmentShipmentFrom => FindShipment(CAR_SHI_Id_Consignment_From);

        public Shipment ConsignmentShipmentTo => FindShipment(CAR_SHI_Id_Consignment_To);

        /// <summary>
        /// External id of the consignment address (CAR_ADR_Id_Consignment), found among the
        /// addresses of the consignment shipments; the link's own external id when that address is
        /// not on the device.
        /// </summary>
        public string ConsignmentExternalId
        {
            get
            {
                var address = AddressConsignment?.ADR_Id == CAR_ADR_Id_Consignment ? AddressConsignment : new[] { ConsignmentShipmentFrom, ConsignmentShipmentTo }
                    .Where(shi => shi != null)
                    .SelectMany(shi => new[] { shi.AddressFrom, shi.AddressTo, shi.DeliveryAddressFrom, shi.DeliveryAddressTo })
                    .FirstOrDefault(adr => adr != null && adr.ADR_Id == CAR_ADR_Id_Consignment);

                return address?.ADR_ExternalId ?? CAR_ExternalId;
            }
        }

        #endregion Public Properties

        #region Private Methods

        private static Shipment FindShipment(int SHI_Id)
        {
            if (SHI_Id == 0)
            {
                return null;
            }

            return DependencyService.Get<ServerProxy>()?.DataContainer?.Shipments.OfType<Shipment>().FirstOrDefault(shi => shi.SHI_Id == SHI_Id);
        }

        #endregion Private Methods
    }
}
