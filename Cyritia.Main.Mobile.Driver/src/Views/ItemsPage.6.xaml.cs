/*
 * Sets up a MAUI page whose XAML bindings read from an order view model.
 */
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views
{
    public partial class ItemsPage : ContentPage
    {
        public ItemsPage()
        {
            InitializeComponent();
            // Each page instance creates its own view model.
            BindingContext = new OrderViewModel();
        }
    }
}
