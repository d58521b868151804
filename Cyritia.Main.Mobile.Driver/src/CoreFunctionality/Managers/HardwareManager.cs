/*
 * Exposes device hardware facts and flashlight control as static members shared by the whole app.
 * Device information is built on first read for iOS or Android and cached in a static field.
 * Scanner presence comes either from a stored Bluetooth-scanner setting or from a fixed list of
 * manufacturer names. Flashlight state lives in two static flags, so a light switched off
 * temporarily is turned back on by the next SetFlashlight call.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers
{
    public class HardwareManager
    {
        public static DeviceInformation DeviceInformation
        {
            get
            {
                // Cached after the first build. On a platform other than iOS or Android the field
                // stays null, so every read checks again and returns null.
                if (_deviceInformation == null)
                {
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        _deviceInformation = DeviceInformation.iOS();
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        _deviceInformation = DeviceInformation.Android();
                    }
                }

                return _deviceInformation;
            }
        }

        private static DeviceInformation _deviceInformation;

        public static bool HasScanner
        {
            get
            {
                if (StorageManager.Instance.UseBTScanner)
                {
                    return true;
                }
                else
                {
                    // Compared in lower case, so "Zebra Technologies" and "ZEBRA TECHNOLOGIES"
                    // both match. A null manufacturer gives null, matches nothing and reaches
                    // return false.
                    var manufacturer = DeviceInfo.Manufacturer?.ToLower();
                    if (manufacturer == "zebra technologies" ||
                        manufacturer == "honeywell" ||
                        manufacturer == "panasonic" ||
                        manufacturer == "handheld" ||
                        manufacturer == "datalogic" ||
                        manufacturer == "newland"
                        )
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool IsPanasonic => DeviceInfo.Manufacturer?.ToLower() == "panasonic";

        public static bool FlashlightOn { get; private set; }
        public static bool ShouldRestoreState { get; private set; }

        public static async Task SetFlashlight(bool on, bool isTemp = false)
        {
            try
            {
                // A pending restore turns the light on whatever the on argument is. For example,
                // SetFlashlight(false, true) on a lit flashlight followed by SetFlashlight(false)
                // lights it again.
                if (ShouldRestoreState || (on && !FlashlightOn))
                {
                    // Both flags change only after the awaited call returns. A thrown exception
                    // leaves them untouched and is swallowed by the catches below.
                    await Flashlight.TurnOnAsync();
                    FlashlightOn = true;
                    ShouldRestoreState = false;
                }
                else if (!on && FlashlightOn)
                {
                    await Flashlight.TurnOffAsync();
                    // Evaluated before FlashlightOn is cleared. Since this branch runs only while
                    // the light is on, it ends up equal to isTemp.
                    ShouldRestoreState = FlashlightOn && isTemp;
                    FlashlightOn = false;
                }
            }
            // Not supported on device
            catch (FeatureNotSupportedException)
            {
            }
            // Missing permissions
            catch (PermissionException)
            {
            }
            // Unable to turn on/off Flashlight
            catch (Exception)
            {
            }
        }
    }
}
