/*
 * Receives barcode results through a shared receiver that reads the "value" extra of SCANRESULT
 * broadcasts. The constructor starts at once. Each Start first broadcasts a BARCODEOUTPUT request
 * and then registers the receiver. Stop only unregisters, and a flag makes repeated calls do
 * nothing.
 */
using Android.Content;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning;

public class Handheld : IExternalScanner
{
    Context? _ctx;
    bool _started = false;
    private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver(IntentAction, DATA_STRING_TAG);
    private static readonly string IntentAction = "android.intent.action.SCANRESULT";
    private static readonly string DATA_STRING_TAG = "value";

    public Handheld(Context context)
    {
        _ctx = context;
        Start();
    }

    public void Start()
    {
        if (_started) return;
        _started = true;
        // This request goes out on every Start that passes the flag, before the receiver is
        // registered, and Stop sends no counterpart.
        var intent = new Intent();
        intent.SetAction("android.intent.action.BARCODEOUTPUT");
        intent.PutExtra("android.intent.action.BARCODEOUTPUT", 1);
        _ctx!.SendBroadcast(intent);

        var filter = new IntentFilter(IntentAction);
        if (OperatingSystem.IsAndroidVersionAtLeast(33))
        {
            // Specify that the broadcast receiver is exported (can accept broadcasts from anywhere)
            _ctx!.RegisterReceiver(_receiver, filter, ReceiverFlags.Exported);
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
