/*
 * These tests drive the driver app end to end through the shared harness. Each test resets to the
 * login page against a fresh server, logs in, and then runs view-model commands on the UI thread,
 * much as taps would. The outcome is checked on both sides: on the server, through Held for a
 * single shipment or the "dump" endpoint for whole lists, and in the app, through its current page
 * and list. Server checks poll with Until, because the app sends its changes on other threads. UI
 * checks poll with WaitFor and print the rendered page when they fail.
 */
using System.Reflection;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.Driver.Views.Menus;
using Xunit;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;
using static Cyritia.Main.Mobile.Tests.AppHarness;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// Rejecting a shipment, transferring shipments to another driver, leaving them at a
/// terminal, printing the freight bill and the assignment list, against the replacement server. In
/// the seed driver1 holds FB1003 (103) and FB1004 (104), accepted; the office's only terminal is
/// "Main terminal" (21), Bo Driver (32) the other driver; a reject needs a reason.
/// </summary>
[Collection("App")]
public class RejectTransferPrintTests(AppHarness app)
{
    void Start(string addShipment = null)
    {
        // A fresh server undoes what earlier tests in the collection rejected, transferred or left
        // at a terminal, so the seed holds again.
        app.ResetToLogin(freshServer: true);
        // The extra shipment goes into the store before login, so it is already in the first list
        // the app loads; the store returning null fails the test here.
        if (addShipment != null)
            using (var json = JsonDocument.Parse(addShipment))
                Assert.NotNull(app.Store.AddShipment(AppHarness.User, json.RootElement));
        // On failure, the message carries both the rendered page and the log, to show where the
        // login stopped.
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        // The new ones' automatic "arrived" reaches the server; the list reloads once more after it.
        Assert.True(Until(() => app.Held(101).GetProperty("SHI_SHS_Id").GetInt32() == 14 && app.Held(102).GetProperty("SHI_SHS_Id").GetInt32() == 14), app.Log);
        // The pause lets the reload that follows the status change begin, so the IsBusy wait below
        // waits out that reload instead of passing before it starts.
        Thread.Sleep(1000);
        Assert.True(app.WaitFor(() => !ItemsViewModel.StaticItemsViewModel.IsBusy), app.Render());
    }

    // The shipment's detail page, opened as a tap on its row does, with its late menus in place.
    ItemDetailViewModel OpenDetail(int SHI_Id)
    {
        Item item = null;
        // The row is captured inside the predicate, so the loop ends holding the very item it
        // found.
        Assert.True(app.WaitFor(() => (item = ItemsViewModel.StaticItemsViewModel.Items.OfType<Item>().FirstOrDefault(i => i.Shipment.SHI_Id == SHI_Id)) != null), app.Render());
        app.OnUiAsync(() => ((IAsyncRelayCommand)item.OpenDetailView).ExecuteAsync(0));
        // The binding-context check ties the page to the requested shipment, so a detail page left
        // open for another shipment cannot satisfy the wait.
        Assert.True(app.WaitFor(() => app.CurrentPage is ItemDetailPage page && AppHarness.Find<RejectShipmentMenu>(page).Any()
            && page.BindingContext is ItemDetailViewModel { Item: not null } vm && vm.Item.Shipment.SHI_Id == SHI_Id), app.Render());
        app.Settle();
        // The view model is read after settling, from the page that the wait above matched.
        return (ItemDetailViewModel)app.CurrentPage.BindingContext;
    }

    /// <summary>
    /// This is a blocking call. Each call fetches a new snapshot, so polls inside Until see the
    /// server's latest state.
    /// </summary>
    JsonElement Dump() => JsonDocument.Parse(app.Http.GetStringAsync("dump").Result).RootElement;

    [Fact]
    public void Reject_NeedsAReason_ThenTheServerHasTheRejectionAndTheReason()
    {
        Start();
        var vm = OpenDetail(103);
        // The option is only offered when the driver has reject permission.
        Assert.True(app.OnUi(() => vm.RejectPermission));
        app.OnUi(() => vm.OpenRejectShipmentMenuCommand.Execute(null));
        // With no reason entered, saving stays disabled; this is the reason rule named in the test
        // title.
        Assert.False(app.OnUi(() => vm.SaveRejectEnabled));
        app.OnUi(() => vm.RejectComment = "Customer closed today");
        Assert.True(app.OnUi(() => vm.SaveRejectEnabled));
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.ConfirmReject).ExecuteAsync(null));

        // The server is polled until shipment 103 holds status 13.
        Assert.True(Until(() => app.Held(103).GetProperty("SHI_SHS_Id").GetInt32() == 13), app.Log);
        // EndsWith accepts whatever text the app puts before the driver's reason in the stored
        // message.
        Assert.True(Until(() => Dump().GetProperty("Lists").GetProperty("FreeTextMessages").EnumerateArray()
            .Any(m => m.TryGetProperty("FTM_SHI_Id", out var shi) && shi.GetInt32() == 103 && m.GetProperty("FTM_Text").GetString().EndsWith("Customer closed today"))), app.Log);
        Assert.True(app.WaitFor(() => app.CurrentPage is ItemsPage), app.Render());
    }

    [Fact]
    public void TransferOfTheSelectedShipments_MovesThemToTheOtherDriver_AndOffTheList()
    {
        Start();
        var vm = ItemsViewModel.StaticItemsViewModel;
        // Both seed shipments must be listed and the list idle, or select-all could run against a
        // list that is still reloading.
        Assert.True(app.WaitFor(() => vm.Items.OfType<Item>().Count() == 2 && !vm.IsBusy), app.Render());
        app.OnUi(() => vm.ToggleSelecting.Execute(true));
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.SelectAllItems).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => vm.SelectedItems.Count == 2), app.Render());
        app.OnUi(() => vm.ToggleTransferMenu.Execute(true));
        var menu = app.OnUi(() => (TransferShipmentMenuViewModel)AppHarness.Find<TransferShipmentMenu>(app.CurrentPage).Single().BindingContext);
        Assert.True(app.WaitFor(() => menu.IsOpen && menu.Shipments.Length == 2), app.Render());
        // The driver is picked by name from the second resource group, not by position inside the
        // group.
        app.OnUi(() => menu.ResourcesModels[1].MenuItems.Single(m => m.PrimaryText == "Bo Driver").Command.Execute(null));

        // Both shipments now carry the other driver's id 32 on the server.
        Assert.True(Until(() => app.Held(103).GetProperty("SHI_RES_Id").GetInt32() == 32 && app.Held(104).GetProperty("SHI_RES_Id").GetInt32() == 32), app.Log);
        // After the transfer, the list, the selection and the menu are all emptied or closed
        // together.
        Assert.True(app.WaitFor(() => !vm.Items.OfType<Item>().Any() && vm.SelectedItems.Count == 0 && !menu.IsOpen), app.Render());
    }

    [Fact]
    public void LeaveAtTerminal_FromTheDetailPage_TheServerRecordsTheTerminal()
    {
        Start();
        var vm = OpenDetail(104);
        app.OnUi(() => vm.OpenLeaveAtTerminalCommand.Execute(null));
        var menu = app.OnUi(() => (LeaveAtTerminalViewModel)AppHarness.Find<LeaveAtTerminalMenu>(app.CurrentPage).Single().BindingContext);
        // The seed office has one terminal, so the first group shows exactly one entry.
        Assert.True(app.WaitFor(() => menu.IsOpen && menu.TerminalModels[0].MenuItems.Count == 1), app.Render());
        // The entry's own CommandParameter is passed, as a tap on it would pass it.
        app.OnUi(() => menu.TerminalModels[0].MenuItems[0].Command.Execute(menu.TerminalModels[0].MenuItems[0].CommandParameter));

        // The delivery row must match shipment 104, hub 21 and resource 31 together.
        Assert.True(Until(() => Dump().GetProperty("TerminalDeliveries").EnumerateArray()
            .Any(t => t.GetProperty("SHI_Id").GetInt32() == 104 && t.GetProperty("HUB_Id").GetInt32() == 21 && t.GetProperty("RES_Id").GetInt32() == 31)), app.Log);
        // Once left at the terminal, the shipment has no SHI_RES_Id on the server.
        Assert.False(app.Held(104).TryGetProperty("SHI_RES_Id", out _));
        Assert.True(app.WaitFor(() => app.CurrentPage is ItemsPage && !ItemsViewModel.StaticItemsViewModel.Items.OfType<Item>().Any(i => i.Shipment.SHI_Id == 104)), app.Render());
    }

    [Fact]
    public void LeaveAtTerminal_OfSelectedShipmentsWithALockedOne_WarnsFirst_ThenLeavesThemAll()
    {
        // A third, locked shipment with status 12 is added alongside the two seed shipments.
        Start("""{"SHI_FreightBill": "FB2001", "SHI_Customer": "Locked Goods", "SHI_SHS_Id": 12, "SHI_Locked": true}""");
        // The new shipment's id is assigned by the store, so it is read back by its freight bill.
        var locked = app.OnUi(() => app.Store.Data.Shipments.Single(s => s.SHI_FreightBill == "FB2001").SHI_Id);
        var vm = ItemsViewModel.StaticItemsViewModel;
        Assert.True(app.WaitFor(() => vm.Items.OfType<Item>().Count() == 3 && !vm.IsBusy), app.Render());
        app.OnUi(() => vm.ToggleSelecting.Execute(true));
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.SelectAllItems).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => vm.SelectedItems.Count == 3), app.Render());
        app.OnUi(() => vm.ToggleLeaveAtTerminalMenu.Execute(null));
        var menu = app.OnUi(() => (LeaveAtTerminalViewModel)AppHarness.Find<LeaveAtTerminalMenu>(app.CurrentPage).Single().BindingContext);
        // With a locked shipment among those selected, the menu stays closed and an error shows
        // instead.
        Assert.True(app.OnUi(() => vm.ShowError && !menu.IsOpen));
        Assert.Equal(Util.GetLocalized("LeaveAtTerminal_Warning_LockedShipment"), app.OnUi(() => vm.ErrorMessage));

        // Closing the warning goes on to the terminals.
        app.OnUi(() => vm.CloseErrorPopup.Execute(null));
        // The locked shipment is still among the three that the menu will leave.
        Assert.True(app.WaitFor(() => menu.IsOpen && menu.Shipments.Count == 3), app.Render());
        app.OnUi(() => menu.TerminalModels[0].MenuItems[0].Command.Execute(menu.TerminalModels[0].MenuItems[0].CommandParameter));
        // Sorting makes the check independent of the order the server stored the rows. Because the
        // expected array is ascending, it only matches when the added shipment's id is above 104,
        // and it also requires no other deliveries.
        Assert.True(Until(() => Dump().GetProperty("TerminalDeliveries").EnumerateArray().Select(t => t.GetProperty("SHI_Id").GetInt32()).Order()
            .SequenceEqual(new[] { 103, 104, locked })), app.Log);
        Assert.True(app.WaitFor(() => !vm.Items.OfType<Item>().Any()), app.Render());
    }

    [Fact]
    public void PrintFreightBill_OpensTheShipmentsDocumentAtTheOfficeAddress()
    {
        Start();
        var vm = OpenDetail(103);
        Assert.True(app.OnUi(() => vm.PrintPermission && vm.ShowPrintPackageLabels));
        // The log length is noted here, so only lines written after the print are searched.
        int mark = app.Log.Length;
        app.OnUiAsync(() => ((IAsyncRelayCommand<bool>)vm.DisplayForPrint).ExecuteAsync(false));
        var guid = app.Held(103).GetProperty("SHI_OrderGuid").GetString();
        // The prefix check, with no closing parenthesis, allows more text after type=1 in the
        // logged call.
        Assert.Contains($"Browser.OpenAsync(http://127.0.0.1:5080/Documents?id={guid}&type=1", app.Log[mark..]);
    }

    [Fact]
    public void PrintAssignmentList_AfterAPickupAtTheTerminal_TheServerHasTheRequestForTheBatch()
    {
        Start();
        app.Tab("scan");
        Assert.True(app.WaitFor(() => app.CurrentPage is ScanPage), app.Render());
        var tab = app.OnUi(() => (ScanViewModel)app.CurrentPage.BindingContext);
        app.OnUi(() => tab.ScanPickupCommand.Execute(null));
        // The second group of the menu holds terminals; the print request below is expected to
        // carry hub 21.
        app.OnUi(() => tab.Terminals[1].MenuItems[0].Command.Execute(tab.Terminals[1].MenuItems[0].CommandParameter));
        Assert.True(app.WaitFor(() => tab.ScanTypeMenuOpen), app.Render());
        app.OnUi(() => tab.OnPackageSelected.Execute(null));
        // A non-null WaitHandler marks the session as ready for scans.
        Assert.True(app.WaitFor(() => app.CurrentPage is ActiveScanPage { BindingContext: ActiveScanViewModel { WaitHandler: not null } }), app.Render());
        var scan = app.OnUi(() => (ActiveScanViewModel)app.CurrentPage.BindingContext);
        // The session's batch comes from the server on a thread of its own; a scan before it carries batch 0.
        var handler = typeof(ActiveScanViewModel).GetField("_scanHandler", BindingFlags.NonPublic | BindingFlags.Instance)!;
        Assert.True(app.WaitFor(() => ((ScanHandler)handler.GetValue(scan)).BatchId > 0), app.Render());
        app.OnUi(() => WeakReferenceMessenger.Default.Send(new ScanResultMessage("PKG1003-1")));
        Assert.True(app.WaitFor(() => scan.ScanItems.Any(x => x.ScanData?.Result == Util.Enums.ScanResult.FoundOne)), app.Render());

        app.OnUiAsync(() => ((IAsyncRelayCommand)scan.EndScanCommand).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => scan.PrintAssignmentListOpen), app.Render());
        // The result reaches the scan page on the UI thread (it navigates on), though the request runs on its own thread.
        bool? resultOnUi = null;
        // The handler records whether the result arrived on the app's UI thread; it stays null if
        // no result arrives.
        WeakReferenceMessenger.Default.Register<PrintAssignmentListMessage>(this, (_, _) => resultOnUi = DriverHost.Host._ui.IsCurrent);
        app.OnUiAsync(() => ((IAsyncRelayCommand)scan.PrintAssignmentListCommand).ExecuteAsync(null));

        // Exactly one request is expected, so a repeated print would fail this check.
        Assert.True(Until(() => Dump().GetProperty("PrintRequests").GetArrayLength() == 1), app.Log);
        var request = Dump().GetProperty("PrintRequests")[0];
        Assert.Equal(21, request.GetProperty("PRQ_HUB_Id").GetInt32());
        Assert.Equal(1, request.GetProperty("Scans").GetInt32());
        // Printed, the session goes on to what the scans still need.
        Assert.True(app.WaitFor(() => app.CurrentPage is not ActiveScanPage), app.Render());
        // Unregistering before the final check means a failure there does not leave this handler
        // on the shared default messenger.
        WeakReferenceMessenger.Default.Unregister<PrintAssignmentListMessage>(this);
        // This passes only if the result message arrived and ran on the UI thread; null fails.
        Assert.True(resultOnUi);
    }
}
