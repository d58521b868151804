/*
 * Binds the injected view model on construction, and on disposal has it clean up, then detaches it
 * from the page.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ActiveScanPage : ContentPage, IDisposable
{
    public ActiveScanPage(ActiveScanViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    public void Dispose()
    {
        var vm = (ActiveScanViewModel?)BindingContext;
        vm?.Cleanup();
        // Clearing the binding context makes a repeated Dispose call skip Cleanup.
        BindingContext = null;
    }
}
