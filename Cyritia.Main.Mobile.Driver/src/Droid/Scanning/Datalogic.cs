/*
 * Listens for barcode results through a shared receiver that reads the scanned text from one fixed
 * extra and forwards it. The constructor registers at once; Start and Stop register and unregister
 * one receiver instance, and a flag makes repeated calls do nothing.
 */
using Android.Content;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning;

public class Datalogic : IExternalScanner
{
    Context? _ctx;
    bool _started = false;
    /// <summary>
    /// Using IntentAction here works even though it is declared below, because static fields are
    /// initialized before any instance field initializer runs.
    /// </summary>
    private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver(IntentAction, "com.datalogic.decode.intentwedge.barcode_string");
    private static readonly string IntentAction = "com.datalogic.decodewedge.decode_action";
    private static readonly string IntentCategory = "com.datalogic.decodewedge.decode_category";

    public Datalogic(Context context)
    {
        _ctx = context;
        Start();
    }

    public void Start()
    {
        if (_started) return;
        _started = true;
        var filter = new IntentFilter(IntentAction);
        filter!.AddCategory(IntentCategory);
        if (OperatingSystem.IsAndroidVersionAtLeast(33))
        {
            // Specify that the broadcast receiver is exported (can accept broadcasts from anywhere)
            _ctx!.RegisterReceiver(_receiver, filter!, ReceiverFlags.Exported);
        }
        else
        {
            _ctx!.RegisterReceiver(_receiver, filter!);
        }
    }

    public void Stop()
    {
        if (!_started) return;
        _started = false;
        _ctx!.UnregisterReceiver(_receiver);
    }
}
