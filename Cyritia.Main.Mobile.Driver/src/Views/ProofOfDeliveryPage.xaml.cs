/*
 * Connects the proof-of-delivery form to its view model. The name entry drives the completion
 * menu's search text, the main and sub POD type pickers refresh the save state, and a Skia canvas
 * redraws the captured signature. While the page is shown, it watches Shell navigation. If the
 * view model reports unsaved changes, it cancels back or pop navigation away from the page and
 * sets the view model's message flag instead.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cyritia.Main.Mobile.Driver.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProofOfDeliveryPage : ContentPage
	{
		/// <summary>
		/// Also serves as BindingContext, so the XAML bindings and every handler share this one
		/// view model's state.
		/// </summary>
		private ProofOfDeliveryViewModel _vm;
		public ProofOfDeliveryPage()
		{
			InitializeComponent();
			BindingContext = _vm = new ProofOfDeliveryViewModel();
		}

		public ProofOfDeliveryPage(ProofOfDeliveryViewModel vm)
		{
			InitializeComponent();
			BindingContext = _vm = vm;
		}

		private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
		{
			// Only backward moves are checked: a ".." route, or a pop, pop-to-root or remove.
			// Forward navigation is never cancelled here.
			if (e.Target.Location.OriginalString == ".." 
				|| e.Source == ShellNavigationSource.Pop 
				|| e.Source == ShellNavigationSource.PopToRoot 
				|| e.Source == ShellNavigationSource.Remove)
			{
				// Cancels only when the current route ends with this page, the event can be
				// cancelled, nothing is saved and changes exist.
				if (e.Current.Location.OriginalString.EndsWith("/ProofOfDeliveryPage") && e.CanCancel && (!_vm.Saved && _vm.ChangesMade))
				{
					e.Cancel();
					_vm.ShowMessage = true;
				}
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Paired with the removal in OnDisappearing, so the guard runs only while this page is
			// visible.
			Shell.Current.Navigating += Current_Navigating;

			// Moves focus to the name entry, after a 250 ms wait, only when the completion menu
			// has no search text.
			if (String.IsNullOrWhiteSpace(NamesMenu.SearchText))
			{
				await Task.Delay(250);
				Device.BeginInvokeOnMainThread(() => 
				{   
					NameEntry.Focus();
				});
			}

			canvasView.PaintSurface += CanvasView_PaintSurface;
			canvasView.InvalidateSurface();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			Shell.Current.Navigating -= Current_Navigating;
		}

		void CanvasView_PaintSurface(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
		{
			if (!String.IsNullOrEmpty(_vm.POD_Signature))
			{
				SKCanvas canvas = e.Surface.Canvas;

				canvas.Clear();
				List<SKPath> paths = SignaturePage.ConvertSignatureToPath(_vm.POD_Signature);
				canvas.Scale(0.5f);

				foreach (SKPath path in paths)
				{
                        // Shifts each path before the halved scale applies. For example, a width
                        // of 1000 with NormalCanvasWidth 600 gives an x offset of 1000 - 300 - 100
                        // = 600, which is drawn at 300.
                        path.Transform(SKMatrix.CreateTranslation(e.Info.Width - (_vm.NormalCanvasWidth / 2) - 100, e.Info.Height - 50 - _vm.NormalCanvasHeight / 2));

					canvas.DrawPath(path, SignaturePage.GetPaint());
				}

				canvas.ResetMatrix(); 
			}
		}

		void Picker_SelectedIndexChanged(object sender, EventArgs e)
		{
			_vm.SelectedMainPodTypeChanged(sender, e);
			_vm.OnPropertyChanged("SaveButtonEnabled");

			Device.BeginInvokeOnMainThread(() =>
			{
				// Posted to the main thread, so it runs after the view model has rebuilt
				// SubPodTypes. It is null when that list is empty.
				PickerSubPodType.SelectedItem = _vm.SubPodTypes.FirstOrDefault();
			});
		}

		void PickerSubPodType_SelectedIndexChanged(object sender, EventArgs e)
		{
			_vm.OnPropertyChanged("SaveButtonEnabled");
		}

		void PickerPodType_Tapped(object sender, EventArgs e)
		{
			PodTypePicker.Focus();
		}

		void PickerSubPodType_Tapped(object sender, EventArgs e)
		{
			PickerSubPodType.Focus();
		}

		void NameEntry_Focused(object sender, FocusEventArgs e)
		{
			if (_vm.ReceiverCompletions?.FirstOrDefault()?.MenuItems.Count > 0 && !_vm.UsedCompletion)
			{
				Device.BeginInvokeOnMainThread(() => 
				{
					_vm.ShowCompletions = true;
				});
			}
		}

		async void NameEntry_Unfocused(object sender, FocusEventArgs e)
		{
			await Task.Delay(100);
			Device.BeginInvokeOnMainThread(() => 
			{
				_vm.ShowCompletions = false;
			});
		}

		async void NameEntry_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			_vm.UsedCompletion = false;
			NamesMenu.SearchText = e.NewTextValue;

			// Shows completions again when the text is emptied or gets shorter, as after a
			// deletion.
			if (string.IsNullOrWhiteSpace(e.NewTextValue) 
				|| e.OldTextValue?.Length > e.NewTextValue?.Length)
			{
				await Task.Delay(100);
				Device.BeginInvokeOnMainThread(() =>
				{
					_vm.ShowCompletions = true;
				});
			}
		}

		private void NameEntry_OnCompleted(object sender, EventArgs e)
		{
			if (_vm.SaveButtonEnabled)
			{
				// Run the save command if valid
				_vm.SaveCommand.Execute(null);
			}
		}
	}
}
