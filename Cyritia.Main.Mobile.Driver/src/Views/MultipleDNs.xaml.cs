/*
 * Loads the MultipleDNs XAML layout and makes the given AddMultipleViewModel its binding source.
 */
using NativeMedia;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.ViewModels.AddDNsViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class MultipleDNs : BaseContentPage
{
    public MultipleDNs(AddMultipleViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}
}
