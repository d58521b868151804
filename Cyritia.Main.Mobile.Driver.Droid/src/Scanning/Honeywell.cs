/*
 * Claims the device's imager with a broadcast that names a profile and asks for scans to come back
 * as intents carrying the shared receiver's action, then listens for those intents. Start
 * registers one ScanningBroadcastReceiver and claims the scanner, and Stop unregisters it and
 * releases the scanner. The _started flag makes repeated Start or Stop calls do nothing. The
 * constructor calls Start, so an instance is listening as soon as it is built.
 */
using Android.Content;
using Android.OS;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning
{
    public class Honeywell : IExternalScanner
    {
        private static readonly string ACTION_CLAIM_SCANNER = "com.honeywell.aidc.action.ACTION_CLAIM_SCANNER";
        private static readonly string ACTION_RELEASE_SCANNER = "com.honeywell.aidc.action.ACTION_RELEASE_SCANNER";

        private static readonly string EXTRA_SCANNER = "com.honeywell.aidc.extra.EXTRA_SCANNER";
        private static readonly string EXTRA_PROFILE = "com.honeywell.aidc.extra.EXTRA_PROFILE";
        private static readonly string EXTRA_PROPERTIES = "com.honeywell.aidc.extra.EXTRA_PROPERTIES";

        private Context _ctx;
        private bool _started;
        /// <summary>
        /// Reads the barcode text from the "data" extra of each matching intent.
        /// </summary>
        private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver("data");

        public Honeywell(Context context)
        {
            _ctx = context;
            Start();
        }

        public void Start()
        {
            if (_started)
            {
                return;
            }

            _started = true;

            var filter = new IntentFilter(ScanningBroadcastReceiver.IntentAction);
            filter.AddCategory(ScanningBroadcastReceiver.IntentCategory);

            // Registering before the claim means the receiver is already listening when the claim
            // takes effect.
            _ctx.RegisterReceiver(_receiver, filter);

            ClaimScanner();
        }

        public void Stop()
        {
            if (!_started)
            {
                return;
            }

            _started = false;
            _ctx.UnregisterReceiver(_receiver);
            ReleaseScanner();
        }

        private void ClaimScanner()
        {
            var properties = new Bundle();
            // These two properties ask the data collection service to output scans as intents with
            // ScanningBroadcastReceiver.IntentAction, which is the same action the filter in Start
            // matches.
            properties.PutBoolean("DPR_DATA_INTENT", true);
            properties.PutString("DPR_DATA_INTENT_ACTION", ScanningBroadcastReceiver.IntentAction);

            var intent = new Intent();
            intent.SetAction(ACTION_CLAIM_SCANNER);
            // Targets one service package, so only that package receives the claim.
            intent.SetPackage("com.intermec.datacollectionservice");
            intent.PutExtra(EXTRA_SCANNER, "dcs.scanner.imager");
            intent.PutExtra(EXTRA_PROFILE, "CyritiaDriver");
            intent.PutExtra(EXTRA_PROPERTIES, properties);

            _ctx.SendBroadcast(intent);
        }

        /// <summary>
        /// The release intent carries only the action, with no package or extras.
        /// </summary>
        private void ReleaseScanner()
        {
            var intent = new Intent();
            intent.SetAction(ACTION_RELEASE_SCANNER);
            _ctx.SendBroadcast(intent);
        }
    }
}
