/*
 * Code-behind for a bottom popup whose layout comes from its compiled XAML.
 */
using System.CodeDom.Compiler;

namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PacAlertPopup : BottomPopup
{
	public PacAlertPopup()
	{
		// Builds the XAML-defined controls before anything can use them.
		InitializeComponent();
	}
}
