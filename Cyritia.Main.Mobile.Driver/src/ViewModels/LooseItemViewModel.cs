/*
 * Wraps a LooseItem for display, exposing its name, description and starting and ending quantities
 * as strings. An optional second constructor argument supplies a display name that replaces the
 * item's own name.
 */
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class LooseItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Add another (real) name for binding. This allows using the original name when editing
        /// </summary>
        private string _name = "";
        private LooseItem _looseItem;

        public LooseItemViewModel(LooseItem looseItem)
        {
            _looseItem = looseItem;
        }

        public LooseItemViewModel(LooseItem looseItem, string name)
        {
            _looseItem = looseItem;
            _name = name;
        }

        /// <summary>
        /// The override is used only when non-empty; otherwise the item's own name is shown.
        /// </summary>
        public string NAME => String.IsNullOrEmpty(_name) ? _looseItem.LIT_Name : _name;
        public string DESCR => _looseItem.LIT_Descr;
        /// <summary>
        /// A missing quantity is shown as an empty string rather than zero.
        /// </summary>
        public string STARTINGQUANTITY => _looseItem.DLB_StartingQuantity.HasValue ? _looseItem.DLB_StartingQuantity.Value.ToString() : "";
        public string ENDINGQUANTITY => _looseItem.DLB_EndingQuantity.HasValue ? _looseItem.DLB_EndingQuantity.Value.ToString() : "";
    }
}
