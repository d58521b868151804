/*
 * Handles two messages for the settings page: on Android only, it scrolls the camera view into
 * sight shortly after a scan is shown, and it takes focus off the server entry.
 */
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.Messages;
using System;
using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.Views
{
	public partial class AppSettingsPage : ContentPage
	{
		private async void OnShowingScanMessage(object r, ShowingScanMessage m)
		{
			if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
			{
				await Task.Delay(250);
				// Scroll failures are swallowed here, because an exception escaping this async
				// void handler would not return to any caller.
				try
				{
					await ScrollView.ScrollToAsync(CameraViewView, ScrollToPosition.MakeVisible, true);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnUnfocusServerEntryMessage(object r, UnfocusServerEntryMessage m)
		{
			ServerEntry.Unfocus();
		}
	}
}
