/*
 * Code-behind for a view whose SelectEntry focuses the address index entry and highlights all its
 * text.
 */
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views
{
    public partial class ManualSorting
    {
        public ManualSorting()
        {
            InitializeComponent();
        }

        public void SelectEntry()
        {
            AddressIndexEntry.Focus();
            AddressIndexEntry.CursorPosition = 0;
            // Selecting from zero through the whole length marks all text; null text gives an
            // empty selection.
            AddressIndexEntry.SelectionLength = AddressIndexEntry.Text?.Length ?? 0;
        }
    }
}
