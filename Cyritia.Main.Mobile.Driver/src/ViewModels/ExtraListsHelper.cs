/*
 * Splits the parent view model's extra lists by the sign of ListOrder into lists above and below
 * the main list, offers items to all of them, and clears or initializes them together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class ExtraListsHelper
    {
        private readonly ItemsViewModel _parent;
        public List<ExtraListData> ExtraLists => _parent.ExtraLists;
        /// <summary>
        /// Negative orders sort nearest-first, so orders -1, -3 and 2 give Above [-1, -3] and Below
        /// [2]; a list with order 0 appears in neither.
        /// </summary>
        public List<ExtraListData> AboveExtraLists => ExtraLists.Where(x => x.ListOrder < 0).OrderByDescending(x => x.ListOrder).ToList();
        public List<ExtraListData> BelowExtraLists => ExtraLists.Where(x => x.ListOrder > 0).OrderBy(x => x.ListOrder).ToList();

        public ExtraListsHelper(ItemsViewModel parent)
        {
            _parent = parent;
        }

        public async Task InitializeSearchers()
        {
            foreach (ExtraListData eld in ExtraLists)
            {
                await eld.InitializeSearcher();
            }
        }

        public bool Add(Models.Item item, bool active)
        {
            bool result = false;
            if (active)
            {
                // The |= operator does not short-circuit, so every list is tried; the result is
                // true if any list accepted the item.
                ExtraLists.ForEach(list => result |= list.AddItemToActive(item));
            }
            else
            {
                ExtraLists.ForEach(list => result |= list.AddItemToDone(item));
            }

            return result;
        }

        public void Clear()
        {
            ExtraLists.ForEach(extraList =>
            {
                extraList.ItemsActive.Clear();
                extraList.ItemsDone.Clear();
            });
        }
    }
}
