/*
 * Shows one package as a checkable row in a damage Change. Each row carries a fresh
 * ShipmentDamagePackage that points at the package's id and office. A row can be built from a
 * stored shipment package or from a scanned delivery package. In both cases it starts checked when
 * the package id is in the given default list, and its display name joins only the non-blank text
 * parts.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.SyncData.ObjectCreator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class DamagePackage : BaseViewModel
    {
        Change _parent;

        public ShipmentDamagePackage ShipmentDamagePackage { get; set; }
        public ShipmentPackage ShipmentPackage { get; set; }

        bool _checked;
        public bool Checked
        {
            get => _checked;
            // The callback ORs the new value into the parent's IsChanged, so checking marks the
            // Change as changed but unchecking never clears it.
            set => SetProperty(ref _checked, value, () => _parent.IsChanged = value || _parent.IsChanged);
        }

        string _shownName;
        public string ShownName
        {
            get => _shownName;
            set => SetProperty(ref _shownName, value);
        }

        public bool ReadOnly => _parent.ReadOnly;

        public DamagePackage(Change parent, ShipmentPackage shipmentPackage, List<int> defaultDamagePackages)
        {
            _parent = parent;

            ShipmentPackage = shipmentPackage;

            ShipmentDamagePackage = InjectedObjectOrDefault.CreateShipmentDamagePackageObject();
            ShipmentDamagePackage.SDP_SPA_Id = shipmentPackage.SPA_Id;
            ShipmentDamagePackage.OFF_Id = shipmentPackage.OFF_Id;

            // A null default list leaves the row unchecked. Setting Checked goes through the same
            // setter as user input.
            Checked = defaultDamagePackages?.Contains(shipmentPackage.SPA_Id) ?? false;
            // Blank parts are dropped before joining: type "Pallet", id "" and text "Wood" give
            // "Pallet - Wood".
            ShownName = string.Join(" - ", new[] { ShipmentPackage.SPA_PackageType, shipmentPackage.SPA_PackageId, shipmentPackage.SPA_Text }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }

        /// <summary>
        /// This variant leaves ShipmentPackage null, uses PAC_Id as the package id and joins the
        /// name parts with a single space.
        /// </summary>
        public DamagePackage(Change parent, Driver.CoreFunctionality.Scanning.ScanResultDeliveryPackage scanPackage, List<int> defaultDamagePackages)
        {
            _parent = parent;

            ShipmentDamagePackage = InjectedObjectOrDefault.CreateShipmentDamagePackageObject();
            ShipmentDamagePackage.SDP_SPA_Id = scanPackage.PAC_Id;
            ShipmentDamagePackage.OFF_Id = scanPackage.OFF_Id;

            Checked = defaultDamagePackages?.Contains(scanPackage.PAC_Id) ?? false;
            ShownName = string.Join(" ", new[] { scanPackage.PAC_PackageId, scanPackage.DimensionsString }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}
