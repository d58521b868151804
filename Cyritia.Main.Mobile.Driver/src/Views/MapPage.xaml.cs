using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// The map tab: the jobs of the items list as pins, with zoom buttons. The map is made each time
/// the tab shows (as the item page makes its own), so its pins are those of the list as it is then.
/// </summary>
public partial class MapPage : ContentPage
{
    public MapPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var mapView = new MapView(ItemsViewModel.StaticItemsViewModel);
        MapHost.Content = mapView;
        BindingContext = new MapPageViewModel(mapView.Map, mapView.ViewModel);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        (MapHost.Content as MapView)?.Dispose();
        MapHost.Content = null;
    }
}
