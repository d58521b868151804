/*
 * Drives the shipment list as a logged-in driver and checks both what the app shows and what the
 * server holds afterwards. Each test begins with Start, which resets to the login page on a fresh
 * server, can edit the server's store before logging in, and waits until the list has settled.
 * Start also keeps the view model in _vm, which Rows and RowsAre read. Commands go through Run, so
 * async ones are awaited and the UI settles before any assertion. Server-side results are polled
 * with Until and Held because the app sends changes in the background. All tests share one app
 * through the xUnit "App" collection, so tests that change sorters, search or filters put them
 * back in finally blocks.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Xunit;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;
using static Cyritia.Main.Mobile.Tests.AppHarness;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// The items tab (ItemsPage, ItemsViewModel) as a logged-in driver against the replacement
/// server: the list and its groups, sync from the list, search, sort, filter, manual sorting, new and
/// revoked shipments, multi-select. The seed gives driver1 FB1001/FB1002 (assigned: new) and
/// FB1003/FB1004 (accepted); FB1005 is driver2's.
/// </summary>
[Collection("App")]
public class ItemsListTests(AppHarness app)
{
    /// <summary>
    /// Set by Start; Rows and RowsAre read it, so they only work after Start has run in the same
    /// test.
    /// </summary>
    ItemsViewModel _vm;

    // A fresh server from the seed, logged in, the list loaded (two new, two active).
    ItemsViewModel Start(Action<DriverServer.Store> beforeLogin = null)
    {
        // A fresh server means each test starts from the seed, whatever earlier tests in the
        // collection changed on it.
        app.ResetToLogin(freshServer: true);
        // The hook runs after the reset and before login, so its edits are already in place for
        // the app's first sync. For example, the multi-select test adds a proof type here, and the
        // different-statuses test moves 104 to status 15.
        beforeLogin?.Invoke(app.Store);
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        // The page reached after login must be the items page; the cast throws otherwise.
        _vm = (ItemsViewModel)app.CurrentPage.BindingContext;
        // The list should hold two rows (the accepted FB1003 and FB1004) and two new items. On
        // failure the message appends at most the last 4000 characters of the log; Math.Min keeps
        // the range valid when the log is shorter.
        Assert.True(app.WaitFor(() => Rows().Count == 2 && _vm.NewItems.Count == 2), app.Render() + app.Log[^Math.Min(app.Log.Length, 4000)..]);
        // The new ones' automatic "arrived" reaches the server; the list reloads once more after it.
        Assert.True(Until(() => Status(app.Held(101)) == "Arrived" && Status(app.Held(102)) == "Arrived"), app.Held(101) + "\n" + app.Log[^Math.Min(app.Log.Length, 3000)..]);
        // The fixed pause lets the reload set off by the arrived statuses begin, so the next wait
        // sees that reload finish rather than passing before it starts.
        Thread.Sleep(1000);
        // IsBusy must also be false, so no test starts while a reload could still replace the
        // items.
        Assert.True(app.WaitFor(() => !_vm.IsBusy && Rows().Count == 2), app.Render());
        return _vm;
    }

    // The shipment rows of the list as drawn (freight bills, in order).
    List<string> Rows() => app.OnUi(() => _vm.Items.OfType<Item>().Select(i => i.Shipment.SHI_FreightBill).ToList());

    /// <summary>
    /// OfType keeps only Item entries, so any other objects in the given list are skipped; it
    /// serves NewItems and RevokedItems as well as the rows.
    /// </summary>
    static List<string> Bills(IEnumerable<object> items) => items.OfType<Item>().Select(i => i.Shipment.SHI_FreightBill).ToList();

    // A command as the page's binding runs it; an async one is awaited.
    void Run(ICommand command, object parameter = null)
    {
        // An async command is run with ExecuteAsync through OnUiAsync so its task can be waited
        // on; a plain ICommand's Execute returns as soon as it is called.
        if (command is IAsyncRelayCommand a)
            app.OnUiAsync(() => a.ExecuteAsync(parameter));
        else
            app.OnUi(() => command.Execute(parameter));
        // Settling after either path lets the bindings and navigation started by the command
        // finish before the caller asserts.
        app.Settle();
    }

    /// <summary>
    /// Waits, with a limit of 10, until the rows match the given bills in order and the view model
    /// is idle. Called with no bills, it waits for an empty list. It returns false instead of
    /// throwing, so callers wrap it in Assert.True.
    /// </summary>
    bool RowsAre(params string[] bills) => app.WaitFor(() => Rows().SequenceEqual(bills) && !_vm.IsBusy, 10);

    [Fact]
    public void List_ShowsTheDriversShipments_NewOnesOnACard_AndAnEmptyDoneTab()
    {
        var vm = Start();
        // Order sorts both sides, so only which rows are present is checked, not the list's own
        // order.
        Assert.Equal(["FB1003", "FB1004"], Rows().Order());
        Assert.Equal(["FB1001", "FB1002"], Bills(app.OnUi(() => vm.NewItems.ToList())).Order());
        Assert.DoesNotContain("FB1005", app.Render());
        Assert.Contains("2 new orders to confirm", app.Render());
        // The to-do tab's title should contain 4, the two new shipments plus the two accepted
        // ones.
        Assert.Contains("4", app.OnUi(() => vm.TabTodoTitle));

        app.OnUiAsync(() => vm.SwitchTabMode(ItemsViewModel.ShipmentViewMode.Done));
        // The Done tab must show no rows and also set the empty message, which the rendered "No
        // shipments" confirms.
        Assert.True(app.WaitFor(() => Rows().Count == 0 && vm.ShowEmptyMessage), app.Render());
        Assert.Contains("No shipments", app.Render());
        app.OnUiAsync(() => vm.SwitchTabMode(ItemsViewModel.ShipmentViewMode.Default));
        Assert.True(app.WaitFor(() => Rows().Count == 2));
    }

    [Fact]
    public void ForceFullSync_BringsWhatTheDeviceWasNotToldAbout_PullToRefreshRedrawsTheList()
    {
        var vm = Start();
        // Changed on the server without a push or a newer stamp: only a full sync brings it.
        app.Store.Data.Shipments.First(s => s.SHI_Id == 103).SHI_Customer = "Renamed Customer";
        Run(vm.ForceFullSyncCommand);
        Assert.True(app.WaitFor(() => app.Render().Contains("Renamed Customer")), app.Render());

        // Clearing the lists locally empties the rows, so the pull to refresh that follows must
        // refill both the rows and the new items by itself.
        WeakReferenceMessenger.Default.Send(new ClearItemsListsMessage(true));
        Assert.True(app.WaitFor(() => Rows().Count == 0));
        Run(vm.PulledToRefresh);
        Assert.True(app.WaitFor(() => Rows().Count == 2 && vm.NewItems.Count == 2 && !vm.IsRefreshing), app.Render());
    }

    [Fact]
    public void Search_ByTypedTextOrScannedCode_ShowsOnlyWhatMatches()
    {
        var vm = Start();
        try
        {
            // True opens the search; the finally block closes it with false so the list is not
            // left filtered.
            Run(vm.ToggleSearch, true);
            app.Type("Search", "bike");
            Assert.True(RowsAre("FB1004"), app.Render());
            // Completions are pairs whose second element is the suggested text; typing "bike"
            // offers "bike hub".
            Assert.Contains(app.OnUi(() => vm.SearchCompletions.ToList()), c => c.Item2 == "bike hub");

            // A code scanned while searching searches for it.
            app.OnUi(() => WeakReferenceMessenger.Default.Send(new ScanResultMessage("FB1003")));
            // The scanned freight bill replaces the typed "bike", so only FB1003 remains.
            Assert.True(RowsAre("FB1003"), app.Render());

            app.Type("Search", "zzzz");
            Assert.True(RowsAre(), app.Render());
        }
        finally
        {
            Run(vm.ToggleSearch, false);
        }
        Assert.True(app.WaitFor(() => Rows().Count == 2), app.Render());
    }

    [Fact]
    public void Sort_ByASorterInEitherDirection_AndClear()
    {
        var vm = Start();
        try
        {
            // SetSorter takes the sorter's key; closing the menu with false comes before reading
            // the order.
            Run(vm.SetSorter, "SorterAddressFrom");
            Run(vm.ToggleSorterMenu, false);
            // SortersStatus maps each sorter key to its position as text: "1" for the primary
            // sorter, "" for an unused one.
            Assert.Equal("1", app.OnUi(() => vm.SortersStatus["SorterAddressFrom"]));
            Assert.True(RowsAre("FB1004", "FB1003"), app.Render());   // Bike Hub, Office Supply Co

            Run(vm.ToggleSorterDirection);
            Assert.True(RowsAre("FB1003", "FB1004"), app.Render());
        }
        finally
        {
            // The direction goes back to ascending before the sorters are cleared, so later tests
            // get the default order.
            app.OnUi(() => vm.SorterIsDescending = false);
            Run(vm.ClearSorters);
        }
        Assert.Null(app.OnUi(() => vm.PrimarySorter));
        Assert.Equal("", app.OnUi(() => vm.SortersStatus["SorterAddressFrom"]));
    }

    [Fact]
    public void Filter_ByShipmentType_HidesTheOthers()
    {
        var vm = Start();
        try
        {
            // Showing only deliveries removes all four seed shipments, new ones included, so none
            // of them counts as a delivery here.
            Run(vm.SetFilter, "FilterShowTypeDelivery");
            Assert.True(app.WaitFor(() => Rows().Count == 0 && vm.NewItems.Count == 0), app.Render());
            Assert.Equal("Show deliveries", app.OnUi(() => vm.ActiveFilterName));
        }
        finally
        {
            Run(vm.SetFilter, "FilterShowTypeAll");
        }
        Assert.True(app.WaitFor(() => Rows().Count == 2 && vm.NewItems.Count == 2), app.Render());
    }

    [Fact]
    public void ManualSorting_OrdersTheListAndSendsTheRouteToTheServer()
    {
        var vm = Start();
        // With manual sorting on, each row's position is given as text through
        // CurrentStatusAddressIndex.
        Run(vm.ToggleManualSorting, true);
        app.OnUi(() =>
        {
            var items = vm.ActiveItems;
            items.First(i => i.Shipment.SHI_FreightBill == "FB1003").CurrentStatusAddressIndex = "2";
            items.First(i => i.Shipment.SHI_FreightBill == "FB1004").CurrentStatusAddressIndex = "1";
        });
        // Without a parameter the command toggles manual sorting off, which saves the order;
        // FB1004 with "1" then comes first.
        Run(vm.ToggleManualSorting);   // "Save the manual sorting"
        Assert.False(app.OnUi(() => vm.ManualSortingOn));
        Assert.True(RowsAre("FB1004", "FB1003"), app.Render());
        // The saved route reaches the server as exactly one ShipmentChange on shipment 104.
        Assert.True(Until(() => app.Held(104).TryGetProperty("ShipmentChange", out var c) && c.GetArrayLength() == 1), app.Held(104).ToString());
    }

    [Fact]
    public void NewShipmentFromTheServer_ArrivesAsNew_AndIsConfirmed()
    {
        var vm = Start();
        var added = app.Http.PostAsync("shipments?user=driver1", JsonContent.Create(new
        {
            SHI_SHS_Id = 11, SHI_FreightBill = "FB2001", SHI_Customer = "Late Bakery", SHI_OrderDate = "-1",
            AddressFrom = new { Type = "From", ADR_AddrLine1 = "Late Bakery", ADR_City = "Stockholm" },
            AddressTo = new { Type = "To", ADR_AddrLine1 = "Cafe Ett", ADR_City = "Stockholm" },
        }, options: new JsonSerializerOptions())).Result;
        // The server's reply carries the new id under "shI_Id", the casing this reply uses.
        int id = JsonDocument.Parse(added.Content.ReadAsStringAsync().Result).RootElement.GetProperty("shI_Id").GetInt32();
        // The test does not sync; the new shipment must reach the new items through the app's own
        // update, and the list must be idle again.
        Assert.True(app.WaitFor(() => Bills(vm.NewItems).Contains("FB2001") && !vm.IsBusy), app.Render());

        // The confirm command accepts every new shipment at once, which is why the seed's 101 also
        // ends up Accepted.
        Run(vm.ConfirmNewShipments);
        Assert.True(app.WaitFor(() => vm.NewItems.Count == 0 && Rows().Contains("FB2001")), app.Render());
        Assert.True(Until(() => Status(app.Held(id)) == "Accepted" && Status(app.Held(101)) == "Accepted"), app.Held(id).ToString());
    }

    [Fact]
    public void ShipmentGivenToAnotherDriver_ShowsRevoked_AndIsConfirmedAway()
    {
        var vm = Start();
        var assigned = app.Http.PostAsync("shipments/103/assign?user=driver2", null).Result;
        Assert.True(assigned.IsSuccessStatusCode, assigned.ToString());
        // After 103 is assigned to driver2, the app moves FB1003 from the rows to the revoked
        // items and leaves FB1004 as the only row.
        Assert.True(app.WaitFor(() => Bills(vm.RevokedItems).SequenceEqual(["FB1003"]) && Rows().SequenceEqual(["FB1004"])), app.Render());
        Assert.Contains("1 revoked orders to confirm", app.Render());

        Run(vm.ConfirmRevokedShipments);
        Assert.True(app.WaitFor(() => vm.RevokedItems.Count == 0 && Rows().SequenceEqual(["FB1004"])), app.Render());
        Assert.True(Until(() => app.Held(103).TryGetProperty("SAS_RevokedConfirmed", out var c) && c.GetBoolean()), app.Held(103).ToString());
    }

    [Fact]
    public void MultiSelect_AllOrNone_AndTheNextStatusForAllThroughTheProof()
    {
        // The office offers a proof type the driver can pick at pickup.
        var vm = Start(store =>
        {
            // The proof type is allowed both before and after pickup, so the action page can offer
            // it when the shipments are picked up.
            store.Data.DefaultPodTypes.Add(new Cyritia.Main.Mobile.SyncData.DefaultPodType
                { IdentityId = 0, OFF_Id = 1, DPT_Id = 69, DPT_Name = "Handed over", DPT_Active = true, DPT_AllowBeforePickup = true, DPT_AllowAfterPickup = true });
        });
        Run(vm.ToggleSelecting, true);
        Run(vm.SelectAllItems);
        // Selecting all takes both active rows, and because they share a next status, setting it
        // becomes possible.
        Assert.True(app.WaitFor(() => vm.SelectedItems.Count == 2 && vm.AllSelected && vm.CanSetNextStatus), app.Render());
        Run(vm.CancelSelection);
        Assert.True(app.WaitFor(() => vm.SelectedItems.Count == 0 && !vm.IsSelecting));

        Run(vm.ToggleSelecting, true);
        Run(vm.SelectAllItems);
        Assert.True(app.WaitFor(() => vm.CanSetNextStatus && vm.NextStatusButtonText == "Picked up"), app.Render());
        // Picked up asks for a proof of delivery for both, on the action page.
        Run(vm.SetNextStatus);
        Assert.True(app.WaitFor(() => app.CurrentPage is ActionPage), app.Render());
        // The first picker on the action page is taken to be the proof type; it is set by the
        // index of "Handed over" in its items.
        var pod = app.OnUi(() => AppHarness.Find<Picker>(app.CurrentPage).First());
        app.OnUi(() => pod.SelectedIndex = pod.Items.IndexOf("Handed over"));
        app.OnUi(() => AppHarness.Find<Entry>(app.CurrentPage).First(e => e.Placeholder == "Full name").Text = "Kim Receiver");
        app.Tap("Save");
        Assert.True(app.WaitFor(() => app.CurrentPage is ItemsPage), app.Render());
        // One save on the action page moves both selected shipments to Picked up on the server.
        Assert.True(Until(() => Status(app.Held(103)) == "Picked up" && Status(app.Held(104)) == "Picked up"), app.Held(103).ToString());
    }

    // Rules the list's commands rest on.

    [Fact]
    public void SetSorter_FillsPrimaryThenSecondary_ANewOneBecomesPrimary_PickingAgainRemoves()
    {
        var vm = Start();
        try
        {
            // The whole sequence runs in one UI call, so each assertion sees the state that the
            // synchronous Execute just left.
            app.OnUi(() =>
            {
                vm.SetSorter.Execute("SorterStatus");
                vm.SetSorter.Execute("SorterAddressTo");
                Assert.Equal(("SorterStatus", "SorterAddressTo"), (vm.PrimarySorter, vm.SecondarySorter));
                // A third sorter becomes primary; the old primary moves to secondary and the old
                // secondary (SorterAddressTo) is dropped, so its status turns "".
                vm.SetSorter.Execute("SorterTimeLastScan");
                Assert.Equal(("SorterTimeLastScan", "SorterStatus"), (vm.PrimarySorter, vm.SecondarySorter));
                Assert.Equal("1", vm.SortersStatus["SorterTimeLastScan"]);
                Assert.Equal("2", vm.SortersStatus["SorterStatus"]);
                Assert.Equal("", vm.SortersStatus["SorterAddressTo"]);
                // The primary picked again goes, the secondary moves up.
                vm.SetSorter.Execute("SorterTimeLastScan");
                Assert.Equal(("SorterStatus", (string)null), (vm.PrimarySorter, vm.SecondarySorter));
                // Picking the only remaining sorter removes it too, leaving no sorter at all.
                vm.SetSorter.Execute("SorterStatus");
                Assert.Null(vm.PrimarySorter);
            });
        }
        finally
        {
            Run(vm.ClearSorters);
        }
    }

    [Fact]
    public void Search_StartsAtThreeCharacters_AndFallingBelowShowsAllAgain()
    {
        var vm = Start();
        // Two characters are too few: no completions and both rows stay.
        app.OnUiAsync(() => vm.OnSearch("bi"));
        Assert.Empty(app.OnUi(() => vm.SearchCompletions.ToList()));
        Assert.Equal(2, Rows().Count);
        app.OnUiAsync(() => vm.OnSearch("bik"));
        Assert.True(RowsAre("FB1004"), app.Render());
        // Falling back below three characters drops the filter, so the wait sees both rows return.
        app.OnUiAsync(() => vm.OnSearch("bi"));
        Assert.True(app.WaitFor(() => Rows().Count == 2), app.Render());
    }

    [Fact]
    public void SaveSearch_AddsOrRemovesTheText_AndKeepsTheList()
    {
        var vm = Start();
        // SaveSearch toggles the text: the first call adds it to SearchesSaved and to the
        // semicolon-separated "SearchesSaved" preference, and a second call removes it from both.
        app.OnUi(() => vm.SaveSearch.Execute("bike hub"));
        Assert.Contains("bike hub", app.OnUi(() => vm.SearchesSaved.ToList()));
        Assert.Contains("bike hub", app.OnUi(() => Preferences.Get("SearchesSaved", "")).Split(';'));
        app.OnUi(() => vm.SaveSearch.Execute("bike hub"));
        Assert.DoesNotContain("bike hub", app.OnUi(() => vm.SearchesSaved.ToList()));
        Assert.DoesNotContain("bike hub", app.OnUi(() => Preferences.Get("SearchesSaved", "")).Split(';'));
    }

    [Fact]
    public void Logout_WithAReloadPending_LeavesNoRowsOfTheSession()
    {
        Start();
        // A status change asks the list to reload (a second later), as Item does; the driver logs out meanwhile.
        WeakReferenceMessenger.Default.Send(new LoadItemsMessage(false));
        // Half a second is shorter than the reload's one-second delay, so the logout happens while
        // that reload is still pending.
        Thread.Sleep(500);
        app.ResetToLogin();
        // _vm is the logged-out session's view model; within 5 it must hold no Item rows, even
        // after the delayed reload has had its chance to run.
        Assert.True(app.WaitFor(() => !_vm.Items.OfType<Item>().Any(), 5), string.Join(", ", Rows()));
    }

    [Fact]
    public void SelectedShipmentsWithDifferentNextStatuses_GetNoCommonStatus()
    {
        // FB1004 is already picked up (its status numbered as its status type, DST 15).
        var vm = Start(store => store.Data.Shipments.First(s => s.SHI_Id == 104).SHI_SHS_Id = 15);
        Run(vm.ToggleSelecting, true);
        Run(vm.SelectAllItems);
        Assert.True(app.WaitFor(() => vm.SelectedItems.Count == 2), app.Render());
        app.OnUi(() =>
        {
            // Because the two selected shipments need different next statuses, no common status is
            // offered: the button shows the generic text, and its second line shows the localized
            // "not the same status" message, fetched through GetLocalized so the check does not
            // depend on the language.
            Assert.False(vm.CanSetNextStatus);
            Assert.Equal("Next status", vm.NextStatusButtonText);
            Assert.Equal(Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetLocalized("ItemPage_Text_NotSameStatus"), vm.NextStatusButtonSecondaryText);
        });
        Run(vm.CancelSelection);
    }
}
