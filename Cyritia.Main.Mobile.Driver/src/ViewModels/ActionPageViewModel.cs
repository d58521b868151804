/*
 * View model for the page that records actions on one or more items, such as a delivery or a
 * pickup. Shell query parameters fill the item ids, the mode and the new-status flags. On the
 * first OnAppearing the page loads the items, then broadcasts the mode, the items, itself and the
 * set status flags to its action components over the default messenger. Components report back
 * with LoadedActionComponentMessage, and messages from them open or close the popups: POD name
 * completions, the delay reason picker, the early pickup warning and the smart lock prompts.
 * Saving navigates back once or twice and then announces completion with the item list.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MvvmHelpers;
using Newtonsoft.Json;
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using System;
using System.Windows.Input;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
	[QueryProperty("ModeStr", "ModeStr")]
	[QueryProperty("ItemId", "ItemId")]
	[QueryProperty("ItemIdJsonList", "ItemIdJsonList")]
	[QueryProperty("ExtraBackNav", "ExtraBackNav")]
	[QueryProperty("POT_Id", "POT_Id")]
	[QueryProperty("NewStatusIsPickup", "NewStatusIsPickup")]
	[QueryProperty("NewStatusIsDelivery", "NewStatusIsDelivery")]
	[QueryProperty("NewStatusOrder", "NewStatusOrder")]
	[QueryProperty("NewStatusSHSPod", "NewStatusSHSPod")]
	[QueryProperty("NewStatusSHSChanges", "NewStatusSHSChanges")]
	public class ActionPageViewModel : BaseActionComponentViewModel
	{
		/// <summary>
		/// The two scan modes make the page modal (see Mode).
		/// </summary>
		public enum PageMode
		{
			Delivery = 0,
			Pickup = 1,
			ScanDelivery = 2,
			ScanPickup = 3,
			None = 4
		}

		private List<string> _itemIds;
		private int _POT_Id;
		private string _modeStr;
		private PageMode? _mode;
		private bool _isModal;
		private bool _newStatusIsPickup;
		private bool _newStatusIsDelivery;
		private int _newStatusOrder;
		private bool _newStatusSHSPod;
		private bool _newStatusSHSChanges;
		private bool _showCompletions;
		private bool _earlyPickupWarningVisible;
		private string _earlyPickupWarningText;
		private bool _smartLockInstallVisible;
		private bool _smartLockAppNeededVisible;
		private bool _delayPickerMenuOpen;

		// Only relevant for delivery
		public bool ExtraBackNav { get; set; }

		/// <summary>
		/// Write-only. It expects a JSON array of strings, e.g. ["A","B"] gives two ItemIds, and it
		/// is ignored once Items are loaded.
		/// </summary>
		public string ItemIdJsonList { set { if (!string.IsNullOrWhiteSpace(value) && !Items.Any()) { ItemIds = JsonConvert.DeserializeObject<List<string>>(value); } } }

		public string ItemId
		{
			// First id only, or null while ItemIds is unset.
			get => ItemIds?[0];
			set
			{
				// Blank ids, and ids that arrive after Items are loaded, leave ItemIds unchanged.
				if (!string.IsNullOrWhiteSpace(value) && !Items.Any())
				{
					ItemIds = new List<string> { value };
				}
			}
		}

		public List<string> ItemIds
		{
			get => _itemIds;
			set => SetProperty(ref _itemIds, value);
		}

		// Only relevant for pickup
		public int POT_Id
		{
			get => _POT_Id;
			set => SetProperty(ref _POT_Id, value);
		}

		/// <summary>
		/// When parsing fails, TryParse leaves mode at default(PageMode), so an unknown string such
		/// as "Foo" sets Mode to Delivery (0).
		/// </summary>
		public string ModeStr { get => _modeStr; set => SetProperty(ref _modeStr, value, () => { Enum.TryParse<PageMode>(value, out var mode); Mode = mode; }); }

		public PageMode? Mode
		{
			get => _mode;
			set
			{
				// This setter only turns IsModal on. Going from ScanPickup to Pickup leaves
				// IsModal true.
				SetProperty(ref _mode, value, () =>
				{
					if (value == PageMode.ScanDelivery || value == PageMode.ScanPickup)
						IsModal = true;
				});
			}
		}

		public bool IsModal { get => _isModal; set => SetProperty(ref _isModal, value); }

		public bool NewStatusIsPickup { get => _newStatusIsPickup; set => SetProperty(ref _newStatusIsPickup, value); }

		public bool NewStatusIsDelivery { get => _newStatusIsDelivery; set => SetProperty(ref _newStatusIsDelivery, value); }

		public int NewStatusOrder
		{
			get => _newStatusOrder;
			set => SetProperty(ref _newStatusOrder, value);
		}

		public bool NewStatusSHSPod
		{
			get => _newStatusSHSPod;
			set => SetProperty(ref _newStatusSHSPod, value);
		}

		public bool NewStatusSHSChanges
		{
			get => _newStatusSHSChanges;
			set => SetProperty(ref _newStatusSHSChanges, value);
		}

		public bool ShowCompletions { get => _showCompletions; set => SetProperty(ref _showCompletions, value); }

		public bool EarlyPickupWarningVisible { get => _earlyPickupWarningVisible; set => SetProperty(ref _earlyPickupWarningVisible, value); }

		public string EarlyPickupWarningText { get => _earlyPickupWarningText; set => SetProperty(ref _earlyPickupWarningText, value); }

		public bool SmartLockInstallVisible { get => _smartLockInstallVisible; set => SetProperty(ref _smartLockInstallVisible, value); }

		public bool SmartLockAppNeededVisible { get => _smartLockAppNeededVisible; set => SetProperty(ref _smartLockAppNeededVisible, value); }

		/// <summary>
		/// Rebuilt on every read from the POD suggestion names of all items' shipments: trimmed,
		/// deduplicated and sorted, so " Ann", "Ann " and "Bob" give "Ann" and "Bob". Each entry
		/// runs SelectName with its name.
		/// </summary>
		public List<MenuListModel> ReceiverCompletions =>
			new List<MenuListModel>
			{
				new MenuListModel
				{
					MenuItems = new System.Collections.ObjectModel.ObservableCollection<MenuItemModel>(
						Items
							.SelectMany(item => item.Shipment.ShipmentPodSuggestion.ObjectItems)
							.Select(sps => sps.SPS_Name.Trim())
							.Distinct()
							.OrderBy(name => name)
							.Select(name => new MenuItemModel { PrimaryText = name, Command = SelectName, CommandParameter = name })
							.ToList<MenuItemModel>())
				}
			};

		/// <summary>
		/// Hides the completion list and passes the chosen name on through SendPODNameMessage.
		/// </summary>
		public ICommand SelectName => new Command<string>(s => { ShowCompletions = false; WeakReferenceMessenger.Default.Send(new SendPODNameMessage(s)); });

		public ICommand HideCompletions => new Command(() => { ShowCompletions = false; });

		public ICommand HideSmartLockInstall => new Command(() => { SmartLockInstallVisible = false; });

		public ICommand HideSmartLockAppNeeded => new Command(() => { SmartLockAppNeededVisible = false; });

		public ICommand InstallSmartLockApp => new Command(() => { WeakReferenceMessenger.Default.Send(new InstallSmartLockAppMessage(true)); });

		/// <summary>
		/// Lists only reasons that are both active and available on mobile devices. Picking one
		/// sends its id and then forces the picker closed with ToggleDelayPicker(false).
		/// </summary>
		public List<MenuListModel> DelayReasons => new List<MenuListModel> { new MenuListModel {
			 MenuItems = new System.Collections.ObjectModel.ObservableCollection<MenuItemModel>(
				Storage.DataContainer.TimeFailureReasons
					.Where(tfr => tfr.TFR_Active && tfr.TFR_AvailableInMobileDevice)
					.Select(tfr => new MenuItemModel
					{
						PrimaryText = tfr.TFR_Name,
						SecondaryText = tfr.TFR_Description,
						Command = new Command(() => { WeakReferenceMessenger.Default.Send(new SelectDelayReasonMessage(tfr.TFR_Id)); ToggleDelayPicker.Execute(false); })
					})
					.ToList()
					  
					  )
		}};

		/// <summary>
		/// A null argument flips the current state. true or false sets it directly.
		/// </summary>
		public ICommand ToggleDelayPicker => new Command<bool?>(open => { DelayPickerMenuOpen = open ?? !DelayPickerMenuOpen; });

		public bool DelayPickerMenuOpen { get => _delayPickerMenuOpen; set => SetProperty(ref _delayPickerMenuOpen, value); }

		public ICommand CloseSavePopup => new Command(() => {
			IsRequired = false;
			IsDirty = false;
			WeakReferenceMessenger.Default.Send(new ResetActionsMessage(true));
			GoBack.Execute(null);
		});

		public ActionPageViewModel()
		{
			// Level 0 marks this page as the top level. Components reporting Level 1 become its
			// Children.
			AlwaysShow = true;
			OnSave = new AsyncRelayCommand(OnSaveCommand);
			Level = 0;

			WeakReferenceMessenger.Default.Unregister<LoadItemsForActionsMessage>(this);

			// Called by child components saying they're ready to be displayed
			if (!WeakReferenceMessenger.Default.IsRegistered<LoadedActionComponentMessage>(this))
			{
				WeakReferenceMessenger.Default.Register<LoadedActionComponentMessage>(this, (r, m) =>
				{
					// Only direct (level 1) components are collected. Deeper levels are left to
					// their own parents.
					if (m.Value.Level == 1)
						Children.Add(m.Value);
				});
			}

			// Each registration is guarded because the toolkit messenger throws when the same
			// recipient registers twice for one message type.
			if (!WeakReferenceMessenger.Default.IsRegistered<PODNameSelectedMessage>(this))
			{
				WeakReferenceMessenger.Default.Register<PODNameSelectedMessage>(this, (r, m) =>
				{
					// Change notification comes first so that bindings read the rebuilt list.
					// Completions are shown only when at least one name exists.
					OnPropertyChanged(nameof(ReceiverCompletions));
					ShowCompletions = ReceiverCompletions?.FirstOrDefault().MenuItems.Count > 0;
				});
			}

			if (!WeakReferenceMessenger.Default.IsRegistered<PODNameUnSelectedMessage>(this))
			{
				WeakReferenceMessenger.Default.Register<PODNameUnSelectedMessage>(this, (r, m) =>
				{
					ShowCompletions = false;
				});
			}

			if (!WeakReferenceMessenger.Default.IsRegistered<DelayPickerSelectedMessage>(this))
			{
				WeakReferenceMessenger.Default.Register<DelayPickerSelectedMessage>(this, (r, m) =>
				{
					// The reasons are re-read before the picker is toggled, so an opening picker
					// shows the current list.
					OnPropertyChanged(nameof(DelayReasons));
					ToggleDelayPicker.Execute(null);
				});
			}

			if (!WeakReferenceMessenger.Default.IsRegistered<ShowEarlyPickupWarningMessage>(this))
			{
				WeakReferenceMessenger.Default.Register<ShowEarlyPickupWarningMessage>(this, (r, m) =>
				{
					EarlyPickupWarningVisible = true;
					// The localized "EarlyPickupWarning" text is formatted with the value carried
					// by the message.
					EarlyPickupWarningText = Util.GetLocalized("EarlyPickupWarning", m.Value);
				});
			}

			if (!WeakReferenceMessenger.Default.IsRegistered<InstallSmartLockAppQuestionMessage>(this))
			{
				WeakReferenceMessenger.Default.Register<InstallSmartLockAppQuestionMessage>(this, (r, m) =>
				{
					SmartLockInstallVisible = true;
				});
			}
			if (!WeakReferenceMessenger.Default.IsRegistered<SmartLockAppNeededMessage>(this))
			{
				WeakReferenceMessenger.Default.Register<SmartLockAppNeededMessage>(this, (r, m) =>
				{
					SmartLockAppNeededVisible = true;
				});
			}
		}

		public void OnAppearing()
		{
			// Runs once per instance, so coming back to the page does not reload the items or
			// repeat the broadcasts.
			if (!_inited)
			{
				// An unset Mode is sent as Delivery, the default value 0.
				WeakReferenceMessenger.Default.Send(new ActionPageModeMessage(Mode.GetValueOrDefault())); // modal or not

				if (!Items.Any())
				{
					// Each id is fetched synchronously in ItemIds order. A copy of the list then
					// goes out to the action components.
					ItemIds.Select(itemId => DataStore.GetItemAsync(itemId).ConfigureAwait(false).GetAwaiter().GetResult()).ForEach(Items.Add);
					OnPropertyChanged(nameof(Items));
					WeakReferenceMessenger.Default.Send(new LoadItemsForActionsMessage(Items.ToList()));
				}

				// Components receive this view model itself.
				WeakReferenceMessenger.Default.Send(new LoadActionPageViewModelMessage(this));

				// Each status flag is broadcast only when true. Listeners receive nothing for
				// flags that are false.
				if (NewStatusSHSChanges)
				{
					WeakReferenceMessenger.Default.Send(new StatusChangesRequiredMessage(NewStatusSHSChanges));
				}

				if (NewStatusIsPickup)
				{
					WeakReferenceMessenger.Default.Send(new NewStatusIsPickupMessage(NewStatusIsPickup));
				}

				if (NewStatusIsDelivery)
				{
					WeakReferenceMessenger.Default.Send(new NewStatusIsDeliveryMessage(NewStatusIsDelivery));
				}
			}
			_inited = true;
		}

		public override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// A page that is gone hears no more messages (PODNameSelectedMessage would list its old items).
			WeakReferenceMessenger.Default.UnregisterAll(this);

			// Disposes the components collected from LoadedActionComponentMessage along with the
			// page.
			Children.ForEach(child => child.Dispose());
		}

		// When Save button clicked either in ActionComponentList or overridden in child class
		private async Task OnSaveCommand()
		{
			// The first block adds an extra back step when ExtraBackNav is set. The second goes
			// back when the page is not modal or ExtraBackNav is set. So ExtraBackNav gives two
			// back steps, a non-modal page one, and a modal page without ExtraBackNav none. Scan
			// modes clear App.BlockNavigation before each step. Separate try blocks let the second
			// step and the completion message run even when a step fails.
			try
			{
				if (ExtraBackNav)
				{
					if (Mode is PageMode.ScanDelivery or PageMode.ScanPickup)
						App.BlockNavigation = false;

					await ((AsyncRelayCommand)GoBack).ExecuteAsync(null);
				}
			}
			catch (Exception e) { Util.LogError(e); }
			try
			{
				if (!IsModal || ExtraBackNav)
				{
					if (Mode is PageMode.ScanDelivery or PageMode.ScanPickup)
						App.BlockNavigation = false;

					await ((AsyncRelayCommand)GoBack).ExecuteAsync(null);
				}
			}
			catch (Exception e) { Util.LogError(e); }

			// Sent whatever the navigation outcome, with a copy of the items.
			WeakReferenceMessenger.Default.Send(new ActionPageCompletedMessage(Items.ToList()));
		}
	}
}
