/*
 * Splash launcher activity that hands off straight away to MainActivity. NoHistory drops it from
 * the back stack once the user leaves it. Each OnResume starts MainActivity from a thread-pool
 * task, and back presses are ignored while the splash is showing.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Xamarin.Forms.Platform.Android;
using Cyritia.Main.Mobile.Driver.Droid;
using AndroidX.AppCompat.App;

namespace Cyritia.Main.Mobile.Driver.Droid
{
    [Activity(Theme = "@style/MainTheme.Splash", MainLauncher = true, NoHistory = true, Icon = "@drawable/ic_logo")]
    public class LaunchActivity : AppCompatActivity
    {
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // This runs on every resume, not only the first. If the activity is ever resumed
            // again, it launches MainActivity again.
            Task startupWork = new Task(() => RunStartup());
            startupWork.Start();
        }

        [Obsolete]
        public override void OnBackPressed()
        {
            // Disable going back to the MainActivity
        }

        private void RunStartup()
        {
            StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
        }
    }
}
