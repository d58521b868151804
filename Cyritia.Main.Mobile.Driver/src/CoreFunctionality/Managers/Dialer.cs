/*
 * Opens the platform phone dialer with the given number only when it is not blank and the device
 * reports dialer support, logging any exception instead of letting it propagate.
 */
using System;
using Microsoft.Maui.ApplicationModel.Communication;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers
{
    public class Dialer
    {
        public static void MakeCall(string phoneNr)
        {
            if (string.IsNullOrWhiteSpace(phoneNr))
            {
                return;
            }

            try
            {
                if (PhoneDialer.Default.IsSupported)
                    PhoneDialer.Open(phoneNr);
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
            }
        }
    }
}
