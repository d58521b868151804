/*
 * Keeps one extra item list shown beside the main list, with its active and done items, a
 * searcher, a header and an order. Items enter through the two Add methods, which admit an item
 * only if InclusionCheckAction returns true and then stamp it with ListOrder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
	public class ExtraListData
	{
        public List<Models.Item> ItemsActive { get; set; } = new List<Models.Item>();

        public List<Models.Item> ItemsDone { get; set; } = new List<Models.Item>();

        public ItemSearchHelper Searcher { get; set; } = new ItemSearchHelper();

		public bool AboveMainList { get; set; }

        public int ListOrder { get; set; }

        public Header Header { get; set; }

		/// <summary>
		/// Must be set before either Add method is called, because both methods invoke it directly.
		/// </summary>
		public System.Func<Models.Item, bool> InclusionCheckAction;

        public Task InitializeSearcher()
        {
            return Searcher.InitializeAsync(ItemsActive);
        }

        public bool AddItemToActive(Models.Item item)
        {
            if (InclusionCheckAction(item))
            {
                item.ListSourceOrder = ListOrder;
                ItemsActive.Add(item);
                return true;
            }
            return false;
        }

        public bool AddItemToDone(Models.Item item)
        {
            if (InclusionCheckAction(item))
            {
                item.ListSourceOrder = ListOrder;
                ItemsDone.Add(item);
                return true;
            }
            return false;
        }
    }
}
