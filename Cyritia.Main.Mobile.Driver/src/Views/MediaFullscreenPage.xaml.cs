/*
 * Displays one attachment on a modal fullscreen page, shares its file from a URL when the image is
 * tapped, and closes by popping the modal.
 */
using System;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.SyncData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cyritia.Main.Mobile.Driver.Views
{
	/// <summary>
	/// Class which holds the fullscreen media which is a page that holds a attachment in fullscreen
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MediaFullscreenPage : ContentPage
	{
		public static readonly BindableProperty AttachmentProperty =
			BindableProperty.Create(nameof(Attachment), typeof(Attachment), typeof(MediaFullscreenPage), null, BindingMode.OneWay);

		public Attachment Attachment
		{
			get => (Attachment)GetValue(AttachmentProperty);
			set => SetValue(AttachmentProperty, value);
		}

		/// <summary>
		/// Pops whatever modal page is on top of the current Shell's navigation stack, so it
		/// assumes this page was pushed modally.
		/// </summary>
		public Command Close { get; } = new Command(async () =>
		{
			// Close fullscreen view
			await Shell.Current.Navigation.PopModalAsync();
		});

		public MediaFullscreenPage(Attachment attachment)
		{
			InitializeComponent();
			// The attachment becomes the XAML binding context and is also stored in the bindable
			// property that OnImageTapped reads.
			BindingContext = Attachment = attachment;
		}

		private async void OnImageTapped(object sender, EventArgs e)
		{
			// Perform share
			await ShareManager.FileFromUrl(Util.GetShipmentAttachmentUrl(Attachment), Attachment.FileName);
		}
	}
}
