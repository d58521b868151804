/*
 * Sets up a barcode scanning service on the device by broadcasting DataWedge API intents, then
 * listens for scan results. The constructor creates a named profile and pushes a barcode plugin
 * config, which turns decoders on or off, sets per-symbology options, and binds the profile to
 * this app. It then pushes an intent output config so that scans are broadcast with IntentAction.
 * Finally it registers ScanningBroadcastReceiver for that action. The order matters: the profile
 * is created before either SET_CONFIG, and the action written into the profile must match the
 * receiver's filter. Start and Stop use _started so that each registration is paired with one
 * unregistration.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Lifecycle;
using System;
using Application = Android.App.Application;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning
{
    public class Zebra : IExternalScanner
    {
        /// <summary>
        /// Used both as the output action configured into the profile and as the receiver's filter
        /// action, so the two stay in step.
        /// </summary>
        private static readonly string IntentAction = "com.cyritia.driver2.barcodescanner.RECVR";
        private static readonly string IntentCategory = "android.intent.category.DEFAULT";
        private static readonly string ACTION_DATAWEDGE_FROM_6_2 = "com.symbol.datawedge.api.ACTION";
        private static readonly string EXTRA_CREATE_PROFILE = "com.symbol.datawedge.api.CREATE_PROFILE";
        private static readonly string EXTRA_SET_CONFIG = "com.symbol.datawedge.api.SET_CONFIG";
        private static readonly string EXTRA_PROFILE_NAME = "Cyritia Driver 2";

        private Context _ctx;
        private bool _started;
        /// <summary>
        /// Created once per instance and reused across every Start/Stop cycle.
        /// </summary>
        private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver(IntentAction, "com.motorolasolutions.emdk.datawedge.data_string");

        public Zebra(Context context)
        {
            _ctx = context;
            // Configuration is sent before the receiver is registered, so the instance is
            // listening as soon as construction finishes.
            CreateProfile();
            Start();
        }

        private void CreateProfile()
        {
            string profileName = EXTRA_PROFILE_NAME;
            SendDataWedgeIntentWithExtra(ACTION_DATAWEDGE_FROM_6_2, EXTRA_CREATE_PROFILE, profileName);
            //  Configure the created profile (associated app and barcode plugin settings)
            Bundle profileConfig = new Bundle();
            profileConfig.PutString("PROFILE_NAME", EXTRA_PROFILE_NAME);
             profileConfig.PutString("PROFILE_ENABLED", "true");
            // UPDATE changes the profile created by the broadcast just above instead of creating
            // another one.
            profileConfig.PutString("CONFIG_MODE", "UPDATE");
            Bundle barcodeConfig = new Bundle();
            barcodeConfig.PutString("PLUGIN_NAME", "BARCODE");
            barcodeConfig.PutString("RESET_CONFIG", "true");
            //  Create barcode settings bundle
            Bundle barcodeProps = new Bundle();
            string[] enabledScannerNames = { "aztec", "codabar", "code128", "code39", "datamatrix", "ean13", "ean8", "gs1_databar", "gs1_databar_exp", "datamatrix", "i2of5", "mailmark", "maxicode", "pdf417", "qrcode", "upca", "upce0" };

            foreach (string enabledScannerName in enabledScannerNames)
            {
                // Each name becomes a "decoder_<name>" key, for example "decoder_qrcode" set to
                // "true".
                barcodeProps.PutString("decoder_" + enabledScannerName, "true");
            }
            string[] disabledScannerNames = { "aus_post", "can_post", "chinese_2of5", "code11", "code93", "composite_ab", "composite_c", "d2of5", "dutch_postal", "gs1_databar_lim", "hanxin", "japanese_postal", "korean_3of5", "matrix_2of5", "micropdf", "microqr", "msi", "signature", "tlc39", "trioptic39", "uk_postal", "upce1", "us4state", "us4state_fics", "usplanet", "uspostnet" };

            foreach (string disabledScannerName in disabledScannerNames)
            {
                barcodeProps.PutString("decoder_" + disabledScannerName, "false");
            }

            // Set code-specific options
            barcodeProps.PutInt("decoder_codabar_length1", 6);
            barcodeProps.PutInt("decoder_codabar_length2", 55);
            barcodeProps.PutString("decoder_codabar_redundancy", "true");
            barcodeProps.PutString("decoder_codabar_clsi_editing", "false");
            barcodeProps.PutString("decoder_codabar_notis_editing", "false");
            barcodeProps.PutInt("decoder_code128_length1", 0);
            barcodeProps.PutInt("decoder_code128_length2", 55);
            barcodeProps.PutString("decoder_code128_redundancy", "false");
            barcodeProps.PutString("decoder_code128_enable_plain", "true");
            barcodeProps.PutString("decoder_code128_enable_ean128", "true");
            barcodeProps.PutString("decoder_code128_enable_isbt128", "true");
            barcodeProps.PutInt("decoder_code128_isbt128_concat_mode", 0);
            barcodeProps.PutString("decoder_code128_check_isbt_table", "false");
            barcodeProps.PutInt("decoder_code128_security_level", 1);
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
            barcodeProps.PutInt("decoder_upce0_preamble", 0);
            barcodeProps.PutString("decoder_upce0_convert_to_upca", "false");
            // The decoder switches and the per-symbology options travel together as the barcode
            // plugin's PARAM_LIST.
            barcodeConfig.PutBundle("PARAM_LIST", barcodeProps);
            profileConfig.PutBundle("PLUGIN_CONFIG", barcodeConfig);

            //  Bundle up app config
            Bundle appConfig = new Bundle();
            appConfig.PutString("PACKAGE_NAME", _ctx.PackageName);
            appConfig.PutStringArray("ACTIVITY_LIST", new string[] { "*" });
            // Binds the profile to this app's package, and the "*" activity entry covers every
            // activity in it.
            profileConfig.PutParcelableArray("APP_LIST", new Bundle[] { appConfig });
            
            //  Apply configs
            SendDataWedgeIntentWithExtra(ACTION_DATAWEDGE_FROM_6_2, EXTRA_SET_CONFIG, profileConfig);
            // The same profileConfig, with its name, mode and app list, is reused for the second
            // SET_CONFIG; the barcode plugin entry is dropped here and replaced by the intent
            // plugin below, so each SET_CONFIG carries one plugin.
            profileConfig.Remove("PLUGIN_CONFIG");

            //  Bundle up intent properties and plugin info for intent output plugin
            Bundle intentConfig = new Bundle();
            intentConfig.PutString("PLUGIN_NAME", "INTENT");
            intentConfig.PutString("RESET_CONFIG", "true");
            Bundle intentProps = new Bundle();
            intentProps.PutString("intent_output_enabled", "true");
            intentProps.PutString("intent_action", IntentAction);
            intentProps.PutString("intent_delivery", "2"); // 2: Broadcast
            intentConfig.PutBundle("PARAM_LIST", intentProps);
            profileConfig.PutBundle("PLUGIN_CONFIG", intentConfig);
            SendDataWedgeIntentWithExtra(ACTION_DATAWEDGE_FROM_6_2, EXTRA_SET_CONFIG, profileConfig);
        }

        /// <summary>
        /// Sends a broadcast with a Bundle extra and waits for no reply; the string overload below
        /// does the same with a string value.
        /// </summary>
        private void SendDataWedgeIntentWithExtra(string action, string extraKey, Bundle extras)
        {
            Intent dwIntent = new Intent();
            dwIntent.SetAction(action);
            dwIntent.PutExtra(extraKey, extras);
            _ctx.SendBroadcast(dwIntent);
        }
        private void SendDataWedgeIntentWithExtra(string action, string extraKey, string extraValue)
        {
            Intent dwIntent = new Intent();
            dwIntent.SetAction(action);
            dwIntent.PutExtra(extraKey, extraValue);
            _ctx.SendBroadcast(dwIntent);
        }

        public void Start()
        {
            // A second call while registered returns early, so the receiver is never registered
            // twice.
            if (_started)
            {
                return;
            }

            _started = true;

            IntentFilter filter = new IntentFilter(
                                    IntentAction);
            filter.AddCategory(IntentCategory);

            // From API 33 the overload that takes ReceiverFlags is used; Exported lets broadcasts
            // sent by another app, such as the scanning service, reach the receiver.
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
                _ctx.RegisterReceiver(_receiver, filter, ReceiverFlags.Exported);
            else
                _ctx.RegisterReceiver(_receiver, filter);
        }

        public void Stop()
        {
            if (!_started)
            {
                return;
            }

            // Cleared before unregistering, so Start can register again even if UnregisterReceiver
            // throws.
            _started = false;

            try
            {
                _ctx.UnregisterReceiver(_receiver);
            }
            catch (Exception)
            {
                // already unregistered
            }
        }
    }
}
