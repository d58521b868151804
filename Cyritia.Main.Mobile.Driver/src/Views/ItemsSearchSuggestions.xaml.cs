/*
 * Grid that loads its XAML layout and, on iOS only, sets the bottom margin its keyboard view uses
 * when closed.
 */
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ItemsSearchSuggestions : Grid
{    public ItemsSearchSuggestions() {
    	InitializeComponent();

		if(DeviceInfo.Platform == DevicePlatform.iOS) {
			// The margin is tab height plus the stored bottom inset; for example, 50 and 34 give
			// 84.
			KeyboardView.MarginWhenClosed = new Thickness(0, 0, 0, App.TabHeight + StorageManager.Instance.BottomInset);
		}
	}
}
