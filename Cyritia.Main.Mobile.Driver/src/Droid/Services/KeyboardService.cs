using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using Cyritia.Main.Mobile.Driver.Services;
using System;
using System.Collections.Generic;
using Rect = Android.Graphics.Rect;
using MauiApplication = Microsoft.Maui.Controls.Application;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    /// <summary>
    /// Watches every layout pass of the root view and notifies callbacks only when the keyboard
    /// switches between shown and hidden.
    /// </summary>
    public class KeyboardService : Java.Lang.Object, IKeyboardService, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private InputMethodManager inputMethodManager;

        private List<Action<double>> _onKeyboardHeightChanged = new List<Action<double>>();
        private bool _shown;
        private readonly View _rootView;

        public KeyboardService()
        {
            // Bound to the activity that is current when this service is constructed.
            _rootView = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.Window.DecorView.FindViewById(Android.Resource.Id.Content).RootView;
            _rootView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            GetInputMethodManager();
        }

        /// <summary>
        /// Callbacks run in registration order; registering one twice runs it twice, and each
        /// removal drops one copy.
        /// </summary>
        public void KeyboardToggleAction(Action<double> onKeyboardHeightChanged)
        {
            _onKeyboardHeightChanged.Add(onKeyboardHeightChanged);
        }

        public void RemoveKeyboardToggleAction(Action<double> onKeyboardHeightChanged)
        {
            _onKeyboardHeightChanged.Remove(onKeyboardHeightChanged);
        }

        private void GetInputMethodManager()
        {
            // Also re-fetches when the Java peer's handle has been cleared, not only when the
            // field is null.
            if (inputMethodManager == null || inputMethodManager.Handle == IntPtr.Zero)
            {
                inputMethodManager = (InputMethodManager)global::Android.App.Application.Context.GetSystemService(global::Android.App.Application.InputMethodService);
            }
        }

        public void OnGlobalLayout()
        {
            GetInputMethodManager();

            // lots of abstraction wrapping above in order to allow access to these insets in API < 35
            var windowInsets = ViewCompat.GetRootWindowInsets(_rootView);
            var imeInsets = windowInsets.GetInsets(WindowInsetsCompat.Type.Ime());
            var barInsets = windowInsets.GetInsets(WindowInsetsCompat.Type.SystemBars());

            // subtract bottom bar (nav bar or gesture theme bar) inset because it's always given irrespective of whether keyboard is open
            var insetBottom = imeInsets.Bottom - barInsets.Bottom;

            // Height is reported once per opening, so resizing while the keyboard stays open sends
            // nothing.
            if (insetBottom > 0)
            {
                // keyboard is now open (not locked in open state)
                if (!_shown)
                {
                    _shown = true;
                    foreach (var onKeyboardHeightChanged in _onKeyboardHeightChanged)
                    {
                        // need to adjust to account for screen density to give this to other platforms so they are equal
                        onKeyboardHeightChanged(insetBottom / Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density);
                    }
                }
            }
            else if (insetBottom <= 0)
            {
                // keyboard is now closed (not locked in closed state)
                if (_shown)
                {
                    _shown = false;
                    foreach (var onKeyboardHeightChanged in _onKeyboardHeightChanged)
                    {
                        onKeyboardHeightChanged(0);
                    }
                }
            }
        }
    }
}
