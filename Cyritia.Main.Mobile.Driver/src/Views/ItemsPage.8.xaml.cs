/*
 * Builds the page's controls, then binds them to an ItemsViewModel resolved from the app's
 * container.
 */
using MvvmHelpers.Commands;

using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;
public partial class ItemsPage : ContentPage
{
    public ItemsPage()
    {
        InitializeComponent();
        BindingContext = App.ViewModelContainer.Resolve<ItemsViewModel>();
    }
}
