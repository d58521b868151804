/*
 * Builds the items page, makes a new view model its binding context, and subscribes the page to
 * messenger messages. Each handler passes its message to a page method, a control or the view
 * model, so other code drives the list, selection, search, scanning and templates by sending
 * messages.
 */
namespace Cyritia.Main.Mobile.Driver.Views;

using CommunityToolkit.Maui.Alerts;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Enums;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData.Model;
using ShopShipment = Cyritia.Main.Mobile.SyncData.Model.ShopShipment;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ItemsPage : ContentPage
{
    public ItemsPage()
    {
        InitializeComponent();
        // The one instance is both the binding context and _viewModel, so the handlers below act
        // on the object the UI is bound to.
        BindingContext = _viewModel = new ItemsViewModel(this);

        Service.WeakReferenceMessenger.Register(this, (object r, ResetItemsSourceMessage m) =>
        {
            // A fresh binding to Items makes the list take its items from the view model again.
            ActiveShipmentList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Items", source: _viewModel));
        });

        Service.WeakReferenceMessenger.Register(this, async (object r, RestoreScrollPositionMessage m) =>
        {
            await RestoreLastScrollPosition();
        });

        Service.WeakReferenceMessenger.Register(this, (object r, PostChangeModeMessage m) =>
        {
            PostChangeMode();
        });

        Service.WeakReferenceMessenger.Register(this, (object r, RefreshSelectionMessage m) =>
        {
            AddSelectedItems();
        });

        Service.WeakReferenceMessenger.Register(this, (object r, ClearSelectionMessage m) =>
        {
            OnClearSelection();
        });

        Service.WeakReferenceMessenger.Register(this, (object r, ShowSearchMessage m) =>
        {
            if (m.Value)
            {
                CoreFunctionality.Managers.SoundManager.HapticOrVibrate(true);

                SearchEntry.Focus();

                // Resets the suggestions' vertical offset to 0 each time search opens.
                SearchSuggestions.TranslationY = 0;
            }
            else
                SearchEntry.Unfocus();
        });

        Service.WeakReferenceMessenger.Register(this, async (object r, ScanResultMessage m) =>
        {
            // A scan is dropped unless this page is the current Shell page and search is shown.
            if (Shell.Current.CurrentPage != this || !_viewModel.ShowSearch)
                return;
            CoreFunctionality.Managers.SoundManager.HapticOrVibrate(false);

            await _viewModel.OnSearch(m.Value, true);
        });

        Service.WeakReferenceMessenger.Register(this, (object r, RecreateViewsMessage m) =>
        {
            CreateDataTemplates();
        });

        Service.WeakReferenceMessenger.Register(this, async (object _, CameraPermissionApprovedMessage _) =>
        {
            await CameraViewView.OnAppearing();
        });
    }
}
