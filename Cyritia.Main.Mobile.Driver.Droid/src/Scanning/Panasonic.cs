/*
 * Listens for barcode broadcasts and hands their text to the shared receiver, which reads it from
 * the DATA_STRING_TAG extra. This class sends no configuration, so it only gets scans if something
 * else delivers intents with ScanningBroadcastReceiver.IntentAction. Start and Stop register and
 * unregister the receiver, and _started guards repeat calls.
 */
using Android.Content;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning
{
    public class Panasonic : IExternalScanner
    {
        private static readonly string DATA_STRING_TAG = "com.panasonic.mobile.barcodereader.data_string";

        private Context _ctx;
        private bool _started;
        private ScanningBroadcastReceiver _receiver = new ScanningBroadcastReceiver(DATA_STRING_TAG);

        public Panasonic(Context context)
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

            _ctx.RegisterReceiver(_receiver, filter);
        }

        public void Stop()
        {
            if (!_started)
            {
                return;
            }

            _started = false;

            _ctx.UnregisterReceiver(_receiver);
        }
    }
}
