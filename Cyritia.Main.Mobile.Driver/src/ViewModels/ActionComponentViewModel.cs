/*
 * Refreshes through the base view model, then broadcasts a RefreshActionsMessage on the default
 * weak-reference messenger so that listeners reload their actions. Init only defers to the base.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
	public class ActionComponentViewModel : BaseActionComponentViewModel
	{
		public ActionComponentViewModel()
		{
			WeakReferenceMessenger.Default.Unregister<Messages.RefreshActionsMessage>(this);
		}

		public async override Task Init()
		{
			await base.Init();
		}

		public override void Refresh()
		{
			base.Refresh();
			WeakReferenceMessenger.Default.Send(new Messages.RefreshActionsMessage(true));
		}

		protected virtual void RefreshSelf()
		{
		}
	}
}
