/*
 * Tests the chat with dispatch, the map tab, a single shipment's map and the profile page. Each
 * test logs in on a fresh server with LogIn and resets to the login page at the end. The server's
 * state is read from its "dump" endpoint: Held returns one named list from it, and ServerHolds
 * polls that list until a record matches, because the app sends its changes in the background. Map
 * and phone behaviour is checked through the CustomMap pins and through lines the host writes to
 * app.Log (camera moves, the dialer, the maps app). Before acting, the tests note the log's length
 * and then search only what was written after it.
 */
using System.Text.Json;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Renderers;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Microsoft.Maui.Controls;
using Xunit;
using static Cyritia.Main.Mobile.Tests.AppHarness;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// The chat with dispatch (MessagesViewModel), the map tab and an item's map (MapView,
/// MapViewViewModel, CustomMap on the host's map part), the profile (ProfileViewModel), against the
/// replacement server as a logged-in driver.
/// </summary>
[Collection("App")]
public class MessagesMapProfileTests(AppHarness app)
{
    // The server's list of that table, as its /dump shows it.
    JsonElement[] Held(string list)
    {
        // Each call fetches the whole dump and blocks on it; the document is disposed, so the
        // elements are cloned to outlive it.
        using var dump = JsonDocument.Parse(app.Http.GetStringAsync("dump").Result);
        // A list missing from "Lists" gives an empty array rather than throwing, so ServerHolds
        // simply keeps polling.
        return dump.RootElement.GetProperty("Lists").TryGetProperty(list, out var l) ? l.EnumerateArray().Select(e => e.Clone()).ToArray() : [];
    }

    bool ServerHolds(string list, Func<JsonElement, bool> record) => Until(() => Held(list).Any(record));

    /// <summary>
    /// Returns the value's ToString, or "" when the property is missing; a JSON true therefore
    /// reads "True", which is what the checks below compare against.
    /// </summary>
    static string Text(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.ToString() : "";

    T Page<T>(string tab) where T : Page
    {
        // Switches the tab and waits until the current page has type T before casting to it.
        app.Tab(tab);
        Assert.True(app.WaitFor(() => app.CurrentPage is T), tab + ": " + app.Render());
        return (T)app.CurrentPage;
    }

    // Logged in (on the seed's data) once the server has sent back the driver's work status (what
    // messages are addressed with).
    void LogIn()
    {
        app.ResetToLogin(freshServer: true);
        Assert.True(app.Login(), app.Render() + "\n" + app.Log);
        var container = DependencyService.Get<ServerProxy>().DataContainer;
        // Login is complete only once the latest status log carries resource 31, the same resource
        // the chat and break tests expect on server records.
        Assert.True(app.WaitFor(() => container.LatestResourceStatusLog.RSL_RES_Id == 31), app.Log);
    }

    // The work list's shipments (what the map tab pins) with the map tab's map, once it pins a pickup
    // and a delivery stop for each of them.
    (CustomMap, List<Driver.Models.Item>) TabMap()
    {
        var list = ItemsViewModel.StaticItemsViewModel;
        // The map has nothing to pin until the list holds at least one shipment, active or new.
        Assert.True(app.WaitFor(() => list.ActiveItems.Count + list.NewItems.Count > 0), app.Render());
        var page = Page<MapPage>("map");
        CustomMap map = null;
        List<Driver.Models.Item> items = null;
        // Items are re-read on each poll. The map must have exactly two pins per item, each item
        // must have its own two, and there must be no stray pins.
        Assert.True(app.WaitFor(() => (map = AppHarness.Find<CustomMap>(page).SingleOrDefault()) != null
            && (items = list.ActiveItems.Concat(list.NewItems.Cast<Driver.Models.Item>()).ToList()).Count * 2 == map.CustomPins.Count
            && items.All(i => map.CustomPins.Count(p => p.Item == i) == 2)), app.Render());
        return (map, items);
    }

    [Fact]
    public void MessagesGoBothWaysAndDispatchsAreConfirmedOnTheServer()
    {
        LogIn();
        // The seed's dispatch message is unread; its count goes with the logout, as the messages do.
        Assert.True(app.WaitFor(() => StorageManager.Instance.Status.NewMessages > 0), app.Log);
        app.ResetToLogin();
        Assert.Equal(0, StorageManager.Instance.Status.NewMessages);
        LogIn();
        int chatBadge = -1;
        // Records the last count sent for the chat tab only; other tabs' badge changes are
        // ignored.
        DependencyService.Get<ShellTabbarBadgeManager>().BadgeCountChanged += (_, b) => { if (b.index == (int)ShellTabbarBadgeManager.TabIndex.Chat) chatBadge = b.count; };
        var vm = (MessagesViewModel)Page<MessagesPage>("chat").BindingContext;

        app.OnUi(() => { vm.NewMessageText = "On my way"; vm.SendCommand.Execute(null); });
        // The driver's own message must reach the server without FTM_Outgoing set to true, and
        // with resource 31.
        Assert.True(ServerHolds("FreeTextMessages", m => Text(m, "FTM_Text") == "On my way" && Text(m, "FTM_Outgoing") != "True" && Text(m, "FTM_RES_Id") == "31"));

        var sent = app.Http.PostAsync("messages?user=driver1", new StringContent("""{"Text": "Gate code 4711", "From": "Eva"}""")).Result;
        var id = JsonDocument.Parse(sent.Content.ReadAsStringAsync().Result).RootElement.GetProperty("ftM_Id").GetInt32();
        // A message posted for dispatch comes through to the chat as outgoing and not yet
        // confirmed.
        Assert.True(app.WaitFor(() => vm.Messages.SelectMany(g => g).Any(m => m.FTM_Id == id && m.Outgoing && !m.Confirmed)), app.Log);
        Assert.True(app.WaitFor(() => chatBadge == 1 && vm.AnyUnconfirmedMessages), "badge " + chatBadge);
        // The driver's own message and dispatch's take their own templates.
        app.OnUi(() =>
        {
            var list = AppHarness.Find<CollectionView>(app.CurrentPage).Single();
            var selector = (ChatDataTemplateSelector)list.ItemTemplate;
            var all = vm.Messages.SelectMany(g => g).ToList();
            // Templates follow the Outgoing flag: dispatch's message takes OutgoingChatTemplate,
            // and the driver's own message takes IncomingChatTemplate.
            Assert.Same(selector.OutgoingChatTemplate, selector.SelectTemplate(all.Single(m => m.FTM_Id == id), list));
            Assert.Same(selector.IncomingChatTemplate, selector.SelectTemplate(all.Single(m => m.Text == "On my way"), list));
        });

        app.OnUiAsync(() => ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)vm.ConfirmAllMessagesCommand).ExecuteAsync(null));
        // Confirming all messages marks the dispatch message confirmed on the server and brings
        // the chat badge back to 0.
        Assert.True(ServerHolds("FreeTextMessages", m => Text(m, "FTM_Id") == id.ToString() && Text(m, "FTM_Confirmed") == "True"));
        Assert.Equal(0, chatBadge);
        app.ResetToLogin();
    }

    [Fact]
    public void AnEmptyMessageStaysAndCallDispatchDialsTheOffice()
    {
        LogIn();
        // The chat page reads the office's dispatch number as it shows; the office comes with the first sync.
        Assert.True(app.WaitFor(() => DependencyService.Get<ServerProxy>().DataContainer.Offices.Any(o => !string.IsNullOrEmpty(o.OFF_PhoneNoDispatch))), app.Log);
        var vm = (MessagesViewModel)Page<MessagesPage>("chat").BindingContext;
        var messages = DependencyService.Get<ServerProxy>().DataContainer.FreeTextMessages;
        var count = messages.Count;

        // A blank message is not sent: the message count stays the same and the text stays in the
        // entry. The dial then shows up as a PhoneDialer.Open line in the log.
        app.OnUi(() => { vm.NewMessageText = "   "; vm.SendCommand.Execute(null); vm.CallDispatchCommand.Execute(null); });
        Assert.Equal(count, messages.Count);
        Assert.Equal("   ", vm.NewMessageText);
        Assert.True(app.WaitFor(() => app.Log.Contains("PhoneDialer.Open(+46 8 555 0100)")), app.Log);
        app.ResetToLogin();
    }

    [Fact]
    public void TheMapTabPinsEachStopAndZooms()
    {
        LogIn();
        var (map, items) = TabMap();
        var vm = app.OnUi(() => (MapPageViewModel)app.CurrentPage.BindingContext);

        Assert.All(items, item =>
        {
            var pickup = map.CustomPins.Single(p => p.Item == item && p.IsPickup);
            // The pickup pin sits at the sender's latitude and the delivery pin at the receiver's
            // longitude, checked to three decimal places.
            Assert.Equal((double)item.Shipment.AddressFrom.ADR_Latitude, pickup.Location.Latitude, 3);
            Assert.Equal((double)item.Shipment.AddressTo.ADR_Longitude, map.CustomPins.Single(p => p.Item == item && !p.IsPickup).Location.Longitude, 3);
        });

        var mark = app.Log.Length;
        // GetClosestPin is started on the UI thread, and its task's Result is read on the test
        // thread.
        var closest = app.OnUi(() => map.GetClosestPin()).Result;
        app.OnUi(() => vm.ZoomToClosestPinCommand.Execute(null));
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains($"camera shows {closest.Label} and the device")), app.Log[mark..]);
        app.OnUiAsync(() => ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)vm.ZoomToAllPinsCommand).ExecuteAsync(null));
        // Once the zoom-all command has been awaited, the log line counts two pins per item.
        Assert.Contains($"camera shows all {2 * items.Count} pins", app.Log[mark..]);
        Assert.Empty(app.Errors(mark));
        app.ResetToLogin();
    }

    [Fact]
    public void AnItemsMapZoomsToItsRelevantStopAndBehindAndLinksDirections()
    {
        LogIn();
        // A stop not yet delivered, as a pin's info window opens it, with its own map of its two stops.
        var item = DependencyService.Get<IDataStore<Driver.Models.Item>>().GetItemsAsync().Result
            .First(i => !i.Shipment.StatusDelivery && !i.Shipment.StatusRevoked && !i.Shipment.StatusRejected);
        var mark = app.Log.Length;
        app.OnUiAsync(() => Shell.Current.GoToAsync(nameof(ItemDetailPage), new Dictionary<string, object> { ["ItemId"] = item.Id, ["SwitchEnabled"] = false }));
        // The wait allows 30 for the detail page's MapView to pin its two stops.
        Assert.True(app.WaitFor(() => app.CurrentPage is ItemDetailPage d && AppHarness.Find<MapView>(d).Any(v => v.Map.CustomPins.Count == 2), 30), app.Render());
        var view = app.OnUi(() => AppHarness.Find<MapView>(app.CurrentPage).Single());
        // Auto-zoom follows the pickup until the goods are picked up, then the delivery.
        var relevant = view.Map.CustomPins.Single(p => p.IsPickup != item.Shipment.StatusPickup);
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains($"camera shows {relevant.Label} and the device"), 10), app.Log[mark..]);

        app.OnUi(() => view.ViewModel.DriveMode = true);
        // Drive mode moves the camera behind the device; it is switched off again before the next
        // step.
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains("from behind the device"), 10), app.Log[mark..]);
        app.OnUi(() => view.ViewModel.DriveMode = false);

        var to = item.Shipment.AddressTo;
        // Tapping the receiver's label, the first one with a gesture recognizer that shows the
        // company or the first address line, opens the maps app. The query is the URL-encoded
        // street.
        app.OnUi(() => AppHarness.Tap(AppHarness.Find<Label>(app.CurrentPage).First(l => (l.Text == to.ADR_Company || l.Text == to.ADR_AddrLine1) && l.GestureRecognizers.Count > 0)));
        Assert.True(app.WaitFor(() => app.Log[mark..].Contains("maps app opens geo:0,0?q=" + System.Web.HttpUtility.UrlEncode(to.ADR_Street))), app.Log[mark..]);
        Assert.Empty(app.Errors(mark));
        app.ResetToLogin();
    }

    [Fact]
    public void ABreakReachesTheServerAndLogoutEndsTheSession()
    {
        LogIn();
        app.OnUi(() => ItemsViewModel.StaticItemsViewModel.OpenProfile.Execute(null));
        Assert.True(app.WaitFor(() => app.CurrentPage is ProfilePage), app.Render());
        var vm = app.OnUi(() => (ProfileViewModel)app.CurrentPage.BindingContext);
        // EndWork records are counted before logout, so the check after logout sees a new one
        // instead of one left from an earlier session.
        int EndWorks() => Held("ResourceStatusLog").Count(r => Text(r, "RSL_RST_Id") == "EndWork");
        var ended = EndWorks();

        app.OnUi(() => vm.BreakCommand.Execute(null));
        // While on break, the lunch button is disabled; pressing the break command a second time
        // ends the break.
        Assert.True(app.WaitFor(() => vm.OnBreak && !vm.LunchButtonEnabled));
        Assert.True(ServerHolds("ResourceStatusLog", r => Text(r, "RSL_RST_Id") == "StartBreak" && Text(r, "RSL_RES_Id") == "31"));
        app.OnUi(() => vm.BreakCommand.Execute(null));
        Assert.True(app.WaitFor(() => !vm.OnBreak));
        Assert.True(ServerHolds("ResourceStatusLog", r => Text(r, "RSL_RST_Id") == "EndBreak"));

        app.OnUiAsync(() => ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)vm.LogoutCommand).ExecuteAsync(null));
        Assert.True(app.WaitFor(() => app.CurrentPage is LoginPage), app.Render());
        Assert.True(Until(() => EndWorks() > ended), "no EndWork on the server");
        // Logging in again checks that a new session can start after the logout.
        LogIn();
        app.ResetToLogin();
    }
}
