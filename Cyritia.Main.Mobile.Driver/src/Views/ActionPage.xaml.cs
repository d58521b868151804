/*
 * A MAUI Shell page that uses a new view model as its binding context and copies POD name change
 * messages into the names menu's search text. It holds back navigation that goes back while the
 * view model reports unsaved input, and it releases the view model and child views once navigation
 * lands outside the page. While the page is visible, it answers SMS signature requests by asking
 * for a phone number and composing an SMS with a tracking link built from the first item's order
 * GUID.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views
{
    public partial class ActionPage : ContentPage
    {
        public ActionPageViewModel VM;

        public ActionPage()
        {
            // The view model is assigned before InitializeComponent, so bindings created in XAML
            // resolve against it.
            BindingContext = VM = new ActionPageViewModel();
            InitializeComponent();

            // Unlike the SMS registration, this one is not removed in OnDisappearing, so name
            // updates keep arriving while the page is hidden.
            WeakReferenceMessenger.Default.Register<PODNameChangedMessage>(this, (r, m) =>
            {
                try
                {
                    NamesMenu.SearchText = m.Value;
                    // Raising the change notification after setting the search text makes the
                    // completion list re-read ReceiverCompletions.
                    VM.OnPropertyChanged(nameof(VM.ReceiverCompletions));
                }
                catch (Exception ex)
                {
                    Util.LogError(ex);
                }
            });
        }

        private void Current_Navigated(object sender, Microsoft.Maui.Controls.ShellNavigatedEventArgs e)
        {
            // A route such as "//Main/ActionPage/Details" still contains "/ActionPage", so nothing
            // is released; any route without it triggers teardown.
            if (!e.Current.Location.OriginalString.Contains("/ActionPage")) {
                // Unsubscribing first makes the teardown run only once.
                Shell.Current.Navigated -= Current_Navigated;

                VM?.Dispose();
                VM = null;
                PODView?.Dispose();
                PODView = null;
                CheckFreightbillView?.Dispose();
                CheckFreightbillView = null;
            }
        }

        /// <summary>
        /// Going back from the page with unsaved input is held and the save warning is shown, whose
        /// buttons save or leave.
        /// </summary>
        private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            // Only Pop and PopToRoot are held, and only when the navigation can be cancelled;
            // pushes pass through.
            if (VM?.IsDirty == true && e.CanCancel && e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot)
            {
                e.Cancel();
                VM.WarningMessage = Util.GetLocalized("ShipmentChanges_Text_UnsavedChanges");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            WeakReferenceMessenger.Default.Register<OpenSMSSignaturePromptMessage>(this, async (r, m) =>
            {
                // The dial code only fills the placeholder, for example "+46123456789".
                string countryCode = GetDialCode();
                string result = await DisplayPromptAsync(
                    Util.GetLocalized("SMS_Signature_Prompt_Title"),
                    Util.GetLocalized("SMS_Signature_Prompt_Message"),
                    Util.GetLocalized("Common_Send"),
                    Util.GetLocalized("Common_Cancel"),
                    placeholder: countryCode + "123456789",
                    keyboard: Keyboard.Telephone);

                // A null result means the user cancelled.
                if (result != null)
                {
                    try
                    {
                        var urlStart = VM.Storage.InternetBaseAddress;
                        // Only the first item's shipment is linked; an empty Items list throws
                        // here and reaches the generic catch.
                        var uuid = VM.Items[0].Shipment.SHI_OrderGuid;

                        // Ensure only one '/' between urlStart and "TT/"
                        string url = urlStart + (urlStart.EndsWith('/') ? "" : "/") + $"TT/?keyword={uuid}&showSearch=false";

                        // Send an SMS message
                        var message = new SmsMessage(url, result);
                        // The link is the message body, and the entered number is the recipient.
                        await Sms.ComposeAsync(message);
                    }
                    catch (FeatureNotSupportedException)
                    {
                        await DisplayAlert("Error", "SMS is not supported on this device", "OK");
                    }
                    catch (Exception ex)
                    {
                        // Other error has occurred.
                        await DisplayAlert("Error", "An error occurred: " + ex.Message, "OK");
                    }
                }
            });

            try
            {
                Shell.Current.Navigating += Current_Navigating;
                Shell.Current.Navigated += Current_Navigated;
                VM.OnAppearing();
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Unregistering here stops a second handler from being added on the next OnAppearing.
            WeakReferenceMessenger.Default.Unregister<OpenSMSSignaturePromptMessage>(this);

            Shell.Current.Navigating -= Current_Navigating;
        }

        private string GetDialCode()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The lookup key is the upper-cased three-letter language name, for example "SWE" for
            // a Swedish culture.
            Util.ISOToDialingCode.TryGetValue(culture.ThreeLetterISOLanguageName.ToUpper(), out string countryCode);
            // A failed lookup leaves the value null, which falls back to "+46".
            return countryCode ?? "+46";
        }
    }
}
