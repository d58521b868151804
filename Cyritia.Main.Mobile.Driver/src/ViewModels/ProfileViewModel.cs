/*
 * Backs the driver profile screen. It shows the logged-in vehicle and resource names, login time,
 * zone queue position and break/lunch state, and offers break, lunch, settings and logout actions.
 * Most values are computed on read, so the view refreshes only when PropertyChanged is raised for
 * them. OnAppearing subscribes to data-container and event-queue changes, and OnDisappearing must
 * remove those handlers. In between, status-log and shipment changes become notifications for the
 * dependent properties.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.SyncData;
using ResourceStatusLog = Cyritia.Main.Mobile.SyncData.ResourceStatusLog;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class ProfileViewModel : BaseViewModel
{
    private bool _logoutRunning;
    /// <summary>
    /// Each read builds a new command object. Break and lunch share ExecutePauseCommand, which
    /// decides between start and end from the current status.
    /// </summary>
    public ICommand BreakCommand => new Command(() => ExecutePauseCommand(false));
    public ICommand LunchCommand => new Command(() => ExecutePauseCommand(true));
    public ICommand LogoutCommand => new AsyncRelayCommand(ExecuteLogoutCommand);

    /// <summary>
    /// With MOT_VehicleDevice true the vehicle name leads and the resource name follows; otherwise
    /// the two swap.
    /// </summary>
    public string PrimaryName =>
        PersistentData.MOT_VehicleDevice ? PersistentData.VHC_Name : PersistentData.RES_Name;

    public string SecondaryName =>
        PersistentData.MOT_VehicleDevice ? PersistentData.RES_Name : PersistentData.VHC_Name;

    public string ResourceQueue => Util.GetLocalized("Profile_Text_QueuePosition",
        "#" + ServerProxy.DataContainer.LatestResourceStatusLog.RSL_ZoneQueuePosition);

    /// <summary>
    /// Shown only for a positive queue position while DataStore.AnyActive returns false; a position
    /// of 0 hides it.
    /// </summary>
    public bool ShowQueue =>
        ServerProxy.DataContainer.LatestResourceStatusLog
            .RSL_ZoneQueuePosition > 0 &&
        !DataStore.AnyActive();

    public string LoginTime => PersistentData.LoginTime.ToString("HH:mm");

    public bool OnBreak =>
        ServerProxy.DataContainer.LatestResourceStatusLog.RSL_RST_Id ==
        ResourceStatusLog.RST_ResourceStatusType.StartBreak;

    public bool OnLunch =>
        ServerProxy.DataContainer.LatestResourceStatusLog.RSL_RST_Id ==
        ResourceStatusLog.RST_ResourceStatusType.StartLunch;

    public bool WorkingSessionButtonsVisible => Storage.WorkingTimesPermission;
    /// <summary>
    /// Lunch and break exclude each other: on break the lunch button is disabled, and vice versa.
    /// </summary>
    public bool LunchButtonEnabled => !OnBreak;
    public bool BreakButtonEnabled => !OnLunch;
    public ICommand OpenSettingsCommand =>
        new AsyncRelayCommand(async () =>
            await Shell.Current.Navigation.PushModalAsync(new AppSettingsPage()));

    public bool ButtonEnabled => !LogoutRunning;

    public bool LogoutRunning
    {
        get => _logoutRunning;
        // Also notifies ButtonEnabled so bound buttons disable while logout runs.
        set => SetProperty(ref _logoutRunning, value,
            () => OnPropertyChanged(nameof(ButtonEnabled)));
    }

    public void OnAppearing()
    {
        ServerProxy.DataContainer.PropertyChanged += DataContainer_PropertyChanged;

        ServerProxy.EventQueue.DataUpdated += EventQueue_DataUpdated;

        OnPropertyChanged(nameof(PrimaryName));
        OnPropertyChanged(nameof(SecondaryName));
        OnPropertyChanged(nameof(LoginTime));
    }

    public void OnDisappearing()
    {
        ServerProxy.DataContainer.PropertyChanged -= DataContainer_PropertyChanged;

        ServerProxy.EventQueue.DataUpdated -= EventQueue_DataUpdated;
    }

    /// <summary>
    /// Only change lists containing a Shipment refresh ShowQueue, since it depends on
    /// DataStore.AnyActive. Exceptions are logged instead of escaping to the event raiser.
    /// </summary>
    private void EventQueue_DataUpdated(object sender, ChangeListEventArgs e)
    {
        try
        {
            if (e.Changes.Any(x => x is Shipment))
                OnPropertyChanged(nameof(ShowQueue));
        }
        catch (Exception ex)
        {
            ex.LogError();
        }
    }

    private void DataContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Matches a literal property name, so renaming LatestResourceStatusLog would silently stop
        // these refreshes.
        if (e.PropertyName == "LatestResourceStatusLog")
        {
            OnPropertyChanged(nameof(OnLunch));
            OnPropertyChanged(nameof(OnBreak));
            OnPropertyChanged(nameof(LunchButtonEnabled));
            OnPropertyChanged(nameof(BreakButtonEnabled));
            OnPropertyChanged(nameof(ResourceQueue));
            OnPropertyChanged(nameof(ShowQueue));
        }
    }

    /// <summary>
    /// The flag is set before awaiting, so the buttons stay disabled for the whole logout.
    /// Navigation to the root and the modal LoginPage runs on the main thread. The finally block
    /// clears the flag if SessionManager.Logout throws, and the exception still propagates.
    /// </summary>
    private async Task ExecuteLogoutCommand()
    {
        LogoutRunning = true;
        try
        {
            await SessionManager.Logout(false);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                LogoutRunning = false;
                await Shell.Current.Navigation.PopToRootAsync(true);
                await Shell.Current.Navigation.PushModalAsync(new LoginPage(), true);
            });
        }
        finally
        {
            LogoutRunning = false;
        }
    }

    private void ExecutePauseCommand(bool isLunch)
    {
        IsBusy = true;
        try
        {
            SoundManager.HapticOrVibrate(true);
            // Picks the opposite of the current state, e.g. isLunch true with OnLunch true gives
            // EndLunch, and isLunch false with OnBreak false gives StartBreak.
            var command = isLunch
                ? OnLunch
                    ? ResourceStatusLog.RST_ResourceStatusType.EndLunch
                    : ResourceStatusLog.RST_ResourceStatusType.StartLunch
                : OnBreak
                    ? ResourceStatusLog.RST_ResourceStatusType.EndBreak
                    : ResourceStatusLog.RST_ResourceStatusType.StartBreak;

            ServerProxy.SetResourceStatus(command, PersistentData.RES_Id,
                PersistentData.VHC_Id, true);
        }
        catch (Exception e)
        {
            e.LogError();
        }
        finally
        {
            IsBusy = false;
        }
    }
}
