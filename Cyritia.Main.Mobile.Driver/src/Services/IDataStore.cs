using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.Services
{
    /// <summary>
    /// The work-list entries built from the synced data.
    /// </summary>
    public interface IDataStore<T>
    {
        /// <summary>
        /// The entry with this id (the shipment key); a consignment header when grouping is on.
        /// Null when there is none.
        /// </summary>
        Task<T> GetItemAsync(string id);

        /// <summary>
        /// One entry per shipment.
        /// </summary>
        Task<IEnumerable<T>> GetItemsAsync();

        /// <summary>
        /// One header entry per consignment shipment, empty unless consignments are grouped. The
        /// collection is a SynchronizedCollection, locked on its SyncRoot while read.
        /// </summary>
        Task<IEnumerable<T>> GetConsignmentItemsAsync();

        bool AnyActive();

        Task ClearItemsAsync();
    }
}
