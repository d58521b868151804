/*
 * Shows a scanned item's details: the page binds to its view model, and each time it appears it
 * renders the default scan-details design into a padded grid appended to List.
 */
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System.Collections.Generic;
using Grid = Microsoft.Maui.Controls.Grid;
using Colors = Microsoft.Maui.Graphics.Colors;
using Application = Microsoft.Maui.Controls.Application;


namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ScanDetailPage : ContentPage
{
    private ScanItemViewModel _viewModel;
    private Loader _loader;
    /// <summary>
    /// Resolved from DependencyService on first access and cached; while the result is null, each
    /// access tries again.
    /// </summary>
    private Loader Loader
    {
        get
        {
            if (_loader == null)
            {
                _loader = DependencyService.Get<Loader>();
            }
            return _loader;
        }
    }

    public ScanDetailPage(ScanItemViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // The same instance stays in _viewModel so OnAppearing can hand it to the render settings.
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Passes the view model to the renderer and sets 12 as the box spacing.
        var settings = new RenderSettings(false, true, true, "", _viewModel) { BoxSpacing = 12 };
        var loader = new CoreFunctionality.Shipments.Designs.Render();
        var containerContent = loader.RenderDesign(Loader.DefaultDesign.ScanDetails, GridLength.Auto, settings);
        var container = new Grid { Padding = new Thickness(12, 8, 12, 8) };
        container.Children.Add(containerContent);
        // This runs on every appearance, so each return to the page appends one more rendered
        // container to List.
        List.Children.Add(container);
    }
}
