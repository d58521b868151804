using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using MainThread = Microsoft.Maui.ApplicationModel.MainThread;
using NodaTime;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.Driver.Views.ContentPageExtra;
using Cyritia.Main.Mobile.SyncData;
using Microsoft.Maui.Platform;
using Command = Microsoft.Maui.Controls.Command;
#if ANDROID
using Application = Android.App.Application;
#endif
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using DefaultPodType = Cyritia.Main.Mobile.Driver.Models.DefaultPodType;
using ShipmentChange = Cyritia.Main.Mobile.SyncData.ShipmentChange;
using Lock = Cyritia.Main.Mobile.SyncData.Lock;
using LooseItem = Cyritia.Main.Mobile.SyncData.LooseItem;
using ShipmentChangeValue = Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;
using ShipmentDamage = Cyritia.Main.Mobile.SyncData.ShipmentDamage;
using ShipmentPriceItem = Cyritia.Main.Mobile.SyncData.ShipmentPriceItem;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class ActionButtonsViewModel : ActionComponentViewModel
{
    public bool LooseItemsWithoutMandatoryQuantityExist => Storage.LooseItemForceSetValue && FirstLooseItemWithUnsetMandatoryQuantity != null;
    public bool LooseItemVisible => ServerProxy.DataContainer.LooseItemTypes.Any() && ShipmentAvailable && Items.Count <= 1 && Storage.LooseItemsPermission;
    public Color LooseItemButtonBackgroundColor => Util.GetActionComponentHighlightColor(LooseItemsWithoutMandatoryQuantityExist, !LooseItemsWithoutMandatoryQuantityExist && (_looseItems?.Any() ?? false));
    private LooseItem FirstLooseItemWithUnsetMandatoryQuantity
    {
        get
        {
            // Only the single-item case is checked, because _looseItems is filled from the first
            // item alone.
            if (Items.Count == 1)
            {
                var shipmentType = Items[0].Shipment.ShipmentType;
                // No quantity is mandatory for line-haul shipments, for statuses that are neither
                // pickup nor delivery, or when the status kind does not match the shipment type,
                // for example a pickup shipment at a delivery status.
                if (shipmentType == Shipment.ShipmentTypes.LineHaul || (!NewStatusIsPickup && !NewStatusIsDelivery) || (shipmentType == Shipment.ShipmentTypes.Pickup && NewStatusIsDelivery) || (shipmentType == Shipment.ShipmentTypes.Delivery && NewStatusIsPickup)) return null;
                // At pickup the starting quantity must be set; at delivery the ending quantity
                // must be set. With two or more items the result is always null, so the mandatory
                // check then never blocks saving.
                return NewStatusIsPickup
                    ? _looseItems.Values.FirstOrDefault(x => (x.DLB_StartingQuantity == null))
                    : _looseItems.Values.FirstOrDefault(x => (x.DLB_EndingQuantity == null));
            }

            return null;
        }
    }

    private bool _delayDeviationMandatory;
    /// <summary>
    /// This is also true when any loaded item's customer forces a deviation on delay and that
    /// item's shipment is delayed; that flag is recomputed in OnLoadedItems.
    /// </summary>
    public bool DeviationMandatory => (PodType?.POT_DeviationMandatory ?? false) || (SubPodType?.POT_DeviationMandatory ?? false) || _delayDeviationMandatory;
    public bool DeviationVisible => ServerProxy.DataContainer.DefaultDamageTypes.Count(x => x.DAT_AvailableInMobileDevice) > 0 && ShipmentAvailable && Storage.AddNewDamagePermission;
    public Color DeviationButtonBackgroundColor => Util.GetActionComponentHighlightColor(DeviationMandatory, _newDamages.Any());


    private DefaultPodType _podType;
    public DefaultPodType PodType
    {
        get => _podType;
        set => SetProperty(ref _podType, value, () => Refresh());
    }

    private DefaultPodType _subPodType;
    public DefaultPodType SubPodType
    {
        get => _subPodType;
        set => SetProperty(ref _subPodType, value, () => Refresh());
    }

    public bool PriceItemMandatory => ((PodType?.POT_PriceItemMandatory ?? false) || (SubPodType?.POT_PriceItemMandatory ?? false));
    public bool PriceItemVisible => (Storage.ArticlesPermission || Storage.AddNewPriceItemPermission) && ShipmentAvailable && Items.Count == 1 && (Items[0]?.Shipment?.ShipmentArticle?.Count ?? 0) > 0;
    /// <summary>
    /// Items[0] is read without a guard, so this getter expects at least one item once Refresh
    /// runs.
    /// </summary>
    public Color PriceItemButtonBackgroundColor => Util.GetActionComponentHighlightColor(PriceItemMandatory, _newPriceItems.Any() || Items[0].Shipment.ShipmentPriceItem.Any());

    public bool ChangesVisible => Storage.ChangesPermission && ShipmentAvailable && Items.Count == 1;
    public bool SMSSignatureVisible => Storage.SMSSignaturePermission && Items[0].Shipment.IsBeforePickup == false;
    public bool SmartLockVisible => ShipmentAvailable && _selectedLock != null;
    public string SmartLockName => Util.GetLocalized("SmartLock_Open", _selectedLock?.LOC_LockName);

    private bool _newStatusChangesRequired;
    public bool NewStatusChangesReqired
    {
        get => _newStatusChangesRequired;
        set => SetProperty(ref _newStatusChangesRequired, value, () => Refresh());
    }

    private bool _newStatusIsPickup;
    public bool NewStatusIsPickup
    {
        get => _newStatusIsPickup;
        set => SetProperty(ref _newStatusIsPickup, value, () => Refresh());
    }

    private bool _newStatusIsDelivery;
    public bool NewStatusIsDelivery
    {
        get => _newStatusIsDelivery;
        set => SetProperty(ref _newStatusIsDelivery, value, () => Refresh());
    }

    private ShipmentChange _shipmentChange = null;
    private Lock _selectedLock = null;
    private List<ShipmentDamage> _newDamages = new();
    private List<ShipmentPriceItem> _newPriceItems = new();
    private Dictionary<int, LooseItem> _looseItems = new();
    private Dictionary<int, ShipmentChange> _shipmentChangesLooseItems = new();

    private void SetSelectedLock()
    {
        // This picks the first lock whose address id matches the pickup address at a pickup
        // status, or the delivery address at a delivery status. The owning item is looked up again
        // with Contains, so a lock that appears on several shipments is matched against the first
        // of them.
        _selectedLock = Items.SelectMany(item => item.Shipment.ShipmentLock).FirstOrDefault((Lock loc) =>
        {
            if (NewStatusIsPickup && Items.FirstOrDefault(i => i.Shipment.ShipmentLock.Contains(loc))?.Shipment.AddressFrom.ADR_Id == loc.LOC_ADR_Id) return true;
            if (NewStatusIsDelivery && Items.FirstOrDefault(i => i.Shipment.ShipmentLock.Contains(loc))?.Shipment.AddressTo.ADR_Id == loc.LOC_ADR_Id) return true;

            return false;
        });
        Refresh();
    }

    public Color SmartLockButtonBackgroundColor => Util.GetActionComponentHighlightColor(false, false);
    public Color ChangesButtonBackgroundColor => Util.GetActionComponentHighlightColor(NewStatusChangesReqired, _shipmentChange != null);
    public Color SMSSignatureButtonBackgroundColor => Util.GetActionComponentHighlightColor(false, false);

    public ICommand AddDeviation => new AsyncRelayCommand(OnOpenDeviationsMenu);
    public ICommand OpenPriceItemMenu => new AsyncRelayCommand(OnOpenPriceItemMenu);
    public ICommand OpenLooseItemMenu => new AsyncRelayCommand(OnOpenLooseItemMenu);
    public ICommand AddShipmentChanges => new AsyncRelayCommand(OnAddShipmentChanges);
    public ICommand OpenSMSSignatureCommand => new AsyncRelayCommand(OnOpenSMSSignature);
    public ICommand OpenSmartLockCommand => new AsyncRelayCommand(OnOpenSmartLockCommand);

    /// <summary>
    /// Message handlers registered here set the status flags, the POD types and the lock selection
    /// from other components, and the last step announces this component through
    /// LoadedActionComponentMessage.
    /// </summary>
    public ActionButtonsViewModel()
    {
        AlwaysShow = true;

        OnSave = new Command(_ =>
        {
            if (!Items.Any())
            {
                return;
            }

            if (_newDamages.Any())
            {
                var first = true;
                foreach (var item in Items)
                {
                    if (item.Shipment != null)
                    {
                        if (first)
                        {
                            // The first shipment receives the original objects and every further
                            // shipment receives a copy, so no two shipments share one instance.
                            _newDamages.ForEach(item.Shipment.ShipmentDamage.Add);
                            first = false;
                        }
                        else
                        {
                            _newDamages.ForEach(itm => item.Shipment.ShipmentDamage.Add(itm.Copy()));
                        }
                    }
                }
            }

            if (_newPriceItems.Any())
            {
                var first = true;
                foreach (var item in Items)
                {
                    if (item.Shipment != null)
                    {
                        if (first)
                        {
                            _newPriceItems.ForEach(item.Shipment.ShipmentPriceItem.Add);
                            first = false;
                        }
                        else
                        {
                            _newPriceItems.ForEach(itm => item.Shipment.ShipmentPriceItem.Add(itm.Copy()));
                        }
                    }
                }
            }

            if (_looseItems.Count > 0)
            {
                var first = true;
                foreach (var item in Items)
                {
                    if (item.Shipment != null)
                    {
                        if (first)
                        {
                            // Only loose items with DLB_Id 0 are attached; items with a server id
                            // were loaded from the first shipment in OnLoadedItems and are edited
                            // in place.
                            _looseItems.Values.Where(x => (x.DLB_Id == 0)).ForEach(item.Shipment.ShipmentLooseItem.Add);
                            first = false;
                        }
                        else
                        {
                            _looseItems.Values.Where(x => (x.DLB_Id == 0)).ForEach(itm => item.Shipment.ShipmentLooseItem.Add(itm.Copy()));
                        }
                    }
                }
            }

            if (_shipmentChangesLooseItems.Count > 0)
            {
                var first = true;
                foreach (var item in Items)
                {
                    if (item.Shipment != null)
                    {
                        if (first)
                        {
                            _shipmentChangesLooseItems.Values.ForEach(item.Shipment.ShipmentChange.Add);
                            first = false;
                        }
                        else
                        {
                            _shipmentChangesLooseItems.Values.ForEach(itm => item.Shipment.ShipmentChange.Add(itm.Copy()));
                        }
                    }
                }
            }

            if (_shipmentChange != null)
            {
                var first = true;
                foreach (var item in Items)
                {
                    if (item.Shipment != null)
                    {
                        if (first)
                        {
                            item.Shipment.ShipmentChange.Add(_shipmentChange);
                            first = false;
                        }
                        else
                        {
                            item.Shipment.ShipmentChange.Add(_shipmentChange.Copy());
                        }
                    }
                }
            }
            
            // Sync is requested and IsDirty cleared even when every list was empty, as long as
            // Items is not empty.
            ServerProxy.NewDataToSync();
            IsDirty = false;
        });

        OnLoadedItems = () =>
        {
            var item = Items.FirstOrDefault();
            if (item != null)
            {
                // Existing loose items are keyed by type id; if two items have the same type, the
                // later one wins.
                item.Shipment.ShipmentLooseItem.ForEach(li => { _looseItems[li.DLB_LIT_Id] = li; });
            }

            // This is computed once per load, against the server-adjusted time at that moment.
            _delayDeviationMandatory = Items.Any(item => item.Customer?.CUS_CustomerForceDamageOnDelay == true && Util.IsShipmentDelayed(item.Shipment, ServerProxy.AdjustedTime));

            Refresh();
        };
        
        WeakReferenceMessenger.Default.Register<SetPodTypeMessage>(this, (r, m) =>
        {
            PodType = m.Value;
        });

        WeakReferenceMessenger.Default.Register<SetSubPodTypeMessage>(this, (r, m) =>
        {
            SubPodType = m.Value;
        });

        WeakReferenceMessenger.Default.Register<StatusChangesRequiredMessage>(this, (r, m) =>
        {
            NewStatusChangesReqired = m.Value;
        });

        WeakReferenceMessenger.Default.Register<NewStatusIsPickupMessage>(this, (r, m) =>
        {
            NewStatusIsPickup = m.Value;
            // The lock selection depends on both status flags, so it is recomputed after either
            // flag changes.
            SetSelectedLock();
        });

        WeakReferenceMessenger.Default.Register<NewStatusIsDeliveryMessage>(this, (r, m) =>
        {
            NewStatusIsDelivery = m.Value;
            SetSelectedLock();
        });

        WeakReferenceMessenger.Default.Register<InstallSmartLockAppMessage>(this, async (r, m) => {
            await OnInstallSmartLockApp();
        });
        
        WeakReferenceMessenger.Default.Send(new LoadedActionComponentMessage(this));
    }

    protected override bool Validate()
    {
        if (base.Validate())
        {
            // Saving is blocked only by mandatory entries whose buttons are visible; a mandatory
            // entry whose button is hidden does not block.
            if (!(DeviationMandatory && DeviationVisible && !_newDamages.Any()) &&
                !(PriceItemMandatory && PriceItemVisible && !_newPriceItems.Any() &&
                  !Items[0].Shipment.ShipmentPriceItem.Any()) &&
                !(LooseItemVisible && LooseItemsWithoutMandatoryQuantityExist) &&
                !(NewStatusChangesReqired && ChangesVisible && _shipmentChange == null))
            {
                return true;
            }
        }

        return false;
    }

    public override void Refresh()
    {
        base.Refresh();
        // Names are raised one by one because the computed properties here have no backing fields
        // that would raise change notifications themselves.
        OnPropertyChanged("LooseItemsWithoutMandatoryQuantityExist");
        OnPropertyChanged("LooseItemButtonBackgroundColor");
        OnPropertyChanged("DeviationButtonBackgroundColor");
        OnPropertyChanged("PriceItemButtonBackgroundColor");
        OnPropertyChanged("PriceItemVisible");
        OnPropertyChanged("LooseItemVisible");
        OnPropertyChanged("DeviationVisible");
        OnPropertyChanged("ChangesVisible");
        OnPropertyChanged("ChangesButtonBackgroundColor");
        OnPropertyChanged("SMSSignatureVisible");
        OnPropertyChanged("SmartLockVisible");
        OnPropertyChanged("SmartLockName");
    }

    private async Task OnOpenDeviationsMenu()
    {
        if (Items.Count == 1)
        {
            var listContent = new List<MenuListModel>();

            if (Storage.AddNewDamagePermission)
            {
                listContent.Add(new MenuListModel
                {
                    MenuItems = new ObservableCollection<MenuItemModel>
                    {
                        new() { PrimaryText = Util.GetLocalized("ItemDetails_Text_CreateDeviation"), Command = new AsyncRelayCommand(async () => { await OnAddDeviationCommand(); }) }
                    }
                });
            }

            if (_newDamages.Any())
            {
                listContent.Add(new MenuListModel
                {
                    Title = Util.GetLocalized("ItemDetails_Text_NewDeviations"), MenuItems = new ObservableCollection<MenuItemModel>(
                        _newDamages.Select(damage =>
                        {
                            return new MenuItemModel
                            {
                                PrimaryText = ServerProxy.DataContainer.DefaultDamageTypes.First(x => x.DAT_Id == damage.DAM_DAT_Id).DAT_Name + " - " + ServerProxy.DataContainer.DefaultDamageTypes.First(x => x.DAT_Id == damage.DAM_DAT_Id).DAT_Descr, SecondaryText =
                                    damage.DAM_Comment, Command = new AsyncRelayCommand(async () => { await OnRemoveNewDeviationCommand(damage); }), CommandParameter = damage
                            };
                        })
                    )
                });
            }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.Navigation.PushModalAsync(new BottomMenuPage(new BottomMenuViewModel(listContent, Util.GetLocalized("ItemDetails_Text_Deviations"), closeOnParentTap:true)));
            });
        }
        else
        {
            await OnAddDeviationCommand();
        }
    }

    private async Task OnRemoveNewDeviationCommand(ShipmentDamage damage)
    {
        // When the bottom menu is on top, it is closed first and the item is removed in the
        // callback, so the removal happens after the modal closes.
        var lastModal = Shell.Current.Navigation.ModalStack.LastOrDefault();
        if (lastModal is BottomMenuPage)
        {
            await Util.PopModal(1, false, () =>
            {
                _newDamages.Remove(damage);
                return Task.CompletedTask;
            });
        }
        else
        {
            _newDamages.Remove(damage);
        }

        Refresh();
    }

    private async Task OnAddDeviationCommand()
    {
        // The handler removes itself on the first reply, including a null reply, so each dialog
        // adds at most one deviation.
        if (!WeakReferenceMessenger.Default.IsRegistered<NewShipmentDamageMessage>(this))
        WeakReferenceMessenger.Default.Register<NewShipmentDamageMessage>(this, (r, m) =>
        {
            WeakReferenceMessenger.Default.Unregister<NewShipmentDamageMessage>(this);
            if (m.Value == null)
            {
                return;
            }

            _newDamages.Add(m.Value);
            IsDirty = true;
            OnPropertyChanged(nameof(DeviationButtonBackgroundColor));
            Refresh();
        });

        // Suggested defaults are passed on only for ids greater than zero; if no id qualifies, the
        // SuggestedValues key is left out entirely.
        Dictionary<Cyritia.Main.Mobile.SyncData.ShipmentChangeValue.CET_ChangeElementType, int> suggestedValues = new();

        if (PodType?.POT_DAT_Id > 0)
        {
            suggestedValues.Add(Cyritia.Main.Mobile.SyncData.ShipmentChangeValue.CET_ChangeElementType.DAM_DAT_Id, PodType.POT_DAT_Id);
        }

        if (PodType?.POT_DAE_Id > 0)
        {
            suggestedValues.Add(Cyritia.Main.Mobile.SyncData.ShipmentChangeValue.CET_ChangeElementType.DAM_DAE_Id, PodType.POT_DAE_Id);
        }

        if (PodType?.POT_DAR_Id > 0)
        {
            suggestedValues.Add(Cyritia.Main.Mobile.SyncData.ShipmentChangeValue.CET_ChangeElementType.DAM_DAR_Id, PodType.POT_DAR_Id);
        }

        var navigationParameter = new Dictionary<string, object>()
        {
            {"ItemId", Items.FirstOrDefault()?.Id},
            {"DAM_Id", 0},
            {"CurrentChangesMode", ShipmentChangesViewModel.ChangesMode.Damage},
            {"DoNotSave", true},
        };

        if (suggestedValues?.Count > 0)
        {
            navigationParameter.TryAdd("SuggestedValues", suggestedValues);
        }

        var lastModal = Shell.Current.Navigation.ModalStack.LastOrDefault();

        if (lastModal is BottomMenuPage)
        {
            await Util.PopModal(1, false, async () =>
            {
                await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
            });
        }
        else
        {
            await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
        }
    }

    private async Task OnOpenPriceItemMenu()
    {
        if (Items.Count == 1)
        {
            var listContent = new List<MenuListModel>();

            if (Storage.AddNewPriceItemPermission)
            {
                listContent.Add(new MenuListModel
                {
                    MenuItems = new ObservableCollection<MenuItemModel>
                    {
                        new MenuItemModel
                        {
                            PrimaryText = Util.GetLocalized("ItemDetails_Text_CreatePriceItem"),
                            Command = new AsyncRelayCommand(async () =>
                            {
                                await OnAddPriceItemCommand();
                            })
                        }
                    }
                });
            }

            listContent.Add(new MenuListModel
            {
                Title = Util.GetLocalized("ItemDetails_Text_ChangePriceItems"),
                MenuItems = new ObservableCollection<MenuItemModel>(
                    Items.FirstOrDefault().Shipment.ShipmentPriceItem.Select(priceItem => new MenuItemModel
                    {
                        PrimaryText = priceItem.SPI_Name + " - " + priceItem.SPI_Code,
                        SecondaryText = priceItem.SPI_Descr,
                        Command = new AsyncRelayCommand(async () =>
                        {
                            await OnAddPriceItemCommand(priceItem.SPI_Id);
                        }),
                        CommandParameter = priceItem
                    })
                )
            });

            if (_newPriceItems.Any())
            {
                listContent.Add(new MenuListModel
                {
                    Title = Util.GetLocalized("ItemDetails_Text_NewPriceItems"),
                    MenuItems = new ObservableCollection<MenuItemModel>(
                        _newPriceItems.Select(priceItem => new MenuItemModel
                        {
                            PrimaryText = priceItem.SPI_Name + " - " + priceItem.SPI_Code,
                            SecondaryText = priceItem.SPI_Descr,
                            Command = new AsyncRelayCommand(async () =>
                            {
                                await OnRemoveNewPriceItemCommand(priceItem);
                            }),
                            CommandParameter = priceItem
                        })
                    )
                });
            }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.Navigation.PushModalAsync(new BottomMenuPage(new BottomMenuViewModel(listContent, Util.GetLocalized("ItemDetails_Text_PriceItems"), closeOnParentTap:true)));
            });
        }
        else
        {
            await OnAddPriceItemCommand();
        }
    }

    private async Task OnRemoveNewPriceItemCommand(ShipmentPriceItem priceItem)
    {
        var lastModal = Shell.Current.Navigation.ModalStack.LastOrDefault();
        if (lastModal is BottomMenuPage)
        {
            await Util.PopModal(1, false, () =>
            {
                _newPriceItems.Remove(priceItem);
                return Task.CompletedTask;
            });
        }
        else
        {
            _newPriceItems.Remove(priceItem);
        }

        Refresh();
    }

    private async Task OnAddPriceItemCommand(int SPI_Id = 0)
    {
        // The guard avoids registering twice when a dialog is reopened before the earlier one has
        // answered.
        if (!WeakReferenceMessenger.Default.IsRegistered<PODNewShipmentPriceItemMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<PODNewShipmentPriceItemMessage>(this, (r, m) =>
            {
                WeakReferenceMessenger.Default.Unregister<PODNewShipmentPriceItemMessage>(this);
                if (m.Value == null)
                {
                    return;
                }

                // The code, name and description are looked up from the first shipment's article
                // with the matching SAR_Id; if nothing matches, all three become null.
                m.Value.SPI_Code = Items.FirstOrDefault()?.Shipment?.ShipmentArticle?.FirstOrDefault(x => x.SAR_Id == m.Value.SPI_SAR_Id)?.SAR_Code;
                m.Value.SPI_Name = Items.FirstOrDefault()?.Shipment?.ShipmentArticle?.FirstOrDefault(x => x.SAR_Id == m.Value.SPI_SAR_Id)?.SAR_Name;
                m.Value.SPI_Descr = Items.FirstOrDefault()?.Shipment?.ShipmentArticle?.FirstOrDefault(x => x.SAR_Id == m.Value.SPI_SAR_Id)?.SAR_Descr;
                _newPriceItems.Add(m.Value);
                IsDirty = true;
                OnPropertyChanged(nameof(PriceItemButtonBackgroundColor));
                Refresh();
            });
        }

        var navigationParameter = new Dictionary<string, object>()
        {
            {"ItemId", Items.FirstOrDefault()?.Id},
            {"SPI_Id", SPI_Id},
            {"CurrentChangesMode", ShipmentChangesViewModel.ChangesMode.PriceItem},
            {"DoNotSave", SPI_Id <= 0},
        };

        var lastModal = Shell.Current.Navigation.ModalStack.LastOrDefault();

        if (lastModal is BottomMenuPage)
        {
            await Util.PopModal(1, false, async () =>
            {
                await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
            });
        }
        else
        {
            await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
        }
        
    }

    private async Task OnAddLooseItemCommand(LooseItem loadLooseItem)
    {
        if (!WeakReferenceMessenger.Default.IsRegistered<PODNewLooseItemMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<PODNewLooseItemMessage>(this, (r, m) =>
            {
                // Keyed by loose-item type id, so a second entry for the same type replaces the
                // first; this is also why the create menu offers only types not yet in the
                // dictionary.
                _looseItems[m.Value.Item1.DLB_LIT_Id] = m.Value.Item1;
                if (m.Value.Item2 != null && m.Value.Item2.ShipmentChangeValues.Any())
                {
                    _shipmentChangesLooseItems[m.Value.Item1.DLB_LIT_Id] = m.Value.Item2;
                    var li = _looseItems[m.Value.Item1.DLB_LIT_Id];
                    var dontRegisterChanges = li.DontRegisterChanges;
                    // For loose items that already have a server id, change tracking is switched
                    // off while the change values are copied in, so the copy is not recorded as a
                    // second change; the earlier flag value is restored afterwards.
                    if (li.DLB_Id > 0) li.DontRegisterChanges = true;
                    foreach (var scv in m.Value.Item2.ShipmentChangeValues)
                    {
                        // Each change value is written back by reflection onto the property whose
                        // name equals the change element type's enum name; a value whose enum name
                        // matches no property is skipped because GetProperty returns null.
                        var property = li.GetType().GetProperty(((ShipmentChangeValue.CET_ChangeElementType)scv.SCV_CET_Id).ToString());
                        property?.SetValue(li, scv.SCV_Value);
                    }
                    li.DontRegisterChanges = dontRegisterChanges;
                }

                IsDirty = true;
                OnPropertyChanged(nameof(LooseItemButtonBackgroundColor));
                Refresh();
                // Unregistering here, after the state update, makes the handler one-shot; the next
                // open registers it again through the IsRegistered check above.
                WeakReferenceMessenger.Default.Unregister<PODNewLooseItemMessage>(this);
            });
        }

        string loadedItem = "";
        // Only an unsaved loose item is passed as JSON, so the page starts from its values; a
        // saved item is identified by DLB_Id alone.
        if (loadLooseItem != null && loadLooseItem.DLB_Id <= 0)
        {
            loadedItem = JsonConvert.SerializeObject(loadLooseItem);
        }

        // Type ids already in use are sent so the page can leave them out of the choices for a new
        // item.
        Dictionary<string, List<int>>? usedTypes = new();
        if (_looseItems?.Count > 0)
        {
            var l = new List<int>();

            foreach (LooseItem item in _looseItems.Values)
            {
                l.Add(item.DLB_LIT_Id);
            }

            usedTypes.Add("DLB_LIT_Id", l);
        }

        List<ShipmentChangeValue.CET_ChangeElementType>? readOnlyFields = null;
        // When an existing entry is edited, its type is fixed and both quantities become required.
        if (loadLooseItem != null)
        {
            readOnlyFields = new List<ShipmentChangeValue.CET_ChangeElementType>();
            readOnlyFields.Add(ShipmentChangeValue.CET_ChangeElementType.DLB_LIT_Id);
        }

        List<ShipmentChangeValue.CET_ChangeElementType>? requiredCETs = null;
        if (loadLooseItem != null)
        {
            requiredCETs = new List<ShipmentChangeValue.CET_ChangeElementType>();
            requiredCETs.Add(ShipmentChangeValue.CET_ChangeElementType.DLB_StartingQuantity);
            requiredCETs.Add(ShipmentChangeValue.CET_ChangeElementType.DLB_EndingQuantity);
        }

        async Task GoToLooseItemChanges()
        {
            var navigationParameter = new Dictionary<string, object>()
            {
                {"ItemId", Items.FirstOrDefault()?.Id},
                {"DLB_Id", loadLooseItem?.DLB_Id ?? 0},
                {"CurrentChangesMode", ShipmentChangesViewModel.ChangesMode.LooseItem},
                {"DoNotSave", true},
            };

            if (loadLooseItem != null && loadLooseItem.DLB_Id <= 0)
            {
                navigationParameter.TryAdd("LoadedItem", loadedItem);
            }

            if (usedTypes?.Count > 0)
            {
                navigationParameter.TryAdd("UsedTypes", usedTypes);
            }

            if (readOnlyFields?.Count > 0)
            {
                navigationParameter.TryAdd("ReadOnlyFields", readOnlyFields);
            }

            if (requiredCETs?.Count > 0)
            {
                navigationParameter.TryAdd("AdditionalRequiredCET", requiredCETs);
            }

            await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
        }

        var lastModal = Shell.Current.Navigation.ModalStack.LastOrDefault();

        if (lastModal is BottomMenuPage)
        {
            await Util.PopModal(1, false, async () =>
            {
                await GoToLooseItemChanges();
            });
        }
        else
        {
            await GoToLooseItemChanges();
        }
    }

    private async Task OnOpenLooseItemMenu()
    {
        // An unfilled mandatory quantity takes priority and opens its editor directly, skipping
        // the menu.
        if (FirstLooseItemWithUnsetMandatoryQuantity != null)
        {
            await OnAddLooseItemCommand(FirstLooseItemWithUnsetMandatoryQuantity);
        }
        else
        {
            if (_looseItems.Count == 0)
            {
                await OnAddLooseItemCommand(null);
            }
            else
            {
                var listContent = new List<MenuListModel>();

                // The create entry appears only while at least one loose-item type has no entry
                // yet.
                if (ServerProxy?.DataContainer?.LooseItemTypes?.Any(x => _looseItems.Values.FirstOrDefault(y => (y.DLB_LIT_Id == x.LIT_Id)) == null) ?? false)
                {
                    listContent.Add(new MenuListModel
                    {
                        MenuItems = new ObservableCollection<MenuItemModel>
                        {
                            new MenuItemModel
                            {
                                PrimaryText = Util.GetLocalized("ShipmentChange_Text_CreateLooseItem"),
                                Command = new AsyncRelayCommand(async () =>
                                {
                                    await OnAddLooseItemCommand(null);
                                })
                            }
                        }
                    });
                }

                listContent.Add(new MenuListModel
                {
                    Title = Util.GetLocalized("ShipmentChange_Text_ChangeLooseItem"),
                    MenuItems = new ObservableCollection<MenuItemModel>(
                        _looseItems.Values.Select(looseItem => new MenuItemModel
                        {
                            PrimaryText = looseItem.LIT_Type(ServerProxy.DataContainer),
                            SecondaryText = looseItem.LIT_Descr,
                            TertiaryText = (looseItem.DLB_StartingQuantity?.ToString() ?? "-") + " / " + (looseItem.DLB_EndingQuantity?.ToString() ?? "-"),
                            Command = new AsyncRelayCommand<LooseItem>(OnAddLooseItemCommand),
                            CommandParameter = looseItem
                        })
                    )
                });

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.Navigation.PushModalAsync(new BottomMenuPage(new BottomMenuViewModel(listContent, Util.GetLocalized("ShipmentChange_Text_LooseItems"), closeOnParentTap:true)));
                });
            }
        }
    }

    private async Task OnAddShipmentChanges()
    {
        if (!WeakReferenceMessenger.Default.IsRegistered<PODNewShipmentChangesMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<PODNewShipmentChangesMessage>(this, (r, m) =>
            {
                WeakReferenceMessenger.Default.Unregister<PODNewShipmentChangesMessage>(this);
                if (m.Value == null)
                {
                    return;
                }

                _shipmentChange = m.Value;
                IsDirty = true;
                OnPropertyChanged(nameof(ChangesButtonBackgroundColor));
                Refresh();
            });
        }

        var navigationParameter = new Dictionary<string, object>()
        {
            {"ItemId", Items.FirstOrDefault()?.Id},
            {"CurrentChangesMode", ShipmentChangesViewModel.ChangesMode.Shipment},
            {"DoNotSave", true},
        };

        await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
        // A change made earlier is sent after navigation so the page opens with it filled in.
        if (_shipmentChange != null)
        {
            WeakReferenceMessenger.Default.Send(new LoadShipmentChangesMessage(_shipmentChange));
        }
    }

    private Task OnOpenSMSSignature()
    {
        WeakReferenceMessenger.Default.Send(new OpenSMSSignaturePromptMessage(true));
        return Task.CompletedTask;
    }

    private async Task OnOpenSmartLockCommand()
    {
        // On iOS no app check is made here; the user is only told that the lock app is needed.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            WeakReferenceMessenger.Default.Send(new SmartLockAppNeededMessage(true));
        }
        else if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            await OpenSmartLockAppIfInstalled();
        }

        await Task.CompletedTask;
    }

    private async Task OpenSmartLockAppIfInstalled()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
#if ANDROID
            try
            {
                Android.Content.Context context = Application.Context;
                Android.Content.PM.PackageManager packageManager = context.PackageManager;

                // Check if the app is installed
                packageManager.GetPackageInfo(_selectedLock.LOC_AppName, Android.Content.PM.PackageInfoFlags.Activities);

                // If it is installed - launch
                await LaunchSmartLockApp();
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
#endif
            {
                // Installing is offered only when a download address is set; otherwise the user is
                // told the app is needed.
                if (!String.IsNullOrEmpty(_selectedLock.LOC_AppDownloadUrl))
                {
                    WeakReferenceMessenger.Default.Send(new InstallSmartLockAppQuestionMessage(true));
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new SmartLockAppNeededMessage(true));
                }
            }
        });
    }

#if ANDROID
    private async Task LaunchSmartLockApp()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            Android.Content.Context context = Application.Context;
            Android.Content.PM.PackageManager packageManager = context.PackageManager;
            Android.Content.Intent appIntent = packageManager.GetLaunchIntentForPackage(_selectedLock.LOC_AppName);
            // The launch intent is null when the package has no launchable activity; in that case
            // nothing happens and no message is sent.
            if (appIntent != null)
            {
                // Each extra is added only when both its key and its value are non-blank.
                if (!String.IsNullOrWhiteSpace(_selectedLock.LOC_Param1) && !String.IsNullOrWhiteSpace(_selectedLock.LOC_Value1))
                {
                    appIntent.PutExtra(_selectedLock.LOC_Param1, _selectedLock.LOC_Value1);
                }

                if (!String.IsNullOrWhiteSpace(_selectedLock.LOC_Param2) && !String.IsNullOrWhiteSpace(_selectedLock.LOC_Value2))
                {
                    appIntent.PutExtra(_selectedLock.LOC_Param2, _selectedLock.LOC_Value2);
                }

                if (!String.IsNullOrWhiteSpace(_selectedLock.LOC_Param3) && !String.IsNullOrWhiteSpace(_selectedLock.LOC_Value3))
                {
                    appIntent.PutExtra(_selectedLock.LOC_Param3, _selectedLock.LOC_Value3);
                }
                // NewTask is needed because the activity is started from the application context,
                // not from an Activity.
                appIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
                context.StartActivity(appIntent);
            }
        });
    }
#endif

    private async Task OnInstallSmartLockApp()
    {
        try
        {
#if ANDROID
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Android.Content.Context context = Application.Context;
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(_selectedLock.LOC_AppDownloadUrl));
                intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                context.StartActivity(intent);
            });
#else
            await Launcher.OpenAsync(_selectedLock.LOC_AppDownloadUrl);
#endif
        }
        catch (Exception)
        {
            WeakReferenceMessenger.Default.Send(new SmartLockAppNeededMessage(true));
        }
    }
}
