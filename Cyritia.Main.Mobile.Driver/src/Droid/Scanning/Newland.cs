/*
 * Broadcasts a fixed series of scanner settings, then receives results through a shared receiver
 * that reads the "SCAN_BARCODE1" extra of SCANNER_RESULT broadcasts. The constructor runs
 * CreateProfile before Start, so every setting goes out before the receiver is registered.
 * CreateProfile has no guard and runs on every construction. Start and Stop share a flag that
 * makes repeated calls do nothing and keeps the one receiver instance from being registered twice.
 */
using Android.Content;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning;

public class Newland : IExternalScanner
{
    /// <summary>
    /// _ctx is nullable, but the constructor sets it before any use, and the ! operators below rely
    /// on that.
    /// </summary>
    Context? _ctx;
    bool _started = false;
    /// <summary>
    /// The action argument is a static field declared below; statics are initialized before any
    /// instance initializer, so it is already set here.
    /// </summary>
    private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver(IntentAction, "SCAN_BARCODE1");
    private static readonly string IntentAction = "nlscan.action.SCANNER_RESULT";

    /// <summary>
    /// Every construction resends the whole configuration, even if an earlier instance already sent
    /// it.
    /// </summary>
    public Newland(Context context)
    {
        _ctx = context;
        CreateProfile();
        Start();
    }

    /// <summary>
    /// Each setting is its own broadcast built on a fresh Intent, so no extras carry over from one
    /// message to the next. The first message sets scan options. Every later message uses
    /// ACTION_BARCODE_CFG with CODE_ID, PROPERTY and VALUE. The order is: enable each barcode type,
    /// then send per-type lengths and options. Extras are looked up by their exact string key, so
    /// any change in the spelling of a key or value changes the message that is sent.
    /// </summary>
    private void CreateProfile()
    {
        // These two are put as int extras, while every VALUE below is a string such as "1".
        // PutExtra picks the extra type from the argument, so writing 3 instead of "3" sends a
        // different type.
        Intent intent = new Intent();
        intent.SetAction("ACTION_BAR_SCANCFG");
        intent.PutExtra("EXTRA_SCAN_MODE", 3);
        intent.PutExtra("EXTRA_SCAN_AUTOENT", 0);
        _ctx!.SendBroadcast(intent);
        
        // From here to the UPCE entry, each block sends PROPERTY "Enable" with VALUE "1" for one
        // CODE_ID: AZTEC, CODABAR, CODE128, CODE39, DM, EAN13, EAN8, UCCEAN128, ITF, MAXIC,
        // PDF417, QR, UPCA and UPCE.
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","AZTEC");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODABAR");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        // CODABAR is enabled here and gets further settings below; the enable message and the
        // length messages are separate broadcasts.
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE128");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE39");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","DM");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","EAN13");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);       
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","EAN8");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UCCEAN128");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","ITF");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","MAXIC");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","PDF417");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","QR");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UPCA");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UPCE");
        intent.PutExtra("PROPERTY", "Enable");
        intent.PutExtra("VALUE", "1");
        _ctx!.SendBroadcast(intent);
        
        // From here on, only CODABAR, CODE128, CODE39, ITF, UPCA and UPCE get further messages.
        // Lengths come as Minlen, then Maxlen, for each code: CODABAR "6" and "55", CODE128 "1"
        // and "55", CODE39 "1" and "55", ITF "4" and "55".
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODABAR");
        intent.PutExtra("PROPERTY","Minlen");
        intent.PutExtra("VALUE","6");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODABAR");
        intent.PutExtra("PROPERTY","Maxlen");
        intent.PutExtra("VALUE","55");
        _ctx!.SendBroadcast(intent);
        
        // CODE128 receives only this length pair, while CODE39 and ITF below get further
        // properties.
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE128");
        intent.PutExtra("PROPERTY","Minlen");
        intent.PutExtra("VALUE","1");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE128");
        intent.PutExtra("PROPERTY","Maxlen");
        intent.PutExtra("VALUE","55");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE39");
        intent.PutExtra("PROPERTY","Minlen");
        intent.PutExtra("VALUE","1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE39");
        intent.PutExtra("PROPERTY","Maxlen");
        intent.PutExtra("VALUE","55");
        _ctx!.SendBroadcast(intent);
        
        // After its lengths, CODE39 gets Check, TrsmtChkChar, TrsmtStasrtStop and FullAscii, each
        // with VALUE "0".
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE39");
        intent.PutExtra("PROPERTY","Check");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE39");
        intent.PutExtra("PROPERTY","TrsmtChkChar");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE39");
        intent.PutExtra("PROPERTY","TrsmtStasrtStop");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","CODE39");
        intent.PutExtra("PROPERTY","FullAscii");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","ITF");
        intent.PutExtra("PROPERTY","Minlen");
        intent.PutExtra("VALUE","4");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","ITF");
        intent.PutExtra("PROPERTY","Maxlen");
        intent.PutExtra("VALUE","55");
        _ctx!.SendBroadcast(intent);

        // After its lengths, ITF gets Check and TrsmtChkChar at "0" and VerifyTimes at "1"; this
        // is the only VerifyTimes message.
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","ITF");
        intent.PutExtra("PROPERTY","Check");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","ITF");
        intent.PutExtra("PROPERTY","TrsmtChkChar");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","ITF");
        intent.PutExtra("PROPERTY","VerifyTimes");
        intent.PutExtra("VALUE","1");
        _ctx!.SendBroadcast(intent);
        
        // UPCA and UPCE both receive TrsmtChkChar and TrsmtSysDigit, with opposite values: "1" for
        // UPCA and "0" for UPCE.
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UPCA");
        intent.PutExtra("PROPERTY","TrsmtChkChar");
        intent.PutExtra("VALUE","1");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UPCA");
        intent.PutExtra("PROPERTY","TrsmtSysDigit");
        intent.PutExtra("VALUE","1");
        _ctx!.SendBroadcast(intent);

        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UPCE");
        intent.PutExtra("PROPERTY","TrsmtChkChar");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
        
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UPCE");
        intent.PutExtra("PROPERTY","TrsmtSysDigit");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
        
        // MsgToupca is the last message and is sent only for UPCE. SendBroadcast does not wait for
        // receivers, so CreateProfile returns as soon as the broadcasts are queued.
        intent = new Intent();
        intent.SetAction("ACTION_BARCODE_CFG");
        intent.PutExtra("CODE_ID","UPCE");
        intent.PutExtra("PROPERTY","MsgToupca");
        intent.PutExtra("VALUE","0");
        _ctx!.SendBroadcast(intent);
    }

    /// <summary>
    /// Registration does not depend on the configuration above, so restarting after Stop
    /// re-registers the same receiver without resending any settings.
    /// </summary>
    public void Start()
    {
        if (_started) return;
        _started = true;
        var filter = new IntentFilter(IntentAction);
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

    /// <summary>
    /// Stop only unregisters; the settings sent by CreateProfile are not reverted.
    /// </summary>
    public void Stop()
    {
        if (!_started) return;
        _started = false;
        _ctx!.UnregisterReceiver(_receiver);
    }
}
