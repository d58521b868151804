/*
 * A BottomMenuView subclass whose constructor only loads its XAML-declared content.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

public partial class SelectMenu : BottomMenuView
{
	public SelectMenu()
	{
		InitializeComponent();
	}
}
