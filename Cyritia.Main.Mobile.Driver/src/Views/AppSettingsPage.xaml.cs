using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Platform;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using SkiaSharp.Views.Maui;
using Sentry;
using Cyritia.Main.Mobile.Driver.Views.Menus;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class AppSettingsPage : ContentPage
{
    private AppSettingsViewModel _viewModel;
    public AppSettingsPage()
    {
        InitializeComponent();
        BindingContext = _viewModel = new AppSettingsViewModel();
        

        StatusBar.StatusBarColor = CyritiaColors.Green;

        //Initalize ability to message to other viewModels from View
        WeakReferenceMessenger.Default.Register<ShowingScanMessage>(this, async (r, m) =>
        {
            // Android isn't moving the entry fields when the keyboard appears automatically
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                    // This is shorter than the 750 ms wait in OnAppearing, which also covers the
                    // page's first layout.
                    await Task.Delay(250);
                try
                {
                    await ScrollView.ScrollToAsync(CameraViewView, ScrollToPosition.Start, true);
                }
                catch (Exception) { }
            }
        });

        WeakReferenceMessenger.Default.Register<UnfocusServerEntryMessage>(this, (r, m) =>
        {
            ServerEntry.Unfocus();
        });

        WeakReferenceMessenger.Default.Register<FontSizeResetMessage>(this, (r, m) =>
        {
            SoundManager.HapticOrVibrate(false);
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The view model loads first because ShowScan is read below, after both have appeared.
        await _viewModel.OnAppearing();
        await CameraViewView.OnAppearing();

        // Gives OS chance to resize view for keyboard
        if (_viewModel.ShowScan && DeviceInfo.Platform == DevicePlatform.Android)
        {
            await Task.Delay(750);
            await ScrollView.ScrollToAsync(CameraViewView, ScrollToPosition.Start, true);
        }
        //Keep from prompting user about ServerEntry being dirty
        _viewModel.EntryIsDirty = false;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel.OnDisappearing();
        if (CameraViewView != null)
        {
            CameraViewView.OnDisappearing();
        }
    }

    private void ServerEntry_TextChanged(object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
    {
        // Every change counts, including text set by code, which is why OnAppearing clears the
        // flag after loading.
        _viewModel.EntryIsDirty = true;
    }

    /// <summary>
    /// Wait for the user to be finished typing before checking for Alpha based  on address name
    /// </summary>
    protected void ServerEntry_Completed(object sender, EventArgs e)
    {
        _viewModel.EntryIsDirty = true;
        // Text that is neither an http address nor a cloud prefix is treated as a scanned setup
        // code and parsed as settings.
        if (!Util.IsValidHttpAddressOrCloudPrefix(ServerEntry.Text))
        {
            _viewModel.ParseSettingsQRCode(ServerEntry.Text);
        }
        // With a hardware barcode scanner, focus goes back to the entry so the next scan's
        // keystrokes land in the field.
        if (_viewModel.Storage.UseBTScanner)
        {
            ServerEntry.Focus();
        }
    }

    /// <summary>
    /// Every URL button is a way to clear the server field of any prior input, 
    /// as they are deliberate changes the user can make to Alpha environment
    /// </summary>
    private void QR_Button_Clicked(object sender, EventArgs e)
    {
        // The field is marked dirty before clearing, so the cleared value is not skipped as
        // unchanged.
        _viewModel.EntryIsDirty = true;
        _viewModel.ClearServerUrl.Execute(null);
        if (_viewModel.Storage.UseBTScanner)
        {
            ServerEntry.Focus();
        }
    }
}
