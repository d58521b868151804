/*
 * Wraps one shipment, or a consignment grouped under a header shipment, as a bindable list item
 * and turns the driver's commands into shipment status changes. Initializing Shipment picks the
 * view model, and most status and address-index members read NextShipment, which is the
 * consignment's current shipment or the item's own. SetShipmentStatus either pushes a status at
 * once or first sends the driver to an action page. In the second case it leaves a
 * WeakReferenceMessenger handler on this item, and that handler pushes the held status once a
 * completion message names this item's Id. Each push goes through the sync worker; property
 * notifications follow and, when asked, a LoadItemsMessage refreshes the lists.
 */
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.SyncData;
using ServerProxy = Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.ServerProxy;
using ShipmentStatus = Cyritia.Main.Mobile.SyncData.ShipmentStatus;
using ShipmentCustomer = Cyritia.Main.Mobile.SyncData.ShipmentCustomer;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using Color = Microsoft.Maui.Graphics.Color;

namespace Cyritia.Main.Mobile.Driver.Models
{
    /// <summary>
    /// Equality uses XXX_Id, the header OFF_Id, Id and the consignment flag. The item itself is the
    /// recipient for every messenger registration it makes, so it holds at most one handler per
    /// message type.
    /// </summary>
    public class Item : BaseViewModel
    {
        /// <summary>
        /// Every member goes through this view model. It is a ConsignmentViewModel only when the
        /// Shipment initializer builds a consignment header, and it stays null until Shipment is
        /// set.
        /// </summary>
        private ShipmentViewModel _vm;
        /// <summary>
        /// A second view model over the same header shipment, created only for consignment headers.
        /// ShipmentViewModel falls back to _vm when this is null.
        /// </summary>
        private ShipmentViewModel _shipmentViewModel;
        private Shipment _shipment;
        private ShipmentCustomer _customer;
        private bool _selected;

        /// <summary>
        /// Holds the address-index entry as text, not as a number. Blank means no index, and the
        /// setter turns any text longer than four characters, or not parsable as an integer, into
        /// "9999".
        /// </summary>
        private string _currentStatusAddressIndex = "";
        public ShipmentViewModel ViewModel => _vm;

        public bool ConsignmentItem => _vm is ConsignmentViewModel;

        public int XXX_Id => _vm.XXX_Id;

        public ShipmentViewModel? ShipmentViewModel => _shipmentViewModel ?? _vm;

        public ConsignmentViewModel? ConsignmentViewModel => ConsignmentItem ? _vm as ConsignmentViewModel : null;

        public bool UseAsConsignmentHeader { get; set; }

        public Shipment Shipment
        {
            get => _shipment;
            // Object initializers run in written order, so UseAsConsignmentHeader must be set
            // before Shipment. Otherwise it is still false here and a consignment is wrapped as a
            // plain ShipmentViewModel.
            init
            {
                _shipment = value;
                // A consignment header needs all three conditions: the item asked for header use,
                // the shipment is flagged as a consignment, and grouping is enabled in Storage.
                if(UseAsConsignmentHeader && value.SHI_IsConsignment && Storage.GroupConsignments)
                {
                    _vm = new ConsignmentViewModel(_shipment, this, true);
                    _shipmentViewModel = new ShipmentViewModel(_shipment, this, true);
                }
                else
                {
                    _vm = new ShipmentViewModel(_shipment, this, false);
                }

                SetProperty(ref _shipment, value);
                OnPropertyChanged(nameof(ViewModel));
                // Seeds the address-index entry from NextShipment, which reads _vm, so this call
                // must stay after the view model is built.
                GetAddressIndexBase();
            }
        }

        public ShipmentCustomer Customer
        {
            get => _customer;
            // The callback writes through ViewModel, which is null until Shipment is initialized,
            // so Customer must come after Shipment in the initializer.
            init => SetProperty(ref _customer, value, () => ViewModel.Customer = value);
        }

        /// <summary>
        /// For a consignment this asks the view model for its current shipment, so the result can
        /// change as the consignment advances. For a single item it is always Shipment.
        /// </summary>
        public Shipment? NextShipment => ConsignmentItem ? ConsignmentViewModel!.GetCurrentShipment() : Shipment;

        public ShipmentStatus? NextStatus => NextShipment?.NextStatus;

        public bool Selected
        {
            get => _selected;
            // Only the Select command changes the selection.
            private set => SetProperty(ref _selected, value);
        }

        /// <summary>
        /// Set to true by every status push this class makes through the sync worker, that is
        /// Reject and both SetStatusRaw paths; nothing in this class resets it.
        /// </summary>
        public bool LastChangeLocal { get; set; }

        /// <summary>
        /// Must be assigned by whoever creates the item. It is the key in the detail-page route and
        /// the value that action-page completion messages are matched against.
        /// </summary>
        public string Id { get; set; } = null!;

        public int? AddressIndexNext => NextShipment?.CurrentStatusAddressIndex;

        public string CurrentStatusAddressIndex
        {
            get => _currentStatusAddressIndex;
            // Example of the callback: "12345" has five characters and "4a" fails int.TryParse, so
            // both become "9999". " 12 " parses despite its surrounding spaces and trims to two
            // characters, so it is kept, and blank text is kept as is. The replacement writes the
            // field directly, and the two dependent properties are then re-announced.
            set => SetProperty(ref _currentStatusAddressIndex, value, () =>
            {
                if(!string.IsNullOrWhiteSpace(value) && (value.Trim().Length > 4 || !int.TryParse(value, out _)))
                {
                    _currentStatusAddressIndex = "9999";
                }

                OnPropertyChanged(nameof(AddressIndexChanged));
                OnPropertyChanged(nameof(AddressIndexEntryColor));
            });
        }

        /// <summary>
        /// Compares the entry text with the next shipment's index, reading 9999 on the shipment
        /// side as blank. Examples: index 9999 with an empty entry gives false, and index 3 with
        /// entry "3" gives false. Entry "9999" against index 9999 gives true, because the shipment
        /// side becomes "". With no next shipment the result is true.
        /// </summary>
        public bool AddressIndexChanged => NextShipment == null || CurrentStatusAddressIndex != (NextShipment.CurrentStatusAddressIndex == 9999 ? "" : NextShipment.CurrentStatusAddressIndex.ToString());

        public Color AddressIndexEntryColor
        {
            get
            {
                var dark = App.CurrentTheme == AppTheme.Dark;
                // A changed entry gets the mint color, 0.1 darker in the dark theme and 0.05
                // lighter otherwise; an unchanged entry gets the alternate orange.
                return AddressIndexChanged ? CyritiaColors.Mint.AddLuminosity(dark ? -0.1f : 0.05f) : CyritiaColors.OrangeAlt;
            }
        }

        /// <summary>
        /// With no shipment the item counts as read-only.
        /// </summary>
        public bool IsReadOnly => Shipment?.IsReadOnly ?? true;

        public int ListSourceOrder { get; set; }

        /// <summary>
        /// Each read of a command property builds a new command object, so bindings share no
        /// command state. The optional delay is in milliseconds and null means no delay.
        /// </summary>
        public ICommand Reject => new AsyncRelayCommand<int?>(async delay =>
                                                              {
                                                                  await Task.Delay(delay ?? 0);
                                                                  // Takes the first status on the shipment's list that
                                                                  // is marked rejected. If there is none, null is
                                                                  // passed on to the sync worker.
                                                                  var st = Shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Rejected);
                                                                  LastChangeLocal = true;
                                                                  await ServerProxy.SynchronizeWorker.SetShipmentStatus(Shipment, st, true);
                                                                  // A rejection always asks for the lists to be
                                                                  // reloaded.
                                                                  RefreshProperties(true, Shipment);
                                                              });

        /// <summary>
        /// A null argument toggles the selection, while true or false sets it directly.
        /// </summary>
        public ICommand Select => new Command<bool?>(isSelected =>
                                                     {
                                                         Selected = isSelected ?? !Selected;
                                                         // The message is sent on the XXX_Id token, so only
                                                         // recipients registered on that same token receive
                                                         // it.
                                                         WeakReferenceMessenger.Default.Send(new SelectItemMessage(this, XXX_Id), XXX_Id);
                                                     });

        /// <summary>
        /// Marks revoked shipments as confirmed, clears their notifications and then flags new data
        /// for sync. For a consignment, only connected shipments that are revoked and still
        /// unconfirmed are touched.
        /// </summary>
        public ICommand ConfirmRevoked => new AsyncRelayCommand<int?>(async delay =>
                                                                      {
                                                                          await Task.Delay(delay ?? 0);

                                                                          if(ConsignmentItem)
                                                                          {
                                                                              if(_vm is ConsignmentViewModel csg)
                                                                              {
                                                                                  csg.ConnectedShipments.Where(x => x.IsRevokedAndNotConfirmed())
                                                                                     .ForEach(shipment =>
                                                                                              {
                                                                                                  shipment.SAS_RevokedConfirmed = true;
                                                                                                  NotificationManager.CancelNotification(shipment.SHI_Id);
                                                                                              });
                                                                              }
                                                                          }
                                                                          else
                                                                          {
                                                                              Shipment.SAS_RevokedConfirmed = true;
                                                                              NotificationManager.CancelNotification(Shipment.SHI_Id);
                                                                          }

                                                                          await ServerProxy.SynchronizeWorker.NewDataToSync();
                                                                      });

        /// <summary>
        /// For a consignment this accepts the connected shipments through AcceptConsignment. For a
        /// single shipment it looks up the accepted status and runs it through SetShipmentStatus
        /// with a reload, which does nothing if the shipment has no such status.
        /// </summary>
        public ICommand Confirm => new AsyncRelayCommand<int?>(async delay =>
                                                               {
                                                                   await Task.Delay(delay ?? 0);
                                                                   if(ConsignmentItem)
                                                                   {
                                                                       AcceptConsignment();
                                                                   }
                                                                   else
                                                                   {
                                                                       var confirmedStatus = Shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Accepted);
                                                                       await SetShipmentStatus(confirmedStatus, true);
                                                                   }

                                                                   await ServerProxy.SynchronizeWorker.NewDataToSync();
                                                                   // Only the header shipment's notification is
                                                                   // cancelled here, whichever branch ran.
                                                                   NotificationManager.CancelNotification(Shipment.SHI_Id);
                                                               });

        /// <summary>
        /// Guards SetNextStatus. If the shipment is locked and its next status is not the accept
        /// step, the command sends the locked-shipment warning and stops, provided either Storage
        /// setting asks for it. With neither setting on, or with an unlocked shipment, the status
        /// change goes ahead. The check reads the header Shipment, not NextShipment.
        /// </summary>
        public ICommand CheckLockedShipmentBeforeStatusChange => new Command<int?>(delay =>
                                                                                   {
                                                                                       // Don't check for accept
                                                                                       if(Shipment?.SHI_Locked == true && Shipment?.NextStatus?.SHS_Accepted != true)
                                                                                       {
                                                                                           if(Storage.PreventChangeOnLockedShipment)
                                                                                           {
                                                                                               WeakReferenceMessenger.Default.Send(new ShowLockedShipmentWarning(this));
                                                                                               return;
                                                                                           }

                                                                                           if(Storage.ShowLockedShipmentWarning)
                                                                                           {
                                                                                               WeakReferenceMessenger.Default.Send(new ShowLockedShipmentWarning(this));
                                                                                               return;
                                                                                           }
                                                                                       }

                                                                                       // Execute on the newly built async command starts it
                                                                                       // without awaiting it, so this command returns
                                                                                       // before the status change finishes.
                                                                                       SetNextStatus.Execute(delay);
                                                                                   });

        /// <summary>
        /// For a consignment, Exists is true as soon as any one connected shipment's current status
        /// is arrived. In that case the next status of NextShipment is set; otherwise the
        /// consignment is accepted. A single revoked shipment is confirmed instead of advanced, and
        /// any other single shipment gets its next status without a reload.
        /// </summary>
        public ICommand SetNextStatus => new AsyncRelayCommand<int?>(async delay =>
                                                                     {
                                                                         await Task.Delay(delay ?? 0);
                                                                         if(ConsignmentItem)
                                                                         {
                                                                             // consignment - check if consignment is already finished (= all shipments have arrived), then we just go to the next shipment, otherwise start or finish the consignment
                                                                             if(ConsignmentViewModel?.ConnectedShipments.Exists(x => x.CurrentStatus?.SHS_Arrived == true) == true)
                                                                             {
                                                                               // When the current shipment has no next status,
                                                                               // SetShipmentStatus returns without doing anything.
                                                                               await SetShipmentStatus(NextShipment!.NextStatus);
                                                                               return;
                                                                             }
                                                                             else
                                                                             {
                                                                                 // unfinished: start or continue
                                                                                 AcceptConsignment();
                                                                                 return;
                                                                             }
                                                                         }
                                                                         // single shipment - revoked or new status
                                                                         if(Shipment.SAS_Revoked)
                                                                         {
                                                                             ConfirmRevoked.Execute(null);
                                                                             return;
                                                                         }

                                                                         await SetShipmentStatus(Shipment.NextStatus);
                                                                     });

        /// <summary>
        /// Applies a status the driver chose explicitly, through the same checks and on
        /// NextShipment.
        /// </summary>
        public ICommand SetStatus => new AsyncRelayCommand<ShipmentStatus>(async st => { await SetShipmentStatus(st); });

        public ICommand OpenDetailView => new AsyncRelayCommand<int?>(async delay =>
                                                                      {
                                                                          await Task.Delay(delay ?? 0);
                                                                          // Builds the route from the detail page name and the
                                                                          // ItemId query key, followed by this item's Id.
                                                                          await Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?{nameof(ItemDetailViewModel.ItemId)}={Id}");
                                                                      });

        public void UnRegisterFromActionPageCompletedMessage()
        {
            // Drops any pending action-page handler. Without this, the handler would still push
            // its held status when a later completion message names this item.
            WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
        }

        private void AcceptConsignment()
        {
            // The accepted status is looked up on the header shipment's list and then applied to
            // each connected shipment that needs the driver's attention. Nothing happens when
            // there is no accepted status or when _vm is not a consignment view model. Each call
            // passes reload true and a specific shipment, so every shipment goes through the full
            // SetShipmentStatus checks.
            var confirmedStatus = Shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Accepted);
            if(_vm is ConsignmentViewModel csg && confirmedStatus != null)
            {
                csg.ConnectedShipments.Where(x => x.IsUserAttentionRequired())
                   .ForEach(async shipment =>
                            {
                                await SetShipmentStatus(confirmedStatus, true, shipment);
                            });
            }
        }

        /// <summary>
        /// Pushes st to shipment, or to NextShipment when shipment is null, either at once or after
        /// an action page. The checks run in a fixed order and the first that applies wins: proof
        /// of delivery, freight bill check (skipped when isMulti is set), query, forced loose-item
        /// counts, changes, then early pickup warning. Each of these leaves a handler that later
        /// calls the local SetStatusRaw. When none applies, the status is pushed at once and no
        /// page opens.
        /// </summary>
        public async Task SetShipmentStatus(ShipmentStatus? st, bool reload = false, Shipment? shipment = null, bool isMulti = false)
        {
            if(st == null)
            {
                return;
            }

            shipment ??= NextShipment;

            // Completion handlers compare the message items against this captured item's Id.
            var thisItem = this;

            // Delivery wins over pickup when a status carries both flags. The mode goes into the
            // action page route.
            ActionPageViewModel.PageMode mode = st.SHS_Delivery ? ActionPageViewModel.PageMode.Delivery : st.SHS_Pickup ? ActionPageViewModel.PageMode.Pickup : ActionPageViewModel.PageMode.None;
            var goToActionPage = true;
            // ReSharper disable once VariableHidesOuterVariable
            var isOnActionPage = Shell.Current.CurrentPage.Navigation.NavigationStack.Any(x => x is ActionPage);

            // The proof-of-delivery handler pushes the status whenever the completion message
            // names this item, without the current-status comparison that the later branches make.
            if(Util.GetShouldGoToPOD(st, shipment, Storage.ProofOfDeliveryPermission, Storage.ShowPodOnlyAtFinalDelivery))
            {
                // WeakReferenceMessenger throws when a recipient registers twice for the same
                // message type, and a handler left from an earlier call (its action page was left
                // unsaved) holds that call's status and shipment, so it is dropped first.
                WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
                WeakReferenceMessenger.Default.Register<ActionPageCompletedMessage>(this, async (r, m) =>
                                                                                   {
                                                                                       var items = m.Value;
                                                                                       if(items.Any(item => item.Id == thisItem.Id))
                                                                                       {
                                                                                           // unregister to prevent gotopage on loadasync
                                                                                           WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
                                                                                           await SetStatusRaw();
                                                                                       }
                                                                                   });
            }
            else
            {
                // Handlers left from an earlier call hold that call's status, so they are dropped
                // first, as above.
                WeakReferenceMessenger.Default.Unregister<FreightbillCheckedMessage>(this);
                WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
                var (paperworkPermission, mandatoryPaperwork) = Util.GetCheckFreightbillSetup(shipment, mode, Customer, Storage.CheckFreightbillAlways);

                // Either flag sends the change through the freight bill check, unless isMulti is
                // set, in which case the remaining checks decide.
                if((paperworkPermission || mandatoryPaperwork) && !isMulti)
                {
                    // FreightbillChecked first, because we can be changing the status right after
                    if(!WeakReferenceMessenger.Default.IsRegistered<FreightbillCheckedMessage>(this))
                    {
                        // The first FreightbillCheckedMessage delivered to this recipient removes
                        // the handler and then pushes the status.
                        WeakReferenceMessenger.Default.Register<FreightbillCheckedMessage>(this, async (r, m) =>
                                                                                            {
                                                                                                WeakReferenceMessenger.Default.Unregister<FreightbillCheckedMessage>(this);
                                                                                                await SetStatusRaw();
                                                                                            });
                    }
                }
                else
                {
                    if(Util.QueryRequired(st.SHS_Delivery, st.SHS_Pickup, shipment, Storage.QueryPermission))
                    {
                        if(!WeakReferenceMessenger.Default.IsRegistered<ActionPageCompletedMessage>(this))
                        {
                            WeakReferenceMessenger.Default.Register<ActionPageCompletedMessage>(this, async (r, m) =>
                                                                                               {
                                                                                                   var items = m.Value;
                                                                                                   if(items.Any(item => item.Id == thisItem.Id))
                                                                                                   {
                                                                                                       // unregister to prevent gotopage on loadasync
                                                                                                       WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
                                                                                                       var selfShipmentCurrentStatus = items.FirstOrDefault()?.Shipment.CurrentStatus;
                                                                                                       // Pushes only when the first item in the message has
                                                                                                       // a current status that differs from st. A null
                                                                                                       // current status makes the comparison null, which is
                                                                                                       // not false, so nothing is pushed.
                                                                                                       if(selfShipmentCurrentStatus?.Equals(st) == false)
                                                                                                       {
                                                                                                           await SetStatusRaw();
                                                                                                       }
                                                                                                   }
                                                                                               });
                        }
                    }
                    else
                    {
                        // Counts are forced only for non-line-haul shipments that have a loose
                        // item missing one of two counts. One case is a missing start count on a
                        // pickup status, unless the shipment is a delivery type; the other is a
                        // missing end count on a delivery status, unless it is a pickup type.
                        // Example: a pickup-type shipment, a pickup status and a loose item with
                        // no DLB_StartingQuantity match.
                        if(Storage.LooseItemsPermission && Storage.LooseItemForceSetValue && shipment.ShipmentType != Shipment.ShipmentTypes.LineHaul &&
                           shipment.ShipmentLooseItem.Any(query => (query.DLB_StartingQuantity == null && st.SHS_Pickup && shipment.ShipmentType != Shipment.ShipmentTypes.Delivery) || (query.DLB_EndingQuantity == null && st.SHS_Delivery && shipment.ShipmentType != Shipment.ShipmentTypes.Pickup)))
                        {
                            // The page opens in pickup mode here even for a delivery status.
                            mode = ActionPageViewModel.PageMode.Pickup;
                            if(!WeakReferenceMessenger.Default.IsRegistered<ActionPageCompletedMessage>(this))
                            {
                                WeakReferenceMessenger.Default.Register<ActionPageCompletedMessage>(this, async (r, m) =>
                                                                                                   {
                                                                                                       var items = m.Value;
                                                                                                       if(items.Any(item => item.Id == thisItem.Id))
                                                                                                       {
                                                                                                           // unregister to prevent gotopage on loadasync
                                                                                                           WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
                                                                                                           var selfShipmentCurrentStatus = items.FirstOrDefault()?.Shipment.CurrentStatus;
                                                                                                           if(selfShipmentCurrentStatus?.Equals(st) == false)
                                                                                                           {
                                                                                                               await SetStatusRaw();
                                                                                                           }
                                                                                                       }
                                                                                                   });
                            }
                        }
                        else
                        {
                            // A status flagged for changes goes to the action page only when the
                            // driver has the changes permission.
                            if(Storage.ChangesPermission && st.SHS_Changes)
                            {
                                if(!WeakReferenceMessenger.Default.IsRegistered<ActionPageCompletedMessage>(this))
                                {
                                    WeakReferenceMessenger.Default.Register<ActionPageCompletedMessage>(this, async (r, m) =>
                                                                                                       {
                                                                                                           var items = m.Value;
                                                                                                           if(items.Any(item => item.Id == thisItem.Id))
                                                                                                           {
                                                                                                               // unregister to prevent gotopage on loadasync
                                                                                                               WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
                                                                                                               var selfShipmentCurrentStatus = items.FirstOrDefault()?.Shipment.CurrentStatus;
                                                                                                               if(selfShipmentCurrentStatus?.Equals(st) == false)
                                                                                                               {
                                                                                                                   await SetStatusRaw();
                                                                                                               }
                                                                                                           }
                                                                                                       });
                                }
                            }
                            else
                            {
                                // Early pickup is judged against ServerProxy.AdjustedTime.
                                if(Util.ShouldWarnEarlyPickup(shipment, st.SHS_Pickup, ServerProxy.AdjustedTime))
                                {
                                    if(!WeakReferenceMessenger.Default.IsRegistered<ActionPageCompletedMessage>(this))
                                    {
                                        WeakReferenceMessenger.Default.Register<ActionPageCompletedMessage>(this, async (r, m) =>
                                                                                                           {
                                                                                                               var items = m.Value;
                                                                                                               if(items.Any(item => item.Id == thisItem.Id))
                                                                                                               {
                                                                                                                   // unregister to prevent gotopage on loadasync
                                                                                                                   WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
                                                                                                                   var selfShipmentCurrentStatus = items.FirstOrDefault()?.Shipment.CurrentStatus;
                                                                                                                   if(selfShipmentCurrentStatus?.Equals(st) == false)
                                                                                                                   {
                                                                                                                       await SetStatusRaw();
                                                                                                                   }
                                                                                                               }
                                                                                                           });
                                    }
                                }
                                else
                                {
                                    // No page is needed, so the status is pushed here and
                                    // navigation is skipped.
                                    goToActionPage = false;
                                    await SetStatusRaw();
                                }
                            }
                        }
                    }
                }
            }

            // When an action page is already on the navigation stack, no new page opens and the
            // registered handler waits for a completion message.
            if(goToActionPage && !isOnActionPage)
            {
                // Shell navigation runs on the main thread.
                await MainThread.InvokeOnMainThreadAsync(GoToActionPage);
            }

            return;

            async Task GoToActionPage()
            {
                // The route carries the header Shipment.Key, not the key of the shipment argument.
                // It also carries the mode and the new status's pickup, delivery, order, POD and
                // changes values.
                await Shell.Current.GoToAsync($"{nameof(ActionPage)}?{nameof(ActionPageViewModel.ItemId)}=" +
                                              $"{Shipment.Key}&{nameof(ActionPageViewModel.ModeStr)}={mode}&{nameof(ActionPageViewModel.NewStatusIsPickup)}={st.SHS_Pickup}&{nameof(ActionPageViewModel.NewStatusIsDelivery)}={st.SHS_Delivery}" +
                                              $"&{nameof(ActionPageViewModel.NewStatusOrder)}={st.SHS_Order}&{nameof(ActionPageViewModel.NewStatusSHSPod)}={st.SHS_Pod}" +
                                              $"&{nameof(ActionPageViewModel.NewStatusSHSChanges)}={st.SHS_Changes}");
                return;
            }

            // Used by the immediate path and by every deferred handler. The notification is
            // cancelled only after the sync worker call returns.
            async Task SetStatusRaw()
            {
                LastChangeLocal = true;
                await ServerProxy.SynchronizeWorker.SetShipmentStatus(shipment, st, true);

                // A completed status always reloads the lists, even when reload was false.
                RefreshProperties(reload || st.SHS_Completed, shipment);
                NotificationManager.CancelNotification(shipment.SHI_Id);

                WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
            }
        }

        /// <summary>
        /// Pushes st to NextShipment without any of the page checks of SetShipmentStatus. Unlike
        /// that method, it reloads by default.
        /// </summary>
        public async Task SetStatusRaw(ShipmentStatus st, bool reload = true)
        {
            LastChangeLocal = true;
            await ServerProxy.SynchronizeWorker.SetShipmentStatus(NextShipment, st, true);
            RefreshProperties(reload, NextShipment);
            NotificationManager.CancelNotification(NextShipment.SHI_Id);
        }

        /// <summary>
        /// Re-announces the properties derived from NextShipment, which may now point to a
        /// different shipment. With reload set, it also asks for the item lists to be rebuilt
        /// through a LoadItemsMessage.
        /// </summary>
        private void RefreshProperties(bool reload, Shipment? shipment)
        {
            OnPropertyChanged(nameof(NextShipment));
            OnPropertyChanged(nameof(AddressIndexNext));
            OnPropertyChanged(nameof(NextStatus));
            OnPropertyChanged("CurrentStatus");
            OnPropertyChanged(nameof(CurrentStatusAddressIndex));

            if(reload)
            {
                WeakReferenceMessenger.Default.Send(new LoadItemsMessage(false));
            }
        }

        public void GetAddressIndexBase()
        {
            // A shipment index of 9999 shows as an empty entry and any other index as its digits;
            // blank text passes the setter unchanged. Example: index 7 sets "7", which makes
            // AddressIndexChanged false.
            CurrentStatusAddressIndex = NextShipment == null || NextShipment.CurrentStatusAddressIndex == 9999 ? "" : NextShipment.CurrentStatusAddressIndex.ToString();
            OnPropertyChanged(nameof(AddressIndexNext));
            OnPropertyChanged(nameof(AddressIndexChanged));
            OnPropertyChanged(nameof(AddressIndexEntryColor));
        }

        /// <summary>
        /// A revoked or read-only item is never active. A consignment defers to its view model, and
        /// a single shipment is active while its current status is accepted or pickup.
        /// </summary>
        public bool Active()
        {
            if(Shipment.SAS_Revoked || IsReadOnly)
            {
                return false;
            }

            if(ConsignmentItem)
            {
                return ConsignmentViewModel!.IsConsignmentActive();
            }

            return Shipment.CurrentStatus.SHS_Accepted || Shipment.CurrentStatus.SHS_Pickup;
        }

        public bool IsNew()
        {
            return Shipment.IsNewShipment();
        }

        /// <summary>
        /// Matches a sync shipment to this item. OFF_Id must agree, and the delivery ids must match
        /// directly, across the string SHI_DEL_Id and the numeric consignment id in either
        /// direction, or by equal non-zero consignment ids. Example: with SHI_DEL_Id_Consignment 42
        /// here, an incoming SHI_DEL_Id of "42" matches through the third clause. Two shipments
        /// that both have consignment id 0 do not match through the last clause.
        /// </summary>
        public bool Equals(SyncData.Shipment? shipment)
        {
            if(shipment == null || Shipment == null)
            {
                return false;
            }

            if(shipment.OFF_Id == Shipment.OFF_Id
            && (shipment.SHI_DEL_Id == Shipment.SHI_DEL_Id ||
                shipment.SHI_DEL_Id_Consignment.ToString() == Shipment.SHI_DEL_Id ||
                shipment.SHI_DEL_Id == Shipment.SHI_DEL_Id_Consignment.ToString() ||
                (Shipment.SHI_DEL_Id_Consignment != 0 && shipment.SHI_DEL_Id_Consignment == Shipment.SHI_DEL_Id_Consignment)
               ))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Two null items are equal, because every null-conditional side then yields null, and a
        /// null item never equals a non-null one. A non-null item needs its Shipment and view model
        /// set, since XXX_Id and OFF_Id are read through them.
        /// </summary>
        public static bool operator ==(Item? lhs, Item? rhs) => lhs?.XXX_Id == rhs?.XXX_Id && (lhs?.Shipment.OFF_Id == rhs?.Shipment.OFF_Id && lhs?.Id == rhs?.Id && lhs?.ConsignmentItem == rhs?.ConsignmentItem);

        public static bool operator !=(Item? lhs, Item? rhs) => !(lhs == rhs);

        public override bool Equals(object? obj)
        {
            return obj is Item item && this == item;
        }

        public override int GetHashCode()
        {
            // Hashes by the header shipment's SHI_Id.
            return Shipment.SHI_Id.GetHashCode();
        }
    }
}
