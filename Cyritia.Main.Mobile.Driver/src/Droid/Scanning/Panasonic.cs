/*
 * Receives barcode results through a shared receiver that reads a data_string extra from
 * broadcasts with an app-specific action and the DEFAULT category. The constructor starts at once,
 * and a flag makes repeated Start or Stop calls do nothing.
 */
using Android.Content;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning;

public class Panasonic : IExternalScanner
{
    Context? _ctx;
    bool _started = false;
    private static readonly string DATA_STRING_TAG = "com.panasonic.mobile.barcodereader.data_string";
    private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver(IntentAction, DATA_STRING_TAG);
    /// <summary>
    /// Another scanner class filters on this same action and category. If both were started, each
    /// receiver would take the broadcast and read its own extra.
    /// </summary>
    private static readonly string IntentAction = "com.cyritia.driver2.barcodescanner.RECVR";
    private static readonly string IntentCategory = "android.intent.category.DEFAULT";

    public Panasonic(Context context)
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
