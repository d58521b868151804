/*
 * Code-behind for the active scan page. The constructor builds an ActiveScanViewModel from two
 * page controls and the shared DataSetLib.gInstance, makes it the binding context, and then ties
 * buttons, labels, lists and popups to that view model's commands and menu properties. The view
 * model must exist before any binding is made, since every binding names it as its Source.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Models;
using Microsoft.Maui;

using Cyritia.Main.Mobile.Driver.Interfaces;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ActiveScanPage : ContentPage, IDisposable
{
	public ActiveScanPage()
	{
		// This must run first so that PackageGrid, form and the named controls below exist when
		// they are passed to the view model or given bindings.
		InitializeComponent();

		BindingContext = new ActiveScanViewModel(PackageGrid, form, DataSetLib.gInstance); ;

		// Each binding sets Source to the view model directly, so it resolves against the view
		// model even if a control's own BindingContext differs. Command bindings are one-way
		// because the page only reads them.
		this.btHandleRequiredActions.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "HandleRequiredActionsCommand", Mode = BindingMode.OneWay });
		this.btPrintAssignmentList.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "PrintAssignmentListCommand", Mode = BindingMode.OneWay });

		// Menu, PackageMenu and MissingPackagesMenu each drive one popup through dotted paths: its
		// item list, open state and close command, and for the first two a subtitle.
		this.laSubTitle.SetBinding(Label.TextProperty, new Binding { Source = this.BindingContext, Path = "Menu.SubTitle" });
		this.lbItems.SetBinding(ItemsView.ItemsSourceProperty, new Binding { Source = this.BindingContext, Path = "Menu.Items", Mode = BindingMode.OneWay });
		this.pPopup.SetBinding(Popup.IsOpenProperty, new Binding { Source = this.BindingContext, Path = "Menu.IsOpen", Mode = BindingMode.TwoWay }); // Two way is important here, can be changed by external commands
		this.btClose.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "Menu.CloseCommand", Mode = BindingMode.OneWay });

		this.laPackageSubTitle.SetBinding(Label.TextProperty, new Binding { Source = this.BindingContext, Path = "PackageMenu.SubTitle" });
		this.lbPackageItems.SetBinding(ItemsView.ItemsSourceProperty, new Binding { Source = this.BindingContext, Path = "PackageMenu.Items", Mode = BindingMode.OneWay });
		this.pPackagePopup.SetBinding(Popup.IsOpenProperty, new Binding { Source = this.BindingContext, Path = "PackageMenu.IsOpen", Mode = BindingMode.TwoWay }); // Two way is important here, can be changed by external commands
		this.btPackageClose.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "PackageMenu.Close", Mode = BindingMode.OneWay });

		this.pMissingPackagesPopup.SetBinding(Popup.IsOpenProperty, new Binding { Source = this.BindingContext, Path = "MissingPackagesMenu.IsOpen", Mode = BindingMode.TwoWay }); // Two way is important here, can be changed by external commands
		this.lbMissingPackagesItems.SetBinding(ItemsView.ItemsSourceProperty, new Binding { Source = this.BindingContext, Path = "MissingPackagesMenu.Items", Mode = BindingMode.OneWay });
		this.btMissingPackagesClose.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "MissingPackagesMenu.Close", Mode = BindingMode.OneWay });

		// The load-carrier popup binds to flat view-model properties rather than a menu object.
		// Its toggle and close buttons share one command, so closing the popup goes through the
		// toggle.
		this.laLoadCarrierInUseSubTitle.SetBinding(Label.TextProperty, new Binding { Source = this.BindingContext, Path = "LoadCarrierInUseTitle" });
		this.pLoadCarrierInUsePopup.SetBinding(Popup.IsOpenProperty, new Binding { Source = this.BindingContext, Path = "LoadCarrierInUseMenuOpen", Mode = BindingMode.TwoWay });
		this.btLoadCarrierInUseToggleMenu.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "OnToggleLoadCarrierInUseMenuu", Mode = BindingMode.OneWay });
		this.btnReset.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "OnResetLoadCarrier", Mode = BindingMode.OneWay });
		this.btLoadCarrierInUseCloseMenu.SetBinding(Button.CommandProperty, new Binding { Source = this.BindingContext, Path = "OnToggleLoadCarrierInUseMenuu", Mode = BindingMode.OneWay });
	}

	void OnPickerNumberChanged(object sender, EventArgs args)
	{
	}
}
