/*
 * Platform effect that, once attached, sets the native control's background tint to a single
 * transparent colour, so no tint shows on the control's background. The resolution group and
 * export names must match the shared CyritiaPlainEntryEffect name, or Forms cannot find the
 * effect.
 */
using System;
using Android.Content.Res;
using Android.Text;
using Android.Text.Method;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Droid;
using Cyritia.Main.Mobile.Driver.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ResolutionGroupName(CyritiaPlainEntryEffect.EffectResolutionName)]
[assembly: ExportEffect(typeof(AndroidPlainEntryEffect), CyritiaPlainEntryEffect.EffectResolutionName)]

namespace Cyritia.Main.Mobile.Driver.Droid
{
    public class AndroidPlainEntryEffect : PlatformEffect
    {

        protected override void OnAttached()
        {
            try
            {
                // Control is null when the element has no native control, and nothing is changed
                // in that case.
                if (Control != null)
                {
                    Color clr = Color.Transparent;
                    
                    Control.BackgroundTintList = ColorStateList.ValueOf(clr);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a styling failure does not stop the element
                // from rendering.
                Util.LogError(e);
            }
        }


        /// <summary>
        /// Nothing is restored on detach, so the transparent tint stays on the control.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
