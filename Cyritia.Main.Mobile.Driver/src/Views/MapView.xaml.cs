/*
 * Hosts a custom map inside a MAUI content view and builds its view model from the parent view
 * model. It wires the pin buttons: the secondary button runs the pin item's SetNextStatus command,
 * and the primary button opens the item detail page only when the parent is an ItemsViewModel. On
 * first load it moves the map to the current position and initializes the view model, while a
 * one-shot map-ready message zooms to the current position. Dispose unhooks events and the
 * message, disposes the view model and disconnects handlers, logging any exception.
 */
namespace Cyritia.Main.Mobile.Driver.Views {
    public partial class MapView : global::Microsoft.Maui.Controls.ContentView, global::System.IDisposable {
        
        /// <summary>
        /// Set after the first Loaded event, so later Loaded events skip the initial move and Init.
        /// </summary>
        private bool _loaded;
        
        
        public global::Cyritia.Main.Mobile.Driver.ViewModels.MapViewViewModel ViewModel {
            get;
            private set;
        }
        
        
        public global::Cyritia.Main.Mobile.Driver.Renderers.CustomMap Map {
            get;
            private set;
        }
        
        
        public MapView(global::Cyritia.Main.Mobile.Driver.ViewModels.BaseViewModel parentVM, bool showAutoZoom = true) {
            this.InitializeComponent();
            this.Map = this.map;
            // The view model receives the map control itself along with the parent, so it can act
            // on the map directly.
            Cyritia.Main.Mobile.Driver.ViewModels.MapViewViewModel vm = new Cyritia.Main.Mobile.Driver.ViewModels.MapViewViewModel(parentVM, this.map) {
                    ShowAutoZoom = showAutoZoom};
            this.ViewModel = vm;
            this.BindingContext = vm;
            this.map.SecondaryPinButtonAction = async (Cyritia.Main.Mobile.Driver.Renderers.CustomPin pin) => {
                await pin.Item.SetNextStatus.ExecuteAsync(0);
            };
            if ((parentVM is Cyritia.Main.Mobile.Driver.ViewModels.ItemsViewModel)) {
                this.map.PrimaryPinButtonAction = (Cyritia.Main.Mobile.Driver.Renderers.CustomPin pin) => {
                    return this.GoToDetailPage(pin);
                };
            }
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
            // The handler unregisters itself after the first message, so the zoom runs once;
            // Dispose also unregisters in case no message ever arrives.
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<Cyritia.Main.Mobile.Driver.Messages.MapReadyMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, (object r, Cyritia.Main.Mobile.Driver.Messages.MapReadyMessage m) => {
                this.map.ZoomToCurrentPositionAction?.Invoke();
                CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Unregister<Cyritia.Main.Mobile.Driver.Messages.MapReadyMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this);
            });
        }
        
        
        private async global::System.Threading.Tasks.Task GoToDetailPage(Cyritia.Main.Mobile.Driver.Renderers.CustomPin pin) {
            global::System.Collections.Generic.Dictionary<string, object> data = new global::System.Collections.Generic.Dictionary<string, object>();
            data["ItemId"] = pin.Item.Id;
            data["SwitchEnabled"] = false;
            // The detail page receives ItemId and SwitchEnabled false as Shell navigation
            // parameters.
            await global::Microsoft.Maui.Controls.Shell.Current.GoToAsync("ItemDetailPage", data);
        }
        
        
        private void OnMapClicked(object sender, global::Microsoft.Maui.Controls.Maps.MapClickedEventArgs e) {
            // Any tap on the map turns auto zoom off in the view model.
            this.ViewModel.AutoZoom = false;
        }
        
        
        private async void OnLoaded(object sender, global::System.EventArgs e) {
            if ((this._loaded == false)) {
                this.map.MoveToCurrentPosition(4);
                await this.ViewModel.Init();
            }
            // The flag is set only after Init is awaited, so a second Loaded event arriving while
            // Init is pending runs the block again.
            this._loaded = true;
        }
        
        
        private void OnUnloaded(object sender, global::System.EventArgs e) {
        }
        
        
        public void Dispose() {
            this.Loaded -= this.OnLoaded;
            this.Unloaded -= this.OnUnloaded;
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Unregister<Cyritia.Main.Mobile.Driver.Messages.MapReadyMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this);
            // Failures while tearing down the view model or handlers are logged, not rethrown; the
            // unhooking above runs outside the try.
            try {
                this.ViewModel?.Dispose();
                this.ViewModel = null;
                this.Map?.Handler?.DisconnectHandler();
                // Clears both the generated map field and the public property.
                this.map = this.Map = null;
                this.Handler?.DisconnectHandler();
            }
            catch (global::System.Exception ex) {
                Util.LogError(ex);
            }
        }
    }
}
