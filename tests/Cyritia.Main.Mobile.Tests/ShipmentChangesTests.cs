/*
 * Covers shipment changes from start to finish: each test starts on a fresh server and logs in,
 * then drives the change, scanning and camera pages for shipment 104 and checks the server's copy
 * through the harness's held records or the dump endpoint. Helpers open pages and wait until their
 * fields are laid out, pick drop-down options through the bottom menu, save and wait for the page
 * to leave, and pass scans and photos to the host's private static methods by reflection. The last
 * three tests build view models and Change objects directly and need no server.
 */
using System.Reflection;
using System.Text.Json;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.Driver.Views.ContentPageExtra;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Xunit;
using static Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;
using Screen = DriverHost.Screen;
using static Cyritia.Main.Mobile.Tests.AppHarness;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// Shipment changes as a driver makes them on FB1004 (104) against the replacement server:
/// the change page (ShipmentChangesPage) in its modes from the detail menu and the items menu, packages
/// added by scanning (AddPackageByScanningPage), a photo attached to the shipment; then the rules of
/// the change fields (Change, Util). The seed gives 104 an article and an add-service type, and the
/// office damage and loose-item types; its settings allow a few shipment and package fields.
/// </summary>
[Collection("App")]
public class ShipmentChangesTests(AppHarness app)
{
    void Start()
    {
        // Every test here starts from a fresh server, so changes made by an earlier test cannot
        // carry over.
        app.ResetToLogin(freshServer: true);
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        // The new ones' automatic "arrived" reaches the server; the list reloads once more after it.
        Assert.True(Until(() => app.Held(101).GetProperty("SHI_SHS_Id").GetInt32() == 14 && app.Held(102).GetProperty("SHI_SHS_Id").GetInt32() == 14), app.Log);
        // A fixed pause, then a wait on the busy flag: without the pause the flag could be read
        // before the extra reload has started.
        Thread.Sleep(1000);
        Assert.True(app.WaitFor(() => !ItemsViewModel.StaticItemsViewModel.IsBusy), app.Render());
    }

    ItemDetailViewModel OpenDetail(int SHI_Id = 104)
    {
        Item item = null;
        // The assignment inside the lambda keeps the matching list item for the command below once
        // it appears.
        Assert.True(app.WaitFor(() => (item = ItemsViewModel.StaticItemsViewModel.Items.OfType<Item>().FirstOrDefault(i => i.Shipment.SHI_Id == SHI_Id)) != null), app.Render());
        app.OnUiAsync(() => ((IAsyncRelayCommand)item.OpenDetailView).ExecuteAsync(0));
        // The wait requires the detail page for this same shipment with its Item already set, not
        // just any detail page.
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ItemDetailPage { BindingContext: ItemDetailViewModel { Item: not null } vm } && vm.Item.Shipment.SHI_Id == SHI_Id), app.Render());
        app.Settle();
        return (ItemDetailViewModel)app.CurrentPage.BindingContext;
    }

    // The change page a detail-menu command opens, once its fields are laid out.
    ShipmentChangesViewModel OpenChanges(ICommand command, int fields)
    {
        // The page counts as ready once Items holds at least the given number of fields; callers
        // pass the count for each mode, for example 4 for shipment fields and 3 for a price item.
        app.OnUiAsync(() => ((IAsyncRelayCommand)command).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ShipmentChangesPage { BindingContext: ShipmentChangesViewModel vm } && vm.Items.Count >= fields), app.Render());
        app.Settle();
        return (ShipmentChangesViewModel)app.CurrentPage.BindingContext;
    }

    static Change Field(ShipmentChangesViewModel vm, CET_ChangeElementType cet) => vm.ChangeDictionary[cet];

    // A choice from a field's drop-down, as the driver picks it.
    void Choose(ShipmentChangesViewModel vm, CET_ChangeElementType cet, string option)
    {
        // Opening the drop-down pushes a bottom menu, and tapping the option text picks it; the
        // wait ends when the field, back on the change page, shows that text.
        app.OnUiAsync(() => vm.OnOpenDropDown(Field(vm, cet)));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is BottomMenuPage), app.Render());
        app.Tap(option);
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ShipmentChangesPage && (string)app.OnUi(() => Field(vm, cet).ShownValue) == option), app.Render());
    }

    // Saved: the page says so and goes back.
    void Save(ShipmentChangesViewModel vm)
    {
        // SaveEnabled is checked first, so a field still in error fails the test here.
        Assert.True(app.OnUi(() => vm.SaveEnabled), app.Render());
        app.OnUi(() => vm.SaveChangesCommand.Execute(null));
        // The page leaving is the sign the save went through; the message is then read from the
        // old view model.
        Assert.True(app.WaitFor(() => app.CurrentPage.BindingContext != vm), app.Render());
        Assert.Equal(Util.GetLocalized("ShipmentChanges_Text_SentMessage"), vm.Message);
    }

    /// <summary>
    /// Calls a private static host method that takes one string, the way the platform layer
    /// delivers scans and photo paths.
    /// </summary>
    static void HostCall(string method, string arg) =>
        typeof(DriverHost.Host).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [arg]);

    // A code read by the page's camera, as the host's "scan CODE" delivers it.
    void Scan(string code) => app.OnUi(() => { Screen.Render(); HostCall("Scan", code); });

    // A photo file as the camera hands it over, after "Take picture".
    void TakePhoto(Func<bool> taken)
    {
        // A 40 by 30 brown JPEG written to the data dir serves as the photo; Photo hands the host
        // its path before "Take picture" is tapped.
        var path = Path.Combine(app.DataDir, "crate.jpg");
        using (var bitmap = new SKBitmap(40, 30))
        {
            bitmap.Erase(SKColors.SaddleBrown);
            File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());
        }
        HostCall("Photo", path);
        app.Tap("Take picture");
        // The caller's predicate says where the photo should show up, for example the damage's
        // photo count or the shipment's attachment count.
        Assert.True(app.WaitFor(taken), app.Log);
    }

    JsonElement[] Shipments()
    {
        // Reads the server's whole state from the dump endpoint and clones each shipment, because
        // the JsonDocument is disposed when the method returns.
        using var dump = JsonDocument.Parse(app.Http.GetStringAsync("dump").Result);
        return dump.RootElement.GetProperty("Lists").GetProperty("Shipments").EnumerateArray().Select(s => s.Clone()).ToArray();
    }

    /// <summary>
    /// A missing list reads as empty, so callers can check lists the server left out without an
    /// exception.
    /// </summary>
    static JsonElement[] List(JsonElement record, string name) =>
        record.TryGetProperty(name, out var l) ? l.EnumerateArray().ToArray() : [];

    /// <summary>
    /// A missing property reads as an empty string and numbers come back as text, which is why ids
    /// are compared as strings such as "401".
    /// </summary>
    static string Text(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.ToString() : "";

    /// <summary>
    /// Waits until the server's copy of shipment 104 satisfies the predicate.
    /// </summary>
    bool ServerHolds(Func<JsonElement, bool> shipment104) => Until(() => shipment104(app.Held(104)));

    /// <summary>
    /// True when any change value on the shipment has the given element type and text, for example
    /// SHI_Weight with "75".
    /// </summary>
    static bool HasChangeValue(JsonElement shipment, CET_ChangeElementType cet, string value) =>
        List(shipment, "ShipmentChange").SelectMany(c => List(c, "ShipmentChangeValues"))
            .Any(v => v.GetProperty("SCV_CET_Id").GetInt32() == (int)cet && Text(v, "SCV_Value") == value);

    [Fact]
    public void ShipmentFields_ANonNumericWeightIsRefused_TheCorrectedChangeReachesTheServer()
    {
        Start();
        var vm = OpenChanges(OpenDetail().ChangesCommand, 4);
        var weight = Field(vm, CET_ChangeElementType.SHI_Weight);

        // A non-numeric weight sets the field's message and turns saving off.
        app.OnUi(() => weight.Value = "abc");
        Assert.Equal(Util.GetLocalized("Change_ErrorText_NotNumerical"), weight.Message);
        Assert.False(app.OnUi(() => vm.SaveEnabled));

        // A valid weight plus a message makes the change savable, and both values must appear
        // among the server's change values.
        app.OnUi(() => { weight.Value = "75"; Field(vm, CET_ChangeElementType.SHI_Message).Value = "Call ahead"; });
        Save(vm);
        Assert.True(ServerHolds(s => HasChangeValue(s, CET_ChangeElementType.SHI_Weight, "75") && HasChangeValue(s, CET_ChangeElementType.SHI_Message, "Call ahead")), app.Log);
    }

    [Fact]
    public void PriceItemAddServiceLooseItemAndPackage_AreCreatedAndThePriceItemDeleted()
    {
        Start();
        var detail = OpenDetail();

        // With no price items yet, the menu command opens a new price item's page directly.
        var vm = OpenChanges(detail.OpenPriceItemMenu, 3);
        Choose(vm, CET_ChangeElementType.SPI_SAR_Id, "Waiting time");
        app.OnUi(() => Field(vm, CET_ChangeElementType.SPI_Unit1Quantity).Value = "30");
        Save(vm);
        // The server's record must hold article id 401 with quantity 30.
        Assert.True(ServerHolds(s => List(s, "ShipmentPriceItem").Any(p => Text(p, "SPI_SAR_Id") == "401" && Text(p, "SPI_Unit1Quantity") == "30")), app.Log);

        // The server's copy (active, named after its article) comes back: the menu now lists it.
        Assert.True(app.WaitFor(() => detail.Item.Shipment.ShipmentPriceItem.Any(p => p.SPI_Active)), app.Log);
        // Now the same command shows a bottom menu of existing items, and tapping one opens it for
        // editing (CreateNew is false).
        app.OnUiAsync(() => ((IAsyncRelayCommand)detail.OpenPriceItemMenu).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is BottomMenuPage), app.Render());
        app.Tap("Waiting time - WAIT");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ShipmentChangesPage { BindingContext: ShipmentChangesViewModel { CreateNew: false } }), app.Render());
        vm = (ShipmentChangesViewModel)app.CurrentPage.BindingContext;
        // Deletion goes through the remove field's confirmation popup and then the page's delete
        // command; the server keeps it as a change value naming the article.
        app.OnUi(() => Field(vm, CET_ChangeElementType.SPI_Remove).OpenDeletePopupCommand.Execute(null));
        app.OnUi(() => vm.DeleteItemCommand.Execute(null));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is not ShipmentChangesPage), app.Render());
        Assert.True(ServerHolds(s => HasChangeValue(s, CET_ChangeElementType.SPI_Remove, "Waiting time")), app.Log);

        // The add service and loose item saved here are checked on the server together with the
        // package change at the end.
        vm = OpenChanges(detail.CreateAddService, 3);
        Choose(vm, CET_ChangeElementType.SHA_SAT_Id, "Tail lift");
        app.OnUi(() => Field(vm, CET_ChangeElementType.SHA_Number).Value = "2");
        Save(vm);

        vm = OpenChanges(detail.OpenLooseItemMenu, 3);
        Choose(vm, CET_ChangeElementType.DLB_LIT_Id, "Euro pallet");
        // A loose item has a starting and an ending quantity, 4 and 2 here, and the final check
        // looks for the ending 2.
        app.OnUi(() => { Field(vm, CET_ChangeElementType.DLB_StartingQuantity).Value = "4"; Field(vm, CET_ChangeElementType.DLB_EndingQuantity).Value = "2"; });
        Save(vm);

        // An existing package's quantity: a change of that package.
        app.OnUiAsync(() => ((IAsyncRelayCommand)detail.OpenPackageMenu).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is BottomMenuPage), app.Render());
        app.Tap("PKG1004-1");
        // An existing package opens with three fields.
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ShipmentChangesPage { BindingContext: ShipmentChangesViewModel { Items.Count: 3 } }), app.Render());
        vm = (ShipmentChangesViewModel)app.CurrentPage.BindingContext;
        app.OnUi(() => Field(vm, CET_ChangeElementType.SPA_Quantity).Value = "3");
        Save(vm);

        // The package edit must arrive as a change value on package 205 with value 3, not as a new
        // package.
        Assert.True(ServerHolds(s => List(s, "ShipmentAddService").Any(a => Text(a, "SHA_SAT_Id") == "411" && Text(a, "SHA_Number") == "2")
            && List(s, "ShipmentLooseItem").Any(l => Text(l, "DLB_LIT_Id") == "471" && Text(l, "DLB_EndingQuantity") == "2")
            && List(s, "ShipmentChange").SelectMany(c => List(c, "ShipmentChangeValues")).Any(v => Text(v, "SCV_SPA_Id") == "205" && Text(v, "SCV_Value") == "3")), app.Log);
    }

    [Fact]
    public void Damage_WithTwoPhotosAndItsPackage_ReachesTheServer()
    {
        Start();
        // The damage page must lay out at least six fields before it is used.
        var vm = OpenChanges(OpenDetail().OpenDamageMenu, 6);
        Choose(vm, CET_ChangeElementType.DAM_DAT_Id, "Damaged goods");
        Choose(vm, CET_ChangeElementType.DAM_DAE_Id, "Crushed");
        // The photos field's value is the live collection, so its count shows each taken photo
        // arriving.
        var photos = (System.Collections.ObjectModel.ObservableCollection<DamageAttachmentViewModel>)Field(vm, CET_ChangeElementType.DAM_DEA_Id).Value;
        TakePhoto(() => photos.Count == 1);
        TakePhoto(() => photos.Count == 2);
        app.OnUi(() =>
        {
            Field(vm, CET_ChangeElementType.DAM_Comment).Value = "Box crushed";
            ((System.Collections.ObjectModel.ObservableCollection<DamagePackage>)Field(vm, CET_ChangeElementType.DAM_SPA_Ids).Value).Single().Checked = true;
        });
        Save(vm);
        // The server must hold a damage with cause 431, the comment, two attachments and package
        // 205.
        Assert.True(ServerHolds(s => List(s, "ShipmentDamage").Any(d => Text(d, "DAM_DAE_Id") == "431" && Text(d, "DAM_Comment") == "Box crushed"
            && List(d, "DamageAttachments").Length == 2 && List(d, "DamagePackages").Any(p => Text(p, "SDP_SPA_Id") == "205"))), app.Log);
    }

    [Fact]
    public void PackagesAddedByScanning_OneDeleted_ReachTheServer_ACancelDiscards()
    {
        Start();
        var detail = OpenDetail();
        // Opens the scanning page from the detail view and returns its view model once settled; it
        // is called twice below.
        AddPackageByScanningViewModel Open()
        {
            app.OnUiAsync(() => ((IAsyncRelayCommand)detail.OpenAddPackageByScanning).ExecuteAsync(null));
            Assert.True(app.WaitFor(() => Screen.CurrentPage is AddPackageByScanningPage), app.Render());
            app.Settle();
            return (AddPackageByScanningViewModel)app.CurrentPage.BindingContext;
        }

        var vm = Open();
        // Three scans add three new packages; the third is deleted before Save, so only -7 and -8
        // should reach the server.
        Scan("PKG1004-7");
        Scan("PKG1004-8");
        Scan("PKG1004-9");
        Assert.True(app.WaitFor(() => vm.NewPackages.Count == 3), app.Render());
        app.OnUiAsync(() => ((IAsyncRelayCommand<Cyritia.Main.Mobile.SyncData.ShipmentPackage>)vm.DeletePackageCommand).ExecuteAsync(vm.NewPackages[2]));
        app.Tap("Save");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ItemDetailPage), app.Render());
        Assert.True(ServerHolds(s => List(s, "ShipmentPackage").Count(p => Text(p, "SPA_PackageId") is "PKG1004-7" or "PKG1004-8") == 2), app.Log);

        vm = Open();
        Scan("PKG1004-10");
        Assert.True(app.WaitFor(() => vm.NewPackages.Count == 1), app.Render());
        // Cancel asks for confirmation, and tapping Leave throws away the scanned package.
        app.Tap("Cancel");
        app.Tap("(button) Leave");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ItemDetailPage), app.Render());
        // A fixed wait gives a wrongly sent package time to reach the server before the test
        // checks it is absent.
        Thread.Sleep(1000);
        Assert.DoesNotContain(List(app.Held(104), "ShipmentPackage"), p => Text(p, "SPA_PackageId") == "PKG1004-10");
    }

    [Fact]
    public void NewOrder_FromTheItemsMenu_GetsTheServersIdsAddressesAndPackage()
    {
        Start();
        // The items menu's create-order command opens a new shipment's change page with at least
        // six fields.
        app.OnUiAsync(() => ((IAsyncRelayCommand)ItemsViewModel.StaticItemsViewModel.CreateOrder).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ShipmentChangesPage { BindingContext: ShipmentChangesViewModel { Items.Count: >= 6 } }), app.Render());
        var vm = (ShipmentChangesViewModel)app.CurrentPage.BindingContext;
        app.OnUi(() =>
        {
            Field(vm, CET_ChangeElementType.ADR_AddrLine1_From).Value = "Harbour Depot";
            Field(vm, CET_ChangeElementType.ADR_AddrLine1_To).Value = "Cafe Linne";
            Field(vm, CET_ChangeElementType.SHI_FreightBill).Value = "FB2001";
        });

        // The package button opens a new package's page, which hands the package back to the order.
        app.Tap("(button) Packages");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ShipmentChangesPage { BindingContext: ShipmentChangesViewModel { CurrentChangesMode: ShipmentChangesViewModel.ChangesMode.Package, Items.Count: 3 } }), app.Render());
        var package = (ShipmentChangesViewModel)app.CurrentPage.BindingContext;
        app.OnUi(() => { Field(package, CET_ChangeElementType.SPA_PackageId).Value = "PKG2001-1"; Field(package, CET_ChangeElementType.SPA_Quantity).Value = "2"; });
        Save(package);
        Assert.True(app.WaitFor(() => Field(vm, CET_ChangeElementType.SHI_Packages).ShownValue == "1"), app.Render());

        Save(vm);
        // The app does not know the new order's server id, so the order is looked up in the dump
        // by freight bill.
        Assert.True(Until(() => Shipments().Any(s => Text(s, "SHI_FreightBill") == "FB2001")), app.Log);
        var order = Shipments().Single(s => Text(s, "SHI_FreightBill") == "FB2001");
        // The order is its own delivery: its SHI_DEL_Id equals its SHI_Id.
        Assert.Equal(Text(order, "SHI_Id"), Text(order, "SHI_DEL_Id"));
        Assert.Equal("Harbour Depot", Text(order.GetProperty("AddressFrom"), "ADR_AddrLine1"));
        Assert.Equal("Cafe Linne", Text(order.GetProperty("AddressTo"), "ADR_AddrLine1"));
        Assert.Equal("PKG2001-1", Text(List(order, "ShipmentPackage").Single(), "SPA_PackageId"));
        Assert.NotEmpty(List(order, "ShipmentStatus"));
    }

    [Fact]
    public void Photo_AttachedFromTheDetailMenu_IsSentAndGetsAGuid()
    {
        Start();
        var detail = OpenDetail();
        // The detail menu is opened first so the "Take picture" button is there to tap.
        app.OnUi(() => detail.ToggleMenu.Execute(true));
        TakePhoto(() => detail.Item.Shipment.ShipmentAttachment.Count == 1);
        // The attachment must point at delivery 104 and carry a non-empty GUID.
        Assert.True(ServerHolds(s => List(s, "ShipmentAttachment").Any(a => Text(a, "DEA_DEL_Id") == "104" && Text(a, "DEA_Guid").Length > 0)), app.Log);
    }

    // The rules the fields rest on.

    [Fact]
    public void ConvertValueToNumber_RefusesTextAndIncompleteNumbers()
    {
        // The error is in the tuple's second part: text, a trailing point and an inner minus all
        // fail, while "12" converts to a boxed int 12 with an empty error.
        Assert.Equal(Util.GetLocalized("Change_ErrorText_NotNumerical"), Util.ConvertValueToNumber("abc", typeof(decimal?)).error);
        Assert.Equal(Util.GetLocalized("Change_ErrorText_NotNumerical"), Util.ConvertValueToNumber("12.", typeof(int)).error);
        Assert.Equal(Util.GetLocalized("Change_ErrorText_NotNumerical"), Util.ConvertValueToNumber("1-2", typeof(int)).error);
        Assert.Equal(((object)12, ""), Util.ConvertValueToNumber("12", typeof(int)));
    }

    [Fact]
    public void Change_KeepsTheNumberError_AfterARequiredError_AndSavingFollowsIt()
    {
        // AdditionalRequiredCET makes the ending quantity required on a bare view model, with no
        // server involved.
        var vm = app.OnUi(() => new ShipmentChangesViewModel { AdditionalRequiredCET = [CET_ChangeElementType.DLB_EndingQuantity] });
        var change = app.OnUi(() =>
        {
            var c = new Change(vm) { ChangeElementType = CET_ChangeElementType.DLB_EndingQuantity, ValueType = typeof(int?) };
            vm.Items.Add(c);
            return c;
        });
        var saveNotified = 0;
        vm.PropertyChanged += (_, e) => saveNotified += e.PropertyName == nameof(vm.SaveEnabled) ? 1 : 0;

        // Null gives the required error; a later non-number replaces it with the number error, and
        // saving stays off.
        app.OnUi(() => change.Value = null);
        Assert.Equal(Util.GetLocalized("Change_ErrorText_Required"), change.ErrorMessage);
        app.OnUi(() => change.Value = "x");
        Assert.Equal(Util.GetLocalized("Change_ErrorText_NotNumerical"), change.ErrorMessage);
        Assert.False(vm.SaveEnabled);

        saveNotified = 0;
        // -3 becomes 0, which clears the error and raises a SaveEnabled change at least once; the
        // counter was reset just before, so only this step counts.
        app.OnUi(() => change.Value = "-3");
        Assert.Equal((object)0, change.Value);
        Assert.False(change.Error);
        Assert.True(saveNotified > 0);
    }

    [Fact]
    public void Change_ANewDamageTypeOrArticleSatisfiesTheOther()
    {
        // On a new record the damage type and the article field stand in for each other: the
        // article check fails until the damage type is set to 421, then passes.
        var vm = app.OnUi(() => new ShipmentChangesViewModel { CreateNew = true });
        var (type, article) = app.OnUi(() =>
        {
            var t = new Change(vm) { ChangeElementType = CET_ChangeElementType.DAM_DAT_Id, ValueType = typeof(int) };
            var a = new Change(vm) { ChangeElementType = CET_ChangeElementType.SPI_SAR_Id, ValueType = typeof(int) };
            vm.ChangeDictionary[t.ChangeElementType] = t;
            vm.ChangeDictionary[a.ChangeElementType] = a;
            return (t, a);
        });
        Assert.False(app.OnUi(() => article.CheckRequiredValue()));
        app.OnUi(() => type.Value = 421);
        Assert.True(app.OnUi(() => article.CheckRequiredValue()));
    }
}
