/*
 * Pairs one consignment address record with the shipments on either side of it and exposes display
 * strings, colours and toggle state for binding. The constructor wraps the from, to and child
 * shipments in ShipmentViewModel objects, finds the child address through
 * Parent.Parent.ADDRESSCHILD and subscribes to DataUpdated events so that status changes raise the
 * dependent property names again. CONSIGNMENTSHIPMENT chooses the from or to shipment by
 * IsShipmentSenderAddress, and HandledCheck uses the same sender or receiver rule to decide
 * whether a shipment counts as handled. ToggleCommand runs OnToggle, which picks a target status
 * from the shipment's status list and applies it through SetShipmentStatus and DataStore.
 */
using CommunityToolkit.Mvvm.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData;
using System.Runtime.CompilerServices;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class ConsignmentAddressViewModel : BaseViewModel
    {
        /// <summary>
        /// Must be set before the child address lookup in the constructor, which goes two levels up
        /// through Parent.Parent.
        /// </summary>
        public AddressViewModel Parent { get; set; }

        public Cyritia.Main.Mobile.Driver.DataMobile.ShipmentConsignmentAddress ShipmentConsignmentAddress { get; set; }

        public ShipmentViewModel CONSIGNMENTSHIPMENTFROM { get; set; }

        public ShipmentViewModel CONSIGNMENTSHIPMENTTO { get; set; }

        public ShipmentViewModel CHILDSHIPMENT { get; set; }

        /// <summary>
        /// Returns the from shipment only when IsShipmentSenderAddress is true. When the address
        /// record is null or is a receiver address it returns the to shipment. Either way the
        /// result is null if that wrapper was never created.
        /// </summary>
        public ShipmentViewModel CONSIGNMENTSHIPMENT
        {
            get
            {
                if (!(this.ShipmentConsignmentAddress?.IsShipmentSenderAddress ?? false))
                {
                    return this.CONSIGNMENTSHIPMENTTO;
                }
                return this.CONSIGNMENTSHIPMENTFROM;
            }
        }

        /// <summary>
        /// Resolved once in the constructor; stays null when no child address matches, so every
        /// CONSIGNED address property then returns null.
        /// </summary>
        private SyncData.Address _addressChild;
        /// <summary>
        /// Taken as passed to the constructor; the CONSIGNMENT address properties read from it with
        /// null-conditional access.
        /// </summary>
        private SyncData.Address _addressConsignment;

        /// <summary>
        /// The bool argument selects the target: true toggles the consignment shipment, false
        /// toggles the child shipment.
        /// </summary>
        public AsyncRelayCommand<bool> ToggleCommand { get; }

        public ConsignmentAddressViewModel(Cyritia.Main.Mobile.Driver.DataMobile.ShipmentConsignmentAddress shipmentConsignmentAddress, SyncData.Address addressConsignment, ShipmentViewModel shipmentViewModel, AddressViewModel parent)
        {
            this.ToggleCommand = new AsyncRelayCommand<bool>(new Func<bool, Task>(this.OnToggle));
            this.ShipmentConsignmentAddress = shipmentConsignmentAddress;
            // A wrapper is created only when its source shipment exists, so any of the three
            // shipment properties may stay null and every reader uses null-conditional access.
            if (shipmentConsignmentAddress.ConsignmentShipmentFrom != null)
            {
                this.CONSIGNMENTSHIPMENTFROM = new ShipmentViewModel(shipmentConsignmentAddress.ConsignmentShipmentFrom, null, false);
            }

            if (shipmentConsignmentAddress.ConsignmentShipmentTo != null)
            {
                this.CONSIGNMENTSHIPMENTTO = new ShipmentViewModel(shipmentConsignmentAddress.ConsignmentShipmentTo, null, false);
            }

            if (shipmentConsignmentAddress.ChildShipment != null)
            {
                this.CHILDSHIPMENT = new ShipmentViewModel(shipmentConsignmentAddress.ChildShipment, null, false);
            }

            // Assigned before the lookup below because that lookup reads Parent; a null parent or
            // grandparent makes the constructor throw.
            this.Parent = parent;
            _addressConsignment = addressConsignment;
            // FirstOrDefault takes the first child entry whose ADR_Id equals CAR_ADR_Id_Child, and
            // leaves the field null when none matches.
            _addressChild = Parent.Parent.ADDRESSCHILD.FirstOrDefault(x => x.Address.ADR_Id == shipmentConsignmentAddress.CAR_ADR_Id_Child)?.Address;

            // The child shipment is watched on the shipment itself and on both of its addresses,
            // so AddressFrom and AddressTo are dereferenced here.
            if (this.CHILDSHIPMENT != null)
            {
                this.CHILDSHIPMENT.Shipment.DataUpdated += DataUpdated;
                this.CHILDSHIPMENT.Shipment.AddressFrom.DataUpdated += DataUpdated;
                this.CHILDSHIPMENT.Shipment.AddressTo.DataUpdated += DataUpdated;
            }

            // CONSIGNMENTSHIPMENT is read after ShipmentConsignmentAddress is set, so only the
            // side it selects is subscribed; the other side's shipment raises nothing here.
            if (this.CONSIGNMENTSHIPMENT != null)
            {
                this.CONSIGNMENTSHIPMENT.Shipment.DataUpdated += DataUpdated;
            }
        }

        /// <summary>
        /// A change to CurrentStatus, NextStatus or SHI_SHS_Id raises every computed status,
        /// handled, toggle and colour property, because all of them derive from the shipment
        /// status. Any other change raises a single "DataUpdated" notification instead.
        /// </summary>
        public void DataUpdated(object sender, SyncBaseDataChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentStatus" || e.PropertyName == "NextStatus" || e.PropertyName == "SHI_SHS_Id")
            {
                this.OnPropertyChanged("STATUSCONSIGNED");
                this.OnPropertyChanged("STATUSCONSIGNMENT");
                this.OnPropertyChanged("HANDLEDCONSIGNED");
                this.OnPropertyChanged("HANDLEDCONSIGNMENT");
                this.OnPropertyChanged("HandleToggleConsignment");
                this.OnPropertyChanged("HandleToggleChild");
                this.OnPropertyChanged("ButtonColorConsignment");
                this.OnPropertyChanged("ButtonColorConsigned");
            }
            else
            {
                this.OnPropertyChanged("DataUpdated");
            }
        }

        #region CONSIGNED

        public string MANUALLYASSIGNED
        {
            get
            {
                return this.ShipmentConsignmentAddress.CAR_ManuallyAssigned.ToString();
            }
        }

        /// <summary>
        /// Sender addresses show the right arrow and receiver addresses the left arrow, using
        /// localized resource keys.
        /// </summary>
        public string DIRECTIONCONSIGNMENT
        {
            get
            {
                if (!this.ShipmentConsignmentAddress.IsShipmentSenderAddress)
                {
                    return Util.GetLocalized("Design_ArrowLeft");
                }
                return Util.GetLocalized("Design_ArrowRight");
            }
        }

        public string ORDER
        {
            get
            {
                return this.ShipmentConsignmentAddress.ShipmentOrder.ToString();
            }
        }

        public string ORDERIDCONSIGNED
        {
            get
            {
                return this.ShipmentConsignmentAddress.DEL_Id_Child.ToString();
            }
        }

        public string ORDERIDCONSIGNMENT
        {
            get
            {
                return this.ShipmentConsignmentAddress.CAR_DEL_Id.ToString();
            }
        }

        public string SHIPMENTIDCONSIGNED
        {
            get
            {
                return this.ShipmentConsignmentAddress.CAR_SHI_Id_Child.ToString();
            }
        }

        /// <summary>
        /// Joins both consignment shipment ids with a slash; for example, a from id of 12 and a to
        /// id of 34 give "12 / 34".
        /// </summary>
        public string SHIPMENTIDCONSIGNMENT
        {
            get
            {
                return this.ShipmentConsignmentAddress.CAR_SHI_Id_Consignment_From.ToString() + " / " + this.ShipmentConsignmentAddress.CAR_SHI_Id_Consignment_To.ToString();
            }
        }

        /// <summary>
        /// Empty string rather than null when there is no child shipment, and the same holds for
        /// the consignment status below.
        /// </summary>
        public string STATUSCONSIGNED
        {
            get
            {
                return this.CHILDSHIPMENT?.CURRENTSTATUS ?? string.Empty;
            }
        }

        public string STATUSCONSIGNMENT
        {
            get
            {
                return this.CONSIGNMENTSHIPMENT?.CURRENTSTATUS ?? string.Empty;
            }
        }

        public string ADDRESSINFOCONSIGNED
        {
            get
            {
                return _addressChild?.ADR_Info;
            }
        }

        public string ADDRESSCONSIGNED
        {
            get
            {
                return _addressChild?.ADR_AddrLine1;
            }
        }

        public string ADDRESS2CONSIGNED
        {
            get
            {
                return _addressChild?.ADR_AddrLine2;
            }
        }

        public string ADDRESS3CONSIGNED
        {
            get
            {
                return _addressChild?.ADR_AddrLine3;
            }
        }

        public string STREETCONSIGNED
        {
            get
            {
                return _addressChild?.ADR_Street;
            }
        }

        public string STREETNOCONSIGNED
        {
            get
            {
                return _addressChild?.ADR_StreetNo;
            }
        }

        public string CITYCONSIGNED
        {
            get
            {
                return _addressChild?.ADR_City;
            }
        }

        public string ZIPCODECONSIGNED
        {
            get
            {
                return _addressChild?.ADR_ZipCode;
            }
        }

        public string COMPANYCONSIGNED
        {
            get
            {
                return _addressChild?.ADR_Company;
            }
        }
        #endregion

        #region CONSIGNMENT

        public string ADDRESSINFOCONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_Info;
            }
        }

        public string ADDRESSCONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_AddrLine1;
            }
        }

        public string ADDRESS2CONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_AddrLine2;
            }
        }

        public string ADDRESS3CONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_AddrLine3;
            }
        }

        public string STREETCONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_Street;
            }
        }

        public string STREETNOCONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_StreetNo;
            }
        }

        public string CITYCONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_City;
            }
        }

        public string ZIPCODECONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_ZipCode;
            }
        }

        public string COMPANYCONSIGNMENT
        {
            get
            {
                return _addressConsignment?.ADR_Company;
            }
        }

        /// <summary>
        /// Localized label built from the same HandledCheck result that drives
        /// ButtonColorConsignment and HandleToggleConsignment.
        /// </summary>
        public string HANDLEDCONSIGNMENT
        {
            get
            {
                if (HandledCheck(CONSIGNMENTSHIPMENT?.Shipment))
                {
                    return Util.GetLocalized("Design_Handled");
                }
                return Util.GetLocalized("Design_NotHandled");
            }
        }

        /// <summary>
        /// Green when the consignment shipment counts as handled, transparent otherwise, including
        /// when there is no such shipment.
        /// </summary>
        public Color ButtonColorConsignment
        {
            get
            {
                if (HandledCheck(CONSIGNMENTSHIPMENT?.Shipment))
                {
                    return Util.CyritiaColors.Green;
                }
                else
                {
                    return Colors.Transparent;
                }
            }
        }

        public Color ButtonColorConsigned
        {
            get
            {
                if (HandledCheck(CHILDSHIPMENT?.Shipment))
                {
                    return Util.CyritiaColors.Green;
                }
                else
                {
                    return Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Same label rule as HANDLEDCONSIGNMENT, applied to the child shipment.
        /// </summary>
        public string HANDLEDCONSIGNED
        {
            get
            {
                if (HandledCheck(CHILDSHIPMENT?.Shipment))
                {
                    return Util.GetLocalized("Design_Handled");
                }
                return Util.GetLocalized("Design_NotHandled");
            }
        }
        #endregion

        #region handle toggle

        /// <summary>
        /// On a sender address a shipment counts as handled once either StatusPickup or
        /// StatusDelivery is true; on a receiver address only StatusDelivery counts. For example,
        /// pickup true and delivery false is handled for a sender but not for a receiver. A null
        /// shipment is never handled, but ShipmentConsignmentAddress must be non-null here.
        /// </summary>
        private bool HandledCheck(DataMobile.Shipment shipment)
        {
            var handled = false;
            if (this.ShipmentConsignmentAddress.IsShipmentSenderAddress)
            {
                if (shipment?.StatusPickup == true || shipment?.StatusDelivery == true)
                {
                    handled = true;
                }
            }
            else
            {
                if (shipment?.StatusDelivery == true)
                {
                    handled = true;
                }
            }

            return handled;
        }

        /// <summary>
        /// Bindable flags that carry the same handled state as the labels and colours.
        /// </summary>
        public bool HandleToggleConsignment
        {
            get
            {
                return HandledCheck(CONSIGNMENTSHIPMENT?.Shipment);
            }
        }

        public bool HandleToggleChild
        {
            get
            {
                return HandledCheck(CHILDSHIPMENT?.Shipment);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Finds the target shipment, decides from HandledCheck whether it should become handled or
        /// unhandled, picks the first user-selectable status that matches that move, and applies
        /// it. A missing shipment or no matching status leaves everything unchanged.
        /// </summary>
        private async Task OnToggle(bool consignment = true)
        {
            DataMobile.Shipment shipment = null;
            if (consignment)
            {
                shipment = CONSIGNMENTSHIPMENT?.Shipment;
            }
            else
            {
                shipment = CHILDSHIPMENT?.Shipment;
            }

            if (shipment == null)
            {
                return;
            }

            // True means the shipment is currently unhandled and should move into a handled
            // status; false means it should move back.
            var handle = !HandledCheck(shipment);

            SyncData.ShipmentStatus shipmentStatus = null;

            if (this.ShipmentConsignmentAddress.IsShipmentSenderAddress)
            {
                if (handle)
                {
                    // A sender shipment whose current status is already a delivery status gets no
                    // pickup status, so the toggle does nothing in that case.
                    if (!shipment.CurrentStatus.SHS_Delivery)
                        shipmentStatus = shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Pickup && x.SHS_UserOption);
                }
                else
                {
                    // Undoing on a sender address moves back to the first user-selectable accepted
                    // status.
                    shipmentStatus = shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Accepted && x.SHS_UserOption);
                }
            }
            else
            {
                if (handle)
                {
                    // On a receiver address, handling moves to a delivery status and undoing moves
                    // back to a pickup status.
                    shipmentStatus = shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Delivery && x.SHS_UserOption);
                }
                else
                {
                    shipmentStatus = shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Pickup && x.SHS_UserOption);
                }
            }

            // The status change itself is awaited here, so the command runs until the update
            // finishes.
            if (shipmentStatus != null)
            {
                await SetShipmentStatus(shipmentStatus, shipment);
            }
        }

        /// <summary>
        /// Fetches the stored item by the string form of the shipment key and delegates the status
        /// change to it, passing the shipment cast back to DataMobile.Shipment.
        /// </summary>
        private async Task SetShipmentStatus(SyncData.ShipmentStatus st, SyncData.Shipment shipment)
        {
            if (st == null)
            {
                return;
            }
            // The lookup key is Key.ToString(), so it has to match how DataStore indexes its
            // items.
            var item = await DataStore.GetItemAsync(shipment.Key.ToString());
            await item.SetShipmentStatus(st, false, (DataMobile.Shipment)shipment, false);
        }

        #endregion
    }
}
