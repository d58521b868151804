/*
 * Builds the driver's checklist of shipment questions for a pickup or delivery page and keeps its
 * child item view models in step. Questions come from the loaded items' shipment queries that
 * match the current mode, and once from scan queries delivered by message. Each new question gets
 * one ChecklistItemViewModel, and PopulateChecklistMessage announces the list. Mode arrives by
 * message and must be set before items load, since item questions are filtered by IsPickup and
 * IsDelivery.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class ChecklistViewModel : ActionComponentViewModel
{
    /// <summary>
    /// Set once item queries yield at least one question, so later GetQueries calls skip items; if
    /// none matched, the next call tries again.
    /// </summary>
    private bool _loadedItems;

    public bool IsMulti { get; set; }
    public List<GeneralQuery> Queries { get; set; } = [];
    public List<ChecklistItemViewModel> Checklist { get; set; } = [];

    public Dictionary<(int? orderId, int? shipmentId), List<SyncData.Query>>? ScanQueries { get; set; }

    public Color Background => Util.GetActionComponentHighlightColor(true, IsReady);

    public ActionPageViewModel.PageMode Mode { get; set; }

    public bool IsDelivery =>
        Mode is ActionPageViewModel.PageMode.Delivery or ActionPageViewModel.PageMode.ScanDelivery;

    public bool IsPickup =>
        Mode is ActionPageViewModel.PageMode.Pickup or ActionPageViewModel.PageMode.ScanPickup;

    public ChecklistViewModel()
    {
        OnSave = new Command(OnSaveCommand);
        OnLoadedItems = OnItemsLoaded;
        WeakReferenceMessenger.Default.Register<LoadedActionComponentMessage>(
            this, static (r, m) => ((ChecklistViewModel)r).OnLoadChildren(m.Value));

        // The handler unregisters itself after its first message, so scan queries are applied only
        // once per instance.
        if (!WeakReferenceMessenger.Default.IsRegistered<LoadScanQueriesMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<LoadScanQueriesMessage>(this, static (r, m) =>
            {
                var tr = (ChecklistViewModel)r;
                // Children are rebuilt below from the full Checklist through OnLoadChildren.
                tr.Children.Clear();

                tr.ScanQueries = m.Value;
                tr.Queries = tr
                    .Queries
                    .Concat(tr.GetQueries())
                    .Distinct()
                    .ToList();
                // Only questions without an equal checklist item get a new one, so existing items
                // are kept as they are.
                tr
                    .Checklist
                    .AddRange(
                        tr.Queries.Where(query => !tr.Checklist.Any(cli => cli.Query.Equals(query)))
                        .Select(query =>
                        {
                            return new
                                ChecklistItemViewModel(query);
                        }));
                tr.Checklist.ForEach(tr.OnLoadChildren);

                WeakReferenceMessenger.Default.Send(new PopulateChecklistMessage(tr));
                tr.Refresh();

                WeakReferenceMessenger.Default.Unregister<LoadScanQueriesMessage>(r);
            });
        }

        WeakReferenceMessenger.Default.Register<ActionPageModeMessage>(
            this, static (r, m) => ((ChecklistViewModel)r).Mode = m.Value);

        // The view model also receives this message itself, but OnLoadChildren ignores anything
        // that is not a ChecklistItemViewModel.
        WeakReferenceMessenger.Default.Send(new LoadedActionComponentMessage(this));
    }

    private List<GeneralQuery> GetQueries()
    {
        var queries = new List<GeneralQuery>();

        if (!_loadedItems)
        {
            queries.AddRange(Items.SelectMany(item => item.Shipment.ShipmentQuery, (item, query) => new { item, query })
                .Where(a => (a.query.SHQ_AskOnPickup && IsPickup) || (a.query.SHQ_AskOnDelivery && IsDelivery))
                .Select(a => new GeneralQuery(a.query, a.item)));

            if (queries.Count > 0)
            {
                _loadedItems = true;
            }
        }

        if (ScanQueries != null)
        {
            queries.AddRange(ScanQueries.SelectMany(entry => entry.Value, (entry, query) => new { entry, query })
                .Where(a => !Queries.Any(gq => a.entry.Key.orderId != null ? gq.OrderId == a.entry.Key.orderId.ToString() : true))
                .Select(a => new GeneralQuery(a.query, a.entry.Key.orderId ?? 0, a.entry.Key.shipmentId ?? 0)));
        }

        return queries;
    }

    private void OnItemsLoaded()
    {
        Queries = Queries.Concat(GetQueries()).Distinct().ToList();
        Checklist.AddRange(
            Queries.Where(query => !Checklist.Any(cli => cli.Query.Equals(query)))
                .Select(query =>
                {
                    return new ChecklistItemViewModel(query);
                }));
        WeakReferenceMessenger.Default.Send(new PopulateChecklistMessage(this));
        Refresh();
    }

    private void OnLoadChildren(ActionComponentViewModel child)
    {
        if (child is ChecklistItemViewModel && !Children.Contains(child))
        {
            Children.Add(child);
        }
    }

    protected override bool Validate()
    {
        // A hidden checklist never blocks validation.
        return !ShowComponent ? true : base.Validate();
    }

    protected override bool ShouldShow()
    {
        return Storage.QueryPermission && (Queries?.Any() ?? false) && base.ShouldShow();
    }

    public override void Refresh()
    {
        base.Refresh();

        // With questions for orders "1", "1" and "2" there are two distinct ids, so IsMulti is
        // true and is copied to every question.
        IsMulti = Queries.Select(query => query.OrderId).Distinct().Count() > 1;
        Queries.ForEach(query => query.IsMulti = IsMulti);

        // An empty property name tells bindings that every property changed, including Background.
        OnPropertyChanged(string.Empty);
    }

    public void OnSaveCommand()
    {
        IsDirty = false;
        ServerProxy.NewDataToSync();
    }
}
