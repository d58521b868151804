/*
 * Loads the action buttons layout, then creates one view model and assigns that instance to
 * BindingContext, VM and ABVM.
 */
namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ActionButtons : ActionComponent
{
	public ViewModels.ActionButtonsViewModel ABVM { get; set; }

	public ActionButtons()
	{
		InitializeComponent();

		BindingContext = VM = ABVM = new ViewModels.ActionButtonsViewModel();
	}
}
