/*
 * Builds compiled, typed bindings from members of ItemsViewModel for the items page's search,
 * scanning, menu, busy state and sorter controls. Each member is a private static
 * expression-bodied property, so every read calls BindingBase.Create again and returns a new
 * binding built from a static lambda over the view model. The lambda itself fixes what the binding
 * reads, so a renamed view model member fails at compile time rather than silently at runtime. All
 * the sorter-status bindings index one shared SortersStatus collection by string key.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {

        public ItemsPage()
        {
        }

        // Search
        private static BindingBase SearchTextBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SearchText);

        /// <summary>
        /// Like every property in this class, this is a getter rather than a stored field, so two
        /// reads give two separate binding objects that share no state.
        /// </summary>
        private static BindingBase SearchCommandBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.Search);

        // Scanning
        private static BindingBase ToggleScanningBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.ToggleScanning);

        private static BindingBase ScanButtonColorBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.ScanButtonColor);

        // Menu and state
        private static BindingBase ToggleMenuBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.ToggleMenu);

        private static BindingBase TrueBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.True);

        private static BindingBase IsBusyBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.IsBusy);

        // Sorting
        private static BindingBase ToggleSorterMenuBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.ToggleSorterMenu);

        private static BindingBase SorterOpenBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SorterOpen);

        private static BindingBase ToggleSorterDirectionBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.ToggleSorterDirection);

        private static BindingBase SorterDirectionBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SorterDirection);

        private static BindingBase ClearSortersBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.ClearSorters);

        private static BindingBase ActiveSorterNameBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.ActiveSorterName);

        private static BindingBase SetSorterBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SetSorter);

        /// <summary>
        /// The ?. makes the whole expression null when SortersStatus is null, so the bound control
        /// gets null rather than an exception. The key string must match an entry in SortersStatus
        /// exactly, and a missing key behaves however that collection's indexer does.
        /// </summary>
        private static BindingBase SorterStatusBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterStatus"]);

        private static BindingBase SorterEarliestPickupTimeBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterEarliestPickupTime"]);

        private static BindingBase SorterLatestPickupTimeBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterLatestPickupTime"]);

        private static BindingBase SorterEarliestDeliveryTimeBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterEarliestDeliveryTime"]);

        private static BindingBase SorterLatestDeliveryTimeBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterLatestDeliveryTime"]);

        private static BindingBase SorterTimeLastScanBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterTimeLastScan"]);

        private static BindingBase SorterAddressFromZipcodeBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterAddressFromZipcode"]);

        private static BindingBase SorterAddressToZipcodeBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterAddressToZipcode"]);

        /// <summary>
        /// These keyed bindings differ only in their key string. For example, a new status value
        /// needs both a matching key in SortersStatus and another property of this same shape.
        /// </summary>
        private static BindingBase SorterAddressFromBinding =>
            BindingBase.Create(static (ItemsViewModel vm) => vm.SortersStatus?["SorterAddressFrom"]);
    }
}
