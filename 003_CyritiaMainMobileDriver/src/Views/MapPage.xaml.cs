using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// The map tab: the jobs of the items list as pins, with zoom buttons.
/// </summary>
public partial class MapPage : ContentPage
{
    public MapPage()
    {
        InitializeComponent();
        var mapView = new MapView(ItemsViewModel.StaticItemsViewModel);
        MapHost.Content = mapView;
        BindingContext = new MapPageViewModel(mapView.Map, mapView.ViewModel);
    }
}
