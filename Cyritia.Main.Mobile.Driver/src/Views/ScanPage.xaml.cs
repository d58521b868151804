using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// The scan tab: starts a pickup, delivery or load-carrier scan, choosing the place and the scan
/// type in bottom menus, and opens the active scan page.
/// </summary>
public partial class ScanPage : ContentPage
{
    private readonly ScanViewModel _vm;

    public ScanPage()
    {
        InitializeComponent();
        BindingContext = _vm = new ScanViewModel();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.OnAppearing();
    }
}
