/*
 * Makes a Picker borderless on the platform side by copying its Padding onto the native view and
 * removing the native view's background once the handler connects.
 */
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Cyritia.Main.Mobile.Driver.Controls;

namespace Cyritia.Main.Mobile.Driver.Handlers
{
    public class BorderlessPickerHandler : PickerHandler
    {
        protected override void ConnectHandler(MauiPicker platformView)
        {
            base.ConnectHandler(platformView);

            if ((VirtualView as BorderlessPicker) is BorderlessPicker control)
            {
                // Padding components are doubles cast to int, so a value such as 8.7 becomes 8.
                platformView.SetPadding((int)control.Padding.Left, (int)control.Padding.Top, (int)control.Padding.Right, (int)control.Padding.Bottom);
                platformView.Background = null;
            }
        }
    }
}
