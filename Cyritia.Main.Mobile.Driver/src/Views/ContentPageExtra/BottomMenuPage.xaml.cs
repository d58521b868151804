/*
 * Hosts a bottom menu view bound to the injected view model, opens the menu whenever the page
 * appears, and blocks the back button while the menu's HideClose flag is set.
 */
namespace Cyritia.Main.Mobile.Driver.Views.ContentPageExtra;

using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Cyritia.Main.Mobile.Driver.ViewModels;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BottomMenuPage : ContentPage
{
    public BottomMenuPage(BottomMenuViewModel bottomMenuViewModel)
    {
        this.InitializeComponent();
        this.BindingContext = this._viewModel = bottomMenuViewModel;
        // On iOS a negative bottom margin pulls the menu down over the tab bar area, so a
        // TabHeight of 50 gives -38; other platforms get 0.
        this.BottomMenuView.Margin = new Thickness(0, 0, 0, DeviceInfo.Platform == DevicePlatform.iOS ? -App.TabHeight + 12 : 0);
    }

    BottomMenuViewModel _viewModel;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (this.BottomMenuView != null)
        {
            this.BottomMenuView.IsOpen = true;
        }
    }

    protected override bool OnBackButtonPressed()
    {
        if (this.BottomMenuView.HideClose)
        {
            // Returning true consumes the back press, so the page is not popped.
            return true;
        }
        return base.OnBackButtonPressed();
    }
}
