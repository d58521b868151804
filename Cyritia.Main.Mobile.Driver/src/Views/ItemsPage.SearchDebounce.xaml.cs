/*
 * Debounces search input: each text change cancels the previous pending wait, starts a new
 * 0.35-second delay, and only a wait that is not cancelled runs the view model's search, so typing
 * "a" then "b" within 0.35 seconds searches once.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ItemsPage : ContentPage
{
	private async void OnSearchTextChanged(object? sender, TextChangedEventArgs e)
	{
		if (e.NewTextValue == e.OldTextValue || _viewModel?.SearchText == _viewModel?.SearchDidRunForText)
			return;

		try
		{
			// The previous source may already be disposed by its handler's using block.
			_searchDelayTokenSource?.Cancel();
		}
		catch (ObjectDisposedException)
		{
		}

		using (_searchDelayTokenSource = new CancellationTokenSource())
		{
			try
			{
				// Buttons pop in only when the box goes from empty to non-empty.
				if (e.OldTextValue == "" && e.NewTextValue != "")
				{
					AddSearchButton.Scale = 0;
					ClearSearchButton.Scale = 0;
					_ = AddSearchButton.ScaleTo(1, 117, Easing.CubicInOut);
					await Task.Delay(50);
					_ = ClearSearchButton.ScaleTo(1, 200, Easing.SpringOut);
				}

				// A newer keystroke cancels this wait; the swallowed exception skips the search.
				await Task.Delay(TimeSpan.FromSeconds(0.35), _searchDelayTokenSource.Token);
				await _viewModel.OnSearch(e.NewTextValue, true);
			}
			catch (TaskCanceledException)
			{
			}
		}
	}
}
