/*
 * Backs the detail page for one shipment item in a .NET MAUI Shell app. Shell navigation sets
 * ItemId, which loads the Item from DataStore, subscribes to the shipment's DataUpdated event and
 * refreshes every binding. Most properties are computed from Item and the Storage settings, and
 * the commands open bottom menus, the action (POD) page, the shipment changes page or other pages.
 * A status change or POD request first passes a locked-shipment check; if that check shows a
 * warning popup, the choice is kept in pickedStatus or pickedPotId, and OnCloseErrorPopup resumes
 * it once the popup is closed. The messenger registrations made in the constructor and the
 * DataUpdated subscription are undone in Dispose.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

using MvvmHelpers;

using Newtonsoft.Json;

using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.Driver.Views.ContentPageExtra;
using Cyritia.Main.Mobile.SyncData;

using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using ShipmentStatus = Cyritia.Main.Mobile.SyncData.ShipmentStatus;
using Attachment = Cyritia.Main.Mobile.SyncData.Attachment;
using FreeTextMessage = Cyritia.Main.Mobile.Driver.DataMobile.FreeTextMessage;
using LooseItem = Cyritia.Main.Mobile.SyncData.LooseItem;
using ShipmentChangeValue = Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;
using ShipmentDamage = Cyritia.Main.Mobile.SyncData.ShipmentDamage;
using ShipmentPackage = Cyritia.Main.Mobile.SyncData.ShipmentPackage;
using ShipmentPriceItem = Cyritia.Main.Mobile.SyncData.ShipmentPriceItem;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Shell copies query parameters with these names into the matching properties. Setting ItemId is
/// what starts loading the item.
/// </summary>
[QueryProperty(nameof(ItemId), nameof(ItemId))]
[QueryProperty(nameof(OpenMenu), nameof(OpenMenu))]
[QueryProperty(nameof(SwitchEnabled), nameof(SwitchEnabled))]
public class ItemDetailViewModel : BaseViewModel
{
    /// <summary>
    /// Assigned in LoadItemId from the loaded item before Item itself is set.
    /// ShowConsignedItemsButton and the consignment commands test it for ConsignmentViewModel.
    /// </summary>
    public ShipmentViewModel ViewModel { get; set; }
    /// <summary>
    /// Gives the item's consignment view model only when the shipment is flagged as a consignment,
    /// and null otherwise.
    /// </summary>
    public ConsignmentViewModel ConsignmentViewModel => ViewModel.Shipment.SHI_IsConsignment ? Item.ConsignmentViewModel : null;
    public bool? IsConsignment => ViewModel?.Shipment?.SHI_IsConsignment;

    Item _item;

    public Item Item
    {
        get => _item;
        private set
        {
            // Raising PropertyChanged with an empty name tells bindings that every property may
            // have changed. Nearly all computed properties here read Item, so one replacement
            // refreshes the whole page.
            SetProperty(ref _item, value, onChanged: () =>
            {
                OnPropertyChanged(string.Empty);
            });
        }
    }

    string _itemId;
    /// <summary>
    /// Set through SetOnLoadItem and cleared in Dispose. LoadItemId awaits it with the new Item as
    /// sender, once the item has loaded.
    /// </summary>
    Func<object, object, Task> _loadItemsCallback;
    /// <summary>
    /// Makes SetAttachments run once per view model unless the caller passes force, as
    /// OnImageAttachmentSaved does.
    /// </summary>
    bool _attachmentsSet = false;
    bool _switchEnabled = true;
    bool _openMenu = false;
    public string ItemId
    {
        get => _itemId;

        set
        {
            // onChanged runs only when the id actually differs. The async lambda is not awaited by
            // SetProperty, so the setter returns before loading finishes and the page fills in
            // through later property notifications.
            SetProperty(ref _itemId, value, onChanged: async () =>
            {
                await LoadItemId(value);
            });
        }
    }

    public bool SwitchEnabled
    {
        get => _switchEnabled;

        set => SetProperty(ref _switchEnabled, value);
    }

    public bool OpenMenu
    {
        get => _openMenu;

        set => SetProperty(ref _openMenu, value);
    }

    /// <summary>
    /// Never reset, so LoadMenuMessage goes out at most once per view model.
    /// </summary>
    bool _firstOpen = false;
    bool _menuOpen = false;
    public bool MenuOpen
    {
        get => _menuOpen;
        set
        {
            // MenuOpen starts false, so the first change seen here is always an opening. That
            // first opening sends LoadMenuMessage(true); later toggles only update the flag.
            SetProperty(ref _menuOpen, value, onChanged: () =>
            {
                if (!_firstOpen)
                {
                    _firstOpen = true;
                    WeakReferenceMessenger.Default.Send(new LoadMenuMessage(true));
                }
            });
        }
    }

    /// <summary>
    /// Filled by SetStatuses after each load; null when no item loaded. It feeds the status picker
    /// in OnSelectStatusCommand.
    /// </summary>
    public List<ShipmentStatus> ShipmentStatuses { get; set; }
    public List<Attachment> ImageAttachments { get; set; }
    public List<Attachment> PdfAttachments { get; set; }

    public bool ShowMap { get => !Storage.HideMap; }
    /// <summary>
    /// Super mode is on if either the server setting or the local preference says so. Both default
    /// to false.
    /// </summary>
    public bool SuperMode { get => ServerProxy.DataContainer.GetSetting("SuperMode", false) || Preferences.Get("SuperMode", false); }
    /// <summary>
    /// When Item is null, the lifted comparison null != 0 is true, so only the permission and
    /// base-address checks decide.
    /// </summary>
    public bool HasAttachments => Storage.AttachmentsPermission && !string.IsNullOrWhiteSpace(Storage.InternetBaseAddress) && Item?.Shipment.ShipmentAttachment.ObjectItems.Count != 0;
    /// <summary>
    /// True only once SetAttachments has found at least one image or PDF attachment to list.
    /// </summary>
    public bool ShowAttachments => HasAttachments && (ImageAttachments?.Any() == true || PdfAttachments?.Any() == true);

    public bool AddImageVisible => Storage.AddImagePermission;
    /// <summary>
    /// Each row is 32 units tall and at most 10 rows are counted. For example, 3 images give 96 and
    /// 15 images give 320.
    /// </summary>
    public int ImageAttachmentListHeight { get => ImageAttachments?.Any() == true ? Math.Min(ImageAttachments.Count, 10) * 32 : 0; }
    public int PdfAttachmentListHeight { get => PdfAttachments?.Any() == true ? Math.Min(PdfAttachments.Count, 10) * 32 : 0; }

    /// <summary>
    /// True while the shipment has attachments but neither list has entries, for example before
    /// SetAttachments has run.
    /// </summary>
    public bool LoadingAttachments => HasAttachments && !ShowAttachments;
    public bool ShowImageAttachments => ShowAttachments && ImageAttachments?.Any() == true;
    public bool ShowPdfAttachments => ShowAttachments && PdfAttachments?.Any() == true;
    public Color NextStatusColor => GetShipmentStatusColor(Item?.Shipment.NextStatus, Item?.Shipment.SAS_Revoked ?? false).Item1;

    /// <summary>
    /// A pending revocation enables the button regardless of next status or permissions;
    /// OnSetNextStatus then confirms it instead of changing status.
    /// </summary>
    public bool CanSetNextStatus => (Item?.Shipment.NextStatus != null && Item?.IsReadOnly == false && CanSetNextStatusPermission(Item)) || Revoked;

    /// <summary>
    /// Reads "current ➔ next" (two spaces on each side of the arrow) when a next status exists and
    /// nothing is revoked. Otherwise it shows the localized confirm text.
    /// </summary>
    public string NextStatusText => Item?.NextShipment?.NextStatus == null || Revoked ? "Common_Confirm".Localized() : Item?.NextShipment?.CurrentStatus?.SHS_Name + "  ➔  " + Item?.NextShipment?.NextStatus?.SHS_Name;
    public bool PickStatusPermission => !Revoked && Storage.SetArbitraryStatusPermission;
    public bool GiveAwayPermission => Storage.GiveAwayPermission;
    public bool ProofOfDeliveryPermission => Storage.ProofOfDeliveryPermission && Storage.ManualStatusChangeDeliveryPermission;
    public bool RejectPermission
    {
        get
        {
            try
            {
                // Item is read without a null check. Any exception is logged and reported as no
                // permission. The permission also needs at least one user-selectable status
                // flagged as rejected.
                return !Revoked && PickStatusPermission && Item.Shipment.ShipmentStatus.ObjectItems.Where(sh => sh.SHS_UserOption && sh.SHS_Rejected).Any();
            }
            catch (Exception ex)
            {
                LogError(ex);
                return false;
            }
        }
    }
    public bool PrintPermission => Storage.PrintPermission && !string.IsNullOrWhiteSpace(Storage.InternetBaseAddress);
    public bool ShowPrintPackageLabels => PrintPermission && Item?.Shipment?.ShipmentPackage?.Any() == true;
    public bool LeaveAtTerminalPermission => CanLeaveAtTerminal();

    /// <summary>
    /// Decides whether leaving the shipment at a terminal is offered. With no item, only the stored
    /// permission and the revocation state count. With an item, a locked shipment blocks it under
    /// PreventChangeOnLockedShipment unless the next status is an accepted one.
    /// </summary>
    bool CanLeaveAtTerminal()
    {
        if (Item == null)
        {
            return Storage.LeaveAtTerminalPermission && !Revoked;
        }

        if (Storage.PreventChangeOnLockedShipment)
        {
            if (Item?.Shipment.SHI_Locked == true)
            {
                if (Item?.Shipment.NextStatus?.SHS_Accepted != true)
                {
                    return false;
                }
            }
        }

        return Storage.LeaveAtTerminalPermission;
    }

    /// <summary>
    /// A revocation counts here only while it is still unconfirmed, as reported by the next
    /// shipment.
    /// </summary>
    public bool Revoked => Item?.NextShipment?.IsRevokedAndNotConfirmed() == true;
    public bool IsReadOnly => Item?.IsReadOnly == true;
    /// <summary>
    /// The package menu is offered if the shipment already has packages, or packages can be added
    /// manually or by scanning. The stored packages permission is required in every case.
    /// </summary>
    public bool PackageEnabled => Storage.PackagesPermission && (Item?.Shipment?.ShipmentPackage?.Count > 0 || Storage.AddNewPackagePermission || AddPackageByScanningEnabled);
    /// <summary>
    /// The shipment's service-type flag wins whenever it gives a value. The stored permission is
    /// used otherwise, for example when Item is null.
    /// </summary>
    public bool AddPackageByScanningEnabled => Item?.Shipment.SHI_ServiceTypeAllowAddPackage ?? Storage.AddPackageByScanningPermission;
    public bool PriceItemEnabled
    {
        get
        {
            // Existing price items are always listed under the articles permission. With no price
            // items yet, the menu is offered only if adding is allowed and the shipment has
            // articles to choose from.
            if (Storage.ArticlesPermission)
            {
                if (Item?.Shipment?.ShipmentPriceItem?.Count > 0 == true)
                {
                    return true;
                }
                else if (Storage.AddNewPriceItemPermission && Item?.Shipment?.ShipmentArticle?.Count > 0 == true)
                {
                    return true;
                }
            }

            return false;
        }
    }
    public bool DamageEnabled
    {
        get
        {
            // Only damages marked as available in mobile count. With none, adding must be allowed
            // and at least one default damage type must be available on the device.
            if (Storage.DamagesPermission && Item?.Shipment?.ShipmentDamage?.Count(x => x.DAM_DAT_AvailableInMobile) > 0 == true)
            {
                return true;
            }
            else if (Storage.AddNewDamagePermission && ServerProxy?.DataContainer?.DefaultDamageTypes?.Count(x => x.DAT_AvailableInMobileDevice) > 0 == true)
            {
                return true;
            }

            return false;
        }
    }
    public bool ChangeShipmentEnabled => Storage.ChangesPermission;
    public bool AddServiceEnabled => Storage.AddServicePermission;
    /// <summary>
    /// Also false when the loose item type list is missing, because the null count compares as
    /// false.
    /// </summary>
    public bool LooseItemEnabled => Storage.LooseItemsPermission && ServerProxy?.DataContainer?.LooseItemTypes?.Count > 0;
    /// <summary>
    /// True when the current status is neither arrived nor rejected and no revocation is pending.
    /// </summary>
    public bool IsNotRevokedAndAccepted => Item?.NextShipment?.CurrentStatus?.SHS_Arrived != true && !Revoked && Item?.NextShipment?.CurrentStatus?.SHS_Rejected != true;
    /// <summary>
    /// Both consignment grouping settings must be on, and the view model must be a
    /// ConsignmentViewModel with at least one original shipment.
    /// </summary>
    public bool ShowConsignedItemsButton => IsConsignment == true
        && Storage.GroupConsignments
        && Storage.IncludeConsignmentChildren
        && ViewModel is ConsignmentViewModel cvm
        && cvm.OriginalShipments?.Count > 0;

    public bool ForceReasonWhenRejectingShipment => Storage.ForceReasonWhenRejectingShipment;
    public bool SendRejectMessageWithoutReason => Storage.SendRejectMessageWithoutReason;
    /// <summary>
    /// Util chooses the colour from whether a reason is required and whether one has been typed;
    /// the grey shade is passed as the default.
    /// </summary>
    public Color RejectMessageEntryBackgroundColor => Util.GetActionComponentHighlightColor(ForceReasonWhenRejectingShipment, RejectComment?.Length > 0, defaultOverride: Util.CyritiaColors.GrayNegative3);

    /// <summary>
    /// Each of these getters builds a new command object on every read, so no command keeps state
    /// between reads.
    /// </summary>
    public ICommand ChangesCommand => new AsyncRelayCommand(OnChangesCommand);
    /// <summary>
    /// The generic argument picks the overload: int? goes to the POD path of CheckLockedShipment,
    /// and ShipmentStatus (below) goes to the status path.
    /// </summary>
    public ICommand AddPODCommand => new AsyncRelayCommand<int?>(CheckLockedShipment);
    public ICommand ShareAttachment => new AsyncRelayCommand<Attachment>(OnShareAttachment);
    public ICommand OnStatusPickedCommand => new AsyncRelayCommand<ShipmentStatus>(CheckLockedShipment);
    public ICommand CloseErrorPopup => new AsyncRelayCommand(OnCloseErrorPopup);
    /// <summary>
    /// A null parameter flips the menu. True or false sets it directly, which other code uses to
    /// force the menu closed.
    /// </summary>
    public ICommand ToggleMenu => new Command<bool?>(open => MenuOpen = open ?? !MenuOpen);
    public ICommand SetNextStatusCommand => new AsyncRelayCommand(OnSetNextStatus);
    public ICommand OpenPackageMenu => new AsyncRelayCommand(OnOpenPackageMenu);
    public ICommand OpenCreatePackage => new AsyncRelayCommand(() => OnOpenChangePackage(0));
    public ICommand OpenAddPackageByScanning => new AsyncRelayCommand(OnOpenAddPackageByScanning);
    public ICommand OpenPriceItemMenu => new AsyncRelayCommand(OnOpenPriceItemMenu);
    public ICommand OpenCreatePriceItem => new AsyncRelayCommand(() => OnOpenChangePriceItem(0));
    public ICommand OpenDamageMenu => new AsyncRelayCommand(OnOpenDamageMenu);
    public ICommand OpenCreateDamage => new AsyncRelayCommand(() => OnOpenChangeDamage(0));
    public ICommand OpenLooseItemMenu => new AsyncRelayCommand(OnOpenLooseItemMenu);
    public ICommand CreateLooseItem => new AsyncRelayCommand(() => OnOpenLooseItem(0));
    public ICommand CreateAddService => new AsyncRelayCommand(OnCreateAddService);
    public ICommand ImageSaved => new Command(() => Message = "Common_ImageSaved".Localized());
    public ICommand OpenSelectStatusCommand => new AsyncRelayCommand(OnSelectStatusCommand);

    public ICommand OpenRejectShipmentMenuCommand => new Command(() =>
    {
        RejectMenuOpen = true;
    });

    public ICommand CloseRejectMenuCommand => new Command(() =>
    {
        RejectMenuOpen = false;
    });

    public ICommand SwitchShipmentCommand => new AsyncRelayCommand<bool>(SwitchShipment);

    /// <summary>
    /// Saving a rejection needs a typed reason only when ForceReasonWhenRejectingShipment is on.
    /// </summary>
    public bool SaveRejectEnabled => RejectComment?.Length > 0 || !ForceReasonWhenRejectingShipment;

    string _rejectComment = "";
    public string RejectComment
    {
        get => _rejectComment;
        // The save button and the entry colour both depend on the comment length, so they are
        // re-raised on every edit.
        set => SetProperty(ref _rejectComment, value, onChanged: () =>
        {
            OnPropertyChanged(nameof(SaveRejectEnabled));
            OnPropertyChanged(nameof(RejectMessageEntryBackgroundColor));
        });
    }

    bool _rejectMenuOpen;
    public bool RejectMenuOpen
    {
        get => _rejectMenuOpen;
        set => SetProperty(ref _rejectMenuOpen, value, onChanged: () =>
        {
            OnPropertyChanged(nameof(RejectMessageEntryBackgroundColor));
        });
    }

    /// <summary>
    /// Item.Reject is started without being awaited. The 500 ms delay is the only gap before the
    /// free-text message is built from the shipment's rejected status, and the page then navigates
    /// back.
    /// </summary>
    public ICommand ConfirmReject => new AsyncRelayCommand(async () =>
    {
        RejectMenuOpen = false;
        Item.Reject.Execute(null);
        await Task.Delay(500);
        SendFreeTextRejectMessage();
        GoBack.Execute(null);
    });

    /// <summary>
    /// Closes the menu and waits one second before opening the PDF URL that Util builds from the
    /// shipment and the label flag. A failure is logged with the base address and shown as a
    /// warning.
    /// </summary>
    public ICommand DisplayForPrint => new AsyncRelayCommand<bool>(async (isPackageLabels) =>
    {
        ToggleMenu.Execute(false);
        await Task.Delay(1000);

        try
        {
            await Browser.OpenAsync(Util.GetShipmentPdfUrl(Item.Shipment, isPackageLabels));
        }
        catch (Exception ex)
        {
            ReportsManager.LogError(ex, Storage.InternetBaseAddress);
            WarningMessage = "Error_PrintPdf".Localized();
        }
    });

    public ICommand OpenTransferCommand => new Command(() =>
    {
        // The tuple names this page as the source, carries only the current shipment, and passes
        // true to the transfer menu.
        WeakReferenceMessenger.Default.Send(new ToggleTransferMenuMessage(Tuple.Create<string, Shipment[], bool?>("ItemDetail", new Shipment[] { Item.Shipment }, true)));
    });
    public ICommand OpenLeaveAtTerminalCommand => new Command(ShowWarningLeaveAtTerminal);
    public ICommand ChildShipmentsCommand => new AsyncRelayCommand(OnChildShipmentsCommand);

    /// <summary>
    /// Both registrations are removed in Dispose. The menu-close message lets other parts of the
    /// app shut this page's menu.
    /// </summary>
    public ItemDetailViewModel()
    {
        WeakReferenceMessenger.Default.Register<ImageAttachmentSavedMessage>(this, OnImageAttachmentSaved);

        WeakReferenceMessenger.Default.Register<CloseItemDetailMenuMessage>(this, (r, m) =>
        {
            ToggleMenu.Execute(false);
        });
    }

    /// <summary>
    /// Builds a rejection note and queues it as a free-text message for sync. Every failure,
    /// including a shipment with no status flagged as rejected, is caught and logged.
    /// </summary>
    void SendFreeTextRejectMessage()
    {
        try
        {
            string message = "";

            if (ForceReasonWhenRejectingShipment || SendRejectMessageWithoutReason)
            {
                // Example shape: "<rejected status name>. <localized order label> <delivery id>.
                // <comment>". The comment may be empty when SendRejectMessageWithoutReason is on.
                message = $"{Item.Shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Rejected).SHS_Name}. {"Design_OrderNumber".Localized()} {Item.Shipment.SHI_DEL_Id}. {_rejectComment}";
            }

            // The message is empty only when neither reject setting is on, so then nothing is
            // sent.
            if (message.Trim().Length == 0)
            {
                return;
            }

            // The latest resource status log supplies the office, resource and vehicle ids.
            // Without one, no message is queued.
            var log = ServerProxy.DataContainer.LatestResourceStatusLog;

            if (log != null)
            {
                // The sender name is the vehicle name on a vehicle device, otherwise the resource
                // name. The time is the server-adjusted time.
                var freeTextMessage = new FreeTextMessage
                {
                    FTM_Outgoing = false,
                    OFF_Id = log.RSL_ACD_OFF_Id,
                    FTM_RES_Id = log.RSL_RES_Id,
                    FTM_VHC_Id = log.RSL_VHC_Id,
                    FTM_SHI_Id = Item.Shipment.SHI_Id,
                    FTM_FirstAndLastName = PersistentData.MOT_VehicleDevice ? PersistentData.VHC_Name : PersistentData.RES_Name,
                    FTM_Text = message,
                    FTM_Created = ServerProxy.AdjustedTime,
                    AdjustedTimes = ServerProxy.AdjustedTimeExists
                };

                // The message is added to the local data container, and NewDataToSync marks that
                // there is data to upload.
                ServerProxy.DataContainer.FreeTextMessages.Add(freeTextMessage);
                ServerProxy.NewDataToSync();
            }
        }
        catch (Exception ex)
        {
            LogError(ex);
        }
    }

    /// <summary>
    /// Subscribed to the shipment's DataUpdated in LoadItemId and removed in Dispose. Only changes
    /// to the current status, the next status or the status id refresh the status bindings.
    /// </summary>
    public void DataUpdated(object sender, SyncBaseDataChangedEventArgs e)
    {
        if (e.PropertyName is nameof(DataMobile.Shipment.CurrentStatus) or nameof(Models.Item.NextStatus) or nameof(DataMobile.Shipment.SHI_SHS_Id))
        {
            RefreshOnStatusChange();
        }
    }

    /// <summary>
    /// On a locked shipment with the warning setting on, the error popup is shown first.
    /// OnCloseErrorPopup recognises this message and then opens the menu.
    /// </summary>
    void ShowWarningLeaveAtTerminal()
    {
        if (Item.Shipment.SHI_Locked && Storage.ShowLockedShipmentWarning)
        {
            ErrorMessage = "LeaveAtTerminal_Warning_LockedShipment".Localized();
            ShowError = true;
            return;
        }

        LeaveAtTerminalMenu();
    }

    /// <summary>
    /// Old handlers are removed first, because WeakReferenceMessenger throws when the same
    /// recipient registers twice for one message type. Each handler below also removes itself, so
    /// it runs once.
    /// </summary>
    void LeaveAtTerminalMenu()
    {
        WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalDoneMessage>(this);
        WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalStartedMessage>(this);

        WeakReferenceMessenger.Default.Send(new ToggleLeaveAtTerminalMenuMessage(Tuple.Create<string, List<Shipment>, bool?>("ItemDetail", new List<Shipment> { Item.Shipment }, true)));

        WeakReferenceMessenger.Default.Register<LeaveAtTerminalDoneMessage>(this, async (r, m) =>
        {
            // On success, the page shows "saved" after a one-second pause. After another second it
            // navigates back on the main thread. On failure only the server error text is set.
            if (m.Value)
            {
                await Util.PopModal(-1, true);
                await Task.Delay(1000);
                Message = "Common_Saved".Localized();
                await Task.Delay(1000);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    GoBack.Execute(null);
                });
            }
            else
            {
                ErrorMessage = "LeaveAtTerminal_Error_Server".Localized();
            }

            WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalDoneMessage>(this);
        });

        WeakReferenceMessenger.Default.Register<LeaveAtTerminalStartedMessage>(this, (r, m) =>
        {
            Message = "Common_Started".Localized();
            WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalStartedMessage>(this);
        });
    }

    /// <summary>
    /// Clears any pending notification for this shipment each time the page shows, and re-evaluates
    /// whether package labels can be printed.
    /// </summary>
    public void OnAppearing()
    {
        if (Item != null)
        {
            NotificationManager.CancelNotification(Item.Shipment.SHI_Id);
        }

        OnPropertyChanged(nameof(ShowPrintPackageLabels));
    }

    /// <summary>
    /// Undoes the work of LoadItemId and the constructor: the DataUpdated handler, the load
    /// callback and both messenger registrations. Exceptions during cleanup are swallowed.
    /// </summary>
    public override void Dispose(bool disposing)
    {
        try
        {
            if (disposing && !_disposed)
            {
                if (Item != null)
                {
                    Item.Shipment.DataUpdated -= DataUpdated;
                }

                SetOnLoadItem(null);

                WeakReferenceMessenger.Default.Unregister<ImageAttachmentSavedMessage>(this);
                WeakReferenceMessenger.Default.Unregister<CloseItemDetailMenuMessage>(this);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Precondition: item.NextStatus is not null. A pickup status needs the pickup permission and a
    /// delivery status needs the delivery permission; a status flagged as both needs both.
    /// </summary>
    bool CanSetNextStatusPermission(Item item)
    {
        ShipmentStatus next = item.NextStatus;

        if (next.SHS_Pickup)
        {
            if (!Storage.ManualStatusChangePickUpPermission)
            {
                return false;
            }
        }
        if (next.SHS_Delivery)
        {
            if (!Storage.ManualStatusChangeDeliveryPermission)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Opens the action page for POD entry. The mode is Delivery when no status is given or the
    /// status is delivery, Pickup for a pickup status, and None otherwise. A status flagged as both
    /// pickup and delivery gives Delivery because that test comes first.
    /// </summary>
    private Task OnAddPODCommand(int? POT_Id = null, ShipmentStatus shipmentStatus = null)
    {
        ToggleMenu.Execute(false);

        ActionPageViewModel.PageMode mode = shipmentStatus == null || shipmentStatus.SHS_Delivery ? ActionPageViewModel.PageMode.Delivery :
            shipmentStatus.SHS_Pickup ? ActionPageViewModel.PageMode.Pickup :
            ActionPageViewModel.PageMode.None;

        // A null POT_Id is sent as 0. The new-status fields are false or 0 when no status is
        // given, as on the plain POD path.
        Dictionary<string, object> navigationParameter = new()
        {
            { nameof(ItemId), ItemId },
            { nameof(ActionPageViewModel.ModeStr), mode.ToString() },
            { nameof(ActionPageViewModel.ExtraBackNav), true },
            { nameof(ActionPageViewModel.POT_Id), POT_Id ?? 0 },
            { nameof(ActionPageViewModel.NewStatusIsPickup), shipmentStatus?.SHS_Pickup ?? false },
            { nameof(ActionPageViewModel.NewStatusIsDelivery), shipmentStatus?.SHS_Delivery ?? false },
            { nameof(ActionPageViewModel.NewStatusOrder), shipmentStatus?.SHS_Order ?? 0 },
            { nameof(ActionPageViewModel.NewStatusSHSPod), shipmentStatus?.SHS_Pod ?? false },
            { nameof(ActionPageViewModel.NewStatusSHSChanges), shipmentStatus?.SHS_Changes ?? false }
        };

        return Shell.Current.GoToAsync(nameof(ActionPage), navigationParameter);
    }

    async Task OnChangesCommand()
    {
        Dictionary<string, object> navigationParameter = new()
        {
            { nameof(ItemId), ItemId },
            { nameof(ShipmentChangesViewModel.CurrentChangesMode), ShipmentChangesViewModel.ChangesMode.Shipment }
        };

        ToggleMenu.Execute(false);
        await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
    }

    /// <summary>
    /// One untitled section lists ShipmentStatuses, marking the shipment's current status. Choosing
    /// an entry runs OnStatusPickedCommand with that status, which goes through the locked-shipment
    /// check.
    /// </summary>
    Task OnSelectStatusCommand()
    {
        return PushBottomMenu("ItemDetails_Text_SelectStatus", new List<MenuListModel>
        {
            new()
            {
                MenuItems = new ObservableCollection<MenuItemModel>(ShipmentStatuses.Select(shs => new MenuItemModel
                {
                    PrimaryText = shs.SHS_Name,
                    SecondaryText = Item.NextShipment.CurrentStatus.SHS_Id == shs.SHS_Id ? "ItemDetails_Text_CurrentStatus".Localized() : "",
                    Command = OnStatusPickedCommand,
                    CommandParameter = shs
                }))
            }
        });
    }

    Task OnChildShipmentsCommand()
    {
        // Example: original shipment keys 12 and 15 give ItemIdJsonList=["12","15"] with
        // ConsignmentMode=true. Nothing happens when there are no connected shipments.
        if (ViewModel is ConsignmentViewModel vm && vm.ConnectedShipments?.Count > 0)
        {
            List<string> shipmentKeyList = vm.OriginalShipments.Select(x => x.Key.ToString()).ToList();
            string jsonStr = JsonConvert.SerializeObject(shipmentKeyList);
            return Shell.Current.GoToAsync($"{nameof(ItemsPage)}?{nameof(ItemsViewModel.ItemIdJsonList)}={jsonStr}&{nameof(ItemsViewModel.ConsignmentMode)}=true");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// ViewModel is assigned before Item. The Item setter then refreshes every binding, including
    /// those that read ViewModel. Load errors are logged and do not stop the status list and the
    /// notification clearing from running.
    /// </summary>
    public async Task LoadItemId(string itemId)
    {
        try
        {
            var _itemRequest = await DataStore.GetItemAsync(itemId);
            ViewModel = _itemRequest?.ViewModel;
            OnPropertyChanged(nameof(ShowConsignedItemsButton));
            Item = _itemRequest;

            if (Item != null)
            {
                Title = Item.Shipment.SHI_DEL_Id;

                // The callback is awaited before the shipment's DataUpdated subscription is added.
                if (_loadItemsCallback != null)
                {
                    await _loadItemsCallback(Item, EventArgs.Empty);
                }

                Item.Shipment.DataUpdated += DataUpdated;
                Item.UnRegisterFromActionPageCompletedMessage();
            }
        }
        catch (Exception e)
        {
            LogError(e);
        }

        // With no item loaded, ShipmentStatuses becomes null and id 0 is passed to the
        // notification manager.
        SetStatuses();
        NotificationManager.CancelNotification(Item?.Shipment.SHI_Id ?? 0);
    }

    void SetStatuses()
    {
        // The picker offers user-selectable, non-rejected statuses. Pickup and delivery statuses
        // appear only when the matching manual-change permission is on, the same rule
        // CanSetNextStatusPermission applies.
        ShipmentStatuses = Item?.Shipment.ShipmentStatus.ObjectItems.Where(sh => sh.SHS_UserOption && !sh.SHS_Rejected && (!sh.SHS_Pickup || Storage.ManualStatusChangePickUpPermission) && (!sh.SHS_Delivery || Storage.ManualStatusChangeDeliveryPermission)).ToList();
    }

    public void SetAttachments(bool force = false)
    {
        // Precondition: Item is loaded, since its attachments are read without a null check.
        if (_attachmentsSet && !force)
        {
            return;
        }

        _attachmentsSet = true;
        List<Attachment> attachments = Item.Shipment.ShipmentAttachment.ObjectItems.ToList();
        // && binds tighter than ||. Saved attachments (DEA_Id not 0) whose names end in .jpg,
        // .jpeg or .png are listed. An unsaved one is listed only if no saved twin exists, meaning
        // a saved name equal to its name plus one of those extensions with a comment that passes
        // Util.StringEqualsNullOrEmptry. For example, unsaved "photo1" is hidden once saved
        // "photo1.jpg" with the same comment exists.
        ImageAttachments = attachments.Where(att =>
                                             att.DEA_Id != 0 &&
                                             (att.FileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                              att.FileName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                                              att.FileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) ||
                                             (att.DEA_Id == 0
                                              && attachments.FirstOrDefault(a =>
                                                                               (a.FileName == att.FileName + ".jpg" ||
                                                                                a.FileName == att.FileName + ".jpeg" ||
                                                                                a.FileName == att.FileName + ".png") &&
                                                                               Util.StringEqualsNullOrEmptry(a.DEA_Comment, att.DEA_Comment) &&
                                                                               a.DEA_Id != 0) == null)).ToList();
        // Only saved attachments are listed as PDFs.
        PdfAttachments = attachments.Where(att => att.DEA_Id != 0 && att.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)).ToList();

        // These properties are plain lists and computed values, so each dependent binding is
        // raised by hand before AttachmentsLoadedMessage goes out.
        OnPropertyChanged(nameof(ImageAttachments));
        OnPropertyChanged(nameof(PdfAttachments));
        OnPropertyChanged(nameof(ShowAttachments));
        OnPropertyChanged(nameof(ShowImageAttachments));
        OnPropertyChanged(nameof(ShowPdfAttachments));
        OnPropertyChanged(nameof(LoadingAttachments));
        OnPropertyChanged(nameof(ImageAttachmentListHeight));
        OnPropertyChanged(nameof(PdfAttachmentListHeight));
        WeakReferenceMessenger.Default.Send(new AttachmentsLoadedMessage(true));
    }


    Task OnShareAttachment(Attachment attachment)
    {
        if (attachment == null)
        {
            WarningMessage = "Common_Error".Localized();
            return Task.CompletedTask;
        }

        // Bytes already held in memory are shared directly. Otherwise the file is shared from the
        // attachment URL built by Util.
        if (attachment.Data?.Length > 0)
        {
            return ShareManager.ImageFileFromBytes(attachment.Data, attachment.FileName);
        }

        string filepath = Util.GetShipmentAttachmentUrl(attachment);

        return ShareManager.FileFromUrl(filepath, attachment.FileName);
    }

    /// <summary>
    /// Called with no status, it uses Item.NextStatus. The chosen status is recorded and
    /// pickedPotId is cleared, so OnCloseErrorPopup knows to resume the status path. A locked
    /// shipment moving to a non-accepted status is stopped when changes are prevented, or paused
    /// behind a warning when only warned.
    /// </summary>
    async Task CheckLockedShipment(ShipmentStatus sh = null)
    {
        pickedStatus = sh == null ? Item.NextStatus : sh;
        pickedPotId = null;

        if (Item.Shipment != null && Item.Shipment.SHI_Locked && !pickedStatus.SHS_Accepted)
        {
            if (Storage.PreventChangeOnLockedShipment)
            {
                ErrorMessage = "ShipmentChanges_Text_LockedShipmentPrevented".Localized();
                await Util.PopModal(1);
                ShowError = true;
                return;
            }

            if (Storage.ShowLockedShipmentWarning)
            {
                ErrorMessage = "ShipmentChanges_Text_LockedShipmentWarning".Localized();
                await Util.PopModal(1);
                ShowError = true;
                return;
            }
        }

        await OnStatusChangePicked(pickedStatus);
    }

    /// <summary>
    /// The POD variant of the check records the POT id and clears pickedStatus. It judges the lock
    /// against Item.NextStatus, treating a null status as not accepted.
    /// </summary>
    async Task CheckLockedShipment(int? POT_Id)
    {
        pickedPotId = POT_Id;
        pickedStatus = null;

        if (Item.Shipment != null && Item.Shipment.SHI_Locked && Item.NextStatus?.SHS_Accepted != true)
        {
            if (Storage.PreventChangeOnLockedShipment)
            {
                ErrorMessage = "ShipmentChanges_Text_LockedShipmentPrevented".Localized();
                ShowError = true;
                return;
            }

            if (Storage.ShowLockedShipmentWarning)
            {
                ErrorMessage = "ShipmentChanges_Text_LockedShipmentWarning".Localized();
                ShowError = true;
                return;
            }
        }

        await OnAddPODCommand(POT_Id);
    }

    /// <summary>
    /// Shared between the two CheckLockedShipment overloads and OnCloseErrorPopup. Each check sets
    /// one and clears the other.
    /// </summary>
    ShipmentStatus pickedStatus;
    int? pickedPotId;

    /// <summary>
    /// The popup is identified by comparing its localized text. A prevented change does nothing
    /// more, a locked warning resumes whichever path was recorded, and the terminal warning opens
    /// the leave-at-terminal menu. Any other error text is ignored.
    /// </summary>
    async Task OnCloseErrorPopup()
    {
        if (ErrorMessage == "ShipmentChanges_Text_LockedShipmentPrevented".Localized())
        {
            return;
        }
        else if (ErrorMessage == "ShipmentChanges_Text_LockedShipmentWarning".Localized())
        {
            if (pickedStatus != null)
            {
                await OnStatusChangePicked(pickedStatus);
            }
            else
            {
                await OnAddPODCommand(pickedPotId);
            }
        }
        else if (ErrorMessage == "LeaveAtTerminal_Warning_LockedShipment".Localized())
        {
            LeaveAtTerminalMenu();
        }
    }

    async Task OnStatusChangePicked(ShipmentStatus sh)
    {
        // The status work runs in the completion callback of the modal pop.
        await Util.PopModal(1, completeFunc: async () =>
        {
            if (Util.GetShouldGoToPOD(sh, Item.Shipment, Storage.ProofOfDeliveryPermission, Storage.ShowPodOnlyAtFinalDelivery))
            {
                // A second Register for the same recipient would throw, and a handler left from a
                // POD page that was left unsaved holds that call's status, so it is dropped first.
                // The status is set only when the POD page reports a save, not when the POD page
                // is opened.
                WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
                WeakReferenceMessenger.Default.Register<PodSavedMessage>(this, (r, m) =>
                {
                    Item.SetStatus.Execute(sh);
                    WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
                });

                await OnAddPODCommand(shipmentStatus: sh);
            }
            else
            {
                // Item.SetStatus must be an AsyncRelayCommand<ShipmentStatus> for this cast.
                // Awaiting it lets the refresh below see the new status.
                await ((AsyncRelayCommand<ShipmentStatus>)Item.SetStatus).ExecuteAsync(sh);
            }

            ToggleMenu.Execute(false);
            RefreshOnStatusChange();
        });
    }

    /// <summary>
    /// A revoked status is confirmed instead of changed, and the page goes back one level.
    /// </summary>
    Task OnSetNextStatus()
    {
        if (Item?.NextShipment?.StatusRevoked == true)
        {
            Item.ConfirmRevoked.Execute(0);
            return Shell.Current.GoToAsync("..", true);
        }

        // With no argument this resolves to the ShipmentStatus overload, since the int? overload
        // has no default. The next status is then used.
        return CheckLockedShipment();
    }

    /// <summary>
    /// Re-raises every property that depends on the current or next status, and sends
    /// MapAutoZoomEnabledMessage with null.
    /// </summary>
    void RefreshOnStatusChange()
    {
        WeakReferenceMessenger.Default.Send(new MapAutoZoomEnabledMessage(null));
        OnPropertyChanged(nameof(NextStatusColor));
        OnPropertyChanged(nameof(NextStatusText));
        OnPropertyChanged(nameof(CanSetNextStatus));
        OnPropertyChanged(nameof(Revoked));
        OnPropertyChanged(nameof(PickStatusPermission));
        OnPropertyChanged(nameof(RejectPermission));
        OnPropertyChanged(nameof(ProofOfDeliveryPermission));
    }

    internal void SetOnLoadItem(Func<object, object, Task> value)
    {
        _loadItemsCallback = value;
    }

    /// <summary>
    /// iOS gets 20 units of bottom padding. The modal is pushed on the main thread because commands
    /// may run elsewhere.
    /// </summary>
    Task PushBottomMenu(string terminologyKey, List<MenuListModel> content)
    {
        int bottomPaddingAmount = DeviceInfo.Platform == DevicePlatform.iOS ? 20 : 0;
        return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.Navigation.PushModalAsync(new BottomMenuPage(new BottomMenuViewModel(content, terminologyKey.Localized(), bottomPaddingAmount: bottomPaddingAmount)));
            });
    }

    /// <summary>
    /// When there is nothing to edit and the primary create action is the only one offered, the
    /// create command runs directly and no menu opens. Otherwise an untitled section with up to two
    /// create actions comes first, followed by a titled section of existing entries when there are
    /// any.
    /// </summary>
    Task GetChangesBasedMenu(bool isEmpty, ICommand createCommand, string createTermKey, bool showCreate, ObservableCollection<MenuItemModel> items, string editTermKey, string titleTermKey,
        ICommand createCommand2 = null, string createTermKey2 = null, bool showCreate2 = false)
    {
        if (isEmpty && showCreate && !showCreate2)
        {
            createCommand.Execute(null);
            return Task.CompletedTask;
        }

        List<MenuListModel> center = [];

        ObservableCollection<MenuItemModel> topList = [];

        if (showCreate)
        {
            topList.Add(new()
            {
                PrimaryText = createTermKey.Localized(),
                Command = createCommand
            });
        }
        if (showCreate2)
        {
            topList.Add(new()
            {
                PrimaryText = createTermKey2.Localized(),
                Command = createCommand2
            });
        }
        if (topList.Count > 0)
        {
            center.Add(new()
            {
                MenuItems = topList
            });
        }

        if (items.Count > 0)
        {
            center.Add(new()
            {
                Title = editTermKey.Localized(),
                MenuItems = items
            });
        }

        return PushBottomMenu(titleTermKey, center);
    }

    Task OnOpenPackageMenu()
    {
        // Revoked packages are left out of the edit list. The empty test below counts all packages
        // and also requires scanning to be off, so a second create option is never skipped.
        ObservableCollection<MenuItemModel> items = new(ViewModel.Shipment.ShipmentPackage.Where(package => !package.SPA_Revoked).Select(package => new MenuItemModel()
        {
            PrimaryText = GetPackageListDetails(package),
            Command = new AsyncRelayCommand(async () => await OnOpenChangePackage(package.SPA_Id)),
            PrimaryTextLineBreak = LineBreakMode.WordWrap
        }));

        return GetChangesBasedMenu(
            !Item.Shipment.ShipmentPackage.Any() && !AddPackageByScanningEnabled,
            OpenCreatePackage,
            "ItemDetails_Text_CreatePackage",
            Storage.AddNewPackagePermission,
            items,
            "ItemDetails_Text_ChangePackages",
            "ItemDetails_Text_Packages",
            OpenAddPackageByScanning,
            "ItemDetails_Text_CreatePackageWithScanner",
            AddPackageByScanningEnabled);
    }

    /// <summary>
    /// The separators are in a capture group, so Regex.Split keeps them as tokens. For example,
    /// "SPA_PackageId, SPA_Weight" splits into "SPA_PackageId", ", " and "SPA_Weight", and becomes
    /// "PKG1, 12.50". Tokens that match no property name are copied as they are, and decimal fields
    /// get two decimals.
    /// </summary>
    public string GetPackageListDetails(ShipmentPackage package)
    {
        var str = StorageManager.Instance.SPA_ListDetails;
        var splitStr = Regex.Split(str, @"([ ,.;:]+)");

        if (string.IsNullOrWhiteSpace(str) || splitStr != null && splitStr.Length < 1)
        {
            return package.SPA_PackageId ?? "";
        }

        var result = "";
        foreach (var prop in splitStr)
        {
            switch (prop)
            {
                case nameof(package.SPA_Quantity):
                    result += package.SPA_Quantity;
                    break;
                case nameof(package.SPA_Weight):
                    result += package.SPA_Weight.ToString("f2");
                    break;
                case nameof(package.SPA_Volume):
                    result += package.SPA_Volume.ToString("f2");
                    break;
                case nameof(package.SPA_Height):
                    result += package.SPA_Height.ToString("f2");
                    break;
                case nameof(package.SPA_LoadMeter):
                    result += package.SPA_LoadMeter.ToString("f2");
                    break;
                case nameof(package.SPA_GoodsType):
                    result += package.SPA_GoodsType;
                    break;
                case nameof(package.SPA_PackageId):
                    result += package.SPA_PackageId;
                    break;
                case nameof(package.SPA_Area):
                    result += package.SPA_Area.ToString("f2");
                    break;
                case nameof(package.SPA_Text):
                    result += package.SPA_Text;
                    break;
                case nameof(package.SPA_Width):
                    result += package.SPA_Width.ToString("f2");
                    break;
                case nameof(package.SPA_Depth):
                    result += package.SPA_Depth.ToString("f2");
                    break;
                case nameof(package.SPA_ExtraId1):
                    result += package.SPA_ExtraId1;
                    break;
                case nameof(package.SPA_ExtraId2):
                    result += package.SPA_ExtraId2;
                    break;
                case nameof(package.SPA_ExtraId3):
                    result += package.SPA_ExtraId3;
                    break;
                case nameof(package.SPA_ExtraId4):
                    result += package.SPA_ExtraId4;
                    break;
                case nameof(package.SPA_ExtraId5):
                    result += package.SPA_ExtraId5;
                    break;
                case nameof(package.SPA_ExtraDimension1):
                    result += package.SPA_ExtraDimension1.ToString("f2");
                    break;
                case nameof(package.SPA_ExtraDimension2):
                    result += package.SPA_ExtraDimension2.ToString("f2");
                    break;
                case nameof(package.SPA_ExtraDimension3):
                    result += package.SPA_ExtraDimension3.ToString("f2");
                    break;
                case nameof(package.SPA_ExtraDimension4):
                    result += package.SPA_ExtraDimension4.ToString("f2");
                    break;
                case nameof(package.SPA_ExtraDimension5):
                    result += package.SPA_ExtraDimension5.ToString("f2");
                    break;
                case nameof(package.SPA_PackageType):
                    result += package.SPA_PackageType;
                    break;
                default:
                    result += prop;
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Only active price items are listed. The create permission comes from the server setting,
    /// which defaults to true, rather than from Storage.
    /// </summary>
    Task OnOpenPriceItemMenu()
    {
        ObservableCollection<MenuItemModel> items = new(ViewModel.Shipment.ShipmentPriceItem.Where(priceItem => priceItem.SPI_Active).Select(priceItem => new MenuItemModel()
        {
            PrimaryText = priceItem.SPI_Name + " - " + priceItem.SPI_Code,
            SecondaryText = priceItem.SPI_Descr,
            Command = new AsyncRelayCommand(async () => await OnOpenChangePriceItem(priceItem.SPI_Id))
        }));

        return GetChangesBasedMenu(
            !items.Any(),
            OpenCreatePriceItem,
            "ItemDetails_Text_CreatePriceItem",
            ServerProxy.DataContainer.GetSetting("AddNewPriceItemPermission", true),
            items,
            "ItemDetails_Text_ChangePriceItems",
            "ItemDetails_Text_PriceItems");
    }

    Task OnOpenDamageMenu()
    {
        // Creating needs the server setting (default true) and at least one default damage type
        // available on the device.
        var createEnabled = ServerProxy.DataContainer.GetSetting("AddNewDamagePermission", true)
            && ServerProxy?.DataContainer?.DefaultDamageTypes?.Count(x => x.DAT_AvailableInMobileDevice) > 0;

        ObservableCollection<MenuItemModel> items = new(ViewModel.Shipment.ShipmentDamage.Where(damage => damage.DAM_Active && damage.DAM_DAT_AvailableInMobile).Select(damage => new MenuItemModel()
        {
            PrimaryText = damage.DAT_Type(ServerProxy.DataContainer),
            SecondaryText = damage.DAM_Comment,
            Command = new AsyncRelayCommand(async () => await OnOpenChangeDamage(damage.DAM_Id))
        }));

        return GetChangesBasedMenu(
            !Item.Shipment.ShipmentDamage.Any(x => x.DAM_Active && x.DAM_DAT_AvailableInMobile),
            OpenCreateDamage,
            "ItemDetails_Text_CreateDeviation",
            createEnabled,
            items,
            "ItemDetails_Text_InspectDeviation",
            "ItemDetails_Text_Deviations");
    }

    /// <summary>
    /// The third line reads "start / end", with "-" for a missing start, for example "- / 4".
    /// Inactive loose items open read-only.
    /// </summary>
    Task OnOpenLooseItemMenu()
    {
        ObservableCollection<MenuItemModel> items = new(ViewModel.Shipment.ShipmentLooseItem.Select(looseItem => new MenuItemModel()
        {
            PrimaryText = looseItem.LIT_Type(ServerProxy.DataContainer),
            SecondaryText = looseItem.LIT_Descr,
            TertiaryText = (looseItem.DLB_StartingQuantity?.ToString() ?? "-") + " / " + looseItem.DLB_EndingQuantity.ToString(),
            Command = new AsyncRelayCommand(async () => await OnOpenLooseItem(looseItem.DLB_Id, !looseItem.DLB_Active))
        }));

        // Create is offered only while some loose item type is not yet on the shipment, so each
        // type appears at most once. For example, with types A and B and only A present, create
        // stays available.
        return GetChangesBasedMenu(
            !Item.Shipment.ShipmentLooseItem.Any(),
            CreateLooseItem,
            "ShipmentChange_Text_CreateLooseItem",
            ServerProxy?.DataContainer?.LooseItemTypes?.Any(x => Item.Shipment.ShipmentLooseItem.FirstOrDefault(y => y.DLB_LIT_Id == x.LIT_Id) == null) == true,
            items,
            "ShipmentChange_Text_ChangeLooseItem",
            "ShipmentChange_Text_LooseItems");
    }

    /// <summary>
    /// Pops the bottom menu, then closes the page menu and navigates. Extra parameters are added
    /// with TryAdd, so they cannot replace ItemId or the mode.
    /// </summary>
    Task GetOnOpenChangesPage(ShipmentChangesViewModel.ChangesMode mode, List<(string, object)> parameterList = null)
    {
        return Util.PopModal(1, false, async () =>
        {
            MenuOpen = false;
            Dictionary<string, object> navigationParameter = new()
            {
                { nameof(ItemId), ItemId },
                { nameof(ShipmentChangesViewModel.CurrentChangesMode), mode }
            };
            parameterList?.ForEach(parameter => navigationParameter.TryAdd(parameter.Item1, parameter.Item2));
            await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), navigationParameter);
        });
    }

    /// <summary>
    /// An id of 0 opens the page for a new package. The same holds for price items, damages and
    /// loose items below.
    /// </summary>
    Task OnOpenChangePackage(int SPA_Id)
    {
        return GetOnOpenChangesPage(ShipmentChangesViewModel.ChangesMode.Package, [(nameof(ShipmentPackage.SPA_Id), SPA_Id)]);
    }

    async Task OnOpenAddPackageByScanning()
    {
        await Util.PopModal(1, false, async () =>
        {
            Dictionary<string, object> navigationParameter = new()
            {
                { nameof(ItemId), ItemId },
            };

            MenuOpen = false;
            await Shell.Current.GoToAsync(nameof(AddPackageByScanningPage), navigationParameter);
        });
    }

    Task OnOpenChangePriceItem(int SPI_Id)
    {
        return GetOnOpenChangesPage(ShipmentChangesViewModel.ChangesMode.PriceItem, [(nameof(ShipmentPriceItem.SPI_Id), SPI_Id)]);
    }

    Task OnOpenChangeDamage(int DAM_Id)
    {
        // An existing damage (id above 0) opens read-only.
        return GetOnOpenChangesPage(ShipmentChangesViewModel.ChangesMode.Damage, [
            (nameof(ShipmentDamage.DAM_Id), DAM_Id),
            (nameof(ShipmentChangesViewModel.ReadOnly), DAM_Id > 0)
        ]);
    }

    /// <summary>
    /// An existing loose item keeps its type fixed. A new one must have both a starting and an
    /// ending quantity.
    /// </summary>
    Task OnOpenLooseItem(int DLB_Id, bool inactive = false)
    {
        List<(string, object)> parameterList =
        [
            (nameof(LooseItem.DLB_Id), DLB_Id),
            (nameof(ShipmentChangesViewModel.ReadOnly), inactive),
        ];

        if (DLB_Id > 0)
        {
            parameterList.Add((nameof(ShipmentChangesViewModel.ReadOnlyFields), new List<ShipmentChangeValue.CET_ChangeElementType>()
            {
                ShipmentChangeValue.CET_ChangeElementType.DLB_LIT_Id
            }));
        }

        if (DLB_Id == 0)
        {
            parameterList.Add((nameof(ShipmentChangesViewModel.AdditionalRequiredCET), new List<ShipmentChangeValue.CET_ChangeElementType>()
            {
                ShipmentChangeValue.CET_ChangeElementType.DLB_StartingQuantity,
                ShipmentChangeValue.CET_ChangeElementType.DLB_EndingQuantity
            }));
        }

        return GetOnOpenChangesPage(ShipmentChangesViewModel.ChangesMode.LooseItem, parameterList);
    }

    Task OnCreateAddService()
    {
        return GetOnOpenChangesPage(ShipmentChangesViewModel.ChangesMode.AddService);
    }

    /// <summary>
    /// Walks the list that the items page shows in its current view mode, using only Item entries.
    /// Any other view mode leaves the list empty, and with fewer than two items nothing happens.
    /// </summary>
    async Task SwitchShipment(bool next)
    {
        var listViewModel = ItemsViewModel.StaticItemsViewModel;
        var items = new List<object>();

        switch (listViewModel.CurrentShipmentViewMode)
        {
            case ItemsViewModel.ShipmentViewMode.Default:
            case ItemsViewModel.ShipmentViewMode.Done:
                items = listViewModel.Items.ToList();
                break;
            case ItemsViewModel.ShipmentViewMode.New:
                items = listViewModel.NewItems.ToList();
                break;
            case ItemsViewModel.ShipmentViewMode.Revoked:
                items = listViewModel.RevokedItems.ToList();
                break;
        }

        var list = items.Where(x => x is Item).ToList();

        if (list == null || list.Count < 2)
        {
            return;
        }

        int index = list.FindIndex(x => (x as Item)?.Shipment.SHI_Id == Item.Shipment.SHI_Id);

        if (index < 0)
        {
            return;
        }

        // Moves wrap around: with 3 items, next from index 2 goes to 0 and previous from index 0
        // goes to 2.
        if (next)
        {
            index++;

            if (index >= list.Count)
            {
                index = 0;
            }
        }
        else
        {
            index--;

            if (index < 0)
            {
                index = list.Count - 1;
            }
        }

        var nextItem = list[index] as Item;
        // The current page is captured before navigating and removed afterwards, so switching
        // repeatedly replaces the detail page instead of stacking it.
        var currentPage = Shell.Current.Navigation.NavigationStack.LastOrDefault();

        await Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?{nameof(ItemId)}={nextItem.Id}");

        Shell.Current.Navigation.RemovePage(currentPage);
    }

    private void OnImageAttachmentSaved(object r, ImageAttachmentSavedMessage m)
    {
        // Reacts only to shipment-kind image saves for this item. Those reload the attachment
        // lists even if they were already set.
        if (m != null && m.Value.Item2 == ImageAttachment.Kind.Shipment)
        {
            if (m.Value.Item1 == Item?.Id)
            {
                SetAttachments(true);
            }
        }
    }
}
