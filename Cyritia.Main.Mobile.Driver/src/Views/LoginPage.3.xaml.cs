/*
 * Handles login-related messages by fading the disclaimer, re-running page setup, retrying login
 * or playing the completion animations, and paints the page's green gradient background.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class LoginPage : ContentPage
{
	private async void OnLoginAboutToComplete(object recipient, Cyritia.Main.Mobile.Driver.Messages.LoginAboutToCompleteMessage message)
	{
		await RunLoginAnimationsAndFinish();
	}

	private async void OnLoginFailed(object recipient, Cyritia.Main.Mobile.Driver.Messages.LoginFailedMessage message)
	{
		await SetupLoginViewsOrAutoLogin(allowRetry: true, fromLoginFailService: true);
	}

	private void OnClosingSettings(object recipient, Cyritia.Main.Mobile.Driver.Messages.ClosingSettingsMessage message)
	{
		// Reuses the page's appearing logic so setup runs again after settings close.
		OnAppearing();
	}

	private async void OnHideDisclaimer(object recipient, Cyritia.Main.Mobile.Driver.Messages.HideDisclaimerMessage message)
	{
		await Disclaimer.FadeTo(0.0, 100u, Easing.Linear);
		// The flag is the inverse of the message value.
		_showDisclaimer = !message.Value;
	}

	private void SetBackgroundGradient(double x)
	{
		GradientStopCollection gradientStopCollection = new GradientStopCollection();
		gradientStopCollection.Add(new GradientStop(global::Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Green1, 0f));
		gradientStopCollection.Add(new GradientStop(global::Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.CyritiaColors.Green, (float)x));
		// With x = 0 the gradient runs from (0.4, 1) to (0.6, 0); with x = 1 it runs from (0.2, 1)
		// to about (0.767, 0).
		base.Background = new LinearGradientBrush(gradientStopCollection, new Point(0.4 - x / 5.0, 1.0), new Point(0.6 + x / 6.0, 0.0));
	}
}
