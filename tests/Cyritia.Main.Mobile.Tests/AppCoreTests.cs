/*
 * Exercises the app's settings view model, the server-address functions in Util, ItemSearchHelper
 * and ItemListManipulators on shipments built in memory, with no device or server. Each test's
 * constructor puts a dictionary-backed IPreferences in place of the process-wide
 * Preferences.Default by reflection, and Dispose puts the captured one back, so settings a test
 * writes never reach another test. NewItem builds every shipment through the app's own
 * ObjectCreator and clears its cache after setup. The settings tests first make sure
 * Application.Current exists and holds the font-size resources that AppSettingsViewModel reads.
 */
using System.Reflection;
using Cyritia.Main.Mobile.Driver;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using MvvmHelpers;
using Xunit;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// Runs alone: AppCoreTests swap the process-wide Preferences and use the Application that
/// the app tests' harness also holds.
/// </summary>
[CollectionDefinition("AppCore", DisableParallelization = true)]
public class AppCoreCollection { }

/// <summary>
/// The app's non-UI jobs: the server address from a typed entry or a configuration link, and the
/// work list's search, filters and sort order, through the classes ItemsViewModel and the settings
/// page use.
/// </summary>
[Collection("AppCore")]
public class AppCoreTests : IDisposable
{
    /// <summary>
    /// The app's object factory: NewItem and the status sort key make shipments, addresses and
    /// statuses through it, so the tests handle the app's own record types.
    /// </summary>
    static readonly IObjectCreator Create = new Driver.DataMobile.ObjectCreator();

    /// <summary>
    /// Preferences' non-public static SetDefault, found by reflection; the constructor and Dispose
    /// both invoke it to swap the store.
    /// </summary>
    static readonly MethodInfo SetPreferences = typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!;
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the process's store
    /// before the test's MemoryPreferences replaces it.
    /// </summary>
    readonly IPreferences _processPreferences = Preferences.Default;

    // Preferences throw on plain net10.0; the work-list classes and StorageManager keep settings
    // there. Each test gets its own, and the process's are put back after it.
    public AppCoreTests() => SetPreferences.Invoke(null, new object[] { new MemoryPreferences() });

    /// <summary>
    /// xUnit calls Dispose after each test, so the process store is restored even when the test
    /// fails.
    /// </summary>
    public void Dispose() => SetPreferences.Invoke(null, new object[] { _processPreferences });

    /// <summary>
    /// The sharedName argument is ignored, so every shared store reads and writes one dictionary.
    /// </summary>
    sealed class MemoryPreferences : IPreferences
    {
        readonly Dictionary<string, object> _values = new();
        public bool ContainsKey(string key, string sharedName = null) => _values.ContainsKey(key);
        public void Remove(string key, string sharedName = null) => _values.Remove(key);
        public void Clear(string sharedName = null) => _values.Clear();
        public void Set<T>(string key, T value, string sharedName = null) => _values[key] = value;
        /// <summary>
        /// A missing key, or a value stored as another type, gives the default: after
        /// Set("HideLockedShipments", true), Get&lt;int&gt; returns its defaultValue.
        /// </summary>
        public T Get<T>(string key, T defaultValue, string sharedName = null) =>
            _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    }

    /// <summary>A shipment as sync delivers it (both addresses, derived state calculated), in a work-list item.</summary>
    static Item NewItem(int id, Action<Shipment> setup = null)
    {
        // Each shipment gets OFF_Id 1 and XXX_Id id, and its delivery id is "D" plus the id, so
        // sorting by delivery id follows the numbers given (single digits here).
        var shipment = (Shipment)Create.CreateShipmentObject();
        shipment.OFF_Id = 1;
        shipment.XXX_Id = id;
        shipment.SHI_DEL_Id = "D" + id;
        shipment.AddressFrom = Create.CreateAddressObject();
        shipment.AddressTo = Create.CreateAddressObject();
        setup?.Invoke(shipment);
        // Runs after setup so that derived values are worked out from the fields the test has just
        // set.
        shipment.ClearCache();
        // Id is what the search index keys on; the search test shows that an Item without it makes
        // a rebuild fail.
        return new Item { Shipment = shipment, Id = id.ToString() };
    }

    /// <summary>
    /// Items are picked out with OfType, so Header entries in a shown list are skipped and only
    /// shipment ids are compared.
    /// </summary>
    static int[] Ids(IEnumerable<object> items) => items.OfType<Item>().Select(i => i.XXX_Id).ToArray();

    #region Server address

    /// <summary>The settings page's view model; its font sizes come from the app's resources.</summary>
    static AppSettingsViewModel Settings()
    {
        // ??= makes the Application only once; later tests reuse it, and TryAdd leaves a size that
        // is already present unchanged.
        Application.Current ??= new Application();
        foreach (var size in new[] { "LargeFontSize", "MediumFontSize", "SmallFontSize" })
            Application.Current.Resources.TryAdd(size, 14.0);
        return new AppSettingsViewModel();
    }

    [Fact]
    public void ScannedConfigurationLink_StoresItsServer()
    {
        StorageManager.Instance.Server = "old";
        var settings = Settings();

        // The server parameter is URL-encoded in the link, and the assertions expect it decoded.
        settings.ParseSettingsQRCode("https://cyritia.com/configuration?server=https%3A%2F%2Facme.example%2Fmobile&identifier=dev1");

        Assert.Equal("https://acme.example/mobile", StorageManager.Instance.Server);
        Assert.Equal("https://acme.example/mobile", settings.Server);
        Assert.Null(settings.ErrorMessage);
    }

    [Theory]
    [InlineData("server=acme", "AppSettings_Text_ScanFailed")]
    [InlineData("fleet101k2mobile;host;1", "AppSettings_Text_WrongQRCode")]
    [InlineData("https://terminalservice.example/?identifier=7", "AppSettings_Text_TerminalService")]
    public void CodeWithoutServerAndIdentifier_KeepsTheServerAndSaysWhy(string code, string message)
    {
        StorageManager.Instance.Server = "old";
        var settings = Settings();

        // None of these codes carries both a server and an identifier; each gives its own
        // localized reason, and the stored server stays "old".
        settings.ParseSettingsQRCode(code);

        Assert.Equal("old", StorageManager.Instance.Server);
        Assert.Equal(Util.GetLocalized(message), settings.ErrorMessage);
    }

    [Fact]
    public void TypedSetupCode_GivesTheServerAndIdentifier()
    {
        // The middle element of the returned tuple is not checked here.
        var (url, _, id) = Util.GetServer("server=acme&identifier=dev1");

        Assert.Equal(("acme", "dev1"), (url, id));
    }

    /// <summary>A typed entry is stored when accepted; login connects to GetServerUrl of it.</summary>
    [Theory]
    [InlineData("http://localhost:5080/mobile", "http://localhost:5080/mobile")]
    [InlineData("my-tenant", "https://my-tenant.tenant.example/mobile")]
    public void TypedServerEntry_IsAcceptedAndGivesTheAddressToLogInTo(string entry, string address)
    {
        Assert.True(Util.IsValidHttpAddressOrCloudPrefix(entry));
        Assert.Equal(address, Util.GetServerUrl(entry));
    }

    /// <summary>Rejected text is not stored; on Completed the settings page reads it as a setup code.</summary>
    [Theory]
    [InlineData(" ")]
    [InlineData("ftp://acme.example/mobile")]
    [InlineData("server=acme&identifier=dev1")]
    [InlineData("acmemobile")]
    public void EntryThatIsNoAddressOrTenant_IsRejected(string entry)
    {
        Assert.False(Util.IsValidHttpAddressOrCloudPrefix(entry));
    }

    #endregion

    #region Search

    static async Task<ItemSearchHelper> Indexed(params Item[] items)
    {
        var searcher = new ItemSearchHelper();
        await searcher.InitializeAsync(items);
        return searcher;
    }

    [Fact]
    public async Task Search_FindsTheItemsWhoseFieldHoldsTheText()
    {
        var north = NewItem(1, s => s.SHI_ROU_Name = "North");
        var searcher = await Indexed(north, NewItem(2, s => s.SHI_ROU_Name = "South"));

        // "nort" is only part of the word "North", and it still finds the item.
        Assert.Equal(new[] { north }, searcher.Search("nort"));
        // A rebuild that fails (an item without id) leaves the old index and its items.
        await searcher.InitializeAsync([NewItem(3), new Item()]);
        Assert.Equal(new[] { north }, searcher.Search("nort"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Search_FindsTheItemByItsAddressCompany(bool from)
    {
        var acme = NewItem(1, s => (from ? s.AddressFrom : s.AddressTo).ADR_Company = "Acme Freight");
        var searcher = await Indexed(acme, NewItem(2));

        Assert.Equal(new[] { acme }, searcher.Search("acme freight"));
    }

    [Fact]
    public async Task Search_TextSplitAtPunctuation_FindsItemsMatchingAnyPart()
    {
        var searcher = await Indexed(NewItem(1, s => s.SHI_ROU_Name = "North"), NewItem(2, s => s.SHI_ROU_Name = "South"),
            NewItem(3, s => s.SHI_ROU_Name = "East"));

        // Order() is used because the test does not depend on the order of the results; a text
        // that matches nothing gives null, not an empty list.
        Assert.Equal(new[] { 1, 2 }, Ids(searcher.Search("north,south")).Order());
        Assert.Null(searcher.Search("west"));
    }

    [Fact]
    public async Task Suggestions_ComeFromFieldValuesWithTheirLabel()
    {
        var searcher = await Indexed(NewItem(1, s => s.SHI_ROU_Name = "North"));

        Assert.Equal(Tuple.Create("route name", "north"), Assert.Single(searcher.GetSuggestionsWithFields("nort")));
        // "route" is the field's label, not a value in it, so nothing is suggested.
        Assert.Empty(searcher.GetSuggestionsWithFields("route"));
    }

    #endregion

    #region Filters and sort order

    [Theory]
    [InlineData("FilterShowTypePointToPoint", new[] { 1 })]
    [InlineData("FilterShowTypePickup", new[] { 2 })]
    [InlineData("FilterShowTypeDelivery", new[] { 3 })]
    [InlineData("FilterShowTypeLineHaul", new[] { 4 })]
    [InlineData("FilterShowTypeAll", new[] { 1, 2, 3, 4 })]
    public void TypeFilter_KeepsTheShipmentsOfThatType(string filter, int[] expected)
    {
        // Hubs decide the type: none, to a hub (pickup), from a hub (delivery), between hubs.
        var items = new[] { (1, 0, 0), (2, 0, 9), (3, 9, 0), (4, 9, 9) }.Select(t => NewItem(t.Item1, s =>
        {
            s.AddressFrom.ADR_HUB_Id = t.Item2;
            s.AddressTo.ADR_HUB_Id = t.Item3;
        }));
        // Sorting by delivery id keeps the expected arrays in id order for every filter.
        var manipulators = new ItemListManipulators(sorterName: "SorterDeliveryId");
        manipulators.SetFilter(filter);

        Assert.Equal(expected, Ids(manipulators.Apply(items)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LockedShipments_AreHiddenOnlyWhileTheSwitchIsOn(bool hide)
    {
        // The static Preferences writes to this test's MemoryPreferences, which
        // ItemListManipulators then reads.
        Preferences.Set("HideLockedShipments", hide);
        var items = new[] { NewItem(1), NewItem(2, s => s.SHI_Locked = true) };

        Assert.Equal(hide ? new[] { 1 } : new[] { 1, 2 }, Ids(new ItemListManipulators().Apply(items)));
    }

    /// <summary>Each sorter's key, set to a value; tests set the sorter's own key in one order and every other key in the opposite one.</summary>
    static readonly Dictionary<string, Action<Shipment, int>> SortKeys = new()
    {
        ["SorterTimeLastScan"] = (s, v) => s.SHI_LastDepartureScanTime = new DateTime(2025, 6, 2).AddMinutes(v),
        ["SorterDateShipment"] = (s, v) => s.SHI_ShipmentDate = new DateTime(2025, 6, 2).AddDays(v),
        ["SorterEarliestPickupTime"] = (s, v) => s.SHI_EarliestPickUpDateTime = new DateTime(2025, 6, 2).AddMinutes(v),
        ["SorterLatestPickupTime"] = (s, v) => s.SHI_LatestPickUpDateTime = new DateTime(2025, 6, 2).AddMinutes(v),
        ["SorterEarliestDeliveryTime"] = (s, v) => s.SHI_EarliestDeliveryDateTime = new DateTime(2025, 6, 2).AddMinutes(v),
        ["SorterLatestDeliveryTime"] = (s, v) => s.SHI_LatestDeliveryDateTime = new DateTime(2025, 6, 2).AddMinutes(v),
        ["SorterAddressFromZipcode"] = (s, v) => s.AddressFrom.ADR_ZipCode = $"2{v}100",
        ["SorterAddressToZipcode"] = (s, v) => s.AddressTo.ADR_ZipCode = $"2{v}100",
        ["SorterAddressFrom"] = (s, v) => s.AddressFrom.ADR_AddrLine1 = $"Road {v}",
        ["SorterAddressTo"] = (s, v) => s.AddressTo.ADR_AddrLine1 = $"Road {v}",
        ["SorterDispatch"] = (s, v) => s.SHI_AddressIndexTo = v,
        ["SorterStatus"] = (s, v) =>
        {
            // XXX_Id 50 + v keeps the status apart from shipment ids; SHS_Order v is the key the
            // status sorter compares once the shipment points at this status.
            var status = Create.CreateShipmentStatusObject();
            status.XXX_Id = 50 + v;
            status.SHS_Order = v;
            s.ShipmentStatus.Add(status);
            s.SHI_SHS_Id = status.SHS_Id;
        },
        ["SorterDeliveryId"] = (s, v) => s.SHI_DEL_Id = $"D{v}",
    };

    /// <summary>
    /// SortedItem(1, sorter, 2) gives the chosen sorter's key rank 2 and every other key 9 − 2 = 7.
    /// With ranks 2, 3, 1 the other keys run 7, 6, 8 in the opposite order, so a sorter that read
    /// the wrong key would give the reverse of the expected 3, 1, 2. Zip codes such as "21100" and
    /// "27100" keep string order the same as rank order.
    /// </summary>
    static Item SortedItem(int id, string sorter, int rank) =>
        NewItem(id, s => { foreach (var (name, set) in SortKeys) set(s, name == sorter ? rank : 9 - rank); });

    [Theory]
    [MemberData(nameof(SorterNames))]
    public void EachSorter_OrdersByItsKey_InTheChosenDirection(string sorter)
    {
        var items = new[] { SortedItem(1, sorter, 2), SortedItem(2, sorter, 3), SortedItem(3, sorter, 1) };

        Assert.Equal(new[] { 3, 1, 2 }, Ids(new ItemListManipulators(sorterName: sorter).Apply(items)));
        Assert.Equal(new[] { 2, 1, 3 }, Ids(new ItemListManipulators(sorterName: sorter, isSortingDescending: true).Apply(items)));
    }

    /// <summary>
    /// One theory case for each key of SortKeys, so a sorter added there is tested at once.
    /// </summary>
    public static TheoryData<string> SorterNames => new(SortKeys.Keys);

    [Fact]
    public void SecondarySorter_OrdersItemsThePrimaryCallsEqual()
    {
        // Items 2 and 3 share address "A", so delivery ids D1 and D2 put 3 before 2; item 1 has
        // "B" and comes last.
        var items = new[] { (1, "B", 1), (2, "A", 2), (3, "A", 1) }.Select(t => NewItem(t.Item1, s =>
        {
            s.AddressTo.ADR_AddrLine1 = t.Item2;
            s.SHI_DEL_Id = "D" + t.Item3;
        }));

        Assert.Equal(new[] { 3, 2, 1 }, Ids(new ItemListManipulators(sorterName: "SorterAddressTo", secondarySorterName: "SorterDeliveryId").Apply(items)));
    }

    /// <summary>
    /// As ItemsViewModel updates its shown list in place: header first, the main items, then a list
    /// below with its own header and source order. A new item goes among its own source list's items.
    /// </summary>
    [Theory]
    [InlineData(false, new[] { 1, 3, 4, 9 })]
    [InlineData(true, new[] { 4, 3, 1, 9 })]
    public void NewItem_IsInsertedAtItsSortedPlace_WithinItsSourceList(bool descending, int[] expected)
    {
        var manipulators = new ItemListManipulators(sorterName: "SorterDeliveryId", isSortingDescending: descending);
        var below = NewItem(9);
        // Places item 9 in the second source list, below its own header; the new item keeps the
        // default order and goes among 1 and 3.
        below.ListSourceOrder = 1;
        var shown = new ObservableRangeCollection<object> { new Header("ItemPage_Text_Active") };
        shown.AddRange(manipulators.Apply(new[] { NewItem(1), NewItem(3) }));
        shown.Add(new Header("ItemPage_Text_ReadOnlyShipments") { ListSourceOrder = 1 });
        shown.Add(below);

        // Ascending gives [header, 1, 3, 4, header, 9]; descending gives [header, 4, 3, 1, header,
        // 9]. Either way the second header stays at index 4 and 9 stays below it, even though D9
        // sorts above D4 in descending order.
        Assert.True(manipulators.AddItemToListSorted(shown, NewItem(4)));

        Assert.Equal(expected, Ids(shown));
        Assert.IsType<Header>(shown[0]);
        Assert.IsType<Header>(shown[4]);
    }

    [Fact]
    public void NewItem_SortingBeforeEveryItem_GoesToTheFront()
    {
        var manipulators = new ItemListManipulators(sorterName: "SorterDeliveryId");
        var shown = new ObservableRangeCollection<object>();
        // This list has no header, so the new item with the lowest delivery id goes to index 0.
        shown.AddRange(manipulators.Apply(new[] { NewItem(3) }));

        Assert.True(manipulators.AddItemToListSorted(shown, NewItem(1)));

        Assert.Equal(new[] { 1, 3 }, Ids(shown));
    }

    #endregion
}
