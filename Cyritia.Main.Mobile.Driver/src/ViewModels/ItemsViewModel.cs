/*
 * Drives the shipment list page: it reads items from DataStore, or from a predefined id list, and
 * sorts them into active, done, new and revoked backing lists plus extra lists, then projects them
 * into the bindable Items, NewItems and RevokedItems collections. A full reload runs
 * RecreateBackingLists and then either RecreateViewLists, which rebuilds the view from scratch and
 * returns the source list for chunked paging, or UpdateViewLists, which changes the existing view
 * in place. Loads come from commands, messenger messages and sync events; the delayed ones are
 * merged onto single background threads. Search, sorting, filtering, selection, manual address
 * sorting and status changes all read the same backing lists and end by reloading them. The
 * load-more timer then adds the rest of a chunked list a few items at a time.
 */
using BarcodeScanning;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MvvmHelpers;
using Newtonsoft.Json;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.Views;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Util = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Shell navigation fills both properties from the query string; OnItemLongPress builds a route
/// with both keys, so one ItemsPage can open a second one limited to a consignment's shipments.
/// </summary>
[QueryProperty(nameof(ItemIdJsonList), nameof(ItemIdJsonList))]
[QueryProperty(nameof(ConsignmentMode), nameof(ConsignmentMode))]
public class ItemsViewModel : BaseViewModel
{
    public ItemsViewModel()
    {
        // Only the first instance created is kept here, and LoadItems sends the system status
        // summary only from that instance; instances created later never replace it.
        StaticItemsViewModel ??= this;

        ExtraListsHelper = new ExtraListsHelper(this);

        // Saved searches are kept as one semicolon-joined preference string, written by
        // OnSaveSearch; blank parts are dropped, so a stored "a;;b" gives two entries.
        Preferences.Get("SearchesSaved", "").Split(';').Where(s => !string.IsNullOrWhiteSpace(s)).ForEach(SearchesSaved.Add);

        // Each registration routes collection access through ObservableCollectionCallback, which
        // locks the collection itself, so the background threads started by
        // StartDelayedUpdateItems and the load paths can change these lists while bindings read
        // them.
        BindingBase.EnableCollectionSynchronization(Items, null, ObservableCollectionCallback);
        BindingBase.EnableCollectionSynchronization(NewItems, null, ObservableCollectionCallback);
        BindingBase.EnableCollectionSynchronization(RevokedItems, null, ObservableCollectionCallback);

        // Each summary row gets an action that switches the view mode to New or Revoked; the rows
        // are only placed in Items in Default mode and only while their lists are non-empty.
        _newItemCollectionViewModel = new ItemCollectionViewModel(() => CurrentShipmentViewMode = ShipmentViewMode.New, "ItemPage_Text_New");
        _revokedItemCollectionViewModel = new ItemCollectionViewModel(() => CurrentShipmentViewMode = ShipmentViewMode.Revoked, "ItemPage_Text_Revoked");

        // The active header is the first entry shown before any load; RecreateViewLists clears
        // Items and adds a header again.
        MainThread.BeginInvokeOnMainThread(() => Items.Add(_activeHeader));
        // Sync events drive background reloads and the one-time permission refresh in
        // EventQueue_DataUpdated; Dispose removes this handler.
        ServerProxy.EventQueue.DataUpdated += EventQueue_DataUpdated;

        WeakReferenceMessenger.Default.Register<ShowLockedShipmentWarning>(this, (r, m) =>
        {
            // The swiped item is kept so that CloseErrorPopup can carry on with its status change
            // when the warning text, not the prevented text, was shown.
            _swipedItem = m.Value;
            ErrorMessage = Storage.PreventChangeOnLockedShipment
                ? GetLocalized("ShipmentChanges_Text_LockedShipmentPrevented")
                : GetLocalized("ShipmentChanges_Text_LockedShipmentWarning");
            ShowError = true;
        });
        // After a login, the next Setting change publishes permissions again, and the
        // IsInitialSyncing setter schedules the first full load.
        WeakReferenceMessenger.Default.Register<LoginCallMessage>(this, (r, m) => { _sentSettings = false; IsInitialSyncing = true; });
        WeakReferenceMessenger.Default.Register<LoginPageDisappearedMessage>(this, (r, m) => IsBooting = false);
        // The message value only decides whether the view is rebuilt; the search index is always
        // rebuilt, and the load starts after a 1000 ms delay, merged with any pending one.
        WeakReferenceMessenger.Default.Register<LoadItemsMessage>(this, (r, m) => StartDelayedLoadItems(m.Value, true, 1000));
        WeakReferenceMessenger.Default.Register<ConfirmNewItemMessage>(this, (r, m) =>
        {
            // An id that matches no new item does nothing.
            _newItems.FirstOrDefault(item => item.Id == m.Value)?.SetNextStatus.Execute(null);
        });
        // Confirm-all for new items uses the filtered list, the same one the page counts and
        // shows, while confirm-all for revoked items uses every revoked item.
        WeakReferenceMessenger.Default.Register<ConfirmAllNewItemsMessage>(this, (r, m) => NewItemsFilteredList.ForEach(item => item.SetNextStatus.Execute(null)));
        WeakReferenceMessenger.Default.Register<ConfirmRevokedItemMessage>(this, (r, m) =>
        {
            _revokedItems.FirstOrDefault(item => item.Id == m.Value)?.SetNextStatus.Execute(null);
        });
        WeakReferenceMessenger.Default.Register<ConfirmAllRevokedItemsMessage>(this, (r, m) => _revokedItems.ForEach(item => item.SetNextStatus.Execute(null)));
        WeakReferenceMessenger.Default.Register<ClearItemsListsMessage>(this, (r, m) =>
        {
            // Everything is emptied, _currentSourceList included, so ExpandViewLists returns true
            // at once until the next load.
            Items.Clear();
            NewItems.Clear();
            RevokedItems.Clear();
            ExtraLists.ForEach(x => x.ItemsActive.Clear());
            ExtraLists.ForEach(x => x.ItemsDone.Clear());
            _activeItems.Clear();
            _doneItems.Clear();
            _newItems.Clear();
            _revokedItems.Clear();
            _currentSourceList.Clear();

            OnPropertyChanged(nameof(ShowEmptyMessage));
            RefreshProperties();
        });
        // A changed item is only moved to its sorted place in Items, which is cheaper than a full
        // reload.
        WeakReferenceMessenger.Default.Register<ItemChangedMessage>(this, (r, m) => StartDelayedUpdateItems(m.Value));

        // The timer runs every 400 ms once a chunked LoadItems has finished, adds two more items
        // on each tick while not busy, and stops when ExpandViewLists reports everything loaded.
        // For example, 30 items with 9 shown need about 11 ticks.
        _loadMoreTimer = Dispatcher.GetForCurrentThread().CreateTimer();
        _loadMoreTimer.Interval = TimeSpan.FromMilliseconds(400);
        _loadMoreTimer.IsRepeating = true;
        _loadMoreTimer.Tick += (sender, args) =>
        {
            if (!IsBusy)
                if (ExpandViewLists(2))
                    _loadMoreTimer.Stop();
        };

        // Each key of _ilm.AvailableSorters gets "1" if it is the stored primary sorter, "2" if it
        // is the stored secondary one, and "" otherwise; the sorter menu reads these marks.
        foreach (var sorterKey in _ilm.AvailableSorters.Keys)
        {
            var sortDir = "";
            if (PrimarySorter == sorterKey)
                sortDir = "1";
            else if (SecondarySorter == sorterKey)
                sortDir = "2";
            SortersStatus.Add(sorterKey, sortDir);
        }
    }

    /// <summary>
    /// Only RecreateBackingLists takes this lock, so two loads never clear and refill the backing
    /// lists at the same time.
    /// </summary>
    private object _lockObject = new object();

    private readonly Header _activeHeader = new("ItemPage_Text_CurrentOrders");
    private readonly Header _doneHeader = new("ItemPage_Text_FinishedOrders");
    private ItemCollectionViewModel _newItemCollectionViewModel;
    private ItemCollectionViewModel _revokedItemCollectionViewModel;
    /// <summary>
    /// Holds items waiting to be moved by StartDelayedUpdateItems; an item that is already queued
    /// is not added twice.
    /// </summary>
    private ConcurrentQueue<Cyritia.Main.Mobile.Driver.Models.Item> _itemsToUpdate = new();

    /// <summary>
    /// Null until search is first shown; it then becomes true only when there is no hardware
    /// scanner and camera permission is granted, and it is never evaluated again.
    /// </summary>
    private bool? _canScan;
    /// <summary>
    /// These collections mix Header objects, ItemCollectionViewModel rows and Item objects, which
    /// is why much of the code filters them with "is Item".
    /// </summary>
    public MvvmHelpers.ObservableRangeCollection<object> Items { get; } = new();
    public MvvmHelpers.ObservableRangeCollection<object> NewItems { get; } = new();
    public MvvmHelpers.ObservableRangeCollection<object> RevokedItems { get; } = new();

    /// <summary>
    /// Backing lists, refilled on every load by RecreateBackingLists and
    /// AddConsignmentsToBackingLists; the view collections are built from them.
    /// </summary>
    private readonly List<Cyritia.Main.Mobile.Driver.Models.Item> _activeItems = new();
    private readonly List<Cyritia.Main.Mobile.Driver.Models.Item> _doneItems = new();
    private readonly List<Cyritia.Main.Mobile.Driver.Models.Item> _newItems = new();
    private readonly List<Cyritia.Main.Mobile.Driver.Models.Item> _revokedItems = new();
    /// <summary>
    /// The full sorted or searched list behind the main section of Items; in chunked mode Items
    /// holds only its first _loadedCount entries.
    /// </summary>
    private List<Item> _currentSourceList = new();

    public ObservableCollection<Item> SelectedItems { get; } = new();

    /// <summary>
    /// The list manipulator starts with the sorter keys and direction stored in preferences, so a
    /// restart keeps the user's sort order.
    /// </summary>
    private readonly ItemListManipulators _ilm =
        new(null, null, Preferences.Get("PrimarySorter", null), Preferences.Get("SecondarySorter", null), Preferences.Get("SorterDescending", false));

    /// <summary>
    /// Worked out again through _ilm on every read, so counts and confirm-all always follow the
    /// current filter and sorting.
    /// </summary>
    private List<Item> NewItemsFilteredList => _ilm.Apply(_newItems);

    public List<ExtraListData> ExtraLists { get; set; } = new();

    public ExtraListsHelper ExtraListsHelper { get; set; }

    private bool _sentSettings;

    /// <summary>
    /// At most one delayed load thread and one update thread are alive at a time; the two flags
    /// collect requests that arrive while a load is waiting.
    /// </summary>
    private Thread _loadItemsThread;
    private bool _delayedLoadItemsRecreateView;
    private bool _delayedLoadItemsRecreateIndex;
    private Thread _updateItemsThread;

    private IDispatcherTimer _loadMoreTimer;

    private bool _isBooting = true;

    private bool _consignmentMode;

    /// <summary>
    /// The first chunk shows 9 items; LoadMoreItems adds 7 at a time, while the timer passes 2.
    /// </summary>
    private const int _loadCount = 7;
    private const int _initialLoadCount = 9;
    private int _loadedCount;

    public string ItemIdJsonList
    {
        set
        {
            // The value is a JSON array of id strings; each id is looked up synchronously and ids
            // with no item are skipped.
            var ids = JsonConvert.DeserializeObject<List<String>>(value);
            // A non-null PredefinedItems makes LoadItems use these items instead of the whole
            // store and skip consignment items, and makes OnAppearing reload.
            PredefinedItems = new SynchronizedCollection<Item>();
            foreach (var id in ids)
            {
                Item item = DataStore.GetItemAsync(id).Result;
                if (item != null)
                    PredefinedItems.Add(item);
            }
        }
    }

    public bool ConsignmentMode
    {
        get => _consignmentMode;
        set =>
            SetProperty(ref _consignmentMode, value,
                () =>
                {
                    // The callback adds a read-only list that is filled through IsReadOnly and
                    // shown below the main list; it also moves the search button column and ends
                    // the booting state.
                    ExtraLists.Add(new ExtraListData
                    {
                        AboveMainList = false,
                        Header = new Header("ItemPage_Text_ReadOnlyShipments")
                        {
                            ListSourceOrder = 1,
                        },
                        Searcher = new ItemSearchHelper(),
                        InclusionCheckAction = IsReadOnly,
                        ListOrder = 1,
                    });
                    SearchButtonColumn = 1;
                    IsBooting = false;
                });
    }

    /// <summary>
    /// Returns the backing list itself, so callers see and change the same list the loads refill.
    /// </summary>
    public List<Item> ActiveItems => _activeItems;

    public bool IsBooting
    {
        get => _isBooting;
        set => SetProperty(ref _isBooting, value);
    }

    private bool _isInitialSyncing;

    public bool IsInitialSyncing
    {
        get => _isInitialSyncing;
        set =>
            SetProperty(ref _isInitialSyncing, value,
                () =>
                {
                    OnPropertyChanged(nameof(ShowEmptyMessage));
                    OnPropertyChanged(nameof(ShowLargeSpinner));
                    // Setting this to true schedules one load after 1 s, since the timer callback
                    // returns false; if all four backing lists are still empty after that full
                    // load, a forced full sync is started.
                    if (value)
                        Application.Current.Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await LoadItems(true, true);
                                if (_activeItems.Count == 0 && _doneItems.Count == 0 && _newItems.Count == 0 && _revokedItems.Count == 0)
                                    ForceFullSyncCommand.Execute(null);
                            });
                            // The field is cleared directly, without change notification, and
                            // without waiting for the posted load to finish.
                            _isInitialSyncing = false;
                            return false;
                        });
                });
    }

    public bool ShowLargeSpinner => IsInitialSyncing;

    /// <summary>
    /// For example, 9 loaded of 30 gives false; RecreateViewLists sets _loadedCount to 9 even when
    /// only 5 items exist, which gives true.
    /// </summary>
    public bool AllChunksLoaded => _loadedCount >= _currentSourceList?.Count;

    private bool _isRefreshing;

    public bool IsRefreshing
    {
        get => _isRefreshing;
        // Refreshing cannot turn on while in select mode; the value is stored as false instead.
        set => SetProperty(ref _isRefreshing, value && !IsSelecting);
    }

    /// <summary>
    /// Pull-to-refresh is offered only when nothing else is changing the list: no selection, no
    /// running load, no refresh, no initial sync and no manual sorting.
    /// </summary>
    public bool RefreshAllowed => !IsSelecting && !IsBusy && !IsRefreshing && !IsInitialSyncing && !ManualSortingOn;

    /// <summary>
    /// Either a server setting or the local preference turns this on.
    /// </summary>
    public bool SuperMode => ServerProxy.DataContainer.GetSetting("SuperMode", false) || Preferences.Get("SuperMode", false);

    public bool SetMultipleStatusPermission => Storage.SetMultipleStatusPermission;

    public bool GiveAwayPermission => Storage.GiveAwayPermission;

    public bool LeaveAtTerminalPermission => CanLeaveAtTerminal();

    private bool CanLeaveAtTerminal()
    {
        if (!SelectedItems.Any())
            return Storage.LeaveAtTerminalPermission;
        // With selected items, locked shipments block leaving at terminal only when changes to
        // locked shipments are prevented; otherwise the Storage permission decides.
        if (Storage.PreventChangeOnLockedShipment)
            if (SelectedItems.Any(itm => itm.Shipment.SHI_Locked))
                return false;
        return Storage.LeaveAtTerminalPermission;
    }

    public bool CreateNewOrderPermission => Storage.CreateNewOrderPermission;

    public bool SetStatusConfirmedInShipmentListPermission => Storage.SetStatusConfirmedInShipmentListPermission;

    public bool SortPermission => Storage.SortPermission;

    /// <summary>
    /// Manual sorting is only offered in the to-do view with nothing selected and outside a
    /// consignment page.
    /// </summary>
    public bool ManualSortingAllowed => Storage.SortPermission && CurrentShipmentViewMode == ShipmentViewMode.Default && SelectedItems.Count == 0 && !ConsignmentMode;

     public bool FilterPermission => Storage.FilterPermission;

    /// <summary>
    /// Select mode is offered as soon as any one of the three bulk actions is permitted.
    /// </summary>
    public bool SelectPermission => SetMultipleStatusPermission || GiveAwayPermission || LeaveAtTerminalPermission;

    private bool _isSelectingOverride;
    private int _numSelected;
    /// <summary>
    /// True while anything is selected or while OnToggleSelecting has forced select mode on with
    /// nothing picked yet.
    /// </summary>
    public bool IsSelecting => NumSelected > 0 || _isSelectingOverride;

    public int NumSelected
    {
        get => _numSelected;
        set =>
            SetProperty(ref _numSelected, value,
                () =>
                {
                    OnPropertyChanged(nameof(NumSelected));
                    OnPropertyChanged(nameof(AmountSelected));
                    OnPropertyChanged(nameof(IsSelecting));
                    OnPropertyChanged(nameof(AllSelected));
                });
    }

    public bool CanStartSelectMode => !DoneShipmentsMode && !ConfirmRevokedShipmentsMode && !ConfirmNewShipmentsMode && !ManualSortingOn && SelectPermission;

    public string AmountSelected => NumSelected.ToString();

    /// <summary>
    /// Compares only with the active backing list: 5 active items with 5 selected gives true, and 0
    /// selected is always false.
    /// </summary>
    public bool AllSelected => NumSelected > 0 && NumSelected == ActiveItems.Count;

    private bool _menuOpen;
    public bool MenuOpen
    {
        get => _menuOpen;
        set => SetProperty(ref _menuOpen, value, () =>
        {
            // Opening the menu refreshes the resource fields on Storage and the queue text, so the
            // menu shows current values.
            if (value)
            {
                Storage.OnPropertyChanged(nameof(Storage.PrimaryResource));
                Storage.OnPropertyChanged(nameof(Storage.SecondaryResource));
                OnPropertyChanged(nameof(ResourceQueue));
            }
        });
    }

    /// <summary>
    /// The queue position is only shown when it is above zero and the driver has no active or new
    /// shipments.
    /// </summary>
    public bool ShowQueue => ServerProxy.DataContainer.LatestResourceStatusLog.RSL_ZoneQueuePosition > 0 && !_activeItems.Any() && !_newItems.Any();

    /// <summary>
    /// A position of 3 is passed to the localized text as "#3".
    /// </summary>
    public string ResourceQueue => !ShowQueue ? "" : GetLocalized("Profile_Text_QueuePosition", new[] { "#" + ServerProxy.DataContainer.LatestResourceStatusLog.RSL_ZoneQueuePosition });

    private bool _sorterOpen;
    public bool SorterOpen
    {
        get => _sorterOpen;
        set => SetProperty(ref _sorterOpen, value);
    }

    private bool _filterOpen;
    public bool FilterOpen
    {
        get => _filterOpen;
        set => SetProperty(ref _filterOpen, value);
    }

    private bool _statusOpen;
    public bool StatusOpen
    {
        get => _statusOpen;
        set => SetProperty(ref _statusOpen, value);
    }

    /// <summary>
    /// Maps each sorter key to "1" for primary, "2" for secondary, or "" when it is unused.
    /// </summary>
    public Dictionary<string, string> _SortersStatus = new();
    public Dictionary<string, string> SortersStatus
    {
        get => _SortersStatus;
        set => SetProperty(ref _SortersStatus, value);
    }


    private bool _transferOpen;
    public bool TransferOpen
    {
        get => _transferOpen;
        set => SetProperty(ref _transferOpen, value);
    }

    private bool _leaveAtTerminalOpen;
    public bool LeaveAtTerminalOpen
    {
        get => _leaveAtTerminalOpen;
        set => SetProperty(ref _leaveAtTerminalOpen, value);
    }

    public bool SorterIsDescending
    {
        get => _ilm.IsSortingDescending;
        set
        {
            // The reload is started without being awaited, so the preference and notifications
            // below are set while it runs.
            _ilm.IsSortingDescending = value;
            ((AsyncRelayCommand<bool>)LoadItemsCommand).ExecuteAsync(true);
            Preferences.Set("SorterDescending", value);
            OnPropertyChanged(nameof(SorterIsDescending));
            OnPropertyChanged(nameof(SorterDirection));
        }
    }

    /// <summary>
    /// Reads the stored preference, not _ilm, so it is up to date only once the setter has saved
    /// the new direction.
    /// </summary>
    public string SorterDirection => GetLocalized("Sort_Direction_" + (Preferences.Get("SorterDescending", false) ? "Descending" : "Ascending"));

    public string PrimarySorter
    {
        get => Preferences.Get("PrimarySorter", null);
        set
        {
            // The old primary's mark is cleared, the value is handed to _ilm, and then whatever
            // PrimarySorter reads from preferences gets the "1" mark; nothing is reloaded here,
            // since closing the sorter menu reloads.
            if (PrimarySorter != null && SortersStatus.ContainsKey(PrimarySorter))
                SortersStatus[PrimarySorter] = "";
            _ilm.SetPrimarySorter(value);
            if (PrimarySorter != null && SortersStatus.ContainsKey(PrimarySorter))
                SortersStatus[PrimarySorter] = "1";
            OnPropertyChanged(nameof(PrimarySorter));
            OnPropertyChanged(nameof(ActiveSorterName));
            OnPropertyChanged(nameof(SortersStatus));
        }
    }

    public string SecondarySorter
    {
        get => Preferences.Get("SecondarySorter", null);
        set
        {
            // Same steps as the primary setter, with the "2" mark.
            if (SecondarySorter != null && SortersStatus.ContainsKey(SecondarySorter))
                SortersStatus[SecondarySorter] = "";
            _ilm.SetSecondarySorter(value);
            if (SecondarySorter != null && SortersStatus.ContainsKey(SecondarySorter))
                SortersStatus[SecondarySorter] = "2";

            OnPropertyChanged(nameof(SecondarySorter));
            OnPropertyChanged(nameof(ActiveSorterName));
            OnPropertyChanged(nameof(SortersStatus));
        }
    }

    public string ActiveSorterName
    {
        get
        {
            // For example, localized names A and B give "A - B"; with no sorters the result is an
            // empty string.
            var test = new List<string>();
            if (!string.IsNullOrWhiteSpace(PrimarySorter))
                test.Add(GetLocalized(PrimarySorter));
            if (!string.IsNullOrWhiteSpace(SecondarySorter))
                test.Add(GetLocalized(SecondarySorter));
            var name = string.Join(" - ", test);
            return name;
        }
    }

    public string ActiveFilter
    {
        get => Preferences.Get("ActiveFilter", "");
        set
        {
            Preferences.Set("ActiveFilter", value);
            OnPropertyChanged(nameof(ActiveFilter));
            OnPropertyChanged(nameof(ActiveFilterName));
        }
    }

    /// <summary>
    /// ActiveFilter holds a localization key, so the display name is its translation.
    /// </summary>
    public string ActiveFilterName => GetLocalized(ActiveFilter);

    public string SearchDidRunForText { get; set; } = "";

    /// <summary>
    /// The localized tab label is followed by two spaces and the count in ornamental brackets; both
    /// counts include the extra lists.
    /// </summary>
    public string TabTodoTitle => GetLocalized("AppShell_Tab_ToDo") + "  ❲" + Shipment_ToDo_Count + "❳";
    public string TabDoneTitle => GetLocalized("AppShell_Tab_Done") + "  ❲" + Shipment_Done_Count + "❳";

    public enum ShipmentViewMode
    {
        Default,
        Done,
        New,
        Revoked
    }

    private ShipmentViewMode _currentShipmentViewMode;
    public ShipmentViewMode CurrentShipmentViewMode
    {
        get => _currentShipmentViewMode;
        set
        {
            // Changes are ignored while manual sorting is on. A real change closes search, leaves
            // select mode and refreshes the mode properties, but items are only reloaded by
            // callers such as SwitchTabMode.
            if (!ManualSortingOn)
                SetProperty(ref _currentShipmentViewMode, value, () =>
                {
                    ToggleSearch.Execute(false);
                    ToggleSelecting.Execute(false);
                    RefreshProperties();
                });
        }
    }

    /// <summary>
    /// True for both tabs of the normal list, as opposed to the two confirmation views.
    /// </summary>
    public bool DefaultShipmentsMode => CurrentShipmentViewMode == ShipmentViewMode.Default ||
                                        CurrentShipmentViewMode == ShipmentViewMode.Done;

    public bool TodoShipmentsMode => CurrentShipmentViewMode == ShipmentViewMode.Default;

    public bool DoneShipmentsMode => CurrentShipmentViewMode == ShipmentViewMode.Done;

    public bool ConfirmNewShipmentsMode => CurrentShipmentViewMode == ShipmentViewMode.New;

    public bool ConfirmRevokedShipmentsMode => CurrentShipmentViewMode == ShipmentViewMode.Revoked;

    /// <summary>
    /// For example, 4 active, 2 filtered new, 1 revoked and 3 active extra items give 10.
    /// </summary>
    public int Shipment_ToDo_Count => _activeItems.Count + NewItemsFilteredList.Count + _revokedItems.Count + ExtraLists.Sum(x => x.ItemsActive.Count);

    public int Shipment_Done_Count => _doneItems.Count + ExtraLists.Sum(x => x.ItemsDone.Count);

    public bool ShipmentsAssigned => _activeItems.Count + ExtraLists.Sum(x => x.ItemsActive.Count) > 0;

    public bool ShipmentsFinished => _doneItems.Count + ExtraLists.Sum(x => x.ItemsDone.Count) > 0;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as (not syncing, nothing assigned and in
    /// Default mode) or (nothing finished and in Done mode).
    /// </summary>
    public bool ShowEmptyMessage => !IsInitialSyncing && !ShipmentsAssigned && CurrentShipmentViewMode == ShipmentViewMode.Default ||
                                    !ShipmentsFinished && CurrentShipmentViewMode == ShipmentViewMode.Done;

    private string _searchText = "";
    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    /// <summary>
    /// Rebuilt from the active items in LoadItems whenever the index is recreated; search results
    /// replace the main list once the text is longer than 2 characters.
    /// </summary>
    public ItemSearchHelper Searcher { get; } = new();

    public ObservableCollection<Tuple<string, string>> SearchCompletions { get; } = new();
    public ObservableCollection<string> SearchesSaved { get; } = new();

    /// <summary>
    /// Keeps the search text while search is hidden; ToggleSearch runs it again on reopening if it
    /// is longer than 2 characters.
    /// </summary>
    private string _stashedSearchText;
    public string StashedSearchText
    {
        get => _stashedSearchText;
        set => SetProperty(ref _stashedSearchText, value);
    }

    private bool _showSearch;
    public bool ShowSearch
    {
        get => _showSearch;
        set => SetProperty(ref _showSearch, value, async () =>
        {
            if (value)
                _canScan ??= !HardwareManager.HasScanner && await Util.GrantMe(new Microsoft.Maui.ApplicationModel.Permissions.Camera());
            OnPropertyChanged(nameof(IsScanning));
            OnPropertyChanged(nameof(ScanButtonColor));
            WeakReferenceMessenger.Default.Send(new ShowSearchMessage(value));
        });
    }

    private int _searchButtonColumn;
    public int SearchButtonColumn
    {
        get => _searchButtonColumn;
        set => SetProperty(ref _searchButtonColumn, value);
    }

    /// <summary>
    /// The stored preference is only the user's choice; IsScanning also needs search to be shown
    /// and scanning to be allowed.
    /// </summary>
    private bool _isScanning = Preferences.Get("ItemsPageIsScanning", false);

    public bool IsScanning
    {
        set => SetProperty(ref _isScanning, value, () =>
        {
            OnPropertyChanged(nameof(ScanButtonColor));
            Preferences.Set("ItemsPageIsScanning", value);
        }, nameof(IsScanning), true);
        get => ShowSearch && _isScanning && _canScan.GetValueOrDefault();
    }

    public Color ScanButtonColor
    {
        get
        {
            // Red only when neither camera scanning is on nor a hardware scanner exists.
            if (!IsScanning && !HardwareManager.HasScanner)
                return (Color)Application.Current.Resources["CyritiaRed"];
            return (Color)Application.Current.Resources["CyritiaGreenTransparent"];
        }
    }

    public bool _manualSortingOn;
    public bool ManualSortingOn
    {
        get => _manualSortingOn;
        set => SetProperty(ref _manualSortingOn, value, () =>
        {
            OnPropertyChanged(nameof(ManualSortLabel));
            OnPropertyChanged(nameof(ManualSortDescription));
        });
    }

    public string ManualSortLabel => !ManualSortingOn ? GetLocalized("ItemPage_Menu_ManualSorting") : GetLocalized("ItemPage_Text_SaveManualSorting");
    public string ManualSortDescription => !ManualSortingOn ? GetLocalized("ItemPage_Menu_ManualSortingDesc") : "";
    /// <summary>
    /// Returns a localization key; ToggleManualSorting localizes it into the active header.
    /// </summary>
    public string CurrentShipmentHeader => !ManualSortingOn ? "ItemPage_Text_CurrentOrders" : "ItemPage_Text_ManualSorting";

    /// <summary>
    /// Either flag is set when any selected shipment carries it, and OnSetNextStatus uses them to
    /// choose the POD page.
    /// </summary>
    public bool ForcePODOnArrival => SelectedItems.Any(x => x.Shipment.HUB_ForcePODOnArrival);

    public bool OptionalPODOnArrival => SelectedItems.Any(x => x.Shipment.HUB_OptionalPODOnArrival);

    public bool NextStatusExists => SelectedItems.FirstOrDefault()?.NextStatus != null;

    public bool CanSetNextStatus
    {
        get
        {
            // Nothing selected, or several selected without the bulk-status permission, blocks the
            // button.
            if (SelectedItems.Count == 0 || (SelectedItems.Count > 1 && !SetMultipleStatusPermission))
                return false;
            // With prevention on, a locked shipment blocks the change unless its next status is an
            // accepted one.
            if (Storage.PreventChangeOnLockedShipment)
                if (SelectedItems.Any(itm => itm.Shipment.SHI_Locked && itm.Shipment.NextStatus?.SHS_Accepted != true))
                    return false;
            // Role permissions are checked on the first selected item only; the check below then
            // requires every item to share that next status id, so next statuses 5 and 5 pass
            // while 5 and 6 fail.
            if (!CheckCanSetNextStatusPermissions(SelectedItems.FirstOrDefault()))
                return false;
            return SelectedItems.FirstOrDefault()?.NextStatus != null && SelectedItems.All(x =>
                x.NextStatus?.SHS_Id == SelectedItems.FirstOrDefault()?.NextStatus?.SHS_Id);
        }
    }

    public string NextStatusButtonText => !CanSetNextStatus ? GetLocalized("ItemPage_Text_NextStatus") : SelectedItems.FirstOrDefault()?.NextStatus?.SHS_Name;

    public string NextStatusButtonSecondaryText
    {
        get
        {
            // The checks run in this order: permissions on the first item, where no selection also
            // gives the not-allowed text, then a different next status on any item.
            var firstItem = SelectedItems.FirstOrDefault();
            if (!CheckCanSetNextStatusPermissions(firstItem))
                return GetLocalized("ItemPage_Text_PermissionNotAllowed");
            if (SelectedItems.Any(x => x.NextStatus.SHS_Id != firstItem?.NextStatus.SHS_Id))
                return GetLocalized("ItemPage_Text_NotSameStatus");
            return GetLocalized("ItemPage_Menu_SetStatus");
        }
    }

    public BarcodeFormats BarcodeSymbologies => Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.GetBarcodeOptions();

    public ICommand OnSearchCommand
    {
        get
        {
            // Only the first decoded barcode is used; a non-blank value gives haptic feedback and
            // runs a search without suggestions.
            return new AsyncRelayCommand<HashSet<BarcodeResult>>(async results =>
            {
                var value = results?.FirstOrDefault()?.DisplayValue;
                if (value != null && !string.IsNullOrWhiteSpace(value))
                {
                    SoundManager.HapticOrVibrate(false);
                    await OnSearch(value, false);
                }
            });
        }
    }

    public ICommand LoadItemsCommand
    {
        // Each read builds a new command; the bool decides whether the view is rebuilt, and the
        // search index is always rebuilt.
        get { return new AsyncRelayCommand<bool>(recreateList => LoadItems(recreateList, true)); }
    }

    public ICommand ForceFullSyncCommand
    {
        get
            => new AsyncRelayCommand(() =>
            {
                // After asking for a full sync, the list reloads at once; it is chunked unless a
                // search of more than 2 characters is active, whose results are shown in full.
                ServerProxy.SynchronizeWorker.SynchronizeForceFull();
                return LoadItems(true, true, false, SearchText?.Length > 2 ? false : true);
            });
    }

    public ICommand LoadMoreItems
    {
        get => new Command(() => { ExpandViewLists(); });
    }

    public ICommand PulledToRefresh =>
        new AsyncRelayCommand(async () =>
        {
            // Ignored while selecting, so a pull cannot drop the current selection.
            if (!IsSelecting)
            {
                await LoadItems(true, true, false, SearchText?.Length > 2 ? false : true);
                WeakReferenceMessenger.Default.Send(new UpdateBarsVisibilityMessage(1));
            }
        });

    public ICommand ItemTapped => new AsyncRelayCommand<Item>(OnItemTapped);
    public ICommand ItemLongPress => new AsyncRelayCommand<Item>(OnItemLongPress);
    public ICommand ConfirmNewShipments => new AsyncRelayCommand(OnConfirmNewShipments);
    public ICommand ConfirmRevokedShipments => new AsyncRelayCommand(OnConfirmRevokedShipments);
    public ICommand ExitConfirmShipments => new AsyncRelayCommand(OnExitConfirmShipments);

    public ICommand CreateOrder => new AsyncRelayCommand(OnCreateOrder);

    public ICommand OpenProfile => new Command(OnOpenProfile);
    public ICommand OpenSettings => new Command(OnOpenSettings);
    public ICommand ToggleSelecting => new Command<bool?>(OnToggleSelecting);
    public ICommand SelectItem => new Command<Item>(item =>
    {
        // The item toggles its own selection, and then the status buttons are raised again.
        item.Select.Execute(null);
        RefreshOnSelection();
    });

    public ICommand SelectAllItems => new AsyncRelayCommand(async () =>
    {
        // With a chunked list only part of the items are in the view, so the full list is loaded
        // unchunked first; search results are already unchunked.
        if (!ShowSearch && !AllChunksLoaded)
        {
            await LoadItems(true, false, false, false);
        }
        // Only the to-do and new views select anything; Done and Revoked do nothing.
        switch (CurrentShipmentViewMode)
        {
            case ShipmentViewMode.Default:
                ActiveItems.ForEach(item => item?.Select.Execute(true));
                break;
            case ShipmentViewMode.New:
                NewItemsFilteredList.ForEach(item => item?.Select.Execute(true));
                break;
        }
    });

    public ICommand CancelSelection => new Command(OnCancelSelection);
    public ICommand ToggleMenu => new Command<bool?>(open => MenuOpen = open ?? !MenuOpen);
    public ICommand ToggleSorterMenu => new AsyncRelayCommand<bool?>(OnToggleSorterMenu);
    public ICommand ToggleFilterMenu => new AsyncRelayCommand<bool?>(OnToggleFilterMenu);
    /// <summary>
    /// The message carries the source name, the selected shipments and the wanted state, where null
    /// means the opposite of TransferOpen.
    /// </summary>
    public ICommand ToggleTransferMenu => new Command<bool?>(open =>
        WeakReferenceMessenger.Default.Send(new ToggleTransferMenuMessage(Tuple.Create("Items", SelectedItems.Select(it => it.Shipment).ToArray(), (bool?)(open ?? !TransferOpen)))));

    public ICommand ToggleLeaveAtTerminalMenu => new Command<bool?>(ShowWarningLeaveAtTerminal);
    public ICommand SetSorter => new Command<string>(OnSetSorter);
    public ICommand ClearSorters => new AsyncRelayCommand(OnClearSorters);
    public ICommand ToggleSorterDirection => new Command<bool?>(isD =>
        SorterIsDescending = isD ?? !SorterIsDescending);
    public ICommand SetFilter => new AsyncRelayCommand<string>(OnSetFilter);
    public ICommand Search => new AsyncRelayCommand<string>(text => OnSearch(text, false));
    public ICommand SaveSearch => new Command<string>(OnSaveSearch);
    public ICommand ToggleSearch => new AsyncRelayCommand<bool?>(async open =>
    {
        // Opening with stashed text longer than 2 characters runs that search again; closing
        // stashes the text and clears it by searching "", which reloads the full list only if the
        // last search was active.
        ShowSearch = open ?? !ShowSearch;
        if (ShowSearch && StashedSearchText?.Length > 2)
        {
            await ((IAsyncRelayCommand<string>)Search).ExecuteAsync(StashedSearchText);
            StashedSearchText = null;
        }
        else if (!ShowSearch)
        {
            StashedSearchText = SearchText;
            if (!string.IsNullOrWhiteSpace(SearchText))
                await ((IAsyncRelayCommand<string>)Search).ExecuteAsync("");
        }
    });
    public ICommand ToggleScanning => new Command(() =>
    {
        IsScanning = !IsScanning;
    });
    public ICommand Logout => new AsyncRelayCommand(async () =>
    {
        // Manual sorting is turned off with an explicit false, which does not send pending address
        // index changes.
        ToggleMenu.Execute(false);
        ToggleManualSorting.Execute(false);
        await SessionManager.Logout();
        await Shell.Current.Navigation.PushModalAsync(new LoginPage());
    });
    public ICommand CloseLogoutWarning => new Command(() =>
    {
        ShowWarning = false;
    });
    public ICommand SetNextStatus => new AsyncRelayCommand(ShowWarningSetNextStatus);
    public ICommand ToggleManualSorting => new AsyncRelayCommand<bool?>(async open =>
    {
        // Swiping is paused while manual sorting is on. Only a toggle with no argument that turns
        // it off sends address changes; explicit true or false never does.
        ManualSortingOn = open ?? !ManualSortingOn;
        SwipeBox.PauseSwipe = ManualSortingOn;
        ToggleMenu.Execute(false);

        _activeHeader.HeaderText = GetLocalized(CurrentShipmentHeader);

        if (!open.HasValue && !ManualSortingOn)
            await SendAddressIndexChanges();
    });
    public ICommand CloseErrorPopup => new Command(() =>
    {
        // The action depends on which localized text is showing: the prevented text does nothing,
        // the swipe warning carries on with the swiped item, the terminal warning opens that menu,
        // and the change warning sets the next status without awaiting it.
        if (ErrorMessage == GetLocalized("ShipmentChanges_Text_LockedShipmentPrevented"))
            return;
        else if (ErrorMessage == GetLocalized("ShipmentChanges_Text_LockedShipmentWarning"))
            _swipedItem.SetNextStatus.Execute(null);
        else if (ErrorMessage == GetLocalized("LeaveAtTerminal_Warning_LockedShipment"))
            LeaveAtTerminalMenu(null);
        else if (ErrorMessage == GetLocalized("ShipmentChanges_Text_ChangeShipmentLockedShipmentWarning"))
            OnSetNextStatus();
    });

    private void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess)
    {
        // The lock is taken on the collection instance for reads and writes alike, so a background
        // writer and the binding never overlap.
        lock (collection)
        {
            accessMethod?.Invoke();
        }
    }

    private Item _swipedItem;
    /// <summary>
    /// Holds the first instance created; see the constructor.
    /// </summary>
    public static ItemsViewModel StaticItemsViewModel;
    public SynchronizedCollection<Item> PredefinedItems { get; private set; }
    public Item SwipedItem => _swipedItem;

    private void EventQueue_DataUpdated(object sender, ChangeListEventArgs e)
    {
        try
        {
            // When every changed shipment belongs to an active item whose change was made locally,
            // only the local flags are cleared; otherwise a reload is scheduled in 5 s, rebuilding
            // the view only when not all chunks are loaded. For example, 2 changed shipments with
            // 1 local match cause a reload.
            if (e.Changes.Any(x => x is Cyritia.Main.Mobile.SyncData.Shipment))
            {
                var shipments = e.Changes.Where(change => change is Cyritia.Main.Mobile.SyncData.Shipment).Cast<Cyritia.Main.Mobile.SyncData.Shipment>().ToList();
                var changedItems = ActiveItems.Where(item => item.LastChangeLocal && shipments.Contains(item.Shipment)).ToList();
                if (shipments.Count == changedItems.Count)
                    changedItems.ForEach(item => item.LastChangeLocal = false);
                else if (!IsInitialSyncing)
                    StartDelayedLoadItems(!AllChunksLoaded, true, 5000);
            }

            // Runs once per login: the first Setting change sends settings to analytics and raises
            // every permission-based property, since the UI caches these values.
            if (!_sentSettings)
                if (e.Changes.Any(x => x is Cyritia.Main.Mobile.SyncData.Setting))
                {
                    _sentSettings = true;
                    Storage.SendSettingsToAnalytics();
                    OnPropertyChanged(nameof(SetMultipleStatusPermission));
                    OnPropertyChanged(nameof(GiveAwayPermission));
                    OnPropertyChanged(nameof(LeaveAtTerminalPermission));
                    OnPropertyChanged(nameof(CreateNewOrderPermission));
                    OnPropertyChanged(nameof(SetStatusConfirmedInShipmentListPermission));
                    OnPropertyChanged(nameof(SortPermission));
                    OnPropertyChanged(nameof(ManualSortingAllowed));
                    OnPropertyChanged(nameof(FilterPermission));
                    OnPropertyChanged(nameof(SelectPermission));
                }
        }
        catch (Exception exception)
        {
            LogError(exception);
        }
    }

    /// <summary>
    /// Used as the inclusion check of the read-only extra list that ConsignmentMode adds.
    /// </summary>
    public bool IsReadOnly(Item item)
    {
        return item.IsReadOnly;
    }

    private void ShowWarningLeaveAtTerminal(bool? open)
    {
        // The warning shows when any selected shipment is locked with a next status that is not
        // accepted and the warning setting is on; closing it then opens the menu.
        if (SelectedItems.Any(itm => itm.Shipment.SHI_Locked && itm.Shipment.NextStatus?.SHS_Accepted != true) && Storage.ShowLockedShipmentWarning)
        {
            ErrorMessage = GetLocalized("LeaveAtTerminal_Warning_LockedShipment");
            ShowError = true;
        }
        else
            LeaveAtTerminalMenu(open);
    }

    private void LeaveAtTerminalMenu(bool? open)
    {
        // Earlier handlers are removed first, so only one pair is active. The menu state sent is
        // the opposite of LeaveAtTerminalOpen, and each handler removes itself after its first
        // message.
        WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalDoneMessage>(this);
        WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalStartedMessage>(this);
        WeakReferenceMessenger.Default.Send(new ToggleLeaveAtTerminalMenuMessage(Tuple.Create("Items", SelectedItems.Select(it => it.Shipment).ToList(), (bool?)!LeaveAtTerminalOpen)));

        WeakReferenceMessenger.Default.Register<LeaveAtTerminalDoneMessage>(this, (r, m) =>
        {
            if (m.Value)
                Message = GetLocalized("Common_Saved");
            else
                ErrorMessage = GetLocalized("LeaveAtTerminal_Error_Server");
            WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalDoneMessage>(this);
        });
        WeakReferenceMessenger.Default.Register<LeaveAtTerminalStartedMessage>(this, (r, m) =>
        {
            Message = GetLocalized("Common_Started");
            WeakReferenceMessenger.Default.Unregister<LeaveAtTerminalStartedMessage>(this);
        });
    }

    /// <summary>
    /// Order matters: the backing lists are refilled off the main thread, and the view change is
    /// then posted to the main thread. recreateViewList picks RecreateViewLists over
    /// UpdateViewLists, recreateIndex rebuilds search indexes unless forceNoReindex, and chunked
    /// limits the first view to 9 items and starts the load-more timer.
    /// </summary>
    private async Task LoadItems(bool recreateViewList = false, bool recreateIndex = false, bool forceNoReindex = false, bool chunked = true)
    {
        IsBusy = true;
        OnPropertyChanged(nameof(ShowLargeSpinner));
        OnPropertyChanged(nameof(RefreshAllowed));
        await Task.Run(async () =>
        {
            // Predefined items replace the whole store, so a consignment page shows only its
            // shipments.
            var items = PredefinedItems ?? await DataStore.GetItemsAsync();
            var consignmentItems = await DataStore.GetConsignmentItemsAsync();
            RecreateBackingLists(items, consignmentItems);
            UpdateNewAndRevokedText();

            // A rebuilt view drops the selection, except during the initial sync.
            if (recreateViewList && !IsInitialSyncing)
                WeakReferenceMessenger.Default.Send(new ClearSelectionMessage(this));

            // This post is not awaited, so the status message and index rebuild below can run
            // before the view collections change; IsBusy is cleared only here.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (recreateViewList)
                {
                    try
                    {
                        _currentSourceList = RecreateViewLists(chunked);
                    }
                    catch (Exception e)
                    {
                        LogError(e);
                    }

                    WeakReferenceMessenger.Default.Send(new RestoreScrollPositionMessage(true));

                    if (!IsInitialSyncing)
                        WeakReferenceMessenger.Default.Send(new PostChangeModeMessage(true));
                }
                else
                    UpdateViewLists();
                IsBusy = false;
            });

            // ShipmentCount counts active plus all new items, while NewShipments uses the filtered
            // new list.
            if (this == StaticItemsViewModel)
                WeakReferenceMessenger.Default.Send(new SystemStatusDataUpdateMessage(new SystemStatus
                {
                    ShipmentCount = _activeItems.Count + _newItems.Count,
                    NewShipments = NewItemsFilteredList.Count,
                    RevokedShipments = _revokedItems.Count,
                }));

            WeakReferenceMessenger.Default.Send(new RefreshSelectionMessage(true));

            // OnSearch passes forceNoReindex, so typing a search never rebuilds the index it is
            // searching.
            if ((recreateViewList || recreateIndex) && !forceNoReindex)
            {
                await Searcher.InitializeAsync(_activeItems);
                await ExtraListsHelper.InitializeSearchers();
            }
        }).ConfigureAwait(false);
        IsRefreshing = false;
        if (chunked)
            _loadMoreTimer.Start();

        RefreshItemInfo();
        OnPropertyChanged(nameof(RefreshAllowed));

        Util.AddBreadcrumb("Items refreshed", "Shipment list",
            new Dictionary<string, string>()
            {
                { "RecreateList", recreateViewList.ToString() }, { "ItemCount", _activeItems.Count.ToString() }, { "ItemsDoneCount", _doneItems.Count.ToString() },
            });
    }

    private void StartDelayedLoadItems(bool recreateView, bool recreateIndex, int delay = 5000)
    {
        // Requests are merged by OR-ing flags. If a load thread is already waiting, only the flags
        // change; for example, a view-less request followed by a view rebuild request within the
        // delay gives one load that rebuilds the view.
        _delayedLoadItemsRecreateView |= recreateView;
        _delayedLoadItemsRecreateIndex |= recreateIndex;
        // The delay used is the one from the request that started the thread; later requests do
        // not extend it.
        if (_loadItemsThread is not { IsAlive: true })
        {
            _loadItemsThread = new Thread(async () =>
            {
                IsBusy = true;
                var recreateView = _delayedLoadItemsRecreateView;
                var recreateIndex = _delayedLoadItemsRecreateIndex;
                Thread.Sleep(delay);
                // The flags are read again after the sleep, so requests made during the wait are
                // included in this single load.
                await LoadItems(recreateView || _delayedLoadItemsRecreateView, recreateIndex || _delayedLoadItemsRecreateIndex);
                _delayedLoadItemsRecreateView = false;
                _delayedLoadItemsRecreateIndex = false;

                IsBusy = false;
                OnPropertyChanged(nameof(ShowLargeSpinner));
            });
            _loadItemsThread.Start();
        }
    }

    private void StartDelayedUpdateItems(Item updatedItem)
    {
        // An item that is already waiting is not queued again.
        if (_itemsToUpdate.Contains(updatedItem))
            return;
        _itemsToUpdate.Enqueue(updatedItem);
        if (_updateItemsThread is not { IsAlive: true })
        {
            // One thread waits 1 s, so that several changes in a burst are sorted in one pass,
            // then moves each queued item to its sorted place in Items.
            _updateItemsThread = new Thread(() =>
            {
                Thread.Sleep(1000);
                while (_itemsToUpdate.Count > 0)
                {
                    if (_itemsToUpdate.TryDequeue(out var item))
                        SortItem(Items, item);
                }
                _itemsToUpdate.Clear();
            });
            _updateItemsThread.Start();
        }
    }

    private void UpdateNewAndRevokedText()
    {
        // The texts are only updated while their list is non-empty; at zero the rows are removed
        // from the view instead.
        if (NewItemsFilteredList.Count > 0)
        {
            _newItemCollectionViewModel.PrimaryText = GetLocalized("ItemPage_Text_NewOrdersToConfirm", new[] { NewItemsFilteredList.Count.ToString() });
            // The time of the last new-shipment sync is read from preferences and shown as HH:mm;
            // with no stored value it shows 00:00.
            _newItemCollectionViewModel.SecondaryText = GetLocalized("ItemPage_Text_Arrived") + " " + Preferences.Get("LastNewShipmentSync", default(DateTime)).ToString("HH:mm");
        }

        if (_revokedItems.Count > 0)
        {
            _revokedItemCollectionViewModel.PrimaryText = GetLocalized("ItemPage_Text_RevokedOrdersToConfirm", new[] { _revokedItems.Count.ToString() });
            _revokedItemCollectionViewModel.SecondaryText = "";
        }
    }

    private void RecreateBackingLists(IEnumerable<Item> items, IEnumerable<Item> consignmentItems)
    {
        // Every list is cleared and rebuilt under _lockObject, so other readers may see them empty
        // for a moment.
        lock (_lockObject)
        {
            _activeItems.Clear();
            _doneItems.Clear();
            _newItems.Clear();
            _revokedItems.Clear();
            ExtraListsHelper.Clear();

            AddConsignmentsToBackingLists(consignmentItems);
            foreach (var item in items)
            {
                // With grouping on, consignment shipments themselves are skipped, since they
                // arrive through consignmentItems, and child shipments are skipped except on a
                // consignment page; with grouping off, each kind is kept only if its Include
                // setting is on.
                if (Storage.GroupConsignments)
                {
                    if (item.Shipment.SHI_IsConsignment)
                        continue;
                    if (item.Shipment.SHI_DEL_Id_Consignment != 0 && !ConsignmentMode)
                        continue;
                }
                else if ((item.Shipment.SHI_DEL_Id_Consignment != 0 && !Storage.IncludeConsignmentChildren) ||
                         (item.Shipment.SHI_IsConsignment && !Storage.IncludeConsignments))
                    continue;
                // Shipments needing attention go to revoked or new by SAS_Revoked; any other
                // shipment without a current status is dropped.
                if (item.Shipment.IsUserAttentionRequired())
                    (item.Shipment.SAS_Revoked ? _revokedItems : _newItems).Add(item);
                else if (item.Shipment.CurrentStatus != null)
                {
                    if (item.Active())
                        _activeItems.Add(item);
                    else if ((item.Shipment.CurrentStatus.SHS_Delivery || item.Shipment.CurrentStatus.SHS_Rejected) && ExtraListsHelper.Add(item, false))
                        continue;
                    else if ((item.Shipment.CurrentStatus.SHS_Delivery || item.Shipment.CurrentStatus.SHS_Rejected) && !item.Shipment.SAS_Revoked)
                        _doneItems.Add(item);
                    else
                        ExtraListsHelper.Add(item, true);
                }
            }
        }
    }

    private void AddConsignmentsToBackingLists(IEnumerable<Item> consignmentItems)
    {
        // A predefined item page shows no consignment items.
        if (PredefinedItems?.Count > 0)
            return;
        // The cast means DataStore must return a SynchronizedCollection; its SyncRoot is held
        // while the items are read.
        lock (((SynchronizedCollection<Item>)consignmentItems).SyncRoot)
        {
            foreach (var item in consignmentItems)
            {
                // The checks go revoked, active, done, new, so the first match wins; a consignment
                // matching none is not shown.
                if (item.ConsignmentViewModel.IsConsginmentRevoked())
                    _revokedItems.Add(item);
                else if (item.ConsignmentViewModel.IsConsignmentActive())
                    _activeItems.Add(item);
                else if (item.ConsignmentViewModel.IsConsignmentDone())
                    _doneItems.Add(item);
                else if (item.ConsignmentViewModel.IsConsignmentNew())
                    _newItems.Add(item);
            }
        }
    }

    private List<Item> RecreateViewLists(bool chunked = true)
    {
        void AddExtraList(ExtraListData extraList)
        {
            // In Done mode the list shown is taken from ItemsDone without sorting, and in New or
            // Revoked mode no extra list is shown.
            var list = CurrentShipmentViewMode switch
            {
                ShipmentViewMode.Default => _ilm.Apply(extraList.ItemsActive),
                ShipmentViewMode.Done => extraList.ItemsDone,
                _ => null,
            };
            if (list != null && list.Any())
            {
                Items.Add(extraList.Header);
                list.ForEach(Items.Add);
            }
        }

        // The layout is built in this order: the summary rows for new and revoked items (Default
        // mode only), the extra lists above, the header, the main items, then the extra lists
        // below.
        Items.Clear();
        NewItems.Clear();
        RevokedItems.Clear();

        NewItems.AddRange(_ilm.Apply(_newItems));
        RevokedItems.AddRange(_ilm.Apply(_revokedItems));

        // Any mode other than Default uses the done header and done items for the main section.
        var header = _doneHeader;
        var backingList = _doneItems;
        if (CurrentShipmentViewMode == ShipmentViewMode.Default)
        {
            if (NewItems.Count > 0)
                Items.Add(_newItemCollectionViewModel);
            if (RevokedItems.Count > 0)
                Items.Add(_revokedItemCollectionViewModel);
            header = _activeHeader;
            backingList = _activeItems;
        }
        ExtraListsHelper.AboveExtraLists.ForEach(AddExtraList);

        Items.Add(header);
        // A search of more than 2 characters replaces the backing list; either way _ilm applies
        // the filter and sorting.
        var items = SearchText?.Length > 2 ? _ilm.Apply(Searcher.Search(SearchText)) : _ilm.Apply(backingList);
        // Consignment pages always show everything, as do unchunked loads; otherwise 9 items are
        // shown and _loadedCount is set to 9 even when fewer exist.
        if (chunked && !ConsignmentMode)
        {
            Items.AddRange(items.Take(_initialLoadCount));
            _loadedCount = _initialLoadCount;
        }
        else
        {
            _loadedCount = items.Count;
            Items.AddRange(items);
        }
        ExtraListsHelper.BelowExtraLists.ForEach(AddExtraList);

        // The full list is returned and becomes _currentSourceList for ExpandViewLists.
        return items;
    }

    public bool ExpandViewLists(int count = _loadCount)
    {
        // True means nothing is left to add, which stops the timer.
        if (_currentSourceList.Count == 0 || _loadedCount >= _currentSourceList.Count)
            return true;
        // Also done when Items already holds at least as many Item entries as the source, or holds
        // no Item at all, for example after it was cleared.
        if (Items.Count - Items.Count(x => x is not Item) >= _currentSourceList.Count || !Items.Any(x => x is Item))
            return true;
        IsBusy = true;
        // The next slice starts at _loadedCount, and items already present are left out;
        // _loadedCount then grows by the number actually added. For example, with 30 in the source
        // and 9 loaded, 7 more gives 16 and returns false.
        var tmpList = _currentSourceList.Skip(_loadedCount).Take(count).Except(Items).ToList();
        _loadedCount += tmpList.Count;
        try
        {
            Items.AddRange(tmpList);
        }
        catch (Exception e)
        {
            LogError(e);
        }
        finally
        {
            IsBusy = false;
        }

        return _loadedCount >= _currentSourceList.Count;
    }

    /// <summary>
    /// Changes the existing view in place instead of rebuilding it, which keeps scroll position and
    /// selection.
    /// </summary>
    private void UpdateViewLists()
    {
        try
        {
            UpdateList(NewItems, _ilm.Apply(_newItems));
            UpdateList(RevokedItems, _ilm.Apply(_revokedItems));
            if (CurrentShipmentViewMode == ShipmentViewMode.Default)
            {
                // The summary rows are inserted at the top when their list fills and removed when
                // it empties; when both are inserted in the same call, the revoked row ends up
                // above the new one.
                if (NewItems.Count > 0 && !Items.Contains(_newItemCollectionViewModel))
                    Items.Insert(0, _newItemCollectionViewModel);
                else if (NewItems.Count == 0)
                    Items.Remove(_newItemCollectionViewModel);

                if (RevokedItems.Count > 0 && !Items.Contains(_revokedItemCollectionViewModel))
                    Items.Insert(0, _revokedItemCollectionViewModel);
                else if (RevokedItems.Count == 0)
                    Items.Remove(_revokedItemCollectionViewModel);

                // In the to-do view the main section is compared with the active items plus every
                // extra list's active items, or with search results.
                var activeItems = _activeItems.ToList();
                foreach (var extra in ExtraLists)
                {
                    activeItems = activeItems.Concat(extra.ItemsActive).ToList();
                }

                UpdateAndSortList(Items, SearchText?.Length > 2 ? Searcher.Search(SearchText) : activeItems, true);
            }
            else if (CurrentShipmentViewMode == ShipmentViewMode.Done)
            {
                var doneItems = _doneItems.ToList();
                foreach (var extra in ExtraLists)
                {
                    doneItems = doneItems.Concat(extra.ItemsDone).ToList();
                }
                UpdateAndSortList(Items, SearchText?.Length > 2 ? Searcher.Search(SearchText) : doneItems, false);
            }
        }
        catch (Exception e)
        {
            LogError(e);
        }
    }

    private void UpdateList(MvvmHelpers.ObservableRangeCollection<object> usedList, List<Item> newList)
    {
        // Items in both lists only get their status properties raised, new ones are appended, and
        // missing ones are removed; matching uses the items' equality.
        var items = usedList.Where(x => x is Item).Cast<Item>().ToList();
        items.Intersect(newList).ForEach(RefreshStatuses);
        usedList.AddRange(newList.Except(items), NotifyCollectionChangedAction.Add);
        items.Except(newList).ForEach(item => usedList.Remove(item));
    }

    private void UpdateAndSortList(MvvmHelpers.ObservableRangeCollection<object> currentList, List<Item> newList, bool active)
    {
        // Order matters: removals and sorted inserts come first, so the header check sees the
        // final set of items.
        RemoveMissingItems(currentList, newList);
        AddNewItems(currentList, newList);
        CheckExtraAddRemoveHeader(currentList, active);
    }

    private void SortItem(MvvmHelpers.ObservableRangeCollection<object> currentList, Item item)
    {
        // An item that is not in the list, for example one not yet loaded in a chunk, is ignored.
        if (!currentList.Contains(item))
            return;
        var newIndex = _ilm.GetSortedIndexOfItem(currentList, item);
        var currentIndex = currentList.IndexOf(item);
        if (currentIndex == newIndex)
            return;
        // An index at or past the end cannot be passed to Move, so the item is removed and added
        // again at the end.
        if (newIndex >= currentList.Count)
        {
            currentList.Remove(item);
            currentList.Add(item);
        }
        else
            currentList.Move(currentIndex, newIndex);
    }

    private void RemoveMissingItems(MvvmHelpers.ObservableRangeCollection<object> currentList, List<Item> newList)
    {
        var items = currentList.Where(x => x is Item).Cast<Item>().ToList();
        items.Except(newList).ForEach(item => currentList.Remove(item));
    }

    private void AddNewItems(MvvmHelpers.ObservableRangeCollection<object> currentList, List<Item> newList)
    {
        var items = currentList.Where(x => x is Item).Cast<Item>().ToList();
        var toAdd = newList.Except(items);
        foreach (var newItem in toAdd)
        {
            _ilm.AddItemToListSorted(currentList, newItem);
        }
    }

    private void CheckExtraAddRemoveHeader(MvvmHelpers.ObservableRangeCollection<object> currentList, bool active)
    {
        // An extra list's header stays only while at least one of its items is in the list, and it
        // is inserted through sorted insertion so it lands by its items.
        foreach (var extraData in ExtraLists)
        {
            var theList = active ? extraData.ItemsActive : extraData.ItemsDone;
            var anyExtra = currentList.Intersect(theList).Any();
            if (anyExtra && !currentList.Contains(extraData.Header))
                _ilm.AddItemToListSorted(currentList, extraData.Header);
            else if (!anyExtra && currentList.Contains(extraData.Header))
                currentList.Remove(extraData.Header);
        }
    }

    private void RefreshStatuses(Item item)
    {
        // Raising these lets the item rows redraw their status after a diff update, without
        // replacing the items.
        item.Shipment.OnPropertyChanged(nameof(item.Shipment.CurrentStatus));
        item.Shipment.OnPropertyChanged(nameof(item.Shipment.NextStatus));
    }

    private void RefreshProperties(bool canRetry = true)
    {
        try
        {
            OnPropertyChanged(nameof(CurrentShipmentViewMode));
            OnPropertyChanged(nameof(DefaultShipmentsMode));
            OnPropertyChanged(nameof(TodoShipmentsMode));
            OnPropertyChanged(nameof(DoneShipmentsMode));
            OnPropertyChanged(nameof(ConfirmNewShipmentsMode));
            OnPropertyChanged(nameof(ConfirmRevokedShipmentsMode));
            OnPropertyChanged(nameof(Shipment_ToDo_Count));
            OnPropertyChanged(nameof(Shipment_Done_Count));
            OnPropertyChanged(nameof(TabTodoTitle));
            OnPropertyChanged(nameof(TabDoneTitle));
            OnPropertyChanged(nameof(ShipmentsAssigned));
            OnPropertyChanged(nameof(ShipmentsFinished));
            OnPropertyChanged(nameof(ShowEmptyMessage));
            OnPropertyChanged(nameof(ActiveSorterName));
            OnPropertyChanged(nameof(CanStartSelectMode));
        }
        catch (Exception e)
        {
            LogError(e);
            // A failure is logged and tried again once after 100 ms; the retry passes false, so
            // there are at most two attempts.
            if (canRetry)
                Task.Delay(100).ContinueWith(t => RefreshProperties(false));
        }
    }

    private void RefreshItemInfo()
    {
        // After the last new or revoked item is handled, the confirmation view closes itself and
        // returns to Default with a reload.
        if ((CurrentShipmentViewMode == ShipmentViewMode.New && NewItemsFilteredList.Count == 0) ||
            (CurrentShipmentViewMode == ShipmentViewMode.Revoked && _revokedItems.Count == 0))
        {
            OnExitConfirmShipments();
            return;
        }
        RefreshProperties();
    }

    /// <summary>
    /// Only predefined item pages reload when they appear; the main page relies on messages and
    /// sync events.
    /// </summary>
    public async void OnAppearing()
    {
        if (PredefinedItems?.Count > 0)
            await MainThread.InvokeOnMainThreadAsync(async () => await LoadItems(true, true));

        WeakReferenceMessenger.Default.Send(new CloseItemDetailMenuMessage(true));
    }

    public void RefreshOnSelection()
    {
        OnPropertyChanged(nameof(NextStatusButtonText));
        OnPropertyChanged(nameof(NextStatusButtonSecondaryText));
        OnPropertyChanged(nameof(CanSetNextStatus));
        OnPropertyChanged(nameof(NextStatusExists));
        OnPropertyChanged(nameof(RefreshAllowed));
        OnPropertyChanged(nameof(LeaveAtTerminalPermission));
    }

    public bool CheckCanSetNextStatusPermissions(Item item)
    {
        // With no item there is nothing to check, so the result is false.
        if (item == null)
            return false;
        // An accepted next status needs the confirmed permission, a pickup needs both pickup
        // permissions, and a delivery needs both delivery permissions; with no next status the
        // result is true.
        var nextStatus = item.NextStatus;
        if (nextStatus?.SHS_Accepted == true && !Storage.SetStatusConfirmedInShipmentListPermission)
            return false;
        if (nextStatus?.SHS_Pickup == true)
            if (!Storage.SetStatusPickedUpInShipmentListPermission || !Storage.ManualStatusChangePickUpPermission)
                return false;
        if (nextStatus?.SHS_Delivery == true)
            if (!Storage.SetStatusDeliveredInShipmentListPermission || !Storage.ManualStatusChangeDeliveryPermission)
                return false;
        return true;
    }

    private Task OnItemTapped(Item item)
    {
        // In select mode a tap toggles the item's selection instead of opening it.
        if (item == null || IsSelecting)
        {
            item?.Select?.Execute(null);
            return Task.CompletedTask;
        }

        WeakReferenceMessenger.Default.Send(new ItemTappedMessage(true));
        return Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?{nameof(ItemDetailViewModel.ItemId)}={item.Id}");
    }

    private Task OnItemLongPress(Item item)
    {
        if (item == null || IsSelecting)
        {
            item?.Select.Execute(null);
            return Task.CompletedTask;
        }

        WeakReferenceMessenger.Default.Send(new ItemTappedMessage(true));
        // A consignment with connected shipments opens another ItemsPage in consignment mode, with
        // the keys of OriginalShipments as the id list, for example ["12","15"]; any other item
        // opens its detail page with the menu open.
        if (item?.ViewModel is ConsignmentViewModel { ConnectedShipments.Count: > 0 } consignmentViewModel)
        {
            var ids = consignmentViewModel.OriginalShipments.Select(x => x.Key.ToString()).ToList();
            var idsJson = JsonConvert.SerializeObject(ids);
            return Shell.Current.GoToAsync($"{nameof(ItemsPage)}?{nameof(ItemIdJsonList)}={idsJson}&{nameof(ConsignmentMode)}=true");
        }
        return Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?{nameof(ItemDetailViewModel.ItemId)}={item.Id}&{nameof(ItemDetailViewModel.OpenMenu)}=true");
    }

    private Task OnConfirmNewShipments()
    {
        // Only the filtered new items are confirmed, matching what the user saw.
        NewItemsFilteredList.ForEach(item => item.Confirm.Execute(null));
        return OnExitConfirmShipments();
    }

    private Task OnConfirmRevokedShipments()
    {
        // The revoked list is copied first, so confirmations cannot change the list while it is
        // being read.
        _revokedItems.ToList().ForEach(item => item.ConfirmRevoked.Execute(null));
        return OnExitConfirmShipments();
    }

    private Task OnExitConfirmShipments()
    {
        // Returning to Default reloads with a diff update; during manual sorting the mode change
        // is ignored, but the load still runs.
        CurrentShipmentViewMode = ShipmentViewMode.Default;
        return LoadItems();
    }

    public async Task SwitchTabMode(ShipmentViewMode viewMode)
    {
        // Reloads only on a real change, and always rebuilds the view because the mode changes its
        // layout.
        if (CurrentShipmentViewMode != viewMode)
        {
            CurrentShipmentViewMode = viewMode;
            await LoadItems(true);
        }
    }

    private void OnToggleSelecting(bool? selecting)
    {
        // Null toggles select mode; leaving it also clears any selection and closes the menu.
        _isSelectingOverride = selecting ?? !_isSelectingOverride;
        OnPropertyChanged(nameof(IsSelecting));
        MenuOpen = false;
        if (!_isSelectingOverride)
            OnCancelSelection();
    }

    private void OnCancelSelection()
    {
        WeakReferenceMessenger.Default.Send(new ClearSelectionMessage(this));
        _isSelectingOverride = false;
        OnPropertyChanged(nameof(IsSelecting));
    }

    private async Task OnToggleSorterMenu(bool? open)
    {
        // Null gives the menu the value SorterOpen && !MenuOpen; an explicit value gives the menu
        // the opposite of the sorter. The 250 ms wait lets the menu close or open before the
        // sorter panel moves.
        MenuOpen = !(open ?? (!SorterOpen || MenuOpen));
        await Task.Delay(250);
        SorterOpen = open ?? !SorterOpen;
        // Closing the sorter rebuilds the list, since sorter changes themselves do not reload.
        if (!SorterOpen)
            await LoadItems(true);
    }

    private async Task OnToggleFilterMenu(bool? open)
    {
        MenuOpen = !(open ?? (!FilterOpen || MenuOpen));
        await Task.Delay(250);
        FilterOpen = open ?? !FilterOpen;
    }

    private void OnSetSorter(string name)
    {
        // Tapping the primary promotes the secondary or clears the primary, and tapping the
        // secondary clears it. A new sorter fills the first free slot; if both are taken it
        // becomes primary and the old primary becomes secondary, so with A and B set, tapping C
        // gives C then A.
        if (PrimarySorter == name)
        {
            if (SecondarySorter != null)
            {
                var tmp = SecondarySorter;
                SecondarySorter = null;
                PrimarySorter = tmp;
            }
            else
                PrimarySorter = null;
        }
        else if (SecondarySorter == name)
            SecondarySorter = null;
        else
        {
            if (PrimarySorter == null)
                PrimarySorter = name;
            else if (SecondarySorter == null)
                SecondarySorter = name;
            else
            {
                var tmp = PrimarySorter;
                PrimarySorter = name;
                SecondarySorter = tmp;
            }
        }
    }

    private Task OnClearSorters()
    {
        // Both sorters are cleared through their setters, which also updates SortersStatus, and
        // the list is then rebuilt.
        PrimarySorter = null;
        SecondarySorter = null;
        return LoadItems(true);
    }

    private Task OnSetFilter(string name)
    {
        // The filter menu closes, the filter goes to _ilm and preferences, and the list is rebuilt
        // with it.
        ToggleFilterMenu.Execute(false);
        _ilm.SetFilter(name);
        ActiveFilter = name;
        return LoadItems(true);
    }

    private async Task ShowWarningSetNextStatus()
    {
        // This is the same locked-shipment test as for leaving at the terminal; CloseErrorPopup
        // carries on with OnSetNextStatus after the warning.
        if (SelectedItems.Any(itm => itm.Shipment.SHI_Locked && itm.Shipment.NextStatus?.SHS_Accepted != true) && Storage.ShowLockedShipmentWarning)
        {
            ErrorMessage = GetLocalized("ShipmentChanges_Text_ChangeShipmentLockedShipmentWarning");
            ShowError = true;
        }
        else
            await OnSetNextStatus();
    }

    private async Task OnSetNextStatus()
    {
        // The first item's next status stands for the whole selection, since CanSetNextStatus
        // requires all of them to match.
        var status = SelectedItems.FirstOrDefault().NextStatus;
        var pod = ServerProxy.DataContainer.DefaultStatusTypes.Where(x => x.DST_Pod).Select(y => y.DST_Id);
        // && binds tighter than ||, so the POD page opens either when the status id is among the
        // POD default status types and a selected shipment asks for POD on arrival, or when POD is
        // not limited to final delivery and the status is a delivery or pickup.
        if (pod.Contains(status.SHS_Id) && (ForcePODOnArrival || OptionalPODOnArrival)
            || (!Storage.ShowPodOnlyAtFinalDelivery && (status.SHS_Delivery || status.SHS_Pickup)))
            await OpenPODShipmentList(status, SelectedItems.ToList());
        else
        {
            // Without POD, the action page opens only with the query permission and a selected
            // shipment that has a query for its pickup or delivery step; otherwise the status is
            // set at once.
            if (Storage.QueryPermission && SelectedItems.Any(item => item.Shipment.ShipmentQuery.Any(query =>
                    query.SHQ_AskOnPickup && item.Shipment.NextStatus.SHS_Pickup ||
                    query.SHQ_AskOnDelivery && item.Shipment.NextStatus.SHS_Delivery)))
                await OpenActionPageShipmentList(status.SHS_Id, SelectedItems.ToList());
            else
                await SetStatusShipmentList(status.SHS_Id, SelectedItems.ToList());
        }

        // Selection is cleared right after the status or page step is started.
        CancelSelection.Execute(null);
        WeakReferenceMessenger.Default.Send(new UpdateBarsVisibilityMessage(1));
    }

    private async Task SetStatusShipmentList(int statusId, List<Item> selectedItems, bool dontOpenPage = false)
    {
        // Each item takes the first of its statuses whose SHS_DST_Id equals statusId, and First
        // throws if none matches. dontOpenPage uses SetStatusRaw after POD or action pages have
        // already run.
        foreach (var item in selectedItems.ToList())
        {
            var status = item.Shipment.ShipmentStatus.ObjectItems.First(x => x.SHS_DST_Id == statusId);
            if (dontOpenPage)
                await item.SetStatusRaw(status);
            else
                await item.SetShipmentStatus(status);
        }

        // The view is then updated in place rather than rebuilt.
        await LoadItems();
    }

    /// <summary>
    /// Opens the POD page for the selected ids and sets the status only once the POD is saved.
    /// </summary>
    private async Task OpenPODShipmentList(Cyritia.Main.Mobile.SyncData.ShipmentStatus status, List<Item> selectedItems)
    {
        var selectedIds = selectedItems.Select(x => x.Id).ToList();
        var selectedIdsJson = JsonConvert.SerializeObject(selectedIds);

        // Any earlier handler is replaced; it sets the status without opening pages again, then
        // unregisters.
        WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
        WeakReferenceMessenger.Default.Register<PodSavedMessage>(this, async (r, m) =>
        {
            await SetStatusShipmentList(status.SHS_Id, selectedItems, true);
            WeakReferenceMessenger.Default.Unregister<PodSavedMessage>(this);
        });
        // Delivery takes priority over pickup when choosing the page mode.
        var mode = status.SHS_Delivery ? ActionPageViewModel.PageMode.Delivery : status.SHS_Pickup ? ActionPageViewModel.PageMode.Pickup : ActionPageViewModel.PageMode.None;
        await Shell.Current.GoToAsync($"{nameof(ActionPage)}?{nameof(ActionPageViewModel.ItemIdJsonList)}={selectedIdsJson}&{nameof(ActionPageViewModel.NewStatusIsPickup)}={status.SHS_Pickup}&{nameof(ActionPageViewModel.NewStatusIsDelivery)}={status.SHS_Delivery}&{nameof(ActionPageViewModel.ModeStr)}={mode}");
    }

    /// <summary>
    /// Always opens the action page in Pickup mode and sets the status only when the page reports
    /// completion.
    /// </summary>
    private async Task OpenActionPageShipmentList(int statusId, List<Item> selectedItems)
    {
        var selectedIds = selectedItems.Select(x => x.Id).ToList();
        var selectedIdsJson = JsonConvert.SerializeObject(selectedIds);

        // Any earlier handler is replaced, as it holds an earlier selection and status.
        WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
        WeakReferenceMessenger.Default.Register<ActionPageCompletedMessage>(this, async (r, m) =>
        {
            WeakReferenceMessenger.Default.Unregister<ActionPageCompletedMessage>(this);
            await SetStatusShipmentList(statusId, selectedItems, true);
        });

        await Shell.Current.GoToAsync($"{nameof(ActionPage)}?{nameof(ActionPageViewModel.ItemIdJsonList)}={selectedIdsJson}&{nameof(ActionPageViewModel.ModeStr)}={ActionPageViewModel.PageMode.Pickup}");
    }

    public Task OnSearch(string text, bool showCompletions = true)
    {
        // The last search text is remembered so a search can be undone; for example, "ab" to "abc"
        // searches, "abc" to "ab" restores the full list, and "a" to "ab" does nothing.
        var oldSearchText = SearchDidRunForText;
        SearchText = SearchDidRunForText = text;
        SearchCompletions.Clear();

        if (text?.Length > 2)
        {
            if (showCompletions)
                Searcher.GetSuggestionsWithFields(text).ForEach(SearchCompletions.Add);
            // Search results are shown in full, not chunked, and the index is not rebuilt.
            return LoadItems(true, false, true, false);
        }

        if (oldSearchText?.Length > 2 && !(text?.Length > 2))
            return LoadItems(true, false, true);
        return Task.CompletedTask;
    }

    public void OnSaveSearch(string text)
    {
        // Saving a text that is already saved removes it, so the same command adds and removes it.
        if (!SearchesSaved.Remove(text))
            SearchesSaved.Add(text);
        OnPropertyChanged(nameof(SearchesSaved));
        OnPropertyChanged(nameof(SearchText));
        Preferences.Set("SearchesSaved", String.Join(";", SearchesSaved));
    }

    private async void OnOpenProfile()
    {
        MenuOpen = false;
        await Shell.Current.Navigation.PushAsync(new ProfilePage());
    }

    private async void OnOpenSettings()
    {
        MenuOpen = false;
        // Waits 500 ms after closing the menu before the settings page opens.
        await Task.Delay(500);
        await Shell.Current.Navigation.PushModalAsync(new AppSettingsPage());
    }

    private Task OnCreateOrder()
    {
        MenuOpen = false;
        // Util.PopModal is called with 1 and a completion that opens the changes page in Order
        // mode.
        return Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.PopModal(1, completeFunc: async () =>
        {
            var parameter = new Dictionary<string, object> { { nameof(ShipmentChangesViewModel.CurrentChangesMode), ShipmentChangesViewModel.ChangesMode.Order } };
            await Shell.Current.GoToAsync(nameof(ShipmentChangesPage), parameter);
        });
    }

    private async Task SendAddressIndexChanges()
    {
        // Only active items whose address index was changed by manual sorting are handled; a blank
        // index becomes 9999, and int.Parse throws on any other text that is not a number.
        var anyChanged = false;
        foreach (var item in _activeItems)
        {
            if (item.AddressIndexChanged)
            {
                anyChanged = true;
                var addressIndex = string.IsNullOrWhiteSpace(item.CurrentStatusAddressIndex) ? 9999 : int.Parse(item.CurrentStatusAddressIndex);

                // Without the save permission the new index is only applied locally, and no change
                // is queued for the server.
                if (Storage.SaveSortPermission)
                {
                    var change = new Cyritia.Main.Mobile.SyncData.ShipmentChange();
                    // A pickup address type writes the from-index, a delivery one the to-index.
                    var valueType = item.NextShipment.CurrentStatusAddressType == DataMobile.Shipment.AddressTypes.Pickup
                        ? Cyritia.Main.Mobile.SyncData.ShipmentChangeValue.CET_ChangeElementType.SHI_AddressIndexFrom
                        : Cyritia.Main.Mobile.SyncData.ShipmentChangeValue.CET_ChangeElementType.SHI_AddressIndexTo;
                    change.AddChangedValue(valueType, 0, 0, 0, 0, addressIndex);
                    await ServerProxy.SynchronizeWorker.AddShipmentChange(item.NextShipment, change, true);
                }

                // The local shipment gets the same from-index or to-index, and its address type
                // and index base are worked out again so sorting uses the new value.
                if (item.NextShipment.CurrentStatusAddressType == DataMobile.Shipment.AddressTypes.Pickup)
                    item.NextShipment.SHI_AddressIndexFrom = addressIndex;
                else
                    item.NextShipment.SHI_AddressIndexTo = addressIndex;
                item.NextShipment.CalculateCurrentStatusAddressType();
                item.GetAddressIndexBase();
            }
        }

        if (anyChanged)
        {
            // The items source is reset, then the full list is loaded unchunked so every moved
            // item shows in its new place.
            WeakReferenceMessenger.Default.Send(new ResetItemsSourceMessage(false));
            await LoadItems(true, false, false, false);
            Message = Storage.SaveSortPermission ? GetLocalized("Common_Saved") : GetLocalized("Common_Done");
        }
    }

    public override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            // Only the sync event is removed here; messenger registrations are held by the
            // weak-reference messenger.
            ServerProxy.EventQueue.DataUpdated -= EventQueue_DataUpdated;
        }
    }
}
