/*
 * MAUI page code-behind whose XAML markup is compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ItemsPage : ContentPage
{
    public ItemsPage()
    {
        // Creates the controls declared in XAML, so it must run before any of them are used.
        InitializeComponent();
    }

}
