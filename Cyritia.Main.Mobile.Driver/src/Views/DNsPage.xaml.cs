/*
 * MAUI page code-behind that loads its XAML layout and binds it to a DNsPageViewModel.
 */
using Microsoft.Maui.Graphics;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.ViewModels.DNsViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class DNsPage : BaseContentPage 
{
    public DNsPage(DNsPageViewModel vm)
	{
		InitializeComponent();

        // Bindings declared in the XAML resolve against this view model.
        BindingContext = vm;
	}
}
