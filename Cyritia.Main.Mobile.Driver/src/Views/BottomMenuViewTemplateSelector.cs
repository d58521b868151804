/*
 * Picks a data template for bottom menu items: the item that was last in the collection given to
 * the constructor gets LastItemTemplate, and every other item gets NormalItemTemplate.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.Views.Menus;

namespace Cyritia.Main.Mobile.Driver.Views
{
    public class BottomMenuViewTemplateSelector: DataTemplateSelector
    {
        public DataTemplate NormalItemTemplate { get; set; }
        public DataTemplate LastItemTemplate { get; set; }
        /// <summary>
        /// Captured once at construction, so items added to the collection later do not change
        /// which item counts as last.
        /// </summary>
        private MenuItemView _lastItem { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // This is a reference comparison. With an empty collection nothing is captured, so
            // every non-null item falls through to the normal template.
            if (item == _lastItem)
                return LastItemTemplate;
            return NormalItemTemplate;
        }

        public BottomMenuViewTemplateSelector(ObservableCollection<MenuItemView> items)
        {
            if (items.Count > 0)
                _lastItem = items.Last();
        }
    }
}
