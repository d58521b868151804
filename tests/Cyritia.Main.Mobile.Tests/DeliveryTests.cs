using System.Reflection;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Xunit;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;
using Point = Microsoft.Maui.Graphics.Point;
using Screen = DriverHost.Screen;
using static Cyritia.Main.Mobile.Tests.AppHarness;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// A shipment's detail page, its status changes and the proof of delivery (ActionPage with
/// its freight-bill check, checklist and POD; SignaturePage), as a driver does them against the
/// replacement server. In the seed FB1003 (103) is accepted and its customer wants the receiver's
/// name, a signature and a photo, a typed freight bill of six characters and a checklist answer on
/// delivery; FB1004 (104) follows it in the list.
/// </summary>
[Collection("App")]
public class DeliveryTests(AppHarness app)
{
    void Start()
    {
        app.ResetToLogin(freshServer: true);
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
    }

    // The shipment's detail page, opened as a tap on its row does.
    ItemDetailViewModel OpenDetail(int SHI_Id)
    {
        Item item = null;
        Assert.True(app.WaitFor(() => (item = ItemsViewModel.StaticItemsViewModel.Items.OfType<Item>().FirstOrDefault(i => i.Shipment.SHI_Id == SHI_Id)) != null), app.Render());
        app.OnUiAsync(() => ((IAsyncRelayCommand)item.OpenDetailView).ExecuteAsync(0));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ItemDetailPage { BindingContext: ItemDetailViewModel { Item: not null } vm } && vm.Item.Shipment.SHI_Id == SHI_Id), app.Render());
        app.Settle();
        return (ItemDetailViewModel)app.CurrentPage.BindingContext;
    }

    // Delivered picked from the status menu: the action page opens for it.
    void OpenDelivery(int SHI_Id = 103) => OpenDelivery(OpenDetail(SHI_Id));

    void OpenDelivery(ItemDetailViewModel detail)
    {
        var delivered = app.OnUi(() => detail.ShipmentStatuses.Single(s => s.SHS_Delivery));
        app.OnUiAsync(() => ((IAsyncRelayCommand<Cyritia.Main.Mobile.SyncData.ShipmentStatus>)detail.OnStatusPickedCommand).ExecuteAsync(delivered));
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ActionPage), app.Render());
        app.Settle();
    }

    bool SaveEnabled => app.OnUi(() => ((ActionPage)Screen.CurrentPage).VM.IsReady);

    // A photo file as the camera hands it over (host's "photo FILE"), after "Take picture".
    void TakePhoto()
    {
        var path = Path.Combine(app.DataDir, "photo.png");
        using (var bitmap = new SKBitmap(40, 30))
        {
            bitmap.Erase(SKColors.Orange);
            File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
        typeof(DriverHost.Host).GetMethod("Photo", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [path]);
        app.Tap("Take picture");
        Assert.True(app.WaitFor(() => Pod().Image?.Length > 0), app.Log);
    }

    // The action page's proof-of-delivery view model (UI thread).
    static ProofOfDeliveryViewModel Pod() => AppHarness.Find<ProofOfDeliveryComponent>(Screen.CurrentPage).Single().PODVM;

    // The signature drawn on the signature page and saved (host's "draw N x,y ...").
    void Sign()
    {
        app.Tap("Add signature");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is SignaturePage), app.Render());
        app.OnUi(() =>
        {
            Screen.Render();
            var pad = Screen.Targets.Single(t => t.Thing is Grid g && g.Effects.Count > 0);
            Screen.Draw(pad, Enumerable.Range(0, 20).Select(i => new Point(10 + i * 15, i % 2 == 0 ? 20 : 120)).ToList());
        });
        app.Tap("Save");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ActionPage && Pod().SignatureExists), app.Render());
    }

    [Fact]
    public void Detail_ShowsTheShipmentOnTheMapAndSwitchesToTheNext()
    {
        Start();
        OpenDetail(103);

        // The design's boxes (freight bill, addresses) and the delivery address's pin on the map.
        Assert.True(app.WaitFor(() => Screen.Render() is var screen && screen.Contains("] FB1003") && screen.Contains("] Law Firm Lind")
            && screen.Contains("(pin) to Strandvägen 7")), app.Render());

        app.Tap("(button) ›");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ItemDetailPage { BindingContext: ItemDetailViewModel { Item.Shipment.SHI_Id: 104 } }), app.Render());

        // A shipment no longer on the phone (a late notification's) opens an empty page, also
        // where new packages may not be added.
        var mark = app.Log.Length;
        var setting = app.OnUi(() => DependencyService.Get<Driver.CoreFunctionality.SyncData.ServerProxy>().DataContainer.Settings.First(s => s.SET_Name == "AddNewPackagePermission"));
        app.OnUi(() => setting.SET_Value = "0");
        try
        {
            app.OnUiAsync(() => Shell.Current.GoToAsync(nameof(ItemDetailPage), new Dictionary<string, object> { ["ItemId"] = "1-999" }));
            app.Settle();
        }
        finally
        {
            app.OnUi(() => setting.SET_Value = "1");
        }
        Assert.Empty(app.Errors(mark));
        app.ResetToLogin();
    }

    [Fact]
    public void Delivery_WithNameSignaturePhotoAndAnswer_ReachesTheServer()
    {
        Start();
        OpenDelivery();

        app.Type("freight bill number", "FB1003");
        app.Tap("(radio) ( ) Yes");
        app.Type("Full name", "Eva Lind");
        TakePhoto();
        Sign();
        Assert.True(SaveEnabled, app.Render());
        app.Tap("(button) Save");

        Assert.True(Until(() => Status(app.Held(103)) == "Delivered" && app.Held(103).TryGetProperty("ShipmentPod", out _)), app.Held(103).ToString());
        var shipment = app.Held(103);
        var pod = shipment.GetProperty("ShipmentPod").EnumerateArray().Single();
        Assert.Equal("Eva Lind", pod.GetProperty("SHP_Name").GetString());
        Assert.EndsWith(",-1,-1", pod.GetProperty("SHP_Signature").GetString());
        Assert.EndsWith(" bytes", pod.GetProperty("SHP_Image").GetString());
        Assert.Equal(204, pod.GetProperty("ShipmentPackagePods").EnumerateArray().Single().GetProperty("SPP_SPA_Id").GetInt32());
        var answer = shipment.GetProperty("ShipmentQuery").EnumerateArray().Single().GetProperty("ShipmentAnswer").EnumerateArray().Single();
        Assert.True(answer.GetProperty("SHR_BooleanAnswer").GetBoolean());
        app.ResetToLogin();
    }

    [Fact]
    public void Delivery_WithThePackageCountTypedAndErased_ReachesTheServer()
    {
        Start();
        OpenDelivery(104);
        app.Type("Full name", "Bo Berg");
        app.Tap("(button) +");
        app.Type("(entry) : 1", "");
        Assert.True(SaveEnabled, app.Render());
        app.Tap("(button) Save");

        Assert.True(Until(() => Status(app.Held(104)) == "Delivered" && app.Held(104).TryGetProperty("ShipmentPod", out _)), app.Held(104).ToString());
        app.ResetToLogin();
    }

    [Fact]
    public void Delivery_IsNotSavedWithoutTheMandatoryName_WhichTheSuggestionsFill()
    {
        Start();
        OpenDelivery();
        app.Type("freight bill number", "FB1003");
        app.Tap("(radio) ( ) Yes");
        TakePhoto();
        Sign();

        Assert.True(app.OnUi(() => Pod().NameRequired));
        Assert.False(SaveEnabled);
        Assert.Contains("(button) Save (disabled)", app.Render());

        // The name entry gets the focus (a finger in it): the names the office suggests for the shipment; one is picked.
        app.OnUi(() => ((IView)AppHarness.Find<Entry>(Screen.CurrentPage).Single(e => e.AutomationId == "POD_Name")).IsFocused = true);
        app.Tap("Erik Lind");
        Assert.Equal("Erik Lind", app.OnUi(() => Pod().Name));
        Assert.True(SaveEnabled, app.Render());
        app.ResetToLogin();
    }

    [Fact]
    public void StatusPicked_AfterAnActionPageLeftUnsaved_IsTheOneSet_OnTheSameDetailPage()
    {
        Start();
        var detail = OpenDetail(104);
        var page = app.CurrentPage;
        // The next status (Picked up) opened, then left without saving.
        app.Tap("➔");
        Assert.True(app.WaitFor(() => Screen.CurrentPage is ActionPage), app.Render());
        app.OnUi(() => ((ActionPage)Screen.CurrentPage).VM.CloseSavePopup.Execute(null));
        Assert.True(app.WaitFor(() => Screen.CurrentPage == page), app.Render());
        app.Settle();
        Thread.Sleep(500);
        Assert.Single(app.OnUi(() => AppHarness.Find<Cyritia.Main.Mobile.Driver.Renderers.CustomMap>(page).ToList()));

        OpenDelivery(detail);
        app.Tap("(button) Save");
        Assert.True(Until(() => Status(app.Held(104)) == "Delivered"), app.Held(104).ToString());
        app.ResetToLogin();
    }

    [Fact]
    public void LateDelivery_WantsADelayReasonAndComment_WhichReachTheServer()
    {
        Start();
        // Picked up at the terminal, to be delivered two hours ago.
        var added = app.Http.PostAsync("shipments?user=driver1", new StringContent("""
            {"SHI_FreightBill": "FB1951", "SHI_SHS_Id": 15, "SHI_LatestDeliveryDateTime": "-2", "SHI_LatestDeliveryDateTTY_Id": 1, "SHI_LatestDeliveryTimeTTY_Id": 1,
             "AddressFrom": {"Type": "From", "ADR_HUB_Id": 21, "ADR_AddrLine1": "Main terminal"}, "AddressTo": {"Type": "To", "ADR_AddrLine1": "Late Bakery"}}
            """)).Result;
        var id = JsonDocument.Parse(added.Content.ReadAsStringAsync().Result).RootElement.GetProperty("shI_Id").GetInt32();
        OpenDelivery(id);

        app.Tap("Select time failure reason");
        app.Tap("Traffic");
        Assert.False(SaveEnabled, app.Render());
        app.Type("Time failure comment", "Stuck on the E4");
        Assert.True(SaveEnabled, app.Render());
        app.Tap("(button) Save");

        // The reason (41) and the comment go to the office as a change of the shipment.
        Assert.True(Until(() => app.Held(id).TryGetProperty("ShipmentChange", out var changes)
            && changes.EnumerateArray().SelectMany(c => c.GetProperty("ShipmentChangeValues").EnumerateArray()).Select(v => v.GetProperty("SCV_Value").ToString()).ToHashSet().IsSupersetOf(["41", "Stuck on the E4"])), app.Held(id).ToString());
        app.ResetToLogin();
    }

    [Fact]
    public void Delivery_RefusesAFreightBillOfTheWrongLength()
    {
        Start();
        OpenDelivery();
        var check = app.OnUi(() => AppHarness.Find<CheckFreightbillComponent>(Screen.CurrentPage).Single().FBVM);
        var invalid = Util.GetLocalized("Action_Freightbill_Invalid");

        app.Type("freight bill number", "FB10");
        Assert.False(app.OnUi(() => check.IsReady));
        Assert.Contains(invalid, app.Render());

        app.Type("freight bill number", "FB1003");
        Assert.True(app.OnUi(() => check.IsReady));
        Assert.DoesNotContain(invalid, app.Render());
        app.ResetToLogin();
    }
}
