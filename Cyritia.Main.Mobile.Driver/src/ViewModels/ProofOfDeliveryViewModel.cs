/*
 * Drives the proof-of-delivery part of the driver's action page. It holds the chosen POD type and
 * sub type, name, signature, remark, comment, image, package count and delay reason, judges
 * whether they are complete, and on save turns them into a ShipmentPod copied onto each item's
 * shipment, plus delay changes and time failure explanations. It is wired through
 * WeakReferenceMessenger: incoming messages set the page mode, scan source, target status, delayed
 * shipment ids, name and delay reason, and outgoing messages announce the selected type, its
 * pickup or delivery effect and the save. The type list is built in stages: PreloadPODTypes fills
 * all active main types, ReloadPODTypes filters them, LoadPODTypes picks a selection and the
 * SelectedPodType setter fills sub types. Property setters mark the component dirty and call
 * Refresh, which re-raises the derived flags and colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Newtonsoft.Json;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.SyncData;
using Application = Microsoft.Maui.Controls.Application;
using Timer = System.Timers.Timer;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using ShipmentPod = Cyritia.Main.Mobile.Driver.DataMobile.ShipmentPod;
using ShipmentPackagePod = Cyritia.Main.Mobile.Driver.DataMobile.ShipmentPackagePod;
using ShipmentChange = Cyritia.Main.Mobile.Driver.DataMobile.ShipmentChange;
using TimeFailureExplanation = Cyritia.Main.Mobile.Driver.DataMobile.TimeFailureExplanation;
using ShipmentStatus = Cyritia.Main.Mobile.SyncData.ShipmentStatus;
using TimeFailureReason = Cyritia.Main.Mobile.SyncData.TimeFailureReason;

namespace Cyritia.Main.Mobile.Driver.ViewModels;
public partial class ProofOfDeliveryViewModel : ActionComponentViewModel
{
    /// <summary>
    /// Each read builds a new command that serializes the item ids and navigates to the signature
    /// page.
    /// </summary>
    public ICommand AddSignature => new AsyncRelayCommand(OnAddSignatureCommand);

    /// <summary>
    /// Stays null until Init runs; IsScanning treats null as false, so scanning cannot be turned on
    /// before then.
    /// </summary>
    private bool? _canScan = null;
    private bool _isScanning = false;

    public bool IsScanning
    {
        // Reports true only when the user toggled scanning on and Init found that camera scanning
        // is possible.
        get => (_isScanning && (_canScan ?? false));
        // Also raises ScanButtonColor, because the button color is derived from this flag.
        set => SetProperty(ref _isScanning, value, () => OnPropertyChanged(nameof(ScanButtonColor)), nameof(IsScanning), true);
    }

    public Color ScanButtonColor
    {
        get
        {
            // A device with a hardware scanner always gets the green color, even when camera
            // scanning is off.
            if (IsScanning || HardwareManager.HasScanner)
            {
                return (Color)Application.Current?.Resources["CyritiaGreenTransparent"];
            }
            else
            {
                return (Color)Application.Current?.Resources["CyritiaRed"];
            }
        }
    }
    /// <summary>
    /// The first argument says the comment is required and the second says one has been typed, so
    /// the background shows whether a required comment is still missing.
    /// </summary>
    public Color ScanCommentBackground => CoreFunctionality.Util.GetActionComponentHighlightColor(CommentRequired, !string.IsNullOrWhiteSpace(Comment));

    private string _subOverride;

    public ICommand ToggleScanning => new Command(() => IsScanning = !IsScanning);
    public ICommand ClearScanComment => new Command(OnClearScanComment);
    public ICommand ClearPackageCountCommand => new Command(OnClearPackageCountCommand);
    /// <summary>
    /// The bool parameter picks the direction: true adds one package, false removes one.
    /// </summary>
    public ICommand ModifyPackageCountCommand => new Command<bool>((positive) => OnModifyPackageCountCommand(positive ? 1 : -1));

    /// <summary>
    /// Rebuilt on every read, and holds only reasons that are active and marked as available on
    /// mobile devices.
    /// </summary>
    public List<TimeFailureReason> DelayReasons => Storage.DataContainer.TimeFailureReasons.Where(tfr => tfr.TFR_Active && tfr.TFR_AvailableInMobileDevice).ToList();


    public int NormalCanvasHeight { get; set; }
    public int NormalCanvasWidth { get; set; }
    public int CanvasDiff { get; set; }

    public ProofOfDeliveryViewModel() : base()
    {
        // Sets AlwaysShow from the base class to true for this component.
        AlwaysShow = true;

        OnSave = new AsyncRelayCommand(OnSaveCommand);

        // Fills the type list straight away, so the picker has entries before any load message
        // arrives.
        PreloadPODTypes();

        // WeakReferenceMessenger throws when the same recipient registers twice for one message
        // type, so this registration checks first.
        if (!WeakReferenceMessenger.Default.IsRegistered<LoadActionPageViewModelMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<LoadActionPageViewModelMessage>(this, (r, m) =>
            {
                // The status order and POD flag are set first, because ReloadPODTypes,
                // IsBeforePickup and LoadPODTypes read them.
                NewStatusOrder = m.Value.NewStatusOrder;
                NewStatusSHSPod = m.Value.NewStatusSHSPod;
                // Refilling from the full list before ReloadPODTypes keeps an earlier filter from
                // shrinking the list further on each message.
                PreloadPODTypes();
                ReloadPODTypes();
                OnItemsLoaded();

                // Set last, so the POT_Id setter picks the type from the final filtered list.
                POT_Id = m.Value.POT_Id;
            });
        }

        // Hooks OnItemsLoaded into the base class callback; Dispose sets it back to null.
        OnLoadedItems = OnItemsLoaded;

        WeakReferenceMessenger.Default.Register<LoadScanSourceDataMessage>(this, (r, m) =>
        {
            ScanSource = m.Value;

            // A lock flag from the scan source takes priority over the customer's flag in
            // PodLockMainPodType.
            _podLockMainPodType = m.Value.PodLockMainPodType;

            if (OptionalPODOnArrival)
            {
                // With optional POD on arrival, nothing is preselected, and Validate accepts
                // saving without a type.
                POT_Id = 0;
                SelectedPodType = null;
            }
            else
            {
                // With forced POD and a scan-source default of, say, 5, POT_Id becomes 5;
                // otherwise it keeps the current selection's id, and 0 when there is none.
                POT_Id = ((ForcePODOnArrival && (m.Value.PodCustomerDefaultPodType ?? 0) > 0) ? (m.Value.PodCustomerDefaultPodType ?? 0) : SelectedPodType?.XXX_Id ?? 0);
            }

            Refresh();
        });

        WeakReferenceMessenger.Default.Register<LoadDelayedSHIIdsMessage>(this, (r, m) =>
        {
            // Ids are appended, so they build up across messages; this class never clears the
            // list.
            Delayed_SHI_Ids.AddRange(m.Value);

            OnPropertyChanged(nameof(Delayed_SHI_Ids));
            OnPropertyChanged(nameof(PodDelayReasonVisible));
        });

        WeakReferenceMessenger.Default.Register<ActionPageModeMessage>(this, (r, m) =>
        {
            Mode = m.Value;

            // In scan modes the type selection is made again, after ActionPageModeMessage has set
            // Mode.
            if (IsScan)
            {
                _subOverride = "Scan";
                LoadPODTypes();
            }
            
            if(Mode == ActionPageViewModel.PageMode.Pickup || Mode == ActionPageViewModel.PageMode.ScanPickup)
            {
                // Clearing the selection runs the SelectedPodType setter, which sets IsRequired
                // from the forced flags, so IsRequired and IsDirty are reset after it.
                SelectedPodType = null;
                IsRequired = false;
                IsDirty = false;

                Refresh();
            }
        });

        WeakReferenceMessenger.Default.Register<SendPODNameMessage>(this, (r, m) =>
        {
            Name = m.Value;
        });

        WeakReferenceMessenger.Default.Register<SelectDelayReasonMessage>(this, (r, m) =>
        {
            TFR_Id = m.Value;
        });

        WeakReferenceMessenger.Default.Send(new LoadedActionComponentMessage(this));
    }

    public override async Task Init()
    {
        // The && short-circuits, so camera permission is only asked for on devices without a
        // hardware scanner.
        _canScan = !HardwareManager.HasScanner && await Util.GrantMe(new Permissions.Camera());

        await base.Init();
    }

    public override void Dispose(bool disposing)
    {
        // Cleared before base disposal so the base class no longer holds a link to this method.
        OnLoadedItems = null;

        base.Dispose(disposing);
    }

    public void OnClearScanComment()
    {
        // Assigning through the property runs its setter, which calls Refresh so CommentRequired
        // and ScanCommentBackground update.
        Comment = "";
        OnPropertyChanged(Comment);
    }

    public void OnClearPackageCountCommand()
    {
        // Null passes the PackageCount setter checks and means that no count was entered.
        PackageCount = null;
    }

    public void OnModifyPackageCountCommand(int mod)
    {
        // Worked cases: "3" with mod -1 gives "2"; an empty count with +1 gives "1"; an empty
        // count with -1 gives "-1", which the setter turns into null; "0" with -1 also ends as
        // null.
        object currentCount = Util.ConvertValueToType(PackageCount, typeof(int?));
        if (int.TryParse(currentCount?.ToString(), out int count))
        {
            PackageCount = (count + mod).ToString();
            return;
        }
        PackageCount = mod.ToString();
    }

    /// <summary>
    /// Runs each time items are loaded. It sets the default selection, shows an early-pickup
    /// warning in pickup mode and, in delivery mode, collects the delayed items and prefills a
    /// delay reason they share.
    /// </summary>
    private void OnItemsLoaded()
    {
        ReloadPODTypes();

        int? defaultPOT = Items?.FirstOrDefault()?.Shipment.SHI_CustomerDefaultPOT;
        // The customer's default type replaces only a missing, default or zero-id selection, so a
        // type the user picked stays, and pickup modes never use the customer default.
        if(defaultPOT != null && defaultPOT > 0 && (SelectedPodType == null || SelectedPodType?.DPT_Default == true || SelectedPodType?.DPT_Id == 0) && Mode != ActionPageViewModel.PageMode.Pickup && Mode != ActionPageViewModel.PageMode.ScanPickup)
        {
            LoadPODTypes((int)defaultPOT);
        }
        else
        {
            LoadPODTypes();
        }

        if (Mode == ActionPageViewModel.PageMode.Pickup)
        {
            List<Models.Item> items = new List<Models.Item>();
            items.AddRange(Items.Where(item => Util.ShouldWarnEarlyPickup(item.Shipment, true, ServerProxy.AdjustedTime)));

            if (items.Count > 0)
            {
                // Only the first item that needs a warning supplies the earliest pickup time shown
                // in the message.
                WeakReferenceMessenger.Default.Send(new ShowEarlyPickupWarningMessage(items[0].Shipment.SHI_EarliestPickUpDateTime.ToString("g")));
            }
        }

        if(Mode == ActionPageViewModel.PageMode.Delivery)
        {
            DelayedItems.Clear();
            DelayedItems.AddRange(Items.Where(item =>
            {
                // Only delivery or consignment shipments whose next status is a delivery status
                // are candidates.
                if (new int[] { (int)Shipment.ShipmentTypes.Delivery, (int)Shipment.ShipmentTypes.Consignment }.Contains((int)(item.Shipment?.ShipmentType ?? 0)) && (item.Shipment?.NextStatus?.SHS_Delivery ?? false))
                {
                    // Only an explicit false flag excludes the item; a null customer or null flag
                    // still goes on to the delay check.
                    if(item.Customer?.CUS_CustomerForceDelayReasonOnDelay == false) 
                    {
                        return false;
                    }
                    return Util.IsShipmentDelayed(item.Shipment, ServerProxy.AdjustedTime);
                }
                return false;
            }));

            // Worked case: stored reasons 4, 4 and 0 give [4], so 4 is prefilled; reasons 4 and 7
            // give two entries, which hides the delay reason picker through _forceNoDelayReason.
            List<int> delayReason = DelayedItems.Select(item => item.Shipment.SHI_TFR_Id).Distinct().Where(id => id != 0).ToList();

            if (delayReason.Count == 1)
            {
                TFR_Id = delayReason.First();

                List<string> delayCommentList = DelayedItems.Select(item => item.Shipment.SHI_TimeFailureComment).Distinct().Where(comment => !string.IsNullOrWhiteSpace(comment)).ToList();
                // The comment is prefilled only when every non-blank stored comment is the same;
                // differing comments also hide the picker.
                if(delayCommentList.Count == 1)
                {
                    DelayComment = delayCommentList.First();
                }
                else if(delayCommentList.Count > 1)
                {
                    _forceNoDelayReason = true;
                }
            }
            else if(delayReason.Count > 1)
            {
                _forceNoDelayReason = true;
            }
        }

        OnPropertyChanged(nameof(DelayedItems));
        OnPropertyChanged(nameof(PodDelayReasonVisible));
        OnPropertyChanged(nameof(PodLockMainPodType));
    }

    /// <summary>
    /// With a target status, compares its order to a pickup status of the first shipment: with
    /// pickup orders 10, 20 and 30 the first is skipped, so 20 is used, and target 15 gives true
    /// while 25 gives false. Without pickup statuses the result is false.
    /// </summary>
    private bool IsBeforePickup()
    {
        //Check not only if Shipment is currently beforePickup, but also which status user is asking for.
        ShipmentStatus? nextSts = Items.FirstOrDefault()?.Shipment.ShipmentStatus?.Where(sts => sts.SHS_Pickup).Skip( Items.FirstOrDefault()?.Shipment.ShipmentStatus?.Count(sts => sts.SHS_Pickup) == 3 ? 1 : 0).FirstOrDefault();
        if (NewStatusOrder == 0)
        {
            return Items.FirstOrDefault()?.Shipment.IsBeforePickup ?? false;
        }
        return NewStatusOrder <= (nextSts?.SHS_Order) && nextSts?.SHS_Order != null;
    }

    /// <summary>
    /// Keeps only active main types, meaning those without a parent type, and resets the list
    /// first.
    /// </summary>
    private void PreloadPODTypes()
    {
        PodTypes.Clear();

        ServerProxy.DataContainer.DefaultPodTypes
            .Where(dpt => dpt.DPT_Active && dpt.DPT_DPT_Id_Main == 0)
            .Select(dpt => new Models.DefaultPodType(dpt))
            .ForEach(PodTypes.Add);
    }

    private void ReloadPODTypes()
    {
        int defaultPOT = Items?.FirstOrDefault()?.Shipment.SHI_CustomerDefaultPOT ?? 0;

        // When the customer locks the main type and has a default, only that one type is kept.
        bool hasLockedDefaultPOT = (PodLockMainPodType ?? false) && defaultPOT > 0;

        // Filtered into a separate list before the Clear below, because clearing first would empty
        // the sequence being read; IsBeforePickup runs once for each type.
        List<Models.DefaultPodType> allowedPodTypes = PodTypes
            .Where(pod => !hasLockedDefaultPOT || defaultPOT == pod.DPT_Id)
            .Where(pod => IsBeforePickup() ? pod.DPT_AllowBeforePickup : pod.DPT_AllowAfterPickup)
            .ToList();

        PodTypes.Clear();
        foreach (var pod in allowedPodTypes)
        {
            PodTypes.Add(pod);
        }
    }

    /// <summary>
    /// With defaultPot 0 the type flagged Default is chosen. A value such as 7 chooses the type
    /// with DPT_Id 7, and the first active type is the fallback when neither is found.
    /// </summary>
    public void LoadPODTypes(int? defaultPot = 0)
    {
        // When neither the arrival rule nor the target status needs a POD, the first entry is
        // taken, whatever it is.
        if (!ForcePODOnArrival && !NewStatusSHSPod)
        {
            SelectedPodType = PodTypes.FirstOrDefault();
        }
        else
        {
            SelectedPodType = (Mode == ActionPageViewModel.PageMode.Pickup || Mode == ActionPageViewModel.PageMode.ScanPickup) ? PodTypes.FirstOrDefault(pod => pod.DPT_Active) : (PodTypes.FirstOrDefault(pot => defaultPot > 0 ? pot.DPT_Id == defaultPot : pot.Default) ?? PodTypes.FirstOrDefault(pod => pod.DPT_Active));
        }
        
        OnPropertyChanged(nameof(PodLockMainPodType));
    }

    /// <summary>
    /// Loads the active child types of the given main type that are allowed for the pickup stage,
    /// and selects the first one, or null when there are none.
    /// </summary>
    private void LoadSubPODTypes(int DPT_Id)
    {
        SubPodTypes.Clear();

        ServerProxy.DataContainer.DefaultPodTypes
            .Where(dpt => dpt.DPT_Active && dpt.DPT_DPT_Id_Main == DPT_Id)
            .Where(dpt => IsBeforePickup() ? dpt.DPT_AllowBeforePickup : dpt.DPT_AllowAfterPickup)
            .Select(dpt => new Models.DefaultPodType(dpt))
            .ForEach(SubPodTypes.Add);

        SelectedSubPodType = SubPodTypes.FirstOrDefault();
    }

    /// <summary>
    /// Returns true when the component may be saved. The checks run in a set order, so the early
    /// returns for missing or placeholder types come before any field checks.
    /// </summary>
    protected override bool Validate()
    {

        // Without POD permission, the form passes unless a visible delay reason or its comment is
        // still missing; in that case the checks below continue.
        if (!ProofOfDeliveryPermission)
        {
            if (!PodDelayReasonVisible || (PodDelayReasonVisible && TFR_Id > 0 && !string.IsNullOrWhiteSpace(DelayComment)))
            {
                return true;
            }
        }

        if (OptionalPODOnArrival)
        {
            if (SelectedPodType == null || SelectedPodType?.XXX_Id <= 0)
            {
                return true;
            }
        }

        if (ForcePODOnArrival || NewStatusSHSPod)
        {
            if (SelectedPodType == null || SelectedPodType?.XXX_Id <= 0)
            {
                return false;
            }
        }

        // By this point every null selection has returned: optional gives true, required gives
        // false and otherwise true. So SelectedPodType is non-null below.
        if (!ForcePODOnArrival && !NewStatusSHSPod && SelectedPodType == null)
        {
            return true;
        }

        // A type with an id of zero or less asks for nothing more and is accepted.
        if (SelectedPodType?.XXX_Id <= 0)
        {
            return true;
        }

        if(NameRequired && string.IsNullOrWhiteSpace(Name) || SignatureRequired && string.IsNullOrWhiteSpace(Signature) || PictureMandatory && (Image == null || Image.Length == 0))
        {
            return false;
        }

        if(RemarkRequired && string.IsNullOrEmpty(Remark))
        {
            return false;
        }

        if (CommentRequired && Storage.PodCommentEnabled && string.IsNullOrEmpty(Comment))
        {
            return false;
        }

        if (PodDelayReasonVisible && (TFR_Id == 0 || string.IsNullOrWhiteSpace(DelayComment)))
        {
            return false;
        }

        // With exactly one sub type, LoadSubPODTypes has already selected it, so the check only
        // applies when there is a real choice.
        if(SelectedPodType.DPT_RequireSubPodTypes && SubPodTypes.Count > 1)
        {
            if(SelectedSubPodType == null || SelectedSubPodType?.XXX_Id <= 0)
            {
                return false;
            }

        }
        
        if(SelectedSubPodType != null && SelectedSubPodType?.XXX_Id > 0)
        {
            // The sub type's own mandatory flags are checked directly, without the scan source and
            // customer settings that NameRequired and its sibling flags apply.
            if (SelectedSubPodType.DPT_NameMandatory && string.IsNullOrWhiteSpace(Name) || SelectedSubPodType.DPT_SignatureMandatory && string.IsNullOrWhiteSpace(Signature) || SelectedSubPodType.DPT_PictureMandatory && (Image == null || Image.Length == 0) || (SelectedSubPodType.DPT_CommentMandatory && Storage.PodCommentEnabled && string.IsNullOrEmpty(Comment)))
            {
                return false;
            }
        }

        return true;
    }

    private async Task OnSaveCommand()
    {
        // Saving with no type does nothing except clear the dirty flag.
        if (SelectedPodType == null)
        {
            IsDirty = false;
            return;
        }

        try
        {
            // The same server-adjusted time fills both the date and time fields of the pod.
            DateTime now = ServerProxy.AdjustedTime;

            // One template pod is built here, and every item below gets its own copy through
            // CopyPOD.
            ShipmentPod = new ShipmentPod()
            {
                OFF_Id = PersistentData.OFF_Id,
                SHP_SPT_Id = SelectedPodType.DPT_Id,
                SHP_SPT_Id_Sub = SelectedSubPodType?.DPT_Id ?? 0,

                SHP_DPT_Id = SelectedPodType.DPT_Id,
                SHP_DPT_Id_Sub = SelectedSubPodType?.DPT_Id ?? 0,

                SHP_PackageCount = (string.IsNullOrWhiteSpace(PackageCount) ? (int?)null : int.Parse(PackageCount)),
                SHP_Name = Name,
                SHP_Descr = Remark,
                SHP_Comment = Comment,
                SHP_Image = Image,
                SHP_Date = now,
                SHP_Time = now,
                AdjustedTimes = ServerProxy.AdjustedTimeExists,
                SHP_Signature = Signature
            };

            if (ServerProxy.DataContainer.LatestPosition != null)
            {
                ShipmentPod.SHP_Latitude = ServerProxy.DataContainer.LatestPosition.POS_Latitude;
                ShipmentPod.SHP_Longitude = ServerProxy.DataContainer.LatestPosition.POS_Longitude;
            }
            else
            {
                // When no position is known, the coordinates are stored as zero.
                ShipmentPod.SHP_Latitude = new decimal(0);
                ShipmentPod.SHP_Longitude = new decimal(0);
            }

            foreach (Models.Item item in Items)
            {
                // Pods are only attached for a type with a positive id; consignment items attach
                // theirs to the consignment's current shipment.
                if(ShipmentPod.SHP_DPT_Id > 0)
                {
                    if (item.ConsignmentItem)
                    {
                        RegisterPod(item.ConsignmentViewModel.GetCurrentShipment(), ShipmentPod.CopyPOD());
                    }
                    else
                    {
                        RegisterPod(item.Shipment, ShipmentPod.CopyPOD());
                    }
                }

                // A type may carry a custom status; it is applied only when the item's shipment
                // lists a status with that id.
                if(SelectedPodType.POT_SetsCustomStatus && SelectedPodType.POT_STS_Id_Custom > 0)
                {
                    var SHS = item.Shipment.ShipmentStatus.FirstOrDefault(x => x.SHS_Id == SelectedPodType.POT_STS_Id_Custom);
                    if(SHS != null)
                        item.SetStatus.Execute(SHS);
                }
            }

            foreach (Models.Item item in DelayedItems)
            {
                // Delay changes are only queued when a reason is picked, and each delayed item
                // gets the reason and the delay comment.
                if (TFR_Id > 0)
                {
                    ShipmentChange change = new ShipmentChange();
                    change.AddChangedValue(SyncData.ShipmentChangeValue.CET_ChangeElementType.SHI_TimeFailureComment, 0, 0, 0, 0, DelayComment);
                    change.AddChangedValue(SyncData.ShipmentChangeValue.CET_ChangeElementType.SHI_TFR_Id, 0, 0, 0, 0, TFR_Id);
                    await ServerProxy.SynchronizeWorker.AddShipmentChange(item.Shipment, change, false);
                }
            }

            // Explanations are built for the ids from LoadDelayedSHIIdsMessage, and are stored
            // only when the reason id is positive.
            foreach (int Id in Delayed_SHI_Ids)
            {
                TimeFailureExplanation timeFailureExplanation = new TimeFailureExplanation()
                {
                    OFF_Id = PersistentData.OFF_Id,
                    TFE_RES_Id = PersistentData.RES_Id,
                    TFE_VHC_Id = PersistentData.VHC_Id,
                    TFE_SHI_Id = Id,
                    TFE_TFR_Id = TFR_Id,
                    TFE_Comment = DelayComment
                };

                if (timeFailureExplanation.TFE_TFR_Id > 0)
                {
                    ServerProxy.DataContainer.TimeFailureExplanations.Add(timeFailureExplanation);
                }
            }

            if (DelayedItems.Count > 0 || Delayed_SHI_Ids.Count > 0 || ShipmentAvailable)
            {
                ServerProxy.NewDataToSync();
            }

            IsDirty = false;
            // Sent after the dirty flag is cleared. Any exception in this block is logged by the
            // catch, and changes made before it stay in place.
            WeakReferenceMessenger.Default.Send(new PodSavedMessage(this));

            Util.AddBreadcrumb("POD Saved", "Action Page", new() { { "Mandatory Signature", $"{SelectedPodType.DPT_SignatureMandatory}" }, { "Mandatory Name", $"{SelectedPodType.DPT_NameMandatory}" }, { "Allow SubPod", $"{SelectedPodType.DPT_ShowSubPodTypes}" }, { "SubPod Added", $"{SelectedSubPodType != null}" } });
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    /// <summary>
    /// Attaches the pod to the shipment and links each package to the pod in both directions
    /// through a ShipmentPackagePod; scan modes attach nothing.
    /// </summary>
    public void RegisterPod(Shipment shipment, ShipmentPod pod)
    {
        if (Mode == ActionPageViewModel.PageMode.ScanPickup || Mode == ActionPageViewModel.PageMode.ScanDelivery) return;

        foreach (SyncData.ShipmentPackage shipmentPackage in shipment.ShipmentPackage)
        {
            pod.ShipmentPackagePods.Add(new ShipmentPackagePod()
            {
                ShipmentPackage = shipmentPackage,
                ShipmentPod = pod,
                SPP_SPA_Id = shipmentPackage.SPA_Id
            });
        }
        shipment.ShipmentPod.Add(pod);
    }

    private async Task OnAddSignatureCommand()
    {
        string json = JsonConvert.SerializeObject(ItemIds);

        // Hands this instance to the page through a static property before navigating.
        SignaturePage.PodVm = this;
        await Shell.Current.GoToAsync($"{nameof(SignaturePage)}?{nameof(SignatureViewModel.ItemIdJsonList)}={json}");
    }

    /// <summary>
    /// Re-raises every derived requirement, visibility and color property after the base refresh,
    /// so the bindings pick up changes in any of their inputs.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        OnPropertyChanged(nameof(NameRequired));
        OnPropertyChanged(nameof(SignatureRequired));
        OnPropertyChanged(nameof(RemarkRequired));
        OnPropertyChanged(nameof(CommentRequired));
        OnPropertyChanged(nameof(PictureMandatory));
        OnPropertyChanged(nameof(ImageButtonBackgroundColor));
        OnPropertyChanged(nameof(PodTypeIsSelected));
        OnPropertyChanged(nameof(PodCommentVisible));
        OnPropertyChanged(nameof(PodScanCommentVisible));
        OnPropertyChanged(nameof(SubPodTypeBackgroundColor));
        OnPropertyChanged(nameof(SubPodTypeTextColor));
        OnPropertyChanged(nameof(ScanCommentBackground));
        OnPropertyChanged(nameof(PodPackageCountEnabled));
        OnPropertyChanged(nameof(PodCommentPlaceholderText));
    }

    public ImageSource ImageSource
    {
        get => _imageSource;
        // A new image source marks the component dirty and refreshes the derived colors.
        set => SetProperty(ref _imageSource, value, () =>
        {
            IsDirty = true;
            Refresh();
        });
    }

    public SelectModelList<Models.DefaultPodType> PodTypes { get; set; } = new(SelectModelList<Models.DefaultPodType>.HeaderTypes.HeaderNone);
    public SelectModelList<Models.DefaultPodType> SubPodTypes { get; set; } = new(SelectModelList<Models.DefaultPodType>.HeaderTypes.HeaderNone);

    public bool IsDelivery => (Mode == ActionPageViewModel.PageMode.Delivery || Mode == ActionPageViewModel.PageMode.ScanDelivery);
    public bool IsScan => Mode == ActionPageViewModel.PageMode.ScanPickup || Mode == ActionPageViewModel.PageMode.ScanDelivery;
    /// <summary>
    /// In scan mode the force flag holds when the scan source sets it or leaves it null, which
    /// includes having no scan source. Otherwise it needs delivery mode, a POD-requiring target
    /// status and any shipment that forces it; null Items counts as true.
    /// </summary>
    public bool ForcePODOnArrival => (IsScan ? ScanSource?.HUB_ForcePODOnArrival == true || ScanSource?.HUB_ForcePODOnArrival == null : (IsDelivery && NewStatusSHSPod && (Items?.Select(x => x.Shipment).Any(x => x.HUB_ForcePODOnArrival) ?? true)));
    public bool OptionalPODOnArrival => (IsScan ? (ScanSource?.HUB_OptionalPODOnArrival ?? false) : false);

    public Models.DefaultPodType SelectedPodType
    {
        get => _selectedPodType;
        // Announces the type and its pickup and delivery effects, then rebuilds or clears the sub
        // types before the dirty and required flags are worked out.
        set => SetProperty(ref _selectedPodType, value, () =>
        {
            WeakReferenceMessenger.Default.Send(new SetPodTypeMessage(value));

            if(value != null)
            {
                WeakReferenceMessenger.Default.Send(new NewStatusIsPickupMessage(value.SetsPickup));
                WeakReferenceMessenger.Default.Send(new NewStatusIsDeliveryMessage(value.SetsDelivery));
            }

            OnPropertyChanged(nameof(SubPodTypesVisible));
            OnPropertyChanged(nameof(ImageButtonBackgroundColor));
            OnPropertyChanged(nameof(Comment));

            // Sub types are loaded for every type except the first in the list, so picking the
            // first type clears any earlier sub type list.
            if (value != null && (value != PodTypes.FirstOrDefault()))
            {
                LoadSubPODTypes(value.DPT_Id);
                OnPropertyChanged(nameof(SubPodTypeTextColor));
            }
            else
            {
                SubPodTypes.Clear();
                SelectedSubPodType = null;
                OnPropertyChanged(nameof(SubPodTypeTextColor));
            }

            // Once dirty, the flag stays set; otherwise the new selection marks it dirty only if
            // it validates.
            IsDirty = IsDirty || Validate();

            // An empty or placeholder selection recomputes IsRequired from the forced flags and
            // clears the dirty flag.
            if (SelectedPodType == null || SelectedPodType?.XXX_Id <= 0)
            {
                IsRequired = ForcePODOnArrival || NewStatusSHSPod;
                IsDirty = false;
                Refresh();
            }
        });
    }

    public Models.DefaultPodType SelectedSubPodType
    {
        get => _selectedSubPodType;
        set => SetProperty(ref _selectedSubPodType, value, () =>
        {
            WeakReferenceMessenger.Default.Send(new SetSubPodTypeMessage(value));

            OnPropertyChanged(nameof(ImageButtonBackgroundColor));
            OnPropertyChanged(nameof(Comment));

            // The value is compared against the first main type, so Refresh runs for any non-null
            // sub type that is not that object.
            if (value != null && (value != PodTypes.FirstOrDefault()))
            {
                Refresh();
            }

            IsDirty = IsDirty || Validate();
        });
    }

    /// <summary>
    /// Highlighted when the type demands a sub type with more than one choice, and filled once a
    /// sub type with a positive id is picked; the base color follows the app theme and is lightened
    /// slightly.
    /// </summary>
    public Color SubPodTypeBackgroundColor => CoreFunctionality.Util.GetActionComponentHighlightColor(((SelectedPodType?.DPT_RequireSubPodTypes ?? false) && SubPodTypes.Count > 1), (SelectedSubPodType?.DPT_Id > 0), App.CurrentTheme == AppTheme.Dark ? Util.CyritiaColors.Gray3 : Util.CyritiaColors.Gray0_5).AddLuminosity(.03f);

    /// <summary>
    /// Text stays gray while a sub type is required or chosen, and white otherwise.
    /// </summary>
    public Color SubPodTypeTextColor => ((SelectedPodType?.DPT_RequireSubPodTypes ?? false) && SubPodTypes.Count > 1) ? Util.CyritiaColors.Gray2 : ((SelectedSubPodType?.DPT_Id > 0) ? Util.CyritiaColors.Gray2 : Util.CyritiaColors.White);

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value, () =>
        {
            // Only a non-blank name marks the component dirty.
            IsDirty = IsDirty || !string.IsNullOrWhiteSpace(value);
            Refresh();
        });
    }

    public string Remark
    {
        get => _remark;
        set => SetProperty(ref _remark, value, () =>
        {
            IsDirty = IsDirty || string.IsNullOrWhiteSpace(value);
            Refresh();
        });
    }

    public bool PodPackageCountEnabled => Storage.PodPackageCountEnabled && !IsScan;

    public string PackageCount
    {
        get => _packageCount;
        set
        {
            // Worked cases: "abc" keeps the previous text, "-2" becomes null, and an empty string
            // fails the parse with result 0, so it is stored unchanged.
            if (!int.TryParse(value, out var result) && !string.IsNullOrWhiteSpace(value))
            {
                value = _packageCount;
            }
            else if (result < 0)
            {
                value = null;
            }

            SetProperty(ref _packageCount, value, () =>
            {
                IsDirty = IsDirty || !string.IsNullOrWhiteSpace(value);
                Refresh();
            });
            // Raised even when the stored value did not change, so a view that shows rejected text
            // reads the kept value again.
            OnPropertyChanged(nameof(PackageCount));
        }
    }

    public bool PodCommentVisible => Storage.PodCommentEnabled;
    /// <summary>
    /// The scan comment field appears when the type or sub type asks for a scan comment and no
    /// Bluetooth scanner is in use.
    /// </summary>
    public bool PodScanCommentVisible => ((SelectedPodType?.DPT_ScanComment ?? false) || (((SelectedSubPodType?.DPT_ScanComment ?? false)))) && !Storage.UseBTScanner;

    /// <summary>
    /// With a Bluetooth scanner, the regular comment field shows the scan prompt instead.
    /// </summary>
    public string PodCommentPlaceholderText => ((SelectedPodType?.DPT_ScanComment ?? false) || (SelectedSubPodType?.DPT_ScanComment ?? false)) && Storage.UseBTScanner
        ? Util.GetLocalized("ProofOfDelivery_Text_PODScanComment")
        : Util.GetLocalized("ProofOfDelivery_Text_PODComment_Placeholder");

    public string Comment
    {
        get => _comment;
        set => SetProperty(ref _comment, value, () =>
        {
            IsDirty = IsDirty || (!string.IsNullOrWhiteSpace(value));
            Refresh();
        });
    }

    public ActionPageViewModel.PageMode Mode { get; set; }
    public ShipmentPod ShipmentPod { get; set; }
    public byte[] Image { get; set; }

    public string Signature
    {
        get => _signature;
        set => SetProperty(ref _signature, value, () =>
        {
            // Any change, including clearing, marks the component dirty and updates
            // SignatureExists.
            IsDirty = true;
            OnPropertyChanged(nameof(SignatureExists));
            Refresh();
        });
    }

    /// <summary>
    /// Strings shorter than 100 characters, as well as null, count as no signature.
    /// </summary>
    public bool SignatureExists => Signature?.Length >= 100;

    public bool PodDelayReasonVisible
    {
        get
        {
            // Hidden for good once delayed items disagree on reason or comment; otherwise it needs
            // delayed items or ids and at least one selectable reason.
            return !_forceNoDelayReason && (DelayedItems.Count != 0 || Delayed_SHI_Ids.Count != 0) && DelayReasons?.Any() == true;
        }
    }

    /// <summary>
    /// The first argument is true while no reason is picked, and the second is true when the picked
    /// reason matches none of the delayed items' stored reasons.
    /// </summary>
    public Color DelayPickerBackgroundColor => CoreFunctionality.Util.GetActionComponentHighlightColor(TFR_Id == 0, TFR_Id != 0 && !DelayedItems.Any(item => item.Shipment.SHI_TFR_Id == TFR_Id)).AddLuminosity(.03f);

    public string DelayComment
    {
        get => _delayComment;
        set => SetProperty(ref _delayComment, value, () =>
        {
            IsDirty = IsDirty || !string.IsNullOrWhiteSpace(value);
            Refresh();
        });
    }

    public int TFR_Id
    {
        get => _TFR_Id;
        set => SetProperty(ref _TFR_Id, value, () =>
        {
            // Also raises TimeFailureReason and the picker color, which both depend on the id.
            IsDirty = IsDirty || value > 0;
            OnPropertyChanged(nameof(TimeFailureReason));
            OnPropertyChanged(nameof(DelayPickerBackgroundColor));
            Refresh();
        });
    }

    /// <summary>
    /// Shows the picked reason's name, or a localized prompt when the id matches no reason, as with
    /// 0.
    /// </summary>
    public string TimeFailureReason => Storage.DataContainer.TimeFailureReasons.FirstOrDefault(x => x.TFR_Id == TFR_Id)?.TFR_Name ?? Util.GetLocalized("ProofOfDelivery_Text_SelectTimeFailureReason");

    public FontAttributes DelayReasonFontAttributes => TFR_Id == 0 ? FontAttributes.None : FontAttributes.Bold;

    public int POT_Id
    {
        get => _POT_Id;
        set => SetProperty(ref _POT_Id, value, () =>
        {
            // An id that matches no type, such as 0, leaves the current selection in place.
            SelectedPodType = PodTypes.FirstOrDefault(x => x.XXX_Id == value) ?? SelectedPodType;
        });
    }

    public int NewStatusOrder
    {
        get => _newStatusOrder;
        set => SetProperty(ref _newStatusOrder, value);
    }

    public bool NewStatusSHSPod
    {
        get => _newStatusSHSPod;
        set => SetProperty(ref _newStatusSHSPod, value);
    }

    public bool PodTypeIsSelected => SelectedPodType?.XXX_Id > 0;

    public ScanSourceData ScanSource { get; set; }

    private bool? _podLockMainPodType;
    /// <summary>
    /// The scan source's flag wins, then the first item's customer flag, and false when neither is
    /// set.
    /// </summary>
    public bool? PodLockMainPodType => (_podLockMainPodType ?? Items?.FirstOrDefault()?.Customer?.CUS_PodLockMainPodType ?? false);
    /// <summary>
    /// When the type is locked, the picker is disabled once a type with a positive id is selected.
    /// </summary>
    public bool SelectPodTypeEnabled => PodLockMainPodType ?? false ? !PodTypeIsSelected : true;

    public bool ProofOfDeliveryPermission => Storage.ProofOfDeliveryPermission;

    /// <summary>
    /// With a scan source, its always-optional flag decides; without one, the lifted ! gives null
    /// and the customer's mandatory flag decides. The result turns false once a name is typed, so
    /// it also means the name is still missing.
    /// </summary>
    public bool NameRequired => ((SelectedPodType?.DPT_NameMandatory ?? false) || (SelectedSubPodType?.DPT_NameMandatory ?? false)) && string.IsNullOrWhiteSpace(Name) && (!ScanSource?.PodNameAlwaysOptional ?? Items?.FirstOrDefault()?.Customer?.CUS_PodNameMandatory ?? false);
    /// <summary>
    /// Uses the same scan source and customer fallback as NameRequired, and clears once
    /// SignatureExists is true.
    /// </summary>
    public bool SignatureRequired => ((SelectedPodType?.DPT_SignatureMandatory ?? false) || (SelectedSubPodType?.DPT_SignatureMandatory ?? false)) && !SignatureExists && (!ScanSource?.PodSignatureAlwaysOptional ?? Items.FirstOrDefault()?.Customer?.CUS_PodSignatureMandatory ?? false);
    public bool RemarkRequired => ((SelectedPodType?.DPT_RemarkMandatory ?? false) || (SelectedSubPodType?.DPT_RemarkMandatory ?? false)) && string.IsNullOrWhiteSpace(Remark) && (!ScanSource?.PodRemarkAlwaysOptional ?? Items.FirstOrDefault()?.Customer?.CUS_PodRemarkMandatory ?? false);
    public bool CommentRequired => ((SelectedPodType?.DPT_CommentMandatory ?? false) || (SelectedSubPodType?.DPT_CommentMandatory ?? false)) && string.IsNullOrWhiteSpace(Comment) && (!ScanSource?.PodCommentAlwaysOptional ?? Items.FirstOrDefault()?.Customer?.CUS_PodCommentMandatory ?? false);
    /// <summary>
    /// Unlike its sibling flags, this one ignores whether an image exists, and it needs the picture
    /// feature to be enabled.
    /// </summary>
    public bool PictureMandatory => (SelectedPodType?.DPT_PictureMandatory == true || SelectedSubPodType?.DPT_PictureMandatory == true) && PodPictureVisible && (!ScanSource?.PodPictureAlwaysOptional ?? Items.FirstOrDefault()?.Customer?.CUS_PodPictureMandatory ?? false);

    public bool PodPictureVisible => Storage.PodPictureEnabled;
    public bool SubPodTypesVisible => (SelectedPodType?.DPT_ShowSubPodTypes ?? false);

    #region BackgroundColors

    /// <summary>
    /// Highlighted while a picture is mandatory, and filled once image bytes are present.
    /// </summary>
    public Color ImageButtonBackgroundColor => CoreFunctionality.Util.GetActionComponentHighlightColor(PictureMandatory, Image?.Length > 0);

    #endregion

    public List<SkiaSharp.SKPath> CompletedPaths { get; set; } = new();
    private int _TFR_Id;
    private string _name;
    private string _remark;
    private string _packageCount;
    private Models.DefaultPodType _selectedPodType;
    private Models.DefaultPodType _selectedSubPodType;
    private ImageSource _imageSource;
    private string _comment;
    private string _signature;
    private string _delayComment;
    /// <summary>
    /// Set when delayed items carry differing reasons or comments; this class never resets it.
    /// </summary>
    private bool _forceNoDelayReason;

    /// <summary>
    /// Filled in delivery mode by OnItemsLoaded, and cleared each time it runs.
    /// </summary>
    public List<Models.Item> DelayedItems { get; } = new();
    public List<int> Delayed_SHI_Ids { get; } = new();
    private int _POT_Id;

    private int _newStatusOrder;
    private bool _newStatusSHSPod;
}
