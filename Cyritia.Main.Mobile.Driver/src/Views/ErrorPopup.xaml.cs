/*
 * Popup view deriving from BottomPopup; its constructor builds the XAML-defined components.
 */
namespace Cyritia.Main.Mobile.Driver.Views
{
    public partial class ErrorPopup : BottomPopup
    {
        public ErrorPopup()
        {
            InitializeComponent();
        }
    }
}
