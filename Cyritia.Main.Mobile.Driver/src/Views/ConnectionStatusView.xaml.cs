/*
 * Drives a connection banner whose colour, text and visibility follow the status reported by the
 * server proxy's synchronize worker. On load it subscribes to the worker's status event and shows
 * the current status at once if a socket proxy exists; on unload it unsubscribes. Both paths feed
 * one update method that sets the bindable Color and Text properties.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ConnectionStatusView : ContentView
{
    private ServerProxy _serverProxy;
    /// <summary>
    /// Resolved from the dependency service on first use and cached afterwards.
    /// </summary>
    private ServerProxy ServerProxy => _serverProxy ??= DependencyService.Get<ServerProxy>();

	public ConnectionStatusView()
	{
		InitializeComponent();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public void OnLoaded(object sender, EventArgs e)
    {
        // The worker passes on the status of the socket proxy it holds, also of the one a new
        // login makes. When the socket proxy does not exist yet, the banner keeps its default
        // transparent colour and empty text.
        var worker = ServerProxy.SynchronizeWorker;
        // Removing before adding keeps a single subscription when the view is loaded more than
        // once.
        worker.ConnectionStatusChanged -= ConnectionStatusChanged;
        worker.ConnectionStatusChanged += ConnectionStatusChanged;
        if (worker.MethodsSocketProxy != null)
        {
            UpdateConnectionStatus(ServerProxy.ConnectionStatus);
        }
    }

    public void OnUnloaded(object sender, EventArgs e)
    {
        ServerProxy.SynchronizeWorker.ConnectionStatusChanged -= ConnectionStatusChanged;

        // The view also detaches its own Loaded and Unloaded handlers, so a later load does not
        // subscribe again.
        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;
    }

    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ConnectionStatusView), Colors.Transparent, BindingMode.TwoWay);
    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ConnectionStatusView), string.Empty, BindingMode.TwoWay);
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    private void ConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
    {
        UpdateConnectionStatus(e.ConnectionStatus);
    }

    private void UpdateConnectionStatus(MethodsSocketProxy.ConnectionStatusType status)
    {
        // Property changes are posted to the main thread, whichever thread calls this.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Color = Util.GetConnectionStatusColor(status);
            // The resource key is "ConnectionStatus_" followed by the status key.
            Text = Util.GetLocalized($"ConnectionStatus_{Util.GetConnectionStatusKey(status)}");
            // Only ConnectedAndLoggedOn hides the banner; every other status shows it.
            IsVisible = status != MethodsSocketProxy.ConnectionStatusType.ConnectedAndLoggedOn;
        });
    }
}
