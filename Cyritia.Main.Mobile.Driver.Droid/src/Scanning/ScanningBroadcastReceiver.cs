/*
 * Turns scanner broadcasts into app messages. OnReceive ignores null intents and other actions,
 * and reads the barcode from the extra named by the tag given at construction. It drops null or
 * whitespace-only values and publishes the rest through MessagingCenter as "ScanResult".
 * IntentAction and IntentCategory are what each scanner class builds its filter from.
 */
using Android.Content;
using Android.OS;
using Xamarin.Forms;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning
{
    [BroadcastReceiver]
    public class ScanningBroadcastReceiver : BroadcastReceiver
    {
        public static string IntentAction = "com.cyritia.driver2.barcodescanner.RECVR";
        public static string IntentCategory = "android.intent.category.DEFAULT";

        private string _dataTag;

        public ScanningBroadcastReceiver(string dataTag)
        {
            _dataTag = dataTag;
        }

        /// <summary>
        /// Leaves _dataTag unset, so it matters which extra gets read.
        /// </summary>
        public ScanningBroadcastReceiver() : base()
        {
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent == null || !intent.Action.Equals(IntentAction))
            {
                return;
            }

            var barcode = intent.GetStringExtra(_dataTag);

            if (barcode == null || string.IsNullOrWhiteSpace(barcode))
            {
                return;
            }

            // Subscribers must listen for the <object, string> signature with this message name.
            MessagingCenter.Send<object, string>(this, "ScanResult", barcode);
        }
    }
}
