/*
 * Runs the login screen. It loads saved credentials, connects to the server through SessionManager
 * and, once the connection succeeds, reuses or asks for a secondary resource: employees on a
 * vehicle device, vehicles otherwise. Setting LoginSuccessful starts the resource step. The
 * accepted resource is handed to SessionManager and announced with a LoginAboutToCompleteMessage.
 * FinishLogin then clears local data, logs in, broadcasts refresh messages and navigates to the
 * items page. LoginRunning locks the UI through GeneralEnabled and LoginEnabled, and ManualLogin,
 * the inverse of the AutoLoginEnabled preference, decides whether a remembered resource is
 * accepted without asking.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Networking;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.ServerProxy;
using Newtonsoft.Json;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.Views;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private bool _loginSuccessful = false;
        private bool _loginRunning = false;
        /// <summary>
        /// Null means the preference has not been read yet; the ManualLogin getter fills it on
        /// first access.
        /// </summary>
        private bool? _manualLogin = null;
        private string _password = null;
        private string _username = null;
        private StoreApp _storeApp;
        private bool _secondaryResourceMenuOptional;
        private bool _secondaryResourceMenuOpen;
        private bool _secondaryResourceOptional;

        /// <summary>
        /// Each read of these properties builds a new command object; StartLogin runs
        /// asynchronously through AsyncRelayCommand.
        /// </summary>
        public ICommand LoginCommand => new AsyncRelayCommand(StartLogin);
        public ICommand SettingsCommand => new Command(OnSettingsClicked);
        public ICommand AcceptSecondaryResourceCommand => new Command<LoginResource>(lr => OnSecondaryResourceAccepted(lr));
        /// <summary>
        /// Clears both kinds of message that StartLogin can set, so one confirmation dismisses
        /// either.
        /// </summary>
        public ICommand ConfirmErrorCommand => new Command(() => { ErrorMessage = null; WarningMessage2 = null; });

        public bool LoginSuccessful
        {
            get => _loginSuccessful;
            // The change callback runs UseOrPickSecondaryResource, which returns at once unless
            // the new value is true, so only a successful login starts resource selection.
            set => SetProperty(ref _loginSuccessful, value,
                onChanged: () => UseOrPickSecondaryResource());
        }

        public bool LoginRunning
        {
            get => _loginRunning;
            // LoginEnabled is derived from LoginRunning, so its binding must be told to refresh as
            // well.
            set => SetProperty(ref _loginRunning, value,
                onChanged: () => OnPropertyChanged(nameof(LoginEnabled)));
        }

        /// <summary>
        /// If the user shall log in every time, even if the manner in which the service is provisioned would usually permit
        /// automatic login
        /// </summary>
        public bool ManualLogin
        {
            get
            {
                // Read once and cached; with no stored preference the default false gives
                // ManualLogin = !false = true, so a first run always asks.
                if (_manualLogin == null)
                    _manualLogin = !Preferences.Get(nameof(Storage.AutoLoginEnabled), false);
                return _manualLogin.Value;
            }
            set
            {
                // Comparing against the nullable field means a set made before any get (field
                // still null) counts as a change and raises notifications.
                if (_manualLogin != value)
                {
                    _manualLogin = value;
                    OnPropertyChanged(nameof(ManualLogin));
                    OnPropertyChanged(nameof(LoginEnabled));
                }
            }
        }
        public bool GeneralEnabled => !LoginRunning;
        public bool SecondaryResourceMenuOptional
        {
            get => _secondaryResourceMenuOptional;
            set => SetProperty(ref _secondaryResourceMenuOptional, value);
        }
        public bool SecondaryResourceMenuOpen
        {
            get => _secondaryResourceMenuOpen;
            set => SetProperty(ref _secondaryResourceMenuOpen, value);
        }
        public bool SecondaryResourceOptional
        {
            get => _secondaryResourceOptional;
            set => SetProperty(ref _secondaryResourceOptional, value);
        }

        /// <summary>
        /// All four conditions must hold; for example a password of only spaces keeps the button
        /// disabled.
        /// </summary>
        public bool LoginEnabled => GeneralEnabled && !String.IsNullOrWhiteSpace(Storage.Server) && !String.IsNullOrWhiteSpace(Username) && !String.IsNullOrWhiteSpace(Password);

        public string Password
        {
            get { return _password; }
            // Every change is written straight through to Storage, so typed credentials persist
            // without a separate save.
            set => SetProperty(ref _password, value,
                onChanged: () => Storage.Password = value);
        }

        public string Username
        {
            get { return _username; }
            set => SetProperty(ref _username, value,
                onChanged: () => Storage.Username = value);
        }

        public StoreApp StoreApp { get => _storeApp; set => SetProperty(ref _storeApp, value); }

        private bool _hostIsUp = true;
        public bool HostIsUp
        {
            get => _hostIsUp;
            // The callback refreshes FullServerUrl and sends HideDisclaimerMessage with the
            // inverse flag, so a down host sends true.
            set => SetProperty(ref _hostIsUp, value,
                () =>
                {
                    OnPropertyChanged(nameof(FullServerUrl));
                    WeakReferenceMessenger.Default.Send(new HideDisclaimerMessage(!value));
                }, nameof(HostIsUp), true);
        }

        public string FullServerUrl => CoreFunctionality.Util.GetServerUrl(Storage.Server);
        public ObservableCollection<LoginResource> SecondaryResources { get; set; } = new();
        public List<MenuListModel> SecondaryResourceMenuItems { get; set; } = new();

        public LoginViewModel()
        {
            // The store lookup runs off the UI thread; without internet access it assumes the
            // installed version is the latest instead of querying, and the bound StoreApp is
            // assigned back on the main thread.
            Task.Run(async () =>
            {
                var store = DependencyService.Get<ILatestVersion>();
                var app = Connectivity.NetworkAccess != NetworkAccess.Internet ? new StoreApp { IsLatest = true } : await store.LookupApp(0);
                MainThread.BeginInvokeOnMainThread(() => StoreApp = app);
            });

            // Width in device-independent units: 750 pixels at density 2 gives 375, which counts
            // as a small screen on an Apple device.
            var screenWidthInDp = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            if (DeviceInfo.Model.Contains(" SE") || DeviceInfo.Model.Contains(" Mini") || (DeviceInfo.Manufacturer == "Apple" && screenWidthInDp <= 375) ||
                (DeviceDisplay.MainDisplayInfo.Density <= 2 && screenWidthInDp < 360) || screenWidthInDp < 350)
            {
                // Only on the very first launch, so a scaling the user sets later is not
                // overwritten.
                if (VersionTracking.IsFirstLaunchEver)
                    Storage.FontSizeScaling = 0.9;
            }

            // Backing fields are assigned directly so the setters do not write the same values
            // back to Storage; notifications are raised by hand instead.
            _password = Storage.Password;
            _username = Storage.Username;
            OnPropertyChanged(nameof(Password));
            OnPropertyChanged(nameof(Username));
        }

        public void OnAppearing()
        {
            // Storage.Server is read directly and raises no notification here, so LoginEnabled is
            // re-evaluated each time the page appears.
            HostIsUp = true;
            OnPropertyChanged(nameof(LoginEnabled));
        }

        public async Task StartLogin()
        {
            try
            {
                // The connection runs on a worker thread; only the LoginSuccessful assignment is
                // marshalled to the main thread because its change handler fills bound
                // collections.
                await Task.Run(async () =>
                {
                    LoginRunning = true;

                    // Null credentials are sent as empty strings.
                    switch (await SessionManager.Connect(CoreFunctionality.Util.GetServerUrl(Storage.Server), Username ?? "", Password ?? ""))
                    {
                        case LogonResults.Success:
                            await MainThread.InvokeOnMainThreadAsync(() => LoginSuccessful = true);
                            break;
                        case LogonResults.Error:
                            ErrorMessage = $"{CoreFunctionality.Util.GetLocalized("Login_Text_LoginError")}{(ServerProxy.ErrorDescription != null ? "\n" + ServerProxy.ErrorDescription : "")}";
                            break;
                        case LogonResults.WrongPassword:
                            WarningMessage2 = CoreFunctionality.Util.GetLocalized("Login_Text_LoginWrongPassword");
                            break;
                        case LogonResults.UpdateRequired:
                            ErrorMessage = CoreFunctionality.Util.GetLocalized("Login_Text_LoginUpdateRequired");
                            break;
                    }

                    // After success LoginRunning stays true so the UI stays locked during the
                    // resource step; any other result unlocks it. A result not matched above sets
                    // no message.
                    LoginRunning = LoginSuccessful;
                });
            }
            catch (Exception ex)
            {
                CoreFunctionality.Util.LogError(ex);
                LoginRunning = false;
            }
            finally
            {
                // Runs after success, failure or exception: any unsuccessful attempt forces manual
                // login, broadcasts LoginFailedMessage and records a breadcrumb with the server
                // and the last error description. HasEverLoggedIn is set whatever the outcome.
                if (!LoginSuccessful)
                {
                    ManualLogin = true;
                    WeakReferenceMessenger.Default.Send(new LoginFailedMessage(true));
                    CoreFunctionality.Util.AddBreadcrumb("Login Failed", "Login", new Dictionary<string, string> { { "Server", Storage.Server }, { "Error", ServerProxy.ErrorDescription } });
                }

                Storage.HasEverLoggedIn = true;
            }
        }

        private void UseOrPickSecondaryResource()
        {
            if (!LoginSuccessful)
                return;

            // Emptied first so a repeated successful login does not add the same resources twice.
            SecondaryResources.Clear();
            try
            {
                LoginResource lastUsedResource;
                // A vehicle device picks an employee, any other device picks a vehicle; the last
                // used one is matched against the id stored under RES_Id or VHC_Id, with -1 when
                // none is stored. A null deserialization result leaves the list empty.
                if (PersistentData.MOT_VehicleDevice)
                {
                    var employees = JsonConvert.DeserializeObject<List<Resource>>(ServerProxy.GetEmployees(true));
                    employees?.ForEach(emp => SecondaryResources.Add(new LoginResource
                    {
                        Name = emp.RES_Name,
                        Number = emp.RES_ShortId,
                        EmployeeOrVehicle = emp,
                        XXX_Id = emp.RES_Id
                    }));
                    // Retrieve last used resource
                    lastUsedResource = SecondaryResources.FirstOrDefault(lr => lr.XXX_Id == Preferences.Get(nameof(Storage.RES_Id), -1));
                }
                else
                {
                    var vehicles = JsonConvert.DeserializeObject<List<Vehicle>>(ServerProxy.GetVehicles(true));
                    vehicles?.ForEach(vhc => SecondaryResources.Add(new LoginResource
                    {
                        Name = vhc.VHC_Name,
                        Info = vhc.VHC_RegNo != vhc.VHC_Name ? vhc.VHC_RegNo : string.Empty,
                        Number = vhc.VHC_Number,
                        EmployeeOrVehicle = vhc,
                        XXX_Id = vhc.VHC_Id
                    }));
                    // Retrieve last used resource
                    lastUsedResource = SecondaryResources.FirstOrDefault(x => x.XXX_Id == Preferences.Get(nameof(Storage.VHC_Id), -1));
                }

                CoreFunctionality.Util.AddBreadcrumb("Login About to Complete", "Login", new Dictionary<string, string>
                {
                    { "Choose secondary resource", (lastUsedResource != null).ToString() },
                    { "Resource type", PersistentData.MOT_VehicleDevice ? "Vehicle" : "Driver" }
                });

                // With nothing to choose from, the choice is skipped and completion is announced
                // directly.
                if (SecondaryResources.Count == 0)
                {
                    WeakReferenceMessenger.Default.Send(new LoginAboutToCompleteMessage(true));
                    return;
                }

                // A remembered resource is accepted silently only when automatic login is on;
                // otherwise the menu is shown with the remembered one offered first.
                if (!ManualLogin && lastUsedResource != null)
                    OnSecondaryResourceAccepted(lastUsedResource);
                else
                    ChooseSecondaryResource(lastUsedResource);
            }
            catch (Exception ex)
            {
                CoreFunctionality.Util.LogError(ex);
                ErrorMessage = CoreFunctionality.Util.GetLocalized("Login_Text_LoginError");
                // Resetting LoginSuccessful re-enters UseOrPickSecondaryResource, which returns at
                // once because the value is now false.
                LoginSuccessful = false;
                LoginRunning = false;
            }
        }

        public async Task FinishLogin()
        {
            //Remove existing data
            await DataStore.ClearItemsAsync();
            // Local items are cleared before the session login runs.
            await SessionManager.Login();

            WeakReferenceMessenger.Default.Send(new RecreateViewsMessage(true));
            WeakReferenceMessenger.Default.Send(new LoginCallMessage(true));
            WeakReferenceMessenger.Default.Send(new SystemStatusDataUpdateMessage(new SystemStatus { LatestStatusChangeAt = Cyritia.Main.AdjustedTime.Time.Now }));

            LoginRunning = false;

            // Turns on automatic login for later launches; a view model already holding a cached
            // ManualLogin is not affected.
            Preferences.Set(nameof(Storage.AutoLoginEnabled), true);

            await GoToItemsPage();
        }

        private async void OnSettingsClicked(object obj)
        {
            // Avoids stacking a second settings page when one is already the topmost modal.
            if (Shell.Current.Navigation.ModalStack.LastOrDefault() is not AppSettingsPage)
                await Shell.Current.Navigation.PushModalAsync(new AppSettingsPage());
        }

        private void OnSecondaryResourceAccepted(LoginResource lr)
        {
            // A null resource stands for the None entry and is accepted only when the menu offered
            // that option; otherwise the tap is ignored.
            if (lr == null && !SecondaryResourceMenuOptional)
                return;

            // Locks the UI again while completion proceeds; FinishLogin releases it.
            LoginRunning = true;

            SecondaryResourceMenuOpen = false;
            SessionManager.SetSecondaryResource(lr);

            WeakReferenceMessenger.Default.Send(new LoginAboutToCompleteMessage(true));
        }

        private static async Task GoToItemsPage()
        {
            // Inside the callback it navigates to ItemsPage unless already there, then goes back
            // one level if the top of the navigation stack is a ProfilePage.
            await CoreFunctionality.Util.PopModal(-1, true, async () =>
            {
                if (Shell.Current.CurrentPage is not ItemsPage)
                    await Shell.Current.GoToAsync($"{nameof(ItemsPage)}");

                // Check if the back page is a ProfilePage
                if (Shell.Current.Navigation.NavigationStack?.LastOrDefault() is ProfilePage)
                    await Shell.Current.GoToAsync("..", true);
            });
        }

        public void ChooseSecondaryResource(LoginResource lastUsedResource)
        {
            // The first section holds at most the last used resource; the second lists every
            // resource, so the last used one appears in both.
            var menuItems1 = new ObservableCollection<MenuItemModel>();
            if (lastUsedResource != null)
            {
                menuItems1.Add(new MenuItemModel
                {
                    PrimaryText = lastUsedResource.Name,
                    SecondaryText = lastUsedResource.Info,
                    TertiaryText = lastUsedResource.Number,
                    Command = AcceptSecondaryResourceCommand,
                    CommandParameter = lastUsedResource,
                });
            }
            var menuItems2 = new ObservableCollection<MenuItemModel>();
            foreach (var loginResource in SecondaryResources)
                menuItems2.Add(new MenuItemModel
                {
                    PrimaryText = loginResource.Name,
                    SecondaryText = loginResource.Info,
                    TertiaryText = loginResource.Number,
                    Command = AcceptSecondaryResourceCommand,
                    CommandParameter = loginResource
                });

            // A new list instance replaces the old one; its setter raises no notification, hence
            // the explicit OnPropertyChanged afterwards.
            SecondaryResourceMenuItems = new()
            {
                new() { Title = CoreFunctionality.Util.GetLocalized("Login_Text_LastUsed"), MenuItems = menuItems1 }
            };

            // Supplier status follows the device type: a vehicle device checks the vehicle's
            // supplier id, any other checks the resource's. For example, a vehicle device with
            // VHC_ExternalSupplierId 5 is a supplier, so ChooseSecondaryResourceOptionalIfSupplier
            // decides whether the choice is optional.
            var isSupplier = (PersistentData.MOT_VehicleDevice && PersistentData.VHC_ExternalSupplierId > 0) ||
                             (!PersistentData.MOT_VehicleDevice && PersistentData.RES_ExternalSupplierId > 0);

            SecondaryResourceOptional = (PersistentData.ChooseSecondaryResourceOptional && !isSupplier) ||
                                       (PersistentData.ChooseSecondaryResourceOptionalIfSupplier && isSupplier);
            if (SecondaryResourceOptional)
            {
                SecondaryResourceMenuOptional = true;
                // The None entry goes to the top of the full list and passes null, which
                // OnSecondaryResourceAccepted accepts because SecondaryResourceMenuOptional was
                // just set.
                menuItems2.Insert(0, new MenuItemModel
                {
                    PrimaryText = CoreFunctionality.Util.GetLocalized("Common_None"),
                    Command = AcceptSecondaryResourceCommand,
                    CommandParameter = null
                });
            }

            // The section is titled Drivers on a vehicle device and Vehicles otherwise.
            SecondaryResourceMenuItems.Add(
                    new()
                    {
                        Title = PersistentData.MOT_VehicleDevice ? CoreFunctionality.Util.GetLocalized("Login_Text_Drivers") : CoreFunctionality.Util.GetLocalized("Login_Text_Vehicles"),
                        MenuItems = menuItems2
                    });

            OnPropertyChanged(nameof(SecondaryResourceMenuItems));

            // Opened last so the menu appears with all items already in place.
            SecondaryResourceMenuOpen = true;
        }
    }
}
