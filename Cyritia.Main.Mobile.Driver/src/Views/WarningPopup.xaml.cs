/*
 * Code-behind for a bottom popup whose XAML layout is compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WarningPopup : BottomPopup
{
    public WarningPopup()
    {
        // Loads the layout declared in the paired XAML file.
        InitializeComponent();
    }
}
