/*
 * Runs the freight bill step of an action page for a single shipment. The bill can be only shown,
 * checked against the shipment, or typed in or scanned by the driver. When items load, the
 * shipment, its customer and a stored setting decide the mode, which then decides whether the
 * component shows, whether it is required and whether it starts dirty. Validation checks
 * emptiness, length and a Luhn digit. Saving queues a shipment change only when the number differs
 * from the original, then always sends FreightbillCheckedMessage. The page mode arrives by
 * messenger after construction.
 */
using BarcodeScanning;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using NodaTime.Text;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.SyncData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using NodaTime;
using ShipmentChange = Cyritia.Main.Mobile.SyncData.ShipmentChange;
using ShipmentChangeValue = Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// OriginalFreightbill is init-only, so it keeps the shipment's value to compare edits against. A
/// Length of 0 turns the length check off. Mode stays Unset until items load.
/// </summary>
public class FreightbillSettings : BaseViewModel
{
    public string Freightbill { get; set; } = "";
    public string OriginalFreightbill { get; init; } = "";
    public bool ValidateMod10 { get; set; }
    public int Length { get; set; }
    public CheckMode Mode { get; set; } = CheckMode.Unset;
    public enum CheckMode
    {
        None,
        Check,
        Input,
        Unset
    }
}

public class CheckFreightbillViewModel : ActionComponentViewModel
{
    private FreightbillSettings _settings = new();
    private bool? _canScan;
    private bool _isScanning;
    public FreightbillSettings Settings
    {
        get => _settings;
        // Refresh after replacing the settings re-raises every derived property, such as
        // Background and Keyboard.
        set => SetProperty(ref _settings, value, Refresh);
    }
    public bool IsScanning
    {
        // _canScan stays null until Init runs, and null counts as false here, so the scanner can't
        // show as active before the camera permission is known.
        get => _isScanning && _canScan == true;
        set => SetProperty(ref _isScanning, value,
            () =>
            {
                OnPropertyChanged(nameof(ScanButtonColor));
            }, nameof(IsScanning), true);
    }

    public Color ScanButtonColor
    {
        get
        {

            // Red only when scanning is off and the device has no hardware scanner; green in every
            // other case.
            if (!IsScanning && !HardwareManager.HasScanner)
                return (Color)Application.Current?.Resources["CyritiaRed"];
            return (Color)Application.Current?.Resources["CyritiaGreenTransparent"];
        }
    }
    /// <summary>
    /// Input mode highlights when not ready and again, differently, when ready. Check mode
    /// highlights only when ready, dirty and holding a number other than the shipment's.
    /// </summary>
    public Color Background => Util.GetActionComponentHighlightColor(
        Settings.Mode == FreightbillSettings.CheckMode.Input && !IsReady,
        Settings.Mode == FreightbillSettings.CheckMode.Input && IsReady || Settings.Mode == FreightbillSettings.CheckMode.Check && IsReady && IsDirty && Settings.Freightbill != Settings.OriginalFreightbill);
    public Microsoft.Maui.Keyboard Keyboard =>
        !Settings.ValidateMod10 ?
        Microsoft.Maui.Keyboard.Default :
        Microsoft.Maui.Keyboard.Numeric;

    public ICommand ToggleScanning => new Command(() =>
    {
        IsScanning = !IsScanning;
    });
    
    public ActionPageViewModel.PageMode Mode { get; set; }
    public bool IsDelivery => Mode == ActionPageViewModel.PageMode.Delivery || Mode == ActionPageViewModel.PageMode.ScanDelivery;
    public bool IsPickup => Mode == ActionPageViewModel.PageMode.Pickup || Mode == ActionPageViewModel.PageMode.ScanPickup;
    /// <summary>
    /// Takes the display value of the first barcode only. Null or blank values leave the bill
    /// unchanged.
    /// </summary>
    public ICommand OnScanCommand => new Command<HashSet<BarcodeResult>>(results =>
    {
        var s = results?.FirstOrDefault()?.DisplayValue;
        if (s is not null && !string.IsNullOrWhiteSpace(s))
        {
            Settings.Freightbill = s;
            Refresh();
        }
    });
    public CheckFreightbillViewModel() : base()
    {
        // The save and load handlers are set before the component announces itself, so whoever
        // handles LoadedActionComponentMessage finds them in place.
        OnSave = new AsyncRelayCommand(OnSaveCommand);
        OnLoadedItems = OnItemsLoaded;
        WeakReferenceMessenger.Default.Send(new LoadedActionComponentMessage(this));
        WeakReferenceMessenger.Default.Register<ActionPageModeMessage>(this, (r, m)
            => Mode = m.Value);
    }

    public override async Task Init()
    {
        // Camera scanning is offered only when there is no hardware scanner and camera permission
        // is granted.
        _canScan = !HardwareManager.HasScanner &&
                       await Util.GrantMe(new Permissions.Camera());

        await base.Init();

    }

    public override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        IsScanning = false;
    }

    protected override bool Validate()
    {
        if (!ShowComponent)
            return true;
        // Both flags are cleared first, so only the failing case stays set. Example: Length 10 and
        // input "12345" gives an error, and an empty input in Input mode gives a warning.
        ShowWarning = ShowError = false;
        var result = false;
        if (string.IsNullOrWhiteSpace(Settings.Freightbill)
            && (!string.IsNullOrWhiteSpace(Settings.OriginalFreightbill) || Settings.Mode == FreightbillSettings.CheckMode.Input))
            ShowWarning = true;
        else if ((Settings.Length is not 0 && Settings.Freightbill.Length != Settings.Length) ||
            (Settings.ValidateMod10 && !Util.IsValidLuhn(Settings.Freightbill)))
            ShowError = true;
        else
            result = true;

        // The base check runs even when this one failed.
        return base.Validate() && result;
    }

    protected override bool ShouldShow()
    {
        return Settings.Mode is not FreightbillSettings.CheckMode.None
            && Settings.Mode is not FreightbillSettings.CheckMode.Unset;
    }

    public override void Refresh()
    {
        base.Refresh();
        OnPropertyChanged(nameof(Settings));
        OnPropertyChanged(nameof(IsScanning));
        OnPropertyChanged(nameof(ScanButtonColor));
        OnPropertyChanged(nameof(Background));
        OnPropertyChanged(nameof(Keyboard));

    }

    public async Task OnSaveCommand()
    {
        // Cleared before the visibility check, so a hidden component also stops being dirty.
        IsDirty = false;
        if (!ShowComponent)
            return;
        if (!string.IsNullOrWhiteSpace(Settings.Freightbill) && Settings.Freightbill != Settings.OriginalFreightbill)
        {
            var shipmentChange = new ShipmentChange();
            shipmentChange.AddChangedValue(ShipmentChangeValue.CET_ChangeElementType.SHI_FreightBill, 0, 0, 0, 0, Settings.Freightbill);
            // Uses the first item's shipment, which assumes at least one item is loaded.
            await ServerProxy.SynchronizeWorker.AddShipmentChange(Items[0].Shipment, shipmentChange, true);
        }
        WeakReferenceMessenger.Default.Send(new FreightbillCheckedMessage(true));
    }

    private void OnItemsLoaded()
    {
        // Returns without Refresh, so a component already set to None stays as it was.
        if (Settings.Mode is FreightbillSettings.CheckMode.None) return;
        if (Items.Count == 1)
        {
            var shipment = Items[0].Shipment;
            if (shipment is not null)
            {
                var customer = Items[0].Customer;
                if (customer is not null)
                {
                    var (checkPerformed, input) = Util.GetCheckFreightbillSetup(shipment, Mode, customer, Storage.CheckFreightbillAlways);
                    // Input mode starts empty, with the customer's length and a Luhn check when
                    // the customer setting is 1. Check mode shows the current bill with no length
                    // limit. When neither applies, the mode is None and the component hides.
                    Settings = new()
                    {
                        Freightbill = input ? "" : shipment.SHI_FreightBill,
                        OriginalFreightbill = shipment.SHI_FreightBill,
                        ValidateMod10 = input && customer.CUS_CDC_Id_FreightBillCheckMobile == 1,
                        Length = input ? customer.CUS_FreightBillNumberLength : 0,
                        Mode = input ? FreightbillSettings.CheckMode.Input : checkPerformed ? FreightbillSettings.CheckMode.Check : FreightbillSettings.CheckMode.None,
                    };
                    IsRequired = input;
                    // Check mode starts dirty, which the Check highlight in Background needs,
                    // until OnSaveCommand clears it.
                    IsDirty = checkPerformed && !input;
                }
            }
        }

        Refresh();
    }
}
