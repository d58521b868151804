/*
 * Code-behind for a Border subclass whose constructor builds its content from the paired XAML
 * markup.
 */
namespace Cyritia.Main.Mobile.Driver.Views;

public partial class Separator : Border
{
	public Separator()
	{
		InitializeComponent();
	}
}
