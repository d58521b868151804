/*
 * Wraps one Shipment and answers status questions about it: whether it is confirmed or locked, and
 * whether it carries a server id or an external id. Every read goes straight to the wrapped
 * shipment, so it must not be null.
 */
using Cyritia.Main.Mobile.Driver.DataMobile;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs
{
    public class ShipmentLookup
    {
        private Shipment _shipment;

        public Shipment Shipment
        {
            get { return _shipment; }
            set { _shipment = value; }
        }

        public ShipmentLookup(Shipment shipment)
        {
            _shipment = shipment;
        }

        public bool Confirmed
        {
            get
            {
                if (_shipment.SHI_Locked)
                {
                    //Always return true if shipment is locked.
                    return true;
                }

                return _shipment.StatusConfirmed;
            }
            set
            {
                // Writes are ignored unless the shipment is revoked. In that case the value goes
                // to SAS_RevokedConfirmed, SyncRequired is set, and the cache is cleared so that
                // derived values are recomputed.
                if (_shipment.SAS_Revoked)
                {
                    _shipment.SAS_RevokedConfirmed = value;
                    _shipment.SyncRequired = true;
                    _shipment.ClearCache();
                }
            }
        }

        public bool HasServerId
        {
            // Zero is treated as having no server id.
            get {return _shipment.SHI_Id != 0; }

        }

        public bool HasExternalId
        {
            // Both null and an empty string count as having no external id.
            get { return _shipment.SHI_ExternalId != null && _shipment.SHI_ExternalId != ""; }
        }

        public bool Locked
        {
            get
            {
                return _shipment.SHI_Locked;
            }
        }
    }
}
