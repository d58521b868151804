/*
 * Reports the on-screen keyboard appearing and disappearing by checking state on each global
 * layout pass. OnGlobalLayout compares the input manager's IsAcceptingText with the remembered
 * wasShown and raises KeyboardIsShown or KeyboardIsHidden only when they differ. The class extends
 * Java.Lang.Object so Android can hold it as a layout listener.
 */
using Android.Views;
using Android.Views.InputMethods;
using Android.App;
using System;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class KeyboardService: Java.Lang.Object, Android.Views.ViewTreeObserver.IOnGlobalLayoutListener, Cyritia.Main.Mobile.Driver.Services.IKeyboardService
    {
        public event EventHandler KeyboardIsShown;
        public event EventHandler KeyboardIsHidden;

        InputMethodManager inputMethodManager;

        bool wasShown; // initial state being "hidden"

        public KeyboardService()
        {
            GetInputMethodManager();
        }

        bool IsCurrentlyShown()
        {
            return inputMethodManager.IsAcceptingText;
        }

        void GetInputMethodManager()
        {
            // Fetches the manager again when none is held or its native handle has been released
            // (Handle is zero).
            if (inputMethodManager == null || inputMethodManager.Handle == IntPtr.Zero)
                inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Android.Content.Context.InputMethodService);
        }

        public void OnGlobalLayout()
        {
            GetInputMethodManager();
            // Fires on changes only: if two layouts in a row see text being accepted,
            // KeyboardIsShown is raised once, on the first.
            if (!wasShown && IsCurrentlyShown())
            {
                KeyboardIsShown?.Invoke(this, EventArgs.Empty);
                wasShown = true;
            }
            else if (wasShown && !IsCurrentlyShown())
            {
                KeyboardIsHidden?.Invoke(this, EventArgs.Empty);
                wasShown = false;
            }
        }

        private void OnKeyboardDidShow(object sender, EventArgs e)
        {
            KeyboardIsShown?.Invoke(this, EventArgs.Empty);
        }

        private void OnKeyboardDidHide(object sender, EventArgs e)
        {
            KeyboardIsHidden?.Invoke(this, EventArgs.Empty);
        }
    }
}
