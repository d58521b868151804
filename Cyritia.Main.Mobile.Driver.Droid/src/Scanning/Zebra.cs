/*
 * Sets up the device's scanner profile through broadcast API intents, then listens for scans. The
 * constructor first creates a named profile, then sends SET_CONFIG twice. The first call carries
 * the barcode plugin, with which decoders are on or off and per-symbology settings, plus the app
 * association. The second carries the intent plugin, which points output at
 * ScanningBroadcastReceiver.IntentAction. No reply to any of these broadcasts is read. Start and
 * Stop register and unregister the receiver on the application context, guarded by _started.
 */
using Android.Content;
using Android.OS;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning
{
    public class Zebra : IExternalScanner
    {
        private static readonly string ACTION_DATAWEDGE_FROM_6_2 = "com.symbol.datawedge.api.ACTION";
        private static readonly string EXTRA_CREATE_PROFILE = "com.symbol.datawedge.api.CREATE_PROFILE";
        private static readonly string EXTRA_SET_CONFIG = "com.symbol.datawedge.api.SET_CONFIG";
        /// <summary>
        /// Used both to create the profile and as PROFILE_NAME in every SET_CONFIG, so all calls
        /// target the same profile.
        /// </summary>
        private static readonly string EXTRA_PROFILE_NAME = "Cyritia Driver 2";

        private Context _ctx;
        private bool _started;
        /// <summary>
        /// The receiver reads each scan's text from this extra key.
        /// </summary>
        private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver("com.motorolasolutions.emdk.datawedge.data_string");

        public Zebra(Context context)
        {
            _ctx = context;
            // Configuration is broadcast before the receiver is registered in Start.
            CreateProfile();
            Start();
        }

        /// <summary>
        /// Builds nested bundles where profileConfig holds PLUGIN_CONFIG, which holds PARAM_LIST.
        /// It sends them after the profile-creation broadcast, so the SET_CONFIG calls name a
        /// profile that has already been requested.
        /// </summary>
        private void CreateProfile()
        {
            var profileName = EXTRA_PROFILE_NAME;

            SendDataWedgeIntentWithExtra(ACTION_DATAWEDGE_FROM_6_2, EXTRA_CREATE_PROFILE, profileName);

            var profileConfig = new Bundle();
            profileConfig.PutString("PROFILE_NAME", EXTRA_PROFILE_NAME);
            profileConfig.PutString("PROFILE_ENABLED", "true"); // Seems these are all strings
            profileConfig.PutString("CONFIG_MODE", "UPDATE"); // Update specified settings in profile

            var barcodeConfig = new Bundle();
            barcodeConfig.PutString("PLUGIN_NAME", "BARCODE");
            barcodeConfig.PutString("RESET_CONFIG", "true"); // This is the default but never hurts to specify

            var barcodeProps = new Bundle();

            // Each name becomes a key with the "decoder_" prefix set to "true", for example
            // "aztec" gives "decoder_aztec" = "true".
            var recvrActiveBarcodes = new string[] {
                "aztec",
                "codabar",
                "code128",
                "code39",
                "datamatrix",
                "ean13",
                "ean8",
                "gs1_databar",
                "gs1_databar_exp",
                "datamatrix",
                "i2of5",
                "mailmark",
                "maxicode",
                "pdf417",
                "qrcode",
                "upca",
                "upce0" };

            // Same key pattern as the active list, but each is set to "false".
            var recvrIgnoredBarcodes = new string[] {
                "aus_post",
                "can_post",
                "chinese_2of5",
                "code11",
                "code93",
                "composite_ab",
                "composite_c",
                "d2of5",
                "dutch_postal",
                "gs1_databar_lim",
                "hanxin",
                "japanese_postal",
                "korean_3of5",
                "matrix_2of5",
                "micropdf",
                "microqr",
                "msi",
                "signature",
                "tlc39",
                "trioptic39",
                "uk_postal",
                "upce1",
                "us4state",
                "us4state_fics",
                "usplanet",
                "uspostnet" };

            foreach (var activeBarcode in recvrActiveBarcodes)
            {
                barcodeProps.PutString($"decoder_{activeBarcode}", "true");
            }

            // This loop runs second, so a name placed in both lists would end up "false".
            foreach (var ignoredBarcode in recvrIgnoredBarcodes)
            {
                barcodeProps.PutString($"decoder_{ignoredBarcode}", "false");
            }

            // Common props added from: https://techdocs.zebra.com/datawedge/6-2/guide/api/setconfig/
            barcodeProps.PutInt("decoder_codabar_length1", 6);
            barcodeProps.PutInt("decoder_codabar_length2", 55);
            barcodeProps.PutString("decoder_codabar_redundancy", "true");
            barcodeProps.PutString("decoder_codabar_clsi_editing", "false");
            barcodeProps.PutString("decoder_codabar_notis_editing", "false");

            // Numeric settings go in with PutInt, while on/off flags go in as the strings "true"
            // or "false".
            barcodeProps.PutInt("decoder_code128_length1", 0);
            barcodeProps.PutInt("decoder_code128_length2", 55);
            barcodeProps.PutString("decoder_code128_redundancy", "false");
            barcodeProps.PutString("decoder_code128_enable_plain", "true");
            barcodeProps.PutString("decoder_code128_enable_ean128", "true");
            barcodeProps.PutString("decoder_code128_enable_isbt128", "true");
            barcodeProps.PutInt("decoder_code128_isbt128_concat_mode", 0); // 0 - Never; 1 - always; 2 - Auto discriminate 
            barcodeProps.PutString("decoder_code128_check_isbt_table", "false");
            barcodeProps.PutInt("decoder_code128_security_level", 1); // 0 - Enabled; 1 - Highly recommended; 2 - Most secure
            barcodeProps.PutString("code128_ignore_fnc4", "false");

            barcodeProps.PutInt("decoder_code39_length1", 0);
            barcodeProps.PutInt("decoder_code39_length2", 55);
            barcodeProps.PutString("decoder_code39_verify_check_digit", "false");
            barcodeProps.PutString("decoder_code39_report_check_digit", "false");
            barcodeProps.PutString("decoder_code39_full_ascii", "false");
            barcodeProps.PutString("decoder_code39_redundancy", "false");
            barcodeProps.PutString("decoder_code39_convert_to_code32", "false");
            barcodeProps.PutString("decoder_code39_report_code32_prefix", "false");
            barcodeProps.PutInt("decoder_code39_security_level", 1);

            barcodeProps.PutInt("decoder_i2of5_length1", 0);
            barcodeProps.PutInt("decoder_i2of5_length2", 55);
            barcodeProps.PutString("decoder_i2of5_redundancy", "true");
            barcodeProps.PutInt("decoder_i2of5_check_digit", 0);
            barcodeProps.PutString("decoder_i2of5_report_check_digit", "false");
            barcodeProps.PutString("decoder_itf14_convert_to_ean13", "false");
            barcodeProps.PutInt("decoder_i2of5_security_level", 1);

            barcodeProps.PutString("decoder_upca_report_check_digit", "true");
            barcodeProps.PutInt("decoder_upca_preamble", 1);

            barcodeProps.PutString("decoder_upce0_report_check_digit", "false");
            barcodeProps.PutInt("decoder_upce0_preamble", 0); // none
            barcodeProps.PutString("decoder_upce0_convert_to_upca", "false");

            // Attaches the decoder settings to the barcode plugin, which then becomes the
            // profile's PLUGIN_CONFIG.
            barcodeConfig.PutBundle("PARAM_LIST", barcodeProps);

            profileConfig.PutBundle("PLUGIN_CONFIG", barcodeConfig);

            var appConfig = new Bundle();
            // Associates the profile with this app's package, so the settings apply while the app
            // is in front.
            appConfig.PutString("PACKAGE_NAME", _ctx.PackageName);
            appConfig.PutStringArray("ACTIVITY_LIST", new[] { "*" }); // wildcard * means all activities, we can specify exactly if needed
            // APP_LIST is a parcelable array, here holding a single app bundle.
            profileConfig.PutParcelableArray("APP_LIST", new[] { appConfig });

            // Fire off the profile setup
            SendDataWedgeIntentWithExtra(ACTION_DATAWEDGE_FROM_6_2, EXTRA_SET_CONFIG, profileConfig);

            // configure the Intent plugin
            profileConfig.Remove("PLUGIN_CONFIG");
            // The second SET_CONFIG reuses profileConfig, keeping its name, UPDATE mode and app
            // list, but its PLUGIN_CONFIG is now the intent plugin instead of the barcode plugin.
            var intentConfig = new Bundle();
            intentConfig.PutString("PLUGIN_NAME", "INTENT");
            intentConfig.PutString("RESET_CONFIG", "true");

            var intentProps = new Bundle();
            intentProps.PutString("intent_output_enabled", "true");
            // Must equal the action the receiver's filter matches, or scans reach no one.
            intentProps.PutString("intent_action", ScanningBroadcastReceiver.IntentAction);
            intentProps.PutString("intent_delivery", "2"); // Deliver as a broadcast

            intentConfig.PutBundle("PARAM_LIST", intentProps);
            profileConfig.PutBundle("PLUGIN_CONFIG", intentConfig);

            // Sends the intent-plugin configuration.
            SendDataWedgeIntentWithExtra(ACTION_DATAWEDGE_FROM_6_2, EXTRA_SET_CONFIG, profileConfig);
        }

        /// <summary>
        /// The two overloads differ only in the extra's type (bundle or string). Neither sets a
        /// package, so any receiver of the action may get it.
        /// </summary>
        private void SendDataWedgeIntentWithExtra(string action, string extraKey, Bundle extras)
        {
            var i = new Intent();
            i.SetAction(action);
            i.PutExtra(extraKey, extras);
            _ctx.SendBroadcast(i);
        }

        private void SendDataWedgeIntentWithExtra(string action, string extraKey, string extraValue)
        {
            var i = new Intent();
            i.SetAction(action);
            i.PutExtra(extraKey, extraValue);
            _ctx.SendBroadcast(i);
        }

        /// <summary>
        /// Registers on the application context, and Stop unregisters from that same context so the
        /// pair matches.
        /// </summary>
        public void Start()
        {
            if (_started)
            {
                return;
            }

            _started = true;

            var filter = new IntentFilter(ScanningBroadcastReceiver.IntentAction);
            filter.AddCategory(ScanningBroadcastReceiver.IntentCategory);

            Android.App.Application.Context.RegisterReceiver(_receiver, filter);
        }

        public void Stop()
        {
            if (!_started)
            {
                return;
            }

            _started = false;

            Android.App.Application.Context.UnregisterReceiver(_receiver);
        }
    }
}
