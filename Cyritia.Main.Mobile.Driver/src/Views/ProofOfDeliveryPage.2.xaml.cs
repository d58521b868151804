/*
 * Part of the proof-of-delivery page that shows completions by setting a flag on its view model.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;
using Xamarin.Forms;

namespace Cyritia.Main.Mobile.Driver.Views
{
    public partial class ProofOfDeliveryPage : ContentPage
    {
        private void ShowCompletions()
        {
            _vm.ShowCompletions = true;
        }
    }
}
