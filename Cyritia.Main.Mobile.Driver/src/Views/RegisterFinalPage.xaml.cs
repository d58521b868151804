/*
 * Loads the page's XAML layout, then binds it to the RegisterFinalPageViewModel passed to the
 * constructor.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class RegisterFinalPage : BaseContentPage
{
    public RegisterFinalPage(RegisterFinalPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
