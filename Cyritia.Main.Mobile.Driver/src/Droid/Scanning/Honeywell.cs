/*
 * Claims the device scanner for this app and receives its results through a shared receiver that
 * reads the "data" extra. Start registers the receiver for an app-specific action, then broadcasts
 * a claim whose properties name that same action. Stop unregisters and then broadcasts a release.
 * The started flag makes repeated Start or Stop calls do nothing, and the constructor starts at
 * once.
 */
using Android.Content;
using Android.Nfc;
using Android.OS;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning;

public class Honeywell : IExternalScanner
{
    Context? _ctx;
    bool _started = false;
    private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver(IntentAction, "data");
    private static readonly string IntentAction = "com.cyritia.driver2.barcodescanner.RECVR";
    private static readonly string IntentCategory = "android.intent.category.DEFAULT";
    private static readonly string ACTION_CLAIM_SCANNER = "com.honeywell.aidc.action.ACTION_CLAIM_SCANNER";
    private static readonly string ACTION_RELEASE_SCANNER = "com.honeywell.aidc.action.ACTION_RELEASE_SCANNER";
    private static readonly string EXTRA_SCANNER = "com.honeywell.aidc.extra.EXTRA_SCANNER";
    private static readonly string EXTRA_PROFILE = "com.honeywell.aidc.extra.EXTRA_PROFILE";
    private static readonly string EXTRA_PROPERTIES = "com.honeywell.aidc.extra.EXTRA_PROPERTIES";

    public Honeywell(Context context)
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
        // The claim follows registration, so the receiver is already in place before the scanner
        // service is asked to use this action.
        ClaimScanner();
    }

    public void Stop()
    {
        if (!_started) return;
        _started = false;
        _ctx!.UnregisterReceiver(_receiver);
        ReleaseScanner();
    }

    void ClaimScanner()
    {
        // Prepare Honeywell Intent:
        Bundle properties = new Bundle();
        properties!.PutBoolean("DPR_DATA_INTENT", true);
        // This value must stay equal to IntentAction, because the receiver filters on exactly that
        // action string.
        properties!.PutString("DPR_DATA_INTENT_ACTION", IntentAction);
        Intent i = new Intent();
        i!.SetAction(ACTION_CLAIM_SCANNER);
        // Setting a package makes this an explicit broadcast that only that package receives.
        i!.SetPackage("com.intermec.datacollectionservice");
        i!.PutExtra(EXTRA_SCANNER, "dcs.scanner.imager");
        i!.PutExtra(EXTRA_PROFILE, "CyritiaDriver");
        i!.PutExtra(EXTRA_PROPERTIES, properties);
        // Send Honeywell claim scanner Intent
        _ctx!.SendBroadcast(i);
    }

    void ReleaseScanner()
    {
        // Unlike the claim, the release carries no package, scanner, profile or properties extras.
        Intent i = new Intent();
        i!.SetAction(ACTION_RELEASE_SCANNER);
        _ctx!.SendBroadcast(i);
    }
}
