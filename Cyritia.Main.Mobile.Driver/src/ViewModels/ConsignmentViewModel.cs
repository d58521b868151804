/*
 * Builds the view model for one consignment by comparing every shipment in
 * ServerProxy.DataContainer against the shipment passed to the constructor and sorting the matches
 * into consignment, original, connected and unassigned lists. The constructor calls LoadLists,
 * which classifies each shipment through AddShipmentToConsignment, sorts the lists and rebuilds
 * the address view models in UpdateAddressList. Phone and date properties read the first or last
 * entry of ConsignmentShipments. Status properties go through GetCurrentShipment, which picks from
 * ConsignmentShipments or OriginalShipments depending on Storage.UpdateOriginalShipments.
 * ConsignmentDataUpdated reacts to shipment changes by raising property notifications, pruning
 * ConsignmentShipments, or re-classifying a shipment on the main thread.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.SyncData;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class ConsignmentViewModel : ShipmentViewModel
    {
        /// <summary>
        /// Reference shipment for every match check (OFF_Id, SHI_VHC_Id, SHI_RES_Id, SHI_DEL_Id)
        /// and the source of the CREATENEWADDRESSES and CONSIGNMENTSHIPMENTSSHAREUPDATE flags.
        /// </summary>
        private Shipment _baseShipment;
        private CancellationTokenSource _syncDelayToken;
        /// <summary>
        /// All the shipments of a consignment before they were split by drivers
        /// </summary>
        public List<Shipment> OriginalShipments {  get; set; }
        /// <summary>
        /// All the shipments of a consignment that are split results
        /// </summary>
        public List<Shipment> ConsignmentShipments { get; set; }
        /// <summary>
        /// All the consignment shipments and the connected shipments (vehicle travels/connected jobs)
        /// </summary>
        public List<Shipment> ConnectedShipments { get; set; }

        /// <summary>
        /// Lists the shipments that are part of the consignment, but not yet linked back to it after splitting (lost connection or otherwise)
        /// </summary>
        public List<Shipment> UnassignedShipments {  get; set; }

        /// <summary>
        /// Chain of stops over the non-revoked ConsignmentShipments, rebuilt by UpdateAddressList:
        /// n shipments give n + 1 entries.
        /// </summary>
        private List<AddressViewModel> _address = new List<AddressViewModel>();
        /// <summary>
        /// Two entries (pickup and delivery) per non-revoked original shipment, kept in insertion
        /// order because OrderLists does not re-sort it.
        /// </summary>
        private List<AddressViewModel> _addressChild = new List<AddressViewModel>();
        private List<AddressViewModel> _addressConsigned;
        /// <summary>
        /// OrderLists swaps _address for a newly sorted list, so callers should read this property
        /// again after a rebuild rather than keep an earlier reference.
        /// </summary>
        public List<AddressViewModel> ADDRESS { get {return _address;}}
        public List<AddressViewModel> ADDRESSCHILD { get {return _addressChild;}}

        public ObservableCollection<AddressViewModel> ADDRESSCONSIGNMENT {
            get
            {
                // The Select is deferred, so the Contains check below reruns it for each address,
                // and each element must be a ShipmentConsignmentAddress or the cast throws
                // InvalidCastException.
                var addressList = Shipment.GetConnectedConsignmentShipments().Select(x => ((DataMobile.ShipmentConsignmentAddress)x).ConsignmentExternalId);
                // A new collection is built on every read, keeping only the ADDRESS entries whose
                // ADR_ExternalId is one of the connected consignment external ids.
                var address = new ObservableCollection<AddressViewModel>(ADDRESS.Where(x => addressList.Contains(x.Address.ADR_ExternalId)));
                return address;
            }
        }
        /// <summary>
        /// These location getters forward the base class DELIVERY* values unchanged.
        /// </summary>
        public string ADDRESSFROM {get{return DELIVERYADDRESSFROM;}}
        public string ADDRESSTO {get{return DELIVERYADDRESSTO;}}
        public string ADDRESS2FROM {get {return DELIVERYADDRESS2FROM;}}
        public string ADDRESS2TO {get {return DELIVERYADDRESS2TO;}}
        public string ADDRESS3FROM {get {return DELIVERYADDRESS3FROM;}}
        public string ADDRESS3TO {get {return DELIVERYADDRESS3TO;}}
        public string COMPANYFROM { get { return DELIVERYADDRESSFROMCOMPANY; } }
        public string ADDRESSINFOFROM { get { return DELIVERYADDRESSINFOFROM; } }
        public string ADDRESSINFOTO { get { return DELIVERYADDRESSINFOTO; } }
        public string COMPANYTO { get { return DELIVERYADDRESSTOCOMPANY; } }
        public string CITYFROM {get{return DELIVERYCITYFROM;}}
        public string CITYTO {get{return DELIVERYCITYTO;}}
        public string STREETFROM {get{return DELIVERYSTREETFROM;}}
        public string STREETTO {get{return DELIVERYSTREETTO;}}
        public string STREETNOFROM {get{return DELIVERYSTREETNOFROM;}}
        public string STREETNOTO {get{return DELIVERYSTREETNOTO;}}
        public string ZIPCODEFROM {get{return DELIVERYZIPCODEFROM;}}
        public string ZIPCODETO {get{return DELIVERYZIPCODETO;}}
        /// <summary>
        /// Pickup phone comes from the first shipment's AddressFrom and delivery phone from the
        /// last shipment's AddressTo; the null-conditionals yield null when the list is empty or
        /// the address is missing.
        /// </summary>
        public string PHONEFROM { get { return ConsignmentShipments.FirstOrDefault()?.AddressFrom?.ADR_Phone; } }
        public string PHONETO { get { return ConsignmentShipments.LastOrDefault()?.AddressTo?.ADR_Phone; } }
        public string EARLIESTDELIVERYDATE {get{
        // Delivery windows come from the last shipment, where the consignment ends; this getter
        // expects ConsignmentShipments to hold at least one entry, and LoadLists seeds it with
        // _baseShipment.
        var shipment = ConsignmentShipments.LastOrDefault();
                // A nonzero TTY id means the value is set. Date and time have separate ids but
                // share one DateTime: the date is formatted with ToShortDateString, which depends
                // on the culture, and the time as 24-hour "HH:mm", for example 14:05.
                if(shipment.SHI_EarliestDeliveryDateTTY_Id!=0){
                    return shipment.SHI_EarliestDeliveryDateTime.ToShortDateString();
                }

                return string.Empty;
            }
        }
        public string EARLIESTDELIVERYTIME {get{
        var shipment = ConsignmentShipments.LastOrDefault();
                if(shipment.SHI_EarliestDeliveryTimeTTY_Id!=0){
                    return shipment.SHI_EarliestDeliveryDateTime.ToString("HH:mm");
                }

                return string.Empty;
            }
        }
        public string EARLIESTPICKUPDATE {get{
            // Pickup windows come from the first shipment by SHI_Order, where the consignment
            // starts; the same id test decides between a value and string.Empty.
            var shipment = ConsignmentShipments.FirstOrDefault();
                if(shipment.SHI_EarliestPickUpDateTTY_Id!=0){
                    return shipment.SHI_EarliestPickUpDateTime.ToShortDateString();
                }
                return string.Empty;
            }
        }
        public string EARLIESTPICKUPTIME {get{
            var shipment = ConsignmentShipments.FirstOrDefault();
                if(shipment.SHI_EarliestPickUpTimeTTY_Id!=0){
                    return shipment.SHI_EarliestPickUpDateTime.ToString("HH:mm");
                }
                return string.Empty;
            }
        }
        public string LATESTDELIVERYDATE {get{
        var shipment = ConsignmentShipments.LastOrDefault();
                if(shipment.SHI_LatestDeliveryDateTTY_Id!=0){
                    return shipment.SHI_LatestDeliveryDateTime.ToShortDateString();
                }
                return string.Empty;
            }
        }
        public string LATESTDELIVERYTIME {get{
        var shipment = ConsignmentShipments.LastOrDefault();
                if(shipment.SHI_LatestDeliveryTimeTTY_Id!=0){
                    return shipment.SHI_LatestDeliveryDateTime.ToString("HH:mm");
                }
                return string.Empty;
            }
        }
        public string LATESTPICKUPDATE {get{
        var shipment = ConsignmentShipments.FirstOrDefault();
                if(shipment?.SHI_LatestPickUpDateTTY_Id!=0){
                    return shipment.SHI_LatestPickUpDateTime.ToShortDateString();
                }
                return string.Empty;
            }
        }
        public string LATESTPICKUPTIME {get{
        var shipment = ConsignmentShipments.FirstOrDefault();
                if(shipment.SHI_LatestPickUpTimeTTY_Id!=0){
                    return shipment.SHI_LatestPickUpDateTime.ToString("HH:mm");
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Indexes come from GetCurrentShipment, so they follow whichever list
        /// Storage.UpdateOriginalShipments selects, and they are null when no shipment is returned.
        /// </summary>
        public int? ADDRESSINDEXFROM {get { return GetCurrentShipment()?.SHI_AddressIndexFrom;}}
        public int? ADDRESSINDEXTO {get { return GetCurrentShipment()?.SHI_AddressIndexTo;}}
        public int? ADDRESSINDEXNEXT { get {return GetCurrentShipment()?.CurrentStatusAddressIndex;}}
        /// <summary>
        /// True when the base Shipment's pickup address is next to a ferry in either direction.
        /// This reads the inherited Shipment, not the consignment lists.
        /// </summary>
        public bool ISPICKUPFERRY {get{return Shipment.DeliveryAddressFrom.ADR_ToFerryAdjacent || Shipment.DeliveryAddressFrom.ADR_FromFerryAdjacent;}}
        public bool ISDELIVERYFERRY {get{return Shipment.DeliveryAddressTo.ADR_FromFerryAdjacent || Shipment.DeliveryAddressTo.ADR_ToFerryAdjacent;}}
        /// <summary>
        /// Uses the first tuple item from Util.GetShipmentStatusColor, computed from the current
        /// shipment's status and revoked flag.
        /// </summary>
        public Color ShadowColor {get{return Util.GetShipmentStatusColor(GetCurrentShipment().CurrentStatus,GetCurrentShipment().SAS_Revoked).Item1;}}
        public string CURRENTSTATUS {get{
                // A revoked shipment shows the localized revoked text even if it has a status;
                // when it has no status, the result is string.Empty.
                if(GetCurrentShipment().SAS_Revoked){
                    return Util.GetLocalized("Common_Revoked");
                }
                else if(GetCurrentShipment().CurrentStatus!=null){
                    return GetCurrentShipment().CurrentStatus.SHS_Name;
                }

                return string.Empty;
            }
        }
        /// <summary>
        /// CREATENEWADDRESSES decides whether the IsConsignment* checks look at
        /// ConsignmentShipments (true) or OriginalShipments (false).
        /// </summary>
        public bool CREATENEWADDRESSES{ get{ return _baseShipment.DEL_CNT_CreateNewAddresses;} }
        public bool CONSIGNMENTSHIPMENTSSHAREUPDATE{ get{ return _baseShipment.DEL_CNT_ConsignmentShipmentsShareUpdate;} }



        public ConsignmentViewModel(Shipment shipment, Models.Item item = null, bool isConsignment = false) : base(shipment, item, isConsignment)
        {
            // _baseShipment has to be set before LoadLists, because every match check compares
            // against it.
            _baseShipment = shipment;
            Item = item;
            _isConsignment = isConsignment;
            LoadLists();
        }

        private void LoadLists()
        {
            _addressConsigned = new();
            // A numeric SHI_DEL_Id such as "42" gives XXX_Id 42; any value that does not parse
            // gives -1.
            if (int.TryParse(_baseShipment.SHI_DEL_Id, out var val))
            {
                XXX_Id = val;
            }
            else
            {
                XXX_Id = -1;
            }

            OriginalShipments = new List<Shipment>();
            // Seeding with _baseShipment puts it in the lists before the scan. When the scan
            // reaches it again, the Contains checks leave changed false, so no DataUpdated handler
            // is attached to it here.
            ConsignmentShipments = new List<Shipment>() { _baseShipment };
            ConnectedShipments = new List<Shipment>() { _baseShipment };
            UnassignedShipments = new List<Shipment>();

            // Iterates a copy of the container, so handlers run during AddShipmentToConsignment
            // cannot modify the sequence being enumerated.
            foreach (var shipment in ServerProxy.DataContainer.Shipments.ToList()) //Check and connect connected shipments
            {
                AddShipmentToConsignment((Shipment)shipment, true);
            }
            // false sorts before true, so consignment shipments come first, then SHI_Order. For
            // example, consignment 2, normal 1, consignment 1 becomes consignment 1, consignment
            // 2, normal 1.
            ConnectedShipments = ConnectedShipments.OrderBy(x => !x.SHI_IsConsignment).ThenBy(x => x.SHI_Order).ToList();
            ConsignmentShipments = ConsignmentShipments.OrderBy(x => x.SHI_Order).ToList();
            OriginalShipments = OriginalShipments.OrderBy(x => x.SHI_Order).ToList();

            // Builds the address lists once all shipments are classified; OrderLists inside it
            // sorts the shipment lists again.
            UpdateAddressList(false);
        }
        /// <summary>
        /// Adds shipment to one of the correct lists. Also updates the lists. Checks through <see cref="ShipmentMatchesConsignment(Shipment)"/> and <see cref="ShipmentMatchesConsignmentButNotAssigned(Shipment)"/> 
        /// </summary>
        public void AddShipmentToConsignment(Shipment shipment, bool addEvent = false)
        {
            bool changed = false;
            if (ShipmentMatchesConsignment(shipment))
            {
                // The same delivery id marks a split result of this consignment; a match only
                // through SHI_DEL_Id_Consignment goes to OriginalShipments instead.
                if (shipment.SHI_DEL_Id == _baseShipment.SHI_DEL_Id)
                {
                    if (!ConsignmentShipments.Contains(shipment))
                        ConsignmentShipments.Add(shipment);
                }
                else if (!OriginalShipments.Contains(shipment))
                {
                    OriginalShipments.Add(shipment);
                }

                // changed is set only when the shipment newly joins ConnectedShipments, so
                // reprocessing a known shipment sends no message and attaches no handler.
                if (!ConnectedShipments.Contains(shipment))
                {
                    ConnectedShipments.Add(shipment);
                    changed = true;
                }

                if (UnassignedShipments.Contains(shipment))
                {
                    UnassignedShipments.Remove(shipment);
                }
            }
            else if (ShipmentMatchesConsignmentButNotAssigned(shipment))
            {
                UnassignedShipments.Add(shipment);
                changed = true;

                if (ConnectedShipments.Contains(shipment))
                {
                    ConnectedShipments.Remove(shipment);
                    if (ConsignmentShipments.Contains(shipment))
                    {
                        ConsignmentShipments.Remove(shipment);
                    }
                    else if (OriginalShipments.Contains(shipment))
                    {
                        OriginalShipments.Remove(shipment);
                    }
                }
            }
            
            if (changed)
            {
                // Broadcasts LoadItemsMessage through WeakReferenceMessenger so recipients reload
                // after the lists change.
                WeakReferenceMessenger.Default.Send(new LoadItemsMessage(true));
                // Only LoadLists passes addEvent true. The re-check from ConsignmentDataUpdated
                // passes false, so a shipment is not subscribed a second time.
                if (addEvent)
                    shipment.DataUpdated += ConsignmentDataUpdated;
            }
            // Addresses are rebuilt on every call, even when nothing changed; during LoadLists
            // this runs once for each container shipment.
            UpdateAddressList(false);
        }

        private void OrderLists()
        {
            _addressConsigned = _addressConsigned.OrderBy(x => x.Address.ADR_Order).ToList();
            _address = _address.OrderBy(x => x.Address.ADR_Order).ToList();

            ConnectedShipments = ConnectedShipments.OrderBy(x => !x.SHI_IsConsignment).ThenBy(x => x.SHI_Order).ToList();
            ConsignmentShipments = ConsignmentShipments.OrderBy(x => x.SHI_Order).ToList();
            OriginalShipments = OriginalShipments.OrderBy(x => x.SHI_Order).ToList();
        }

        /// <summary>
        /// Checks if the shipment belongs to the consignment - meaning it has the exact same <see langword="OFF_Id, SHI_VHC_Id, SHI_RES_Id"/> and a matching <see langword="SHI_DEL_Id"/>
        /// </summary>
        public bool ShipmentMatchesConsignment(Shipment shipment)
        {
            // All three ids must be equal. The delivery link then matches when the delivery ids
            // are equal, or when either side's consignment id, as a string, equals the other's
            // delivery id. Example: base SHI_DEL_Id "100" and other SHI_DEL_Id_Consignment 100
            // compare "100" == "100".
            if (shipment.OFF_Id == _baseShipment.OFF_Id && shipment.SHI_VHC_Id == _baseShipment.SHI_VHC_Id && shipment.SHI_RES_Id == _baseShipment.SHI_RES_Id)
            {
                if (shipment.SHI_DEL_Id == _baseShipment.SHI_DEL_Id ||
                    shipment.SHI_DEL_Id_Consignment.ToString() == _baseShipment.SHI_DEL_Id ||
                    shipment.SHI_DEL_Id == _baseShipment.SHI_DEL_Id_Consignment.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as <see cref="ShipmentMatchesConsignment(Shipment)"/> but if <see langword="SHI_VHC_Id, SHI_RES_Id"/> is not the same
        /// </summary>
        public bool ShipmentMatchesConsignmentButNotAssigned(Shipment shipment)
        {
            // Only the office and delivery link must match here, and vehicle or resource must
            // differ, so no shipment satisfies both this and ShipmentMatchesConsignment.
            if (shipment.OFF_Id == _baseShipment.OFF_Id)
            {
                if (shipment.SHI_DEL_Id == _baseShipment.SHI_DEL_Id ||
                    shipment.SHI_DEL_Id_Consignment.ToString() == _baseShipment.SHI_DEL_Id ||
                    shipment.SHI_DEL_Id == _baseShipment.SHI_DEL_Id_Consignment.ToString())
                {
                        if ((shipment.SHI_VHC_Id != _baseShipment.SHI_VHC_Id) || (shipment.SHI_RES_Id != _baseShipment.SHI_RES_Id))
                        return true;
                }
            }
            return false;
        }

        public Shipment GetCurrentShipment()
        {
            Shipment shipment = null;
            // When Storage.UpdateOriginalShipments is off, this picks the lowest-ordered
            // consignment shipment that has a next status and is not read-only, otherwise the last
            // one. That result is null if the list is empty.
            if (!Storage.UpdateOriginalShipments)
            {
                shipment = ConsignmentShipments?.FirstOrDefault(x => x.NextStatus != null && !x.IsReadOnly);
                if (shipment == null)
                {
                    return ConsignmentShipments?.LastOrDefault();
                }
                return shipment;
            }

            // The same search runs over OriginalShipments; if that list is empty, the result falls
            // back to _baseShipment.
            shipment = OriginalShipments?.FirstOrDefault(x => x.NextStatus != null && !x.IsReadOnly);
            if (shipment == null)
            {
                shipment = OriginalShipments?.LastOrDefault();
                shipment ??= _baseShipment;
            }

            return shipment;
        }

        private void UpdateAddressList(bool loadAgain = true)
        {
            // The lists are cleared in place and refilled, then OrderLists replaces _address with
            // a sorted copy.
            _address.Clear();
            _addressChild.Clear();

            // Revoked and revoke-confirmed shipments are left out of the stop chain.
            var shipments = ConsignmentShipments.Where(x => !x.SAS_Revoked && !x.SAS_RevokedConfirmed).ToList();
            for (int i = 0; i < shipments.Count(); i++)
            {
                // Each stop is the pickup address of shipment i: ShipmentTo is the leg leaving it
                // and ShipmentFrom the previous leg arriving. Shipments A and B give A.from (to
                // A), B.from (from A, to B), B.to (from B).
                AddressViewModel vm = new AddressViewModel(shipments[i].AddressFrom, true, this);
                vm.ShipmentTo = shipments[i];
                if (i > 0)
                {
                    vm.ShipmentFrom = shipments[i - 1];
                }
                _address.Add(vm);
            }
            if (shipments.Count >= 1)
            {
                // The last shipment's delivery address closes the chain and has only an arriving
                // leg.
                _address.Add(new AddressViewModel(shipments[shipments.Count - 1].AddressTo, false, this) { ShipmentFrom = shipments[shipments.Count - 1] });
            }

            shipments = OriginalShipments.Where(x => !x.SAS_Revoked && !x.SAS_RevokedConfirmed).ToList();
            for (int i = 0; i < shipments.Count(); i++)
            {
                // For original shipments, both entries point at the same shipment as ShipmentFrom
                // and ShipmentTo.
                _addressChild.Add(new AddressViewModel(shipments[i].AddressFrom, false, this) { ShipmentFrom = shipments[i], ShipmentTo = shipments[i] });
                _addressChild.Add(new AddressViewModel(shipments[i].AddressTo, false, this) { ShipmentTo = shipments[i], ShipmentFrom = shipments[i] });
            }
            // _address ends up ordered by ADR_Order, not in chain order.
            OrderLists();
        }

        public bool IsConsignmentActive() 
        {
            if (this.CREATENEWADDRESSES)
            {
                // Active when any non-read-only shipment has an accepted or pickup status; a
                // missing status counts as false.
                return ConsignmentShipments.Where(x => !x.IsReadOnly).ToList().Exists(x => (x.CurrentStatus?.SHS_Accepted ?? false) || ((x.CurrentStatus?.SHS_Pickup ?? false)));
            }

            return OriginalShipments.Where(x => !x.IsReadOnly).ToList().Exists(x => (x.CurrentStatus?.SHS_Accepted ?? false) || ((x.CurrentStatus?.SHS_Pickup ?? false)));
        }
        public bool IsConsignmentDone() 
        {
            if (this.CREATENEWADDRESSES)
            {
                // All returns true on an empty sequence, so the consignment counts as done when
                // every shipment here is read-only.
                return ConsignmentShipments.Where(x => !x.IsReadOnly).ToList().All(x => (x.CurrentStatus?.SHS_Delivery ?? false));
            }

            // An empty OriginalShipments gives false. The Any check runs before the read-only
            // filter, so a list of only read-only originals still gives true.
            if (OriginalShipments.Any())
                return OriginalShipments.Where(x => !x.IsReadOnly).ToList().All(x => (x.CurrentStatus?.SHS_Delivery ?? false));

            return false;
        }
        public bool IsConsginmentRevoked() 
        {
            if (this.CREATENEWADDRESSES)
            {
                // Revoked means revoked but not yet confirmed, on a shipment that is not
                // read-only.
                return ConsignmentShipments.Where(x => !x.IsReadOnly).ToList().Exists(x => x.SAS_Revoked && !x.SAS_RevokedConfirmed);
            }

            if(OriginalShipments.Any())
                return OriginalShipments.Where(x => !x.IsReadOnly).ToList().Exists(x => x.SAS_Revoked && !x.SAS_RevokedConfirmed);

            return false;
        }
        public bool IsConsignmentNew()
        {
            if (this.CREATENEWADDRESSES)
            {
                // New when any non-read-only shipment reports IsNewShipment.
                return ConsignmentShipments.Where(x => !x.IsReadOnly).ToList().Exists(x => x.IsNewShipment());
            }

            if (OriginalShipments.Any())
                return OriginalShipments.Where(x => !x.IsReadOnly).ToList().Exists(x => x.IsNewShipment());

            return false;
        }

        public AddressViewModel GetConnectedShipment(int SHI_Id)
        {
            // ADDRESSCONSIGNMENT is rebuilt on each call; returns null when no address has a
            // shipment with this SHI_Id.
            return (ADDRESSCONSIGNMENT.FirstOrDefault(x => x.SHIPMENT.Shipment.SHI_Id == SHI_Id));
        }

        /// <summary>
        /// Attached to each shipment's DataUpdated event by AddShipmentToConsignment during
        /// LoadLists.
        /// </summary>
        public void ConsignmentDataUpdated(object sender, SyncBaseDataChangedEventArgs e)
        {
            var shi = sender as Shipment;
            
            if (e.PropertyName == nameof(Shipment.CurrentStatus) ||
                    e.PropertyName == nameof(Shipment.NextStatus) ||
                    e.PropertyName == nameof(Shipment.SHI_SHS_Id))
            {
                // A status change only refreshes the bindings that depend on GetCurrentShipment.
                OnPropertyChanged("CURRENTSTATUS");
                OnPropertyChanged("CURRENTSTATUSTIME");
                OnPropertyChanged("NEXTSTATUS");
                OnPropertyChanged("ADDRESSINDEXNEXT");
                OnPropertyChanged("ShadowColor");
            }
            else if (e.PropertyName == nameof(Shipment.SHI_AddressIndexFrom) ||
                    e.PropertyName == nameof(Shipment.SHI_AddressIndexTo))
            {
                // An address index change recomputes the shipment's status address type, then the
                // item's base index.
                shi.CalculateCurrentStatusAddressType();
                Item.GetAddressIndexBase();
            }
            else if (e.PropertyName == nameof(Shipment.SAS_RevokedConfirmed) ||
                    e.PropertyName == nameof(Shipment.SAS_Revoked) ||
                    e.PropertyName == nameof(Shipment.SHI_DEL_Id_Consignment) ||
                    e.PropertyName == nameof(Shipment.SHI_RES_Id) ||
                    e.PropertyName == nameof(Shipment.SHI_VHC_Id))
            {
                // A shipment with neither resource nor vehicle, or one that is revoked, leaves
                // ConsignmentShipments only; the other lists are not touched here.
                if ((shi.SHI_RES_Id==0 && shi.SHI_VHC_Id==0) || (shi.SAS_Revoked || shi.SAS_RevokedConfirmed))
                {
                    ConsignmentShipments.Remove(shi);
                }
                if (e.PropertyName == nameof(Shipment.SHI_RES_Id) ||
                    e.PropertyName == nameof(Shipment.SHI_VHC_Id))
                {
                    // A vehicle or resource change re-classifies the shipment on the main thread,
                    // so the list changes and the LoadItemsMessage happen there.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AddShipmentToConsignment(shi);
                    });
                }
            }
        }

    }
}
