using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Cyritia.Main.Mobile.SyncData;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.DataMobile;
using NativeMedia;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;
using DataContainer = Cyritia.Main.Mobile.Driver.DataMobile.DataContainer;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    /// <summary>
    /// A base view model class implementing INotifyPropertyChanged, IDisposable, and providing common properties for data-bound views.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Data store for local database operations.
        /// </summary>
        private IDataStore<Item> _dataStore;
        /// <summary>
        /// Persistent data backing store.
        /// </summary>
        private PersistentData _persistentData;
        /// <summary>
        /// Server proxy for communication with backend service.
        /// </summary>
        private ServerProxy _serverProxy;
        /// <summary>
        /// Manager for device location-related operations.
        /// </summary>
        private LocationManager _locationManager;
        /// <summary>
        /// Session manager.
        /// </summary>
        private SessionManager _sessionManager;
        /// <summary>
        /// Notification manager.
        /// </summary>
        private INotificationManager _notificationManager;

        /// <summary>
        /// Whether this object is disposed.
        /// </summary>
        protected bool _disposed = false;

        /// <summary>
        /// Whether view-model Init has been executed.
        /// </summary>
        protected bool _inited = false;

        /// <summary>
        /// Data storage mechanism.
        /// </summary>
        public StorageManager Storage { get { return StorageManager.Instance; } }

        /// <summary>
        /// App color hex queries.
        /// </summary>
        public CyritiaColors Color { get { return CyritiaColors.Instance; } }

        /// <summary>
        /// Data container backing store.
        /// </summary>
        public DataContainer DataContainer { get { return ServerProxy.DataContainer; } }

        /// <summary>
        /// Data store for local database operations.
        /// </summary>
        public IDataStore<Item> DataStore { get { if (_dataStore == null) { _dataStore = DependencyService.Get<IDataStore<Item>>(); } return _dataStore; } }

        /// <summary>
        /// Persistent data backing store.
        /// </summary>
        public PersistentData PersistentData { get { if (_persistentData == null) { _persistentData = DependencyService.Get<PersistentData>(); } return _persistentData; } }

        /// <summary>
        /// Server proxy for communication with backend service.
        /// </summary>
        public ServerProxy ServerProxy { get { if (_serverProxy == null) { _serverProxy = DependencyService.Get<ServerProxy>(); } return _serverProxy; } }

        /// <summary>
        /// Manager for device location-related operations.
        /// </summary>
        public LocationManager LocationManager { get { if (_locationManager == null) { _locationManager = DependencyService.Get<LocationManager>(); } return _locationManager; } }
        
        /// <summary>
        /// Session manager for user sessions.
        /// </summary>
        public SessionManager SessionManager { get { if (_sessionManager == null) { _sessionManager = DependencyService.Get<SessionManager>(); } return _sessionManager; } }

        /// <summary>
        /// Notification manager.
        /// </summary>
        public INotificationManager NotificationManager { get { if (_notificationManager == null) { _notificationManager = DependencyService.Get<INotificationManager>(); } return _notificationManager; } }
        
        /// <summary>
        /// Whether the app is running in debug.
        /// </summary>
        public bool IsDebug { get { return false; } }

        /// <summary>
        /// IsBusy is only a bindable flag. Setting it does not block commands or calls on its own.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// Whether view model is handling an unsynchronized function.
        /// </summary>
        public bool IsBusy { get { return _isBusy; } set { SetProperty(ref _isBusy, value); } }

        /// <summary>
        /// Title starts as an empty string rather than null. The message fields start as null,
        /// which the Show flags treat the same as empty.
        /// </summary>
        private string _title = string.Empty;

        /// <summary>
        /// Header title.
        /// </summary>
        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }

        /// <summary>
        /// The setter passes force, so assigning the same text again still raises PropertyChanged
        /// and recomputes ShowError. If a view hid the banner by setting ShowError to false,
        /// re-posting the same error shows it again. Null, "" and whitespace-only text all set
        /// ShowError to false; "Timeout" sets it to true.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// First error message.
        /// </summary>
        public string ErrorMessage { get { return _errorMessage; } set { SetProperty(ref _errorMessage, value, () => { ShowError = !string.IsNullOrWhiteSpace(value); }, force: true); } }

        /// <summary>
        /// ShowError is normally driven by ErrorMessage. Setting it directly hides or shows the
        /// banner without changing the message text.
        /// </summary>
        private bool _showError;

        /// <summary>
        /// Whether to show first error.
        /// </summary>
        public bool ShowError { get { return _showError; } set { SetProperty(ref _showError, value); } }

        private string _warningMessage;

        /// <summary>
        /// First warning message.
        /// </summary>
        public string WarningMessage { get { return _warningMessage; } set { SetProperty(ref _warningMessage, value, () => { ShowWarning = !string.IsNullOrWhiteSpace(value); }, force: true); } }

        private bool _showWarning;

        /// <summary>
        /// Whether to show first warning.
        /// </summary>
        public bool ShowWarning { get { return _showWarning; } set { SetProperty(ref _showWarning, value); } }

        private string _message;

        /// <summary>
        /// First message.
        /// </summary>
        public string Message { get { return _message; } set { SetProperty(ref _message, value, () => { ShowMessage = !string.IsNullOrWhiteSpace(value); }, force: true); } }

        private bool _showMessage;

        /// <summary>
        /// Whether to show first message.
        /// </summary>
        public bool ShowMessage { get { return _showMessage; } set { SetProperty(ref _showMessage, value); } }

        /// <summary>
        /// The second set of error, warning and info messages follows the same rules as the first
        /// and is fully independent of it. Clearing one set leaves the other untouched.
        /// </summary>
        private string _errorMessage2;

        /// <summary>
        /// Second error message.
        /// </summary>
        public string ErrorMessage2 { get { return _errorMessage2; } set { SetProperty(ref _errorMessage2, value, () => { ShowError2 = !string.IsNullOrWhiteSpace(value); }, force: true); } }

        private bool _showError2;

        /// <summary>
        /// Whether to show second error.
        /// </summary>
        public bool ShowError2 { get { return _showError2; } set { SetProperty(ref _showError2, value); } }

        private string _warningMessage2;

        /// <summary>
        /// Second warning message.
        /// </summary>
        public string WarningMessage2 { get { return _warningMessage2; } set { SetProperty(ref _warningMessage2, value, () => { ShowWarning2 = !string.IsNullOrWhiteSpace(value); }, force: true); } }

        private bool _showWarning2;

        /// <summary>
        /// Whether to show second warning.
        /// </summary>
        public bool ShowWarning2 { get { return _showWarning2; } set { SetProperty(ref _showWarning2, value); } }

        private string _message2;

        /// <summary>
        /// Second message.
        /// </summary>
        public string Message2 { get { return _message2; } set { SetProperty(ref _message2, value, () => { ShowMessage2 = !string.IsNullOrWhiteSpace(value); }, force: true); } }

        private bool _showMessage2;

        /// <summary>
        /// Whether to show second message.
        /// </summary>
        public bool ShowMessage2 { get { return _showMessage2; } set { SetProperty(ref _showMessage2, value); } }

        /// <summary>
        /// Flagged has three states: null, true and false. Null is distinct from false and compares
        /// unequal to it in SetProperty, so switching between them notifies.
        /// </summary>
        private bool? _flagged;

        /// <summary>
        /// Whether a calendar item is flagged or not.
        /// Generic.
        /// </summary>
        public bool? Flagged { get { return _flagged; } set { SetProperty(ref _flagged, value); } }

        /// <summary>
        /// Command to clear <see cref="ErrorMessage"/>.
        /// </summary>
        public ICommand ClearError { get { return new Command(() => { ErrorMessage = ""; }); } }

        /// <summary>
        /// Command to clear <see cref="WarningMessage"/>.
        /// </summary>
        public ICommand ClearWarning { get { return new Command(() => { WarningMessage = ""; }); } }

        /// <summary>
        /// Command to clear <see cref="Message"/>.
        /// </summary>
        public ICommand ClearMessage { get { return new Command(() => { Message = ""; }); } }

        /// <summary>
        /// Command to clear <see cref="ErrorMessage2"/>.
        /// </summary>
        public ICommand ClearError2 { get { return new Command(() => { ErrorMessage2 = ""; }); } }

        /// <summary>
        /// Command to clear <see cref="WarningMessage2"/>.
        /// </summary>
        public ICommand ClearWarning2 { get { return new Command(() => { WarningMessage2 = ""; }); } }

        /// <summary>
        /// Command to clear <see cref="Message2"/>.
        /// </summary>
        public ICommand ClearMessage2 { get { return new Command(() => { Message2 = ""; }); } }

        /// <summary>
        /// Command to go to System Settings.
        /// </summary>
        public ICommand GoToSystemSettings { get { return new Command((o) => { AppInfo.ShowSettingsUI(); }); } }

        /// <summary>
        /// Command to go back.
        /// </summary>
        public ICommand GoBack { get { return new AsyncRelayCommand(async () => { if (Shell.Current.Navigation.ModalStack.Any()) { await Util.PopModal(); } else if (Shell.Current.Navigation.NavigationStack.Any()) { try { await Shell.Current.GoToAsync(".."); } catch (Exception error) { Util.LogError(error); } } }); } }

        /// <summary>
        /// Command to pop modal.
        /// </summary>
        public ICommand PopModal { get { return new AsyncRelayCommand(async () => { await Util.PopModal(); }); } }

        /// <summary>
        /// Design toggles. Key can be class + "." + property or name given in XAML.
        /// </summary>
        public Dictionary<string, bool> EnabledProperties { get { return PersistentData.DesignPropertySettings; } }

        /// <summary>
        /// Nothing is resolved here. Each service is fetched from DependencyService on first access
        /// of its property and then cached in its field, so building a view model touches no
        /// service.
        /// </summary>
        public BaseViewModel()
        {
        }

        /// <summary>
        /// Disposes all disposable objects.
        /// </summary>
        public void Dispose()
        {
            // Overrides of Dispose(bool) run before _disposed is set, so they still see false
            // while they clean up.
            Dispose(true);
            // Suppress finalization.
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Optional method used by <see cref="Dispose()"/>.
        /// </summary>
        /// <param name="disposing">Whether this object is disposing.</param>
        public virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Asynchronous method to execute after this class has been created.
        /// </summary>
        /// <returns>Awaiter.</returns>
        public virtual async Task Init()
        {
            // Only this line sets _inited. Overrides that don't call base leave it false. There is
            // no await here, so the method completes synchronously.
            _inited = true;
        }

        /// <summary>
        /// Sets a property of the backing store value. Fires PropertyChanged.
        /// </summary>
        /// <typeparam name="T">Backing store value type.</typeparam>
        /// <param name="backingStore">Changing backing store.</param>
        /// <param name="value">New backing store value.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="onChanged">Optional onChange event.</param>
        /// <param name="force">Whether to fire PropertyChanged despite equal values.</param>
        /// <returns>Whether the property name changed.</returns>
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [CallerMemberName] string propertyName = "", bool force = false)
        {
            // Equality uses the type's default comparer, so two nulls or two equal strings count
            // as unchanged. With force set, the value is always stored and PropertyChanged always
            // fires, even when nothing changed.
            if (EqualityComparer<T>.Default.Equals(backingStore, value) && !force)
            {
                // Returning false tells callers that no notification was raised and onChanged did
                // not run.
                return false;
            }

            backingStore = value;
            // The backing field is written before the notification, so handlers reading the
            // property see the new value.
            OnPropertyChanged(propertyName);

            if (onChanged != null)
            {
                // This runs after the notification for the changed property. For the message
                // properties, the Show flag's own change event therefore follows the message's
                // event.
                onChanged();
            }

            // True means the field was assigned and PropertyChanged was raised, including forced
            // assignments of an equal value.
            return true;
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Fires PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defines PropertyChanged function.
        /// </summary>
        /// <param name="propertyName">Changing property name.</param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers, nothing is raised. The new value is still stored by the caller.
            if (PropertyChanged != null)
            {
                // A new event args object is built for each notification, carrying the property
                // name. For Show flags set from a message setter, that name is the flag's own
                // property name.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Always-true.
        /// </summary>
        public bool True { get; set; } = true;

        /// <summary>
        /// Always-false.
        /// </summary>
        public bool False { get; set; } = false;
    }
}
