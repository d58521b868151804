/*
 * These tests run the scan tab and an active scan session through the harness. Each test logs in
 * against a fresh server and opens the scan tab. A session is begun by choosing a direction, the
 * customer and a scan type, and codes are then sent as scanner messages on the UI thread. Rows are
 * waited on by code and result. Outcomes are checked in the rows and menus and in the server's
 * dump, for scans, statuses and proofs of delivery. Most tests finish by returning to the items
 * tab. The last test calls ScanHandler directly against the device's synced shipments.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.Maui.Controls;
using Xunit;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums;
using ScanResult = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums.ScanResult;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// The scan tab and the active scan session (ScanViewModel, ActiveScanViewModel,
/// ScanItemViewModel, ScanHandler, ShipmentScanHandler) against the replacement server, codes
/// reaching the app as the device's scanner delivers them.
/// </summary>
[Collection("App")]
public class ScanSessionTests(AppHarness app)
{
    /// <summary>
    /// Any seeded user can be logged in, so tests can use driver2's shipments.
    /// </summary>
    void Start(string user = AppHarness.User, string password = AppHarness.Password)
    {
        app.ResetToLogin(freshServer: true);
        Assert.True(app.Login(user, password), app.Render());
        app.Tab("scan");
        Assert.True(app.WaitFor(() => app.CurrentPage is ScanPage), app.Render());
    }

    // Back on the work list's tab, where the other tests start from.
    void End()
    {
        // The items tab is reopened and awaited, so the next test finds the list page.
        app.Tab("items");
        Assert.True(app.WaitFor(() => app.CurrentPage is ItemsPage), app.Render());
    }

    /// <summary>
    /// The view model is read from the current page on each access, so this only works while the
    /// scan page is shown.
    /// </summary>
    ScanViewModel Tab => app.OnUi(() => (ScanViewModel)app.CurrentPage.BindingContext);

    // The scan tab's new scan: direction, the customer (no terminal), then the scan type.
    ActiveScanViewModel Begin(Func<ScanViewModel, Command> direction, Func<ScanViewModel, System.Windows.Input.ICommand> type)
    {
        var tab = Tab;
        app.OnUi(() => direction(tab).Execute(null));
        // The first item of the first group is the customer, so the session has no terminal.
        app.OnUi(() => tab.Terminals[0].MenuItems[0].Command.Execute(null));
        Assert.True(app.WaitFor(() => tab.ScanTypeMenuOpen), app.Render());
        app.OnUi(() => type(tab).Execute(null));
        return Session();
    }

    ActiveScanViewModel Session()
    {
        // A non-null WaitHandler marks the session as ready to take codes.
        Assert.True(app.WaitFor(() => app.CurrentPage is ActiveScanPage { BindingContext: ActiveScanViewModel { WaitHandler: not null } }), app.Render());
        app.Settle();
        return app.OnUi(() => (ActiveScanViewModel)app.CurrentPage.BindingContext);
    }

    /// <summary>
    /// The code is sent through the default messenger, as the device scanner's result arrives, on
    /// the UI thread.
    /// </summary>
    void Scan(string code) => app.OnUi(() => WeakReferenceMessenger.Default.Send(new ScanResultMessage(code)));

    ScanItemViewModel Row(ActiveScanViewModel vm, string code, ScanResult result)
    {
        ScanItemViewModel row = null;
        // Both text and result must match, so a row for the same code with a different result does
        // not end the wait; the log is added to the failure message.
        Assert.True(app.WaitFor(() => (row = vm.ScanItems.FirstOrDefault(x => x.ScanText == code && x.ScanData?.Result == result)) != null), app.Render() + app.Log);
        return row;
    }

    JsonElement Dump() => JsonDocument.Parse(app.Http.GetStringAsync("dump").Result).RootElement;

    /// <summary>
    /// The status name is found by matching the shipment's SHI_SHS_Id against the SHS_Id entries in
    /// its ShipmentStatus list. First throws when either lookup finds nothing.
    /// </summary>
    static string Status(JsonElement dump, int SHI_Id)
    {
        var shi = dump.GetProperty("Lists").GetProperty("Shipments").EnumerateArray().First(s => s.GetProperty("SHI_Id").GetInt32() == SHI_Id);
        return shi.GetProperty("ShipmentStatus").EnumerateArray().First(s => s.GetProperty("SHS_Id").GetInt32() == shi.GetProperty("SHI_SHS_Id").GetInt32()).GetProperty("SHS_Name").GetString();
    }

    // Two of driver2's FB1006's three packages, an unknown code and a repeat; the third is missing at the end.
    [Fact]
    public void PickupOfPackages_UnknownAndRepeatedCodes_EndsWithTheMissingPackage()
    {
        Start("driver2", "pass2");
        var vm = Begin(t => t.ScanPickupCommand, t => t.OnPackageSelected);
        // Both the direction and the scan type must be carried into the session.
        Assert.Equal((ScanDirectionType.Pickup, ScanType.Package), app.OnUi(() => (vm.ScanDirectionType, vm.ScanType)));

        Scan("PKG1006-1");
        var row = Row(vm, "PKG1006-1", ScanResult.FoundOne);
        // The row as the design draws it.
        Assert.True(app.WaitFor(() => app.Render().Contains("] FB1006")), app.Render());
        // The second package joins the shipment's row.
        Scan("PKG1006-2");
        // The row counts two of the shipment's three packages.
        Assert.True(app.WaitFor(() => row.PACKAGECOUNT == "2/3"), app.Render());
        Scan("NOSUCHCODE");
        // An unknown code still gets a row of its own, with FoundNone.
        Row(vm, "NOSUCHCODE", ScanResult.FoundNone);
        // The same package again opens its menu instead of a new row.
        Scan("PKG1006-1");
        Assert.True(app.WaitFor(() => vm.PackageMenu.IsOpen), app.Render());
        // Two rows remain: the shipment's row and the unknown code's row. The repeat added none.
        Assert.Equal(2, app.OnUi(() => vm.ScanItems.Count));
        // The repeat is also signalled by the alarm sound.
        Assert.Contains("[sound] scanalarm.mp3", app.Log);

        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.EndScanCommand).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => vm.MissingPackagesMenu.IsOpen), app.Render());
        // Each menu entry's primary and secondary texts are joined, so the missing package can be
        // found wherever its label sits.
        Assert.Contains("Packages: PKG1006-3", app.OnUi(() => string.Join(" ", vm.MissingPackagesMenu.Items.SelectMany(g => g.MenuItems).Select(m => m.PrimaryText + m.SecondaryText))));
        // Ending here finishes the pickup even though a package is missing.
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.MissingPackagesEnd).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => app.CurrentPage is ScanPage), app.Render());

        var dump = Dump();
        var scans = dump.GetProperty("Scans").EnumerateArray().ToList();
        // The server holds three scans in order: the repeat was not sent. The unknown code is
        // stored with SHI_Id 0, and all three are marked as departures.
        Assert.Equal(["PKG1006-1/106/True", "PKG1006-2/106/True", "NOSUCHCODE/0/True"], scans.Select(s => s.GetProperty("ScanText").GetString() + "/" + s.GetProperty("SHI_Id").GetInt32() + "/" + s.GetProperty("Departure").GetBoolean()));
        Assert.Equal("Picked up", Status(dump, 106));
        // The scan tab offers this pickup as the latest one.
        Assert.True(app.OnUi(() => Tab.Storage.LastScanPickupAvailable));
        End();
    }

    // Each row's swipe items follow its own result, not only the first row's.
    [Fact]
    public void SecondRow_FoundAfterAnUnknownCode_CanBeUndone()
    {
        Start("driver2", "pass2");
        var vm = Begin(t => t.ScanPickupCommand, t => t.OnPackageSelected);
        Scan("NOSUCHCODE");
        Row(vm, "NOSUCHCODE", ScanResult.FoundNone);
        Scan("PKG1006-1");
        Row(vm, "PKG1006-1", ScanResult.FoundOne);
        // The second row, found after the unknown one, shows the undo swipe item in the rendered
        // page.
        Assert.True(app.WaitFor(() => app.Render().Contains("(swipe) " + Util.GetLocalized("Scan_Btn_UndoScan"))), app.Render());
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.EndScanCommand).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => vm.MissingPackagesMenu.IsOpen), app.Render());
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.MissingPackagesEnd).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => app.CurrentPage is ScanPage), app.Render());
        End();
    }

    [Fact]
    public void DeliveryOfAFreightBill_EndsInTheScanProofOfDelivery()
    {
        Start();
        var vm = Begin(t => t.ScanDeliveryCommand, t => t.OnFreightBillSelected);
        Scan("FB1003");
        Row(vm, "FB1003", ScanResult.FoundOne);

        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.EndScanCommand).ExecuteAsync(null));
        // Ending a delivery scan opens the action page in its scan-delivery mode.
        Assert.True(app.WaitFor(() => app.CurrentPage is ActionPage { VM.Mode: ActionPageViewModel.PageMode.ScanDelivery }), app.Render());
        app.Settle();
        // The office's freight-bill check and checklist, where the seed asks for them.
        if (app.Render().Contains("Enter or scan the freight bill number"))
            app.Type("Enter or scan the freight bill number", "FB1003");
        if (app.Render().Contains("(radio) ( ) Yes"))
            app.Tap("(radio) ( ) Yes");
        app.OnUi(() =>
        {
            var pod = AppHarness.Find<ProofOfDeliveryComponent>(app.CurrentPage).Single().PODVM;
            pod.Name = "Lisa Lind";
            // The signature is 40 values, 0, 3, … 117, followed by two -1 values.
            pod.Signature = string.Join(",", Enumerable.Range(0, 40).Select(i => i * 3)) + ",-1,-1";
        });
        // Save is tapped only once the page reports it is ready.
        Assert.True(app.WaitFor(() => ((ActionPage)app.CurrentPage).VM.IsReady), app.Render());
        app.Tap("Save");
        Assert.True(app.WaitFor(() => app.CurrentPage is ScanPage), app.Render());

        // The dump is fetched inside the predicate, so each poll reads the server anew until one
        // scan proof of delivery exists.
        Assert.True(app.WaitFor(() => Dump() is var d && d.GetProperty("Lists").TryGetProperty("ScanPods", out var pods) && pods.GetArrayLength() == 1), app.Log);
        var dump = Dump();
        var scanPod = dump.GetProperty("Lists").GetProperty("ScanPods")[0];
        Assert.Equal("Lisa Lind", scanPod.GetProperty("SHP_Name").GetString());
        // The proof's first shipment scan belongs to shipment 103.
        Assert.Equal(103, scanPod.GetProperty("ShipmentScans")[0].GetProperty("SHL_SHI_Id").GetInt32());
        Assert.Equal("Delivered", Status(dump, 103));
        End();
    }

    [Fact]
    public void CodeOfSeveralShipments_AsksWhichOne()
    {
        Start();
        // The added shipment shares package id PKG1001-1 with seed shipment 101, so one code
        // matches two shipments.
        using (var twin = JsonDocument.Parse("""{"SHI_FreightBill": "FB2001", "SHI_Customer": "Twin Labels", "ShipmentPackage": [{"SPA_PackageId": "PKG1001-1", "SPA_Quantity": 1}]}"""))
            Assert.NotNull(app.Store.AddShipment(AppHarness.User, twin.RootElement));
        var vm = Begin(t => t.ScanPickupCommand, t => t.OnPackageSelected);
        Scan("PKG1001-1");

        ShipmentListSelectViewModel menu = null;
        Assert.True(app.WaitFor(() => (menu = AppHarness.Find<Cyritia.Main.Mobile.Driver.Views.Menus.ShipmentListSelectMenu>(app.CurrentPage).Single().BindingContext as ShipmentListSelectViewModel)!.IsOpen), app.Render());
        // The shipment that is not 101 is chosen, so the test can tell which one the scan was tied
        // to.
        var twinShipment = app.OnUi(() => menu.Shipments.Single(s => s.K2SHI_Id != 101));
        app.OnUi(() => menu.ChooseShipmentCommand.Execute(twinShipment));

        var row = Row(vm, "PKG1001-1", ScanResult.FoundOne);
        // The row's scan is tied to the chosen shipment.
        Assert.Equal(twinShipment.K2SHI_Id, app.OnUi(() => row.ScanData.SHI_Id));
        // The server's scan for that shipment must not be marked undone yet.
        Assert.Contains(Dump().GetProperty("Scans").EnumerateArray(), s => s.GetProperty("SHI_Id").GetInt32() == twinShipment.K2SHI_Id && !s.GetProperty("Undo").GetBoolean());

        // Undone, the scan leaves the list and the server has its undo.
        app.OnUiAsync(() => ((IAsyncRelayCommand<ScanItemViewModel>)vm.UndoScanItemCommand).ExecuteAsync(row));
        // The undone row leaves the session list.
        Assert.True(app.WaitFor(() => vm.ScanItems.Count == 0), app.Render());
        // The server must then hold a scan marked as undone.
        Assert.True(app.WaitFor(() => Dump().GetProperty("Scans").EnumerateArray().Any(s => s.GetProperty("Undo").GetBoolean())), app.Log);
    }

    [Fact]
    public void LoadCarrier_FilledThenInUseThenReset()
    {
        Start();
        var tab = Tab;
        // A carrier code arriving as a message makes load-carrier filling available on the tab.
        app.OnUi(() => WeakReferenceMessenger.Default.Send(new LoadCarrierResultMessage("LC-7")));
        Assert.True(app.OnUi(() => tab.LoadCarrierScanEnabled));
        app.OnUiAsync(() => ((IAsyncRelayCommand)tab.FillLoadCarrier).ExecuteAsync(null));
        var vm = Session();
        // A carrier seen for the first time starts with no packages.
        Assert.Equal(0, app.OnUi(() => vm.LoadCarrier?.PAC_Count));
        Scan("PKG1002-1");
        Row(vm, "PKG1002-1", ScanResult.FoundOne);
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.EndScanCommand).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => app.CurrentPage is ScanPage), app.Render());

        // The same carrier again (its code scanned into the tab's load-carrier entry).
        app.OnUi(() => WeakReferenceMessenger.Default.Send(new LoadCarrierResultMessage("LC-7")));
        app.OnUiAsync(() => ((IAsyncRelayCommand)tab.FillLoadCarrier).ExecuteAsync(null));
        vm = Session();
        // Filling the same carrier again opens the in-use prompt.
        Assert.True(app.WaitFor(() => vm.LoadCarrierInUseMenuOpen), app.Render());
        // The prompt shows the one package from the earlier fill.
        Assert.Equal(1, app.OnUi(() => vm.LoadCarrier.PAC_Count));
        // Resetting empties the carrier and closes the prompt.
        app.OnUi(() => vm.OnResetLoadCarrier.Execute(null));
        Assert.Equal(0, app.OnUi(() => vm.LoadCarrier.PAC_Count));
        Assert.False(app.OnUi(() => vm.LoadCarrierInUseMenuOpen));
        app.OnUiAsync(() => ((IAsyncRelayCommand)vm.EndScanCommand).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => app.CurrentPage is ScanPage), app.Render());
        End();
    }

    [Fact]
    public void ScanTab_HiddenAfterTheNextNavigationOnceTheSettingIsOff()
    {
        Start();
        // The ScanPermission setting is read from the app's own data container, not from the
        // server.
        var setting = app.OnUi(() => DependencyService.Get<ServerProxy>().DataContainer.Settings.First(s => s.SET_Name == "ScanPermission"));
        app.OnUi(() => setting.SET_Value = "0");
        // The setting is restored in finally, so later tests in the collection see the scan tab
        // even if this one fails.
        try
        {
            // The change only takes effect on the next navigation, so the test moves to the items
            // tab.
            app.Tab("items");
            Assert.True(app.WaitFor(() => !Shell.Current.CurrentItem.Items.Single(s => s.Route == "scan").IsVisible), app.Render());
        }
        finally
        {
            app.OnUi(() => setting.SET_Value = "1");
        }
        End();
    }

    // Offline, a code is matched against the device's own shipments: a package of one shipment is
    // found with its shipment, a package id two shipments share is not resolved, and an unknown
    // code in the final delivery (customer, no hub) is dropped.
    [Fact]
    public void OfflineMatch_OnePackageFound_SharedIdUnresolved_UnknownFinalDeliveryDropped()
    {
        Start();
        // The second shipment shares PKG1002-1, so that package id matches two shipments.
        using (var twin = JsonDocument.Parse("""{"SHI_FreightBill": "FB2002", "SHI_Customer": "Twin Labels", "ShipmentPackage": [{"SPA_PackageId": "PKG1002-1", "SPA_Quantity": 1}]}"""))
            app.Store.AddShipment(AppHarness.User, twin.RootElement);
        var data = app.OnUi(() => DependencyService.Get<ServerProxy>().DataContainer);
        // The added shipment must reach the device's data before any offline match is tried.
        Assert.True(app.WaitFor(() => data.Shipments.Any(s => s.SHI_FreightBill == "FB2002")), app.Log);

        using var pickup = new ScanHandler(ScanDirectionType.Pickup, 0, 1, 0, 0, 0, 1, 31);
        ScanData Offline(ScanHandler handler, ScanType type, string code) =>
            handler.IncomingScan(type, new ScanData(type, handler.ScanDirectionType, false, code, null, false, 0, 0, 0, 1, null), false, code, false);

        // PKG1001-2 belongs to one shipment only, so both its shipment (101) and its package (202)
        // are found.
        var found = Offline(pickup, ScanType.Package, "PKG1001-2");
        Assert.Equal(ScanResult.FoundOne, found.Result);
        Assert.Equal((101, 202), (found.Shipment.SHI_Id, found.Package.SPA_Id));
        // The shared package id matches two shipments and is left unresolved.
        Assert.Equal(ScanResult.FoundNone, Offline(pickup, ScanType.Package, "PKG1002-1").Result);
        // A freight bill code is matched as a shipment scan.
        Assert.Equal(ScanResult.FoundOne, Offline(pickup, ScanType.Shipment, "FB1004").Result);

        using var delivery = new ScanHandler(ScanDirectionType.Delivery, 0, 1, 0, 0, 0, 1, 31);
        var unknown = new ScanData(ScanType.Shipment, ScanDirectionType.Delivery, false, "NOSUCHCODE", null, false, 0, 0, 0, 1, null);
        // In a delivery scan, an unknown code returns null.
        Assert.Null(delivery.IncomingScan(ScanType.Shipment, unknown, false, "NOSUCHCODE", false));
        // The dropped code is marked cancelled on the ScanData that was passed in.
        Assert.True(unknown.Cancelled);
        // The dropped code is not counted among the handler's completed scans.
        Assert.Empty(delivery.CompletedScans);
        End();
    }
}
