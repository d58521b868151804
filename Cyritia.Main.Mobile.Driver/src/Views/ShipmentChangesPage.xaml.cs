#if ANDROID
using AndroidX.AppCompat.Widget;
#endif
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Handlers;
using Cyritia.Main.Mobile.Driver.Extensions;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Renderers;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ShipmentChangesPage : ContentPage
{
	ShipmentChangesViewModel _vm;
	ScrollToHide _sth = new("UpdateBarsVisibility");
	public ShipmentChangesPage()
	{
		InitializeComponent();
		SetCodeTemplates();
		BindingContext = new ShipmentChangesViewModel();
		_vm = (ShipmentChangesViewModel)BindingContext;

		WeakReferenceMessenger.Default.Register<ScrollToRequiredFieldMessage>(this, (r, m) =>
		{
			if (ItemsListView.Children.FirstOrDefault(x => ((Element)x).BindingContext == m.Value) is Element item)
			{
				if (Scroll.ContentSize.Height > Application.Current.MainPage.Height)
				{
					Scroll.ScrollToAsync(item, ScrollToPosition.Center, true);
				}
			}
		});

		WeakReferenceMessenger.Default.Register<UpdateBarsVisibilityMessage>(this, (r, m) => { OnUpdateBarsVisibility(m.Value); });
	}

	public DataTemplate CheckboxOptionTemplate => CreateCheckboxOptionTemplate();

	/// <summary>
	/// The row templates written in code go into the XAML's template selector.
	/// </summary>
	void SetCodeTemplates()
	{
		var selector = (ShipmentChangeTemplateSelector)Resources["ChangeTemplateSelector"];
		selector.StringEntryShipmentChangeTemplate = new DataTemplate(new EntryChangeTemplate().LoadDataTemplate);
		selector.StringEditorShipmentChangeTemplate = new DataTemplate(new ShipmentChangeTemplate().LoadDataTemplate);
		selector.DateShipmentChangeTemplate = new DataTemplate(new DateChangeTemplate().LoadDataTemplate);
		selector.TimeShipmentChangeTemplate = new DataTemplate(new ChangeTemplate().LoadDataTemplate);
		selector.DropDownShipmentChangeTemplate = new DataTemplate(new DropDownChangeTemplate().LoadDataTemplate);
		selector.DropDownAndEntryShipmentChangeTemplate = CreateChangeTemplate();
		selector.DeleteButtonTemplate = new DataTemplate(new DeleteChangeTemplate().LoadDataTemplate);
	}

	void InputBoxTapped(object sender, EventArgs e)
	{
		if (sender is View v)
		{
			Entry entry = v.FindInChildrenHierarchy<Entry>();
			Editor editor = v.FindInChildrenHierarchy<Editor>();
			BorderlessDatePicker datePicker = v.FindInChildrenHierarchy<BorderlessDatePicker>();

			entry?.Focus();
			editor?.Focus();
			datePicker?.Focus();
		}
	}


	void Current_Navigating(object sender, ShellNavigatingEventArgs e)
	{
		if (e.Target.Location.OriginalString == ".." || e.Source == ShellNavigationSource.Pop ||
			e.Source == ShellNavigationSource.PopToRoot || e.Source == ShellNavigationSource.Remove)
		{
			if (e.Current.Location.OriginalString.EndsWith("/" + nameof(ShipmentChangesPage)) && e.CanCancel)
			{
				if (!_vm.Saved && _vm.ChangesMade)
				{
					e.Cancel();
					_vm.ShowUnsavedPopup = true;
				}
				else
				{
					_vm.OnDisappearing();
					_vm.Dispose();
					_vm = null;
				}
			}
		}
	}
	protected override void OnAppearing()
	{
		base.OnAppearing();

		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			Content.Margin = new Thickness(0, 0, 0, -App.TabHeight);
		}

		Shell.Current.Navigating += Current_Navigating;
		Scroll.Scrolled += _sth.OnScroll;

		_vm.OnAppearing();
	}


	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		Shell.Current.Navigating -= Current_Navigating;
		Scroll.Scrolled -= _sth.OnScroll;
	}

	void OnUpdateBarsVisibility(float showFraction)
	{
		double clamped = Math.Max(0.001, Math.Min(0.999, showFraction));
		Dispatcher.Dispatch(() =>
		{
			const double SHIFT_WHEN_HIDDEN = 25;
			double provisionalShowFraction = Math.Max(-1.2, 1 - showFraction);
			double calcTopShift = ((-NavBar.Height) - SHIFT_WHEN_HIDDEN) * provisionalShowFraction;
#if IOS
			if (NavBar.TranslationY != calcTopShift) { NavBar.TranslationY = calcTopShift; }
#else
			if (clamped != NavBar.ScaleY) { NavBar.ScaleY = clamped; }
#endif
		});
	}
	void OnDecimalShipmentChangeValueChanged(object sender, TextChangedEventArgs e)
	{
#if ANDROID
		if (sender is Entry entry)
		{
			EntryHandler entryHandler = entry.Handler as EntryHandler;
			if (entryHandler?.PlatformView is AppCompatEditText editText)
			{
				editText.EmojiCompatEnabled = false;
				editText.SetTextKeepState(entry.Text);
			}
		}
#endif
	}
}
