/*
 * Filters and orders lists of shipment items for display. A fixed catalog of named filters and
 * sorters is built in the constructor, and callers then choose which ones are active by name.
 * Apply runs every enabled active and global filter in turn, then passes the result through the
 * sorter chain. GetSortedIndexOfItem uses the same chain to find where one new entry belongs in an
 * already ordered observable collection, so AddItemToListSorted can insert it without re-sorting.
 * Sorter choices are written to the app's Preferences whenever a lookup succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using MvvmHelpers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver
{
    public class ItemListManipulators
    {
        /// <summary>
        /// Filters chosen for this list, replaced by SetFilter and edited by AddFilter and
        /// RemoveFilter. Entries are the same instances held in AvailableFilters, so a Param set on
        /// one is seen wherever that instance is referenced.
        /// </summary>
        public List<ItemListManipulator> ActiveFilters { get; }
        /// <summary>
        /// Applied after ActiveFilters on every Apply. When the constructor gets no names, this
        /// list defaults to FilterFuture and FilterLocked.
        /// </summary>
        public List<ItemListManipulator> GlobalFilters { get; }
        /// <summary>
        /// Catalog of every filter, keyed by the names that the constructor, SetFilter, AddFilter
        /// and RemoveFilter look up.
        /// </summary>
        public Dictionary<string, ItemListManipulator> AvailableFilters { get; }

        public ItemListManipulator PrimarySorter { get; set; }
        public ItemListManipulator SecondarySorter { get; set; }
        public ItemListManipulator TertiarySorter { get; set; }
        public ItemListManipulator FinalSorter { get; set; }

        public Dictionary<string, ItemListManipulator> AvailableSorters { get; }

        /// <summary>
        /// Order of the chain, which also decides tie-breaking: source list order first, then the
        /// chosen primary and secondary sorters, then dispatch index and shipment date. An unset
        /// primary or secondary sorter is dropped, so with neither set the array has three entries.
        /// </summary>
        public ItemListManipulator[] ActiveSorters => new[] { AvailableSorters["SourceListOrder"], PrimarySorter, SecondarySorter, AvailableSorters["SorterDispatch"], AvailableSorters["SorterDateShipment"] }.Where(s => s != null).ToArray();

        private ServerProxy _serverProxy;
        /// <summary>
        /// Resolved through DependencyService on first access and cached in the backing field after
        /// that.
        /// </summary>
        private ServerProxy ServerProxy => _serverProxy ??= DependencyService.Get<ServerProxy>();

        public bool IsSortingDescending { get; set; } = false;

        /// <summary>
        /// Filters must exist before the name lookups, and sorters before SetPrimarySorter. An
        /// unknown filter name throws KeyNotFoundException out of the constructor, while an unknown
        /// sorter name only leaves that sorter null. Setting the sorters here also writes them to
        /// Preferences.
        /// </summary>
        public ItemListManipulators(IEnumerable<string> filterNames = null, IEnumerable<string> globalFilterNames = null, string sorterName = null, string secondarySorterName = null, bool isSortingDescending = false)
        {
            ActiveFilters = new List<ItemListManipulator>();
            GlobalFilters = new List<ItemListManipulator>();
            
            AvailableFilters = new Dictionary<string, ItemListManipulator>();
            AvailableSorters = new Dictionary<string, ItemListManipulator>();

            CreateFilters();

            IEnumerable<string> globalFilters = globalFilterNames ?? new List<string> { "FilterFuture", "FilterLocked" };
            foreach (string name in globalFilters)
                GlobalFilters.Add(AvailableFilters[name]);

            IEnumerable<string> localFilters = filterNames ?? new List<string>();
            foreach (string name in localFilters)
                ActiveFilters.Add(AvailableFilters[name]);

            CreateSorters();

            IsSortingDescending = isSortingDescending;
            SetPrimarySorter(sorterName);
            SetSecondarySorter(secondarySorterName);
        }

        private void CreateFilters()
        {
            // The second delegate reads the stored flag each time it is called rather than once at
            // construction. The predicate keeps items whose shipment is not in the future.
            AvailableFilters.Add("FilterFuture", new ItemFilter(item => !item.Shipment.IsFuture(), () => Preferences.Get("HideFutureShipments", false)));
            AvailableFilters.Add("FilterLocked", new ItemFilter(item => !item.Shipment.SHI_Locked, () => Preferences.Get("HideLockedShipments", false)));

            AvailableFilters.Add("FilterShowTypePointToPoint", new ItemFilter(item => item.Shipment.ShipmentType == Shipment.ShipmentTypes.PointToPoint));
            AvailableFilters.Add("FilterShowTypeLineHaul", new ItemFilter(item => item.Shipment.ShipmentType == Shipment.ShipmentTypes.LineHaul));
            AvailableFilters.Add("FilterShowTypePickup", new ItemFilter(item => item.Shipment.ShipmentType == Shipment.ShipmentTypes.Pickup));
            AvailableFilters.Add("FilterShowTypeDelivery", new ItemFilter(item => item.Shipment.ShipmentType == Shipment.ShipmentTypes.Delivery));
            AvailableFilters.Add("FilterShowTypeAll", new ItemFilter(_ => true));

            // These two take the item list plus a parameter instead of a per-item predicate. The
            // status to match is supplied through Param by AddFilter or SetFilter.
            AvailableFilters.Add("FilterStatusSingle", new ItemFilter((items, status) => items.Where(item => item.Shipment.CurrentStatus.Equals(status))));
            // Pairs every item with every status in the parameter list and keeps the pairs where
            // the item's current status equals that status. Distinct then removes repeats.
            // Example: with statuses [A, B], an item in status B is kept once.
            AvailableFilters.Add("FilterStatusMulti", new ItemFilter((items, statuses) => items.SelectMany(item => statuses as List<ShipmentStatus>, (item, status) => new { item, status }).Where(a => a.item.Shipment.CurrentStatus.Equals(a.status)).Select(a => a.item).Distinct()));
        }

        private void CreateSorters()
        {
            // Each comparer ranks a non-Item argument below any Item. Because x is checked first,
            // two non-Items compare as -1 rather than 0. Otherwise the shipment values are
            // compared in ascending order.
            AvailableSorters.Add("SorterTimeLastScan", new ItemSorter(item => item.Shipment.SHI_LastDepartureScanTime, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.Shipment.SHI_LastDepartureScanTime > i2.Shipment.SHI_LastDepartureScanTime) { return 1; }
                if (i1.Shipment.SHI_LastDepartureScanTime < i2.Shipment.SHI_LastDepartureScanTime) { return -1; }
                return 0;
            }));
            AvailableSorters.Add("SorterDateShipment", new ItemSorter(item => item.Shipment.SHI_ShipmentDate, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.Shipment.SHI_ShipmentDate > i2.Shipment.SHI_ShipmentDate) { return 1; }
                if (i1.Shipment.SHI_ShipmentDate < i2.Shipment.SHI_ShipmentDate) { return -1; }
                return 0;
            }));

            AvailableSorters.Add("SorterEarliestPickupTime", new ItemSorter(item => item.Shipment.SHI_EarliestPickUpDateTime, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.Shipment.SHI_EarliestPickUpDateTime > i2.Shipment.SHI_EarliestPickUpDateTime) { return 1; }
                if (i1.Shipment.SHI_EarliestPickUpDateTime < i2.Shipment.SHI_EarliestPickUpDateTime) { return -1; }
                return 0;
            }));
            AvailableSorters.Add("SorterLatestPickupTime", new ItemSorter(item => item.Shipment.SHI_LatestPickUpDateTime, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.Shipment.SHI_LatestPickUpDateTime > i2.Shipment.SHI_LatestPickUpDateTime) { return 1; }
                if (i1.Shipment.SHI_LatestPickUpDateTime < i2.Shipment.SHI_LatestPickUpDateTime) { return -1; }
                return 0;
            }));

            AvailableSorters.Add("SorterEarliestDeliveryTime", new ItemSorter(item => item.Shipment.SHI_EarliestDeliveryDateTime, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.Shipment.SHI_EarliestDeliveryDateTime > i2.Shipment.SHI_EarliestDeliveryDateTime) { return 1; }
                if (i1.Shipment.SHI_EarliestDeliveryDateTime < i2.Shipment.SHI_EarliestDeliveryDateTime) { return -1; }
                return 0;
            }));
            AvailableSorters.Add("SorterLatestDeliveryTime", new ItemSorter(item => item.Shipment.SHI_LatestDeliveryDateTime, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.Shipment.SHI_LatestDeliveryDateTime > i2.Shipment.SHI_LatestDeliveryDateTime) { return 1; }
                if (i1.Shipment.SHI_LatestDeliveryDateTime < i2.Shipment.SHI_LatestDeliveryDateTime) { return -1; }
                return 0;
            }));

            // String keys use ordinal comparison, so ordering is by character code and is
            // case-sensitive. For example, "B1" sorts before "a1".
            AvailableSorters.Add("SorterAddressFromZipcode", new ItemSorter(item => item.Shipment.AddressFrom.ADR_ZipCode, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                return string.Compare(i1.Shipment.AddressFrom.ADR_ZipCode, i2.Shipment.AddressFrom.ADR_ZipCode, StringComparison.Ordinal);
            }));
            AvailableSorters.Add("SorterAddressToZipcode", new ItemSorter(item => item.Shipment.AddressTo.ADR_ZipCode, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                return string.Compare(i1.Shipment.AddressTo.ADR_ZipCode, i2.Shipment.AddressTo.ADR_ZipCode, StringComparison.Ordinal);
            }));
            AvailableSorters.Add("SorterAddressFrom", new ItemSorter(item => item.Shipment.AddressFrom.ADR_AddrLine1, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                return string.Compare(i1.Shipment.AddressFrom.ADR_AddrLine1, i2.Shipment.AddressFrom.ADR_AddrLine1, StringComparison.Ordinal);
            }));
            AvailableSorters.Add("SorterAddressTo", new ItemSorter(item => item.Shipment.AddressTo.ADR_AddrLine1, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                return string.Compare(i1.Shipment.AddressTo.ADR_AddrLine1, i2.Shipment.AddressTo.ADR_AddrLine1, StringComparison.Ordinal);
            }));

            // Reads NextShipment rather than Shipment, ordering items by that shipment's current
            // status address index.
            AvailableSorters.Add("SorterDispatch", new ItemSorter(item => item.NextShipment.CurrentStatusAddressIndex, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.NextShipment.CurrentStatusAddressIndex > i2.NextShipment.CurrentStatusAddressIndex) { return 1; }
                if (i1.NextShipment.CurrentStatusAddressIndex < i2.NextShipment.CurrentStatusAddressIndex) { return -1; }
                return 0;
            }));
            AvailableSorters.Add("SorterStatus", new ItemSorter(item => item.Shipment.CurrentStatus.SHS_Order, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                if (i1.Shipment.CurrentStatus.SHS_Order > i2.Shipment.CurrentStatus.SHS_Order) { return 1; }
                if (i1.Shipment.CurrentStatus.SHS_Order < i2.Shipment.CurrentStatus.SHS_Order) { return -1; }
                return 0;
            }));
            AvailableSorters.Add("SorterDeliveryId", new ItemSorter(item => item.Shipment.SHI_DEL_Id, (x, y) => {
                if (x is not Item i1) { return -1; }
                if (y is not Item i2) { return 1; }
                return string.Compare(i1.Shipment.SHI_DEL_Id, i2.Shipment.SHI_DEL_Id, StringComparison.Ordinal);
            }));

            // Accepts both Items and Headers, so headers in a mixed collection keep their source
            // position. Any other type counts as 0. ReverseOnDescending is set to false only for
            // this sorter.
            AvailableSorters.Add("SourceListOrder", new ItemSorter(item => item.ListSourceOrder, (x, y) => {
                int i1 = 0;
                int i2 = 0;
                if (x is Item item1) { i1 = item1.ListSourceOrder; }
                else if (x is ViewModels.Header header1) { i1 = header1.ListSourceOrder; }
                if (y is Item item2) { i2 = item2.ListSourceOrder; }
                else if (y is ViewModels.Header header2) { i2 = header2.ListSourceOrder; }
                if (i1 > i2) { return 1; }
                if (i1 < i2) { return -1; }
                return 0;
            }) { ReverseOnDescending = false });
        }

        /// <summary>
        /// Set the current primary sorter by name
        /// </summary>
        /// <param name="sorter">Name of the sorter</param>
        /// <returns>True if success, False if failed</returns>
        public bool SetPrimarySorter(string sorter)
        {
            // Cleared first, so a failed lookup leaves no primary sorter rather than the previous
            // one. Preferences are written only after a successful lookup. A null or empty name
            // clears the sorter, is still saved, and returns true.
            PrimarySorter = null;
            try
            {
                if (!String.IsNullOrEmpty(sorter))
                    PrimarySorter = AvailableSorters[sorter];
                else
                    PrimarySorter = null;

                // Save to preferences
                Preferences.Set("PrimarySorter", sorter);

            } catch (KeyNotFoundException ex) { Util.LogError(ex); PrimarySorter = null; return false; }
            
            return true;
        }

        /// <summary>
        /// Set the current secondary sorter by name
        /// </summary>
        /// <param name="sorter">Name of the sorter</param>
        /// <returns>True if success, False if failed</returns>
        public bool SetSecondarySorter(string sorter)
        {
            // Follows the same rules as SetPrimarySorter, saving under its own preference key.
            SecondarySorter = null;
            try
            {
                if (!String.IsNullOrEmpty(sorter))
                    SecondarySorter = AvailableSorters[sorter];
                else
                    SecondarySorter = null;

                // Save to preferences
                Preferences.Set("SecondarySorter", sorter);

            }
            catch (KeyNotFoundException ex) { Util.LogError(ex); SecondarySorter = null; return false; }

            return true;
        }

        /// <summary>
        /// Removes all current active filters and adds a new one
        /// </summary>
        /// <param name="name">The name of the filter to set</param>
        /// <param name="param">Filter argument if needed</param>
        public void SetFilter(string name, object param = null)
        {
            // Because the list is cleared first, it holds only this filter afterwards. If the name
            // is unknown, the list is left empty.
            ActiveFilters.Clear();
            AddFilter(name, param);
        }

        /// <summary>
        /// Add a filter to the active filters
        /// </summary>
        /// <param name="name">The name of the filter to add</param>
        /// <param name="param">Filter argument if needed</param>
        public bool AddFilter(string name, object param = null)
        {
            try
            {
                // Param is stored on the shared catalog instance. Adding the same filter twice
                // with different params adds two references to one object, and both then use the
                // last value.
                AvailableFilters[name].Param = param;
                ActiveFilters.Add(AvailableFilters[name]);
            }
            catch (KeyNotFoundException ex) { Util.LogError(ex); return false; }

            return true;
        }

        /// <summary>
        /// Remove a filter from the active filters
        /// </summary>
        /// <param name="name">The name of the filter to remove</param>
        public bool RemoveFilter(string name)
        {
            try
            {
                // List.Remove drops only the first matching entry. A known name that was not
                // active still returns true.
                ActiveFilters.Remove(AvailableFilters[name]);
            }
            catch (KeyNotFoundException ex) { Util.LogError(ex); return false; }

            return true;
        }

        public List<Item> Apply(IEnumerable<Item> items)
        {
            try
            {
                // ActiveFilters run before GlobalFilters, each narrowing the previous result, and
                // filters whose Enabled is false are skipped. Null is passed as the second
                // argument.
                var filtered = ActiveFilters
                    .Concat(GlobalFilters)
                    .Where(f => f.Enabled)
                    .Aggregate(items, (res, f) => f.Apply(res, null));
                // Each sorter receives the previous sorter's output together with
                // IsSortingDescending. The null check keeps the running result when a sorter entry
                // is null.
                return ActiveSorters
                    .Aggregate(filtered, (res, f) => f?.Apply(res, IsSortingDescending) ?? res)
                    .ToList();
            }
            catch (Exception ex)
            {
                // Any exception from filtering or sorting falls back to the unfiltered, unsorted
                // input as a list.
                Util.LogError(ex);
                return items.ToList();
            }
        }

        /// <summary>
        /// Get the sorted index of an item in an already sorted collection, based on current manipulators
        /// </summary>
        /// <param name="collection">Collection where the value will be, or a similar collection where the item has the same source index</param>
        /// <param name="item">The item to compare</param>
        public int GetSortedIndexOfItem(ObservableRangeCollection<object> collection, object item)
        {
            // Starts at 0, so an item that sorts before everything, or any item added to an empty
            // collection, goes to the front.
            var index = 0;

            foreach (var currentItem in collection) // Go through items
            {
                // Compare the current item with the inserted item, using the first sorter that tells them apart
                var cIndex = ActiveSorters.Select(s => s.Compare(currentItem, item, IsSortingDescending)).FirstOrDefault(r => r != 0);
                if (cIndex > 0) // current is bigger = inserted value is smaller, stop
                    break;
                if (cIndex < 0) // current is smaller = inserted value is bigger, update position
                {
                    // IndexOf returns the first equal element, so the maximum keeps the position
                    // from moving backward. Example: for keys [1,3,5] and a new 4, index goes to
                    // 1, then 2, then stops at 5, giving 2. For [1,4,5], the tie on 4 is skipped
                    // and the result is 1, ahead of the equal entry.
                    var nIndex = collection.IndexOf(currentItem) + 1;
                    index = nIndex > index ? nIndex : index;
                }
            }

            return index;
        }

        public bool AddItemToListSorted(ObservableRangeCollection<object> collection, object item)
        {
            try
            {
                // The position is computed against the collection's current contents and ranges
                // from 0 to its count.
                var nIndex = GetSortedIndexOfItem(collection, item);
                if (nIndex == 0)
                    collection.Insert(0, item);
                else
                    collection.Insert(nIndex, item);
            }
            catch (Exception ex)
            {
                // Any failure, including from the index search, is logged and reported to the
                // caller as false.
                Util.LogError(ex);
                return false;
            }
            
            return true;
        }
    }
}
