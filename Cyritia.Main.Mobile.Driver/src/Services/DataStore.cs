using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Models;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;

namespace Cyritia.Main.Mobile.Driver.Services
{
    /// <summary>
    /// Builds the work-list items from the shipments in the sync data container. An item is kept
    /// for as long as its shipment object is in the container, so selection and other item state
    /// survive a reload.
    /// </summary>
    public class DataStore : IDataStore<Item>
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        private readonly Dictionary<string, Item> _consignmentItems = new Dictionary<string, Item>();

        private ServerProxy ServerProxy => DependencyService.Get<ServerProxy>();

        public Task<Item> GetItemAsync(string id)
        {
            lock (_lock)
            {
                Refresh();
                // A consignment header's route carries the header shipment's key.
                if (id != null && (_consignmentItems.TryGetValue(id, out var item) || _items.TryGetValue(id, out item)))
                {
                    return Task.FromResult(item);
                }

                return Task.FromResult<Item>(null);
            }
        }

        public Task<IEnumerable<Item>> GetItemsAsync()
        {
            lock (_lock)
            {
                Refresh();
                return Task.FromResult<IEnumerable<Item>>(new SynchronizedCollection<Item>(new object(), _items.Values.ToList()));
            }
        }

        public Task<IEnumerable<Item>> GetConsignmentItemsAsync()
        {
            lock (_lock)
            {
                Refresh();
                return Task.FromResult<IEnumerable<Item>>(new SynchronizedCollection<Item>(new object(), _consignmentItems.Values.ToList()));
            }
        }

        /// <summary>
        /// True when any entry is being worked (accepted or picked up).
        /// </summary>
        public bool AnyActive()
        {
            lock (_lock)
            {
                Refresh();
                return _items.Values.Concat(_consignmentItems.Values)
                    .Any(item => (item.ConsignmentItem || item.Shipment.CurrentStatus != null) && item.Active());
            }
        }

        public Task ClearItemsAsync()
        {
            lock (_lock)
            {
                _items.Clear();
                _consignmentItems.Clear();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops the items of shipments that left the container and adds items for new ones.
        /// Consignment headers exist only while consignments are grouped.
        /// </summary>
        private void Refresh()
        {
            var dataContainer = ServerProxy?.DataContainer;
            var shipments = dataContainer?.Shipments.OfType<Shipment>().ToList() ?? new List<Shipment>();
            bool grouped = StorageManager.Instance.GroupConsignments;

            Update(_items, shipments, false);
            Update(_consignmentItems, grouped ? shipments.Where(shi => shi.SHI_IsConsignment).ToList() : new List<Shipment>(), true);

            void Update(Dictionary<string, Item> items, List<Shipment> source, bool consignmentHeader)
            {
                var keys = new HashSet<string>();
                foreach (var shipment in source)
                {
                    string key = shipment.Key.ToString();
                    keys.Add(key);
                    if (items.TryGetValue(key, out var existing) && ReferenceEquals(existing.Shipment, shipment))
                    {
                        continue;
                    }

                    int.TryParse(shipment.SHI_CustomerId, out int CUS_Id);
                    items[key] = new Item
                    {
                        UseAsConsignmentHeader = consignmentHeader,
                        Shipment = shipment,
                        Id = key,
                        Customer = dataContainer.ShipmentCustomers.OfType<DataMobile.ShipmentCustomer>().FirstOrDefault(cus => cus.CUS_Id == CUS_Id)
                    };
                }

                foreach (var key in items.Keys.Where(key => !keys.Contains(key)).ToList())
                {
                    items.Remove(key);
                }
            }
        }
    }
}
