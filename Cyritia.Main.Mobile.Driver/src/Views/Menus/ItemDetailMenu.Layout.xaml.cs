/*
 * Builds the item-detail bottom menu in code, binding each row to view-model flags; a row with
 * several buttons shows when any of their flags is true.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.MarkupExtensions;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using System;
using System.ComponentModel;
using Microsoft.Maui.Layouts;
using static Cyritia.Main.Mobile.Driver.Models.ImageAttachment;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

public partial class ItemDetailMenu : BottomMenuView, IDisposable {

	/// <summary>
	/// Unlike the other buttons, this one is kept as a field and added to the status row without
	/// bindings.
	/// </summary>
	private PhoneEmailButton PodEmailButton;
	private List<string> CustomerEmails;

	private void InitializeComponent() {
		this.SetBinding(CloseCommandProperty, new Binding("ToggleMenu"));
		this.SetValue(ExtraTabSpaceProperty, true);
		this.SetBinding(IsOpenProperty, new Binding("MenuOpen"));
		this.SetValue(IsModalProperty, true);


		//Changes Component
		MenuListView ChangesMenu = new() {
			Orientation = FlexDirection.Row
		};
		MultiBinding ChangesMultiBinding = new() {
			Converter = (IMultiValueConverter)Application.Current.Resources["AnyTrue"]
		};

		ChangesMultiBinding.Bindings.Add(new Binding("ChangeShipmentEnabled"));
		ChangesMultiBinding.Bindings.Add(new Binding("PackageEnabled"));
		ChangesMenu.SetBinding(MenuListView.IsVisibleProperty, ChangesMultiBinding);

		MenuItemView ChangesButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "ItemDetails_Btn_Changes"
			}).ProvideValue(null)
		};
		ChangesButton.SetBinding(MenuItemView.CommandProperty, new Binding("ChangesCommand"));
		ChangesButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("ChangeShipmentEnabled"));
		ChangesButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		ChangesMenu.MenuItems.Add(ChangesButton);

		MenuItemView PackageButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "SHI_Btn_Packages"
			}).ProvideValue(null)
		};
		PackageButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenPackageMenu"));
		PackageButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("PackageEnabled"));
		PackageButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		ChangesMenu.MenuItems.Add(PackageButton);


		MenuLists.Add(ChangesMenu);


		//Price Items Component
		MenuListView SendShipmentMenu = new() {
			Orientation = FlexDirection.Row
		};
		MultiBinding SendShipmentMultiBinding = new() {
			Converter = (IMultiValueConverter)Application.Current.Resources["AnyTrue"]
		};

		SendShipmentMultiBinding.Bindings.Add(new Binding("PriceItemEnabled"));
		SendShipmentMultiBinding.Bindings.Add(new Binding("AddServiceEnabled"));
		SendShipmentMenu.SetBinding(MenuListView.IsVisibleProperty, SendShipmentMultiBinding);

		MenuItemView PriceItemButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "SHI_Btn_PriceItems"
			}).ProvideValue(null)
		};
		PriceItemButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenPriceItemMenu"));
		PriceItemButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("PriceItemEnabled"));
		PriceItemButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		SendShipmentMenu.MenuItems.Add(PriceItemButton);

		MenuItemView AddServiceButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "SHI_Btn_AddService"
			}).ProvideValue(null)
		};
		AddServiceButton.SetBinding(MenuItemView.CommandProperty, new Binding("CreateAddService"));
		AddServiceButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("AddServiceEnabled"));
		AddServiceButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		SendShipmentMenu.MenuItems.Add(AddServiceButton);


		MenuLists.Add(SendShipmentMenu);


		//Deviations Menu
		MenuListView SegregationMenu = new() {
			Orientation = FlexDirection.Row
		};
		MultiBinding SegregationMultiBinding = new() {
			Converter = (IMultiValueConverter)Application.Current.Resources["AnyTrue"]
		};

		SegregationMultiBinding.Bindings.Add(new Binding("DamageEnabled"));
		SegregationMultiBinding.Bindings.Add(new Binding("LooseItemEnabled"));
		SegregationMenu.SetBinding(MenuListView.IsVisibleProperty, SegregationMultiBinding);

		MenuItemView DeviationsButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "SHI_Btn_Deviations"
			}).ProvideValue(null)
		};
		DeviationsButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenDamageMenu"));
		DeviationsButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("DamageEnabled"));
		DeviationsButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		SegregationMenu.MenuItems.Add(DeviationsButton);


		MenuItemView LooseItemsButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "SHI_Btn_LooseItems"
			}).ProvideValue(null)
		};
		LooseItemsButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenLooseItemMenu"));
		LooseItemsButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("LooseItemEnabled"));
		LooseItemsButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		SegregationMenu.MenuItems.Add(LooseItemsButton);


		MenuLists.Add(SegregationMenu);


		//Consigned Item Menu
		MenuListView ConsignedItemMenu = new();

		ConsignedItemMenu.SetBinding(MenuListView.IsVisibleProperty, new Binding("ShowConsignedItemsButton"));

		MenuItemView ConsignedItemButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "ItemDetails_Btn_ChildShipments"
			}).ProvideValue(null)
		};
		ConsignedItemButton.SetBinding(MenuItemView.CommandProperty, new Binding("ChildShipmentsCommand"));
		ConsignedItemButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("ShowConsignedItemsButton"));
		ConsignedItemButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		ConsignedItemMenu.MenuItems.Add(ConsignedItemButton);


		MenuLists.Add(ConsignedItemMenu);


		//Take Photo Menu
		MenuListView TakePhotoMenu = new();

		TakePhotoMenu.SetBinding(MenuListView.IsVisibleProperty, new Binding("AddImageVisible"));

		AttachImageButtons TakePhotoButton = new() {
			Kind = Kind.Shipment
		};

		TakePhotoButton.SetBinding(AttachImageButtons.ItemIdProperty, new Binding("Item.Id"));
		TakePhotoButton.SetBinding(AttachImageButtons.OnOpenCommandProperty, new Binding("ToggleMenu"));
		TakePhotoButton.SetBinding(AttachImageButtons.OnFinishedCommandProperty, new Binding("ImageSaved"));
		TakePhotoButton.SetBinding(AttachImageButtons.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		TakePhotoMenu.MenuItems.Add(TakePhotoButton);


		MenuLists.Add(TakePhotoMenu);


		//Show Menu
		MenuListView OtherActionsMenu = new() {
			Title = ((IMarkupExtension<string>)new GetTerm {
				Tag = "Common_Show"
			}).ProvideValue(null),
			Orientation = FlexDirection.Row,
		};

		OtherActionsMenu.SetBinding(MenuListView.IsVisibleProperty, new Binding("PrintPermission"));


		MenuItemView PrintFreightBillButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "SHI_FreightBill"
			}).ProvideValue(null)
		};
		PrintFreightBillButton.SetBinding(MenuItemView.CommandProperty, new Binding("DisplayForPrint"));
		PrintFreightBillButton.SetBinding(MenuItemView.CommandParameterProperty, new Binding("False"));
		PrintFreightBillButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		OtherActionsMenu.MenuItems.Add(PrintFreightBillButton);


		MenuItemView PrintPackageLabelsButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "ItemDetails_Text_PackageLabels"
			}).ProvideValue(null)
		};
		PrintPackageLabelsButton.SetBinding(MenuItemView.CommandProperty, new Binding("DisplayForPrint"));
		PrintPackageLabelsButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("ShowPrintPackageLabels"));
		PrintPackageLabelsButton.SetBinding(MenuItemView.CommandParameterProperty, new Binding("True"));
		PrintPackageLabelsButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		OtherActionsMenu.MenuItems.Add(PrintPackageLabelsButton);


		MenuLists.Add(OtherActionsMenu);

		//Shipment Actions Menu
		MenuListView ShipmentMenu = new() {
			Orientation = FlexDirection.Row,
			Title = ((IMarkupExtension<string>)new GetTerm {
				Tag = "Common_Actions"
			}).ProvideValue(null)
		};
		MultiBinding ShipmentMultiBinding = new() {
			Converter = (IMultiValueConverter)Application.Current.Resources["AnyTrue"]
		};

		ShipmentMultiBinding.Bindings.Add(new Binding("RejectPermission"));
		ShipmentMultiBinding.Bindings.Add(new Binding("GiveAwayPermission"));
		ShipmentMenu.SetBinding(MenuListView.IsVisibleProperty, ShipmentMultiBinding);

		MenuItemView RejectButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "Common_Reject"
			}).ProvideValue(null)
		};
		RejectButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenRejectShipmentMenuCommand"));
		RejectButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("RejectPermission"));
		ShipmentMenu.MenuItems.Add(RejectButton);

		MenuItemView TransferButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "Common_TransferShipment"
			}).ProvideValue(null)
		};
		TransferButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenTransferCommand"));
		TransferButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("GiveAwayPermission"));
		ShipmentMenu.MenuItems.Add(TransferButton);


		MenuLists.Add(ShipmentMenu);


		//Leave
		MenuListView LeaveAtMenu = new();
		MultiBinding LeaveAtMultiBinding = new() {
			Converter = (IMultiValueConverter)Application.Current.Resources["AnyTrue"]
		};

		LeaveAtMultiBinding.Bindings.Add(new Binding("LeaveAtTerminalPermission"));
		LeaveAtMenu.SetBinding(MenuListView.IsVisibleProperty, LeaveAtMultiBinding);

		MenuItemView LeaveAtButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "Common_LeaveAtTerminal"
			}).ProvideValue(null)
		};
		LeaveAtButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenLeaveAtTerminalCommand"));
		LeaveAtButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("LeaveAtTerminalPermission"));
		LeaveAtButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		LeaveAtMenu.MenuItems.Add(LeaveAtButton);


		MenuLists.Add(LeaveAtMenu);


		MenuListView StatusMenu = new() {
			Orientation = FlexDirection.Row
		};
		MultiBinding StatusMultiBinding = new() {
			Converter = (IMultiValueConverter)Application.Current.Resources["AnyTrue"]
		};

		StatusMultiBinding.Bindings.Add(new Binding("PickStatusPermission"));
		StatusMultiBinding.Bindings.Add(new Binding("ProofOfDeliveryPermission"));
		StatusMenu.SetBinding(MenuListView.IsVisibleProperty, StatusMultiBinding);

		MenuItemView ChangeStatusButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "SHI_Btn_ChangeStatus"
			}).ProvideValue(null)
		};
		ChangeStatusButton.SetBinding(MenuItemView.CommandProperty, new Binding("OpenSelectStatusCommand"));
		ChangeStatusButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("PickStatusPermission"));
		StatusMenu.MenuItems.Add(ChangeStatusButton);


		MenuItemView AddPODButton = new() {
			PrimaryText = ((IMarkupExtension<string>)new GetTerm {
				Tag = "ItemDetails_Btn_AddPOD"
			}).ProvideValue(null)
		};
		AddPODButton.SetBinding(MenuItemView.CommandProperty, new Binding("AddPODCommand"));
		AddPODButton.SetBinding(MenuItemView.IsVisibleProperty, new Binding("ProofOfDeliveryPermission"));
		AddPODButton.SetBinding(MenuItemView.IsEnabledProperty, new Binding("IsNotRevokedAndAccepted"));
		StatusMenu.MenuItems.Add(AddPODButton);

		PodEmailButton = new PhoneEmailButton();
		StatusMenu.MenuItems.Add(PodEmailButton);


		MenuLists.Add(StatusMenu);
	}
}
