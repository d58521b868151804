/*
 * Checks a freight bill: the component builds its own view model, initializes it once loaded, and
 * then fills the freight-bill value from camera barcode detections and from hardware scan
 * messages. Scan messages are only taken while the entry has focus, and typing in the entry marks
 * the view model dirty. Each new value is written to the view model's settings and followed by a
 * refresh. Dispose detaches the load handler, the message registration, the view model and the
 * camera handler.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CheckFreightbillComponent 
    : ActionComponent, IDisposable
{
    /// <summary>
    /// Set and cleared by the entry's focus events; the scan handler ignores scans while this is
    /// false.
    /// </summary>
    private bool _entryFocused = false;

    #region Properties
    public CheckFreightbillViewModel FBVM { get; set; }
    #endregion
    
    #region Constructors and Cleanup
    public CheckFreightbillComponent()
    {
        FBVM = new CheckFreightbillViewModel();
        // FBVM and VM refer to the same view model instance, and it is assigned before
        // InitializeComponent so the XAML bindings see it from the start.
        BindingContext = VM = FBVM;
        
        InitializeComponent();
        this.Loaded += OnLoaded;
    }
    
    private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        VM.IsDirty = !string.IsNullOrWhiteSpace(e.NewTextValue);
        // A null old value skips the refresh, so a first text assignment only updates the dirty
        // flag.
        if (e.OldTextValue != null)
        {
            VM.Refresh();
        }
    }
    
    private async void OnLoaded(object? sender, EventArgs e)
    {
        await VM.Init();

        // With no freight-bill check to do, scans from the hardware scanner are not taken, so no
        // handler is registered.
        if (FBVM.Settings.Mode == FreightbillSettings.CheckMode.None) 
            return;
        
        // The messenger rejects registering the same recipient twice, so this check keeps a
        // repeated load from failing.
        if (!WeakReferenceMessenger.Default.IsRegistered<ScanResultMessage>(this))
        {
            WeakReferenceMessenger.Default.Register<ScanResultMessage>(this, (r, m) =>
            {
                if (_entryFocused)
                {
                    SoundManager.HapticOrVibrate();
                    FBVM.Settings.Freightbill = m.Value;
                
                    FBVM.Refresh();
                }
            });
        }
    }

    public void Dispose()
    {
        Loaded -= OnLoaded;
        WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
        
        FBVM.Dispose();
        FBVM = null;
        
        CameraView.Handler?.DisconnectHandler();
        CameraView = null;
    }
    #endregion

    private void CameraView_OnOnDetectionFinished(object sender, BarcodeScanning.OnDetectionFinishedEventArg e)
    {
        // Only the first detected barcode's display value is used; a null event, an empty result
        // list or a null value leaves the settings unchanged.
        if (e?.BarcodeResults?.FirstOrDefault()?.DisplayValue is { } result)
        {
            if (FBVM?.Settings != null)
            {
                FBVM.Settings.Freightbill = result;
                FBVM?.Refresh();
            }
        }
    }

    private void Entry_Focused(object? sender, FocusEventArgs e)
    {
        _entryFocused = true;
    }

    private void Entry_Unfocused(object? sender, FocusEventArgs e)
    {
        _entryFocused = false;
    }

    private void Entry_Completed(object sender, EventArgs e)
    {
        // When UseBTScanner is set, focus returns to the entry after completion, keeping
        // _entryFocused true so the next scan is taken.
        if (FBVM.Storage.UseBTScanner)
        {
            this.Entry.Focus();
        }
    }
}
