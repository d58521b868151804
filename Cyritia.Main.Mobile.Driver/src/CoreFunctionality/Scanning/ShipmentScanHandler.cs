/*
 * Keeps a filtered in-memory list of shipments for the current hub and scan direction, and matches
 * successful scans against that list. LoadShipments rebuilds the list from the server proxy's data
 * container, using the hub id and direction read from the ScanHandler given at construction. It
 * must therefore run after those values are set, and again whenever they change. HandleScan then
 * attaches the first list entry that the scan data equals, and only does so for scans whose result
 * is FoundOne. ShipmentAndPackage pairs a shipment with an optional package.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning
{
    public class ShipmentAndPackage
    {
        public ShipmentAndPackage(Shipment shipment)
        {
            Shipment = shipment;
        }

        public ShipmentAndPackage(Shipment shipment, ShipmentPackage package)
            : this(shipment)
        {
            Package = package;
        }

        public Shipment Shipment { get; set; }

        public ShipmentPackage Package { get; set; }
    }

    /// <summary>
    /// Handles different ways to search for shipments
    /// </summary>
    public class ShipmentScanHandler
    {
        private ScanHandler _scanHandler;
        private ServerProxy _serverProxy;

        public List<Shipment> LocalShipments { get; set; }

        public ShipmentScanHandler(ScanHandler scanHandler)
        {
            _scanHandler = scanHandler;
            LocalShipments = new List<Shipment>();
        }

        private ServerProxy ServerProxy
        {
            get
            {
                // Resolved from the MAUI DependencyService on first use and then reused.
                if (_serverProxy == null)
                    _serverProxy = DependencyService.Get<ServerProxy>();
                return _serverProxy;
            }
        }

        public void HandleScan(ScanData scanData)
        {
            if (scanData.Result != Enums.ScanResult.FoundOne)
                return;

            // The first match wins. When nothing matches, scanData.Shipment keeps whatever value
            // it already had.
            foreach (var shipment in LocalShipments)
            {
                if (scanData.Equals(shipment))
                {
                    scanData.Shipment = shipment;
                    break;
                }
            }
        }

        public void LoadShipments()
        {
            // Cleared first so that a reload holds only shipments from the current data.
            LocalShipments.Clear();

            foreach (Shipment shipment in ServerProxy.DataContainer.Shipments)
            {
                if (IsShipmentIncluded(shipment, _scanHandler.HUB_Id, _scanHandler.ScanDirectionType))
                {
                    LocalShipments.Add(shipment);
                }
            }
        }

        /// <summary>
        /// Checks run in this order: revoked shipments are excluded, then the hub and direction
        /// filter applies, then delivered shipments are excluded.
        /// </summary>
        private bool IsShipmentIncluded(Shipment shi, int HUB_Id, Enums.ScanDirectionType hubScanType)
        {
            if (shi.SAS_Revoked)
                return false;

            if (!IncludedAccordingToTerminalScanTypeAndHub(shi, HUB_Id, hubScanType))
                return false;

            if (IsDelivered(shi))
                return false;

            return true;
        }

        private bool IsDelivered(Shipment shipment)
        {
            // A shipment counts as delivered when its current status order is at or past the first
            // status flagged as delivery. For example, a delivery status with order 40 and a
            // current order of 50 counts as delivered. Without any delivery status, the shipment
            // is never treated as delivered.
            var deliveryStatus = shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Delivery);
            return deliveryStatus != null && shipment.CurrentStatus.SHS_Order >= deliveryStatus.SHS_Order;
        }

        private bool IncludedAccordingToTerminalScanTypeAndHub(Shipment shipment, int HUB_Id, Enums.ScanDirectionType hubScanType)
        {
            // With hub id 0, point-to-point shipments always pass. Delivery keeps delivery-type
            // shipments, except blocked ones whose destination has a hub. Arrival keeps
            // pickup-type shipments.
            if (HUB_Id == 0)
            {
                if (shipment.ShipmentType == Shipment.ShipmentTypes.PointToPoint)
                    return true;

                if (hubScanType == Enums.ScanDirectionType.Delivery)
                {
                    if (shipment.SHI_BlockDeliveryScanningWrongShipment && shipment.AddressTo != null && shipment.AddressTo.ADR_HUB_Id > 0)
                        return false;

                    return shipment.ShipmentType == Shipment.ShipmentTypes.Delivery;
                }
                if (hubScanType == Enums.ScanDirectionType.Arrival)
                {
                    return shipment.ShipmentType == Shipment.ShipmentTypes.Pickup;
                }
            }
            else
            {
                // With a hub set, Delivery requires the destination address to be on that hub, and
                // Arrival requires the origin address to be. A missing address, or any other
                // direction, falls through to true.
                if (hubScanType == Enums.ScanDirectionType.Delivery)
                {
                    if (shipment.AddressTo != null)
                        return shipment.AddressTo.ADR_HUB_Id == HUB_Id;
                }
                else if (hubScanType == Enums.ScanDirectionType.Arrival)
                {
                    if (shipment.AddressFrom != null)
                        return shipment.AddressFrom.ADR_HUB_Id == HUB_Id;
                }
            }
            return true;
        }
    }
}
