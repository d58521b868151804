/*
 * Groups a sender address and a receiver address with the shipments connected to them.
 */
using System.Collections.Generic;

using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class ConsignmentAddress
    {
        public List<Shipment> ConnectedShipments { get; set; }
        public Address AddressSender { get; set; }
        public Address AddressReciever { get; set; }
    }
}
