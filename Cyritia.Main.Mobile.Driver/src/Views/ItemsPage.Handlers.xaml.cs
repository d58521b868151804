/*
 * Drives the items page's UI: it builds the swipe actions for each shipment row, switches between
 * the to-do and done tabs, keeps the list's multi-selection mirrored into the view model, fades
 * the nav bar while scrolling, and handles the back button. OnAppearing registers for
 * bar-visibility messages and OnDisappearing unregisters them, so the two must stay paired.
 * Selection flows from the CollectionView's SelectedItems into _viewModel.SelectedItems through
 * AddSelectedItems. OnSelectItem pushes an item's own Selected flag back into the list. Before new
 * swipe items are added, the existing ones are disconnected and cleared.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views.Menus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using MvvmHelpers;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ItemsPage
{
    void CreateSwipeItems(SwipeBox swipeView)
    {
        // Rows not bound to an Item return before the clearing, so they keep whatever swipe items
        // they already had.
        var Shipment = swipeView?.BindingContext as Item;
        if (Shipment == null)
            return;
        try
        {
            // Disconnecting handlers before Clear releases the platform views of the old swipe
            // items. An InvalidOperationException here is swallowed so the rebuild still
            // continues.
            swipeView.LeftItems.ForEach(item => item.Handler?.DisconnectHandler());
            swipeView.LeftItems.Clear();
            swipeView.RightItems.ForEach(item => item.Handler?.DisconnectHandler());
            swipeView.RightItems.Clear();
        }
        catch (InvalidOperationException)
        {
        }

        // Read-only shipments end up with no swipe items at all, because the old ones were already
        // cleared above.
        if (Shipment.IsReadOnly) return;
        var NextShipment = Shipment.NextShipment;
        try
        {
            // The left action is chosen in this order. A revoked but unconfirmed shipment shows a
            // confirm button, and a revoked and confirmed one shows nothing. Otherwise a
            // next-status action appears if a next status exists and permission allows it, else an
            // Open button. A null NextShipment throws here and is logged by the catch, which can
            // leave the row without swipe items.
            if (NextShipment!.StatusRevoked)
            {
                if (!NextShipment!.StatusConfirmed)
                {
                    var (statusColor, textColor) = Util.GetShipmentStatusColor(NextShipment!.CurrentStatus, NextShipment!.SAS_Revoked);
                    swipeView.LeftItems.Add(SwipeBox.CreateSwipeItem(swipeView.BindingContext, "ConfirmRevoked", 200, "", null, Util.GetLocalized("Items_Btn_Confirm"), statusColor, textColor, true));
                }
            }
            else if (Shipment.NextStatus != null && _viewModel.CheckCanSetNextStatusPermissions(Shipment))
            {
                var (nextStatusColor, nextTextColor) = Util.GetShipmentStatusColor(NextShipment!.NextStatus, NextShipment!.SAS_Revoked);
                // Unlike the other left actions, this one passes a binding path and the shipment
                // instead of fixed localized text.
                swipeView.LeftItems.Add(SwipeBox.CreateSwipeItem(swipeView.BindingContext, "CheckLockedShipmentBeforeStatusChange", 200, "NextStatus.SHS_Name", Shipment, null, nextStatusColor, nextTextColor, true));
            }
            else
                swipeView.LeftItems.Add(SwipeBox.CreateSwipeItem(swipeView.BindingContext, "OpenDetailView", 200, "", null, Util.GetLocalized("Items_Btn_Open"), null, null, true));
            // The right-side select toggle appears only in the default list mode, and only when at
            // least one bulk permission is granted. Its text is "-" for a selected item and "+"
            // otherwise, fixed when the item is created.
            if (!_viewModel.DoneShipmentsMode && !_viewModel.ConfirmRevokedShipmentsMode && !_viewModel.ConfirmNewShipmentsMode)
                if (_viewModel.SetMultipleStatusPermission || _viewModel.GiveAwayPermission || _viewModel.LeaveAtTerminalPermission)
                {
                    var (multiStatusColor, multiTextColor) = Util.GetShipmentStatusColor(NextShipment.CurrentStatus, NextShipment.SAS_Revoked);
                    swipeView.RightItems.Add(SwipeBox.CreateSwipeItem(swipeView.BindingContext, "Select", null, "",
                        null, (swipeView.BindingContext as Item).Selected ? "-" : "+", multiStatusColor, multiTextColor, false));
                }
        }
        catch (Exception e)
        {
            ReportsManager.LogError(e);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.OnAppearing();
        ConnectionStatus.OnLoaded(this, EventArgs.Empty);
        // Registration is keyed on this page. Registering the same message type again without the
        // Unregister in OnDisappearing would make WeakReferenceMessenger throw.
        WeakReferenceMessenger.Default.Register<UpdateBarsVisibilityMessage>(this,
            (r, m) => { OnUpdateBarsVisibility(m.Value); });
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS the content is extended by a negative bottom margin. It uses the bottom inset
            // while booting or initially syncing, and the tab height otherwise.
            var bottomMargin = _viewModel.IsBooting || _viewModel.IsInitialSyncing ? -StorageManager.Instance.BottomInset : -App.TabHeight;
            Content.Margin = new Thickness(0, 0, 0, bottomMargin);
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ConnectionStatus.OnUnloaded(this, EventArgs.Empty);
        CameraViewView?.OnDisappearing();
        WeakReferenceMessenger.Default.Unregister<UpdateBarsVisibilityMessage>(this);
    }

    async void TabTappedTodo(object sender, EventArgs e)
    {
        // Resetting _scrollIndex makes RestoreLastScrollPosition go back to the top after a tab
        // switch.
        _scrollIndex = 0;
        TabTodoButton.FontAttributes = FontAttributes.Bold;
        TabTodoButton.FontFamily = "RobotoBold";

        TabDoneButton.FontAttributes = FontAttributes.None;
        TabDoneButton.FontFamily = "Roboto";

        await _viewModel.SwitchTabMode(ItemsViewModel.ShipmentViewMode.Default);
        ActiveShipmentList.ScrollTo(0, position: ScrollToPosition.MakeVisible, animate: true);
    }

    /// <summary>
    /// Mirrors TabTappedTodo, with the bold styling moved to the done tab.
    /// </summary>
    async void TabTappedDone(object sender, EventArgs e)
    {
        _scrollIndex = 0;
        TabDoneButton.FontAttributes = FontAttributes.Bold;
        TabDoneButton.FontFamily = "RobotoBold";

        TabTodoButton.FontAttributes = FontAttributes.None;
        TabTodoButton.FontFamily = "Roboto";

        await _viewModel.SwitchTabMode(ItemsViewModel.ShipmentViewMode.Done);
        ActiveShipmentList.ScrollTo(0, position: ScrollToPosition.MakeVisible, animate: true);
    }

    void PostChangeMode()
    {
        // Forces a layout pass at the list's current size, on iOS only.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            // Code to run on iOS
            ActiveShipmentList.Layout(new Rect(0, 0, ActiveShipmentList.Width, ActiveShipmentList.Height));
    }

    async Task RestoreLastScrollPosition()
    {
        // Runs on the UI thread and passes group index -1, meaning an ungrouped position, with no
        // animation.
        await Dispatcher.DispatchAsync(delegate
        {
            if (ActiveShipmentList != null)
                ActiveShipmentList.ScrollTo(_scrollIndex, -1, ScrollToPosition.Start, false);
        });
    }

    private void ActiveShipmentList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        AddSelectedItems();
    }

    void OnSelectItem(Item item)
    {
        // Reconciles the list selection with the item's Selected flag, and does nothing when they
        // already agree, so an item is never added twice.
        bool selectedInList = ActiveShipmentList.SelectedItems.Contains(item);

        if (selectedInList && !item.Selected)
            ActiveShipmentList.SelectedItems.Remove(item);
        else if (!selectedInList && item.Selected)
            ActiveShipmentList.SelectedItems.Add(item);

        _viewModel.RefreshOnSelection();
    }

    void OnClearSelection()
    {
        // The selection is copied with ToList so the loop never iterates a collection that the
        // deselect commands may change.
        ActiveShipmentList.SelectedItems.ToList().ForEach(item =>
            (item as Item)?.Select.Execute(false));
    }

    void AddSelectedItems()
    {
        if (_viewModel == null)
            return;
        SoundManager.HapticOrVibrate(false);
        // The view model's selection is rebuilt from scratch on every change. An entry that is not
        // an Item is added as null.
        _viewModel.NumSelected = ActiveShipmentList.SelectedItems.Count;
        _viewModel.SelectedItems.Clear();
        ActiveShipmentList.SelectedItems.ForEach(item =>
        {
            var castedItem = (item as Item);
            _viewModel.SelectedItems.Add(castedItem);
        });

        // Re-announces the permission after the rebuild so bound controls re-evaluate it against
        // the new selection.
        _viewModel.OnPropertyChanged(nameof(_viewModel.SetMultipleStatusPermission));
    }

    void ClearSearch_OnPressed(object sender, EventArgs e)
    {
        SoundManager.HapticOrVibrate(true);
        SearchEntry.Text = "";
        Dispatcher.Dispatch(() => { SearchEntry.Focus(); });
    }

    void ActiveShipmentList_OnScrolled_Collection(object sender, ItemsViewScrolledEventArgs e)
    {
        // With an offset of -50 the opacity is 1 - 0.5 = 0.5. Offsets of -100 or lower give 0, and
        // any offset of 0 or more gives full opacity.
        var newOpacity = e.VerticalOffset < 0
            ? Math.Max(0, Math.Min(1 - e.VerticalOffset / -100, 1))
            : 1;

        // The update is dispatched only when the value differs, rather than on every scroll event.
        if (NavBar.Opacity != newOpacity)
            Dispatcher.Dispatch(() => { NavBar.Opacity = newOpacity; });
    }

    void SearchBar_OnTapped(object sender, TappedEventArgs e)
    {
        if (_viewModel.ShowSearch)
            SearchEntry.Focus();
    }

    protected override bool OnBackButtonPressed()
    {
        // Back first leaves manual sorting, and otherwise sets a logout warning. Returning true in
        // both cases keeps the system back action from navigating off this page.
        if (_viewModel.ManualSortingOn)
        {
            _viewModel.ToggleManualSorting.Execute(null);
            return true;
        }
        _viewModel.WarningMessage = Util.GetLocalized("ItemPage_Text_LogoutWarning");
        return true;
    }
}
