/*
 * Builds and saves an edit form for one shipment record: the shipment itself, a package, price
 * item, add-on service, damage, loose item, or a new order. Shell navigation fills the query
 * properties, and the first OnAppearing calls SetChangesMode. That finds or creates the target
 * object and turns a per-mode field table into Change rows by reflection, keeping only permitted
 * fields and adding them to Items in timed batches. ChangeDictionary gives dropdown selections,
 * reveal rules and required-field rules access to sibling rows. On save, edits to existing objects
 * are queued as a ShipmentChange; new objects get values written back and attached to the loaded
 * shipments, or with DoNotSave are returned to the calling page by message.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Views.ContentPageExtra;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.SyncData.ObjectCreator;
using static Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;
using Application = Microsoft.Maui.Controls.Application;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;
using Shipment = Cyritia.Main.Mobile.SyncData.Shipment;
using Microsoft.Maui.Dispatching;
using Address = Cyritia.Main.Mobile.SyncData.Address;
using DamageEvent = Cyritia.Main.Mobile.SyncData.DamageEvent;
using DamageReason = Cyritia.Main.Mobile.SyncData.DamageReason;
using DefaultDamageType = Cyritia.Main.Mobile.SyncData.DefaultDamageType;
using LooseItem = Cyritia.Main.Mobile.SyncData.LooseItem;
using ShipmentAddService = Cyritia.Main.Mobile.SyncData.ShipmentAddService;
using ShipmentChange = Cyritia.Main.Mobile.SyncData.ShipmentChange;
using ShipmentChangeValue = Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;
using ShipmentDamage = Cyritia.Main.Mobile.SyncData.ShipmentDamage;
using ShipmentPackage = Cyritia.Main.Mobile.SyncData.ShipmentPackage;
using ShipmentPriceItem = Cyritia.Main.Mobile.SyncData.ShipmentPriceItem;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// Shell assigns each navigation parameter to the property with the same name, so these setters are
/// how callers configure the page; setting ItemId or ItemIds also loads the shipment data.
/// </summary>
[QueryProperty(nameof(ItemId), nameof(ItemId))]
[QueryProperty(nameof(LoadedItem), nameof(LoadedItem))]
[QueryProperty(nameof(SuggestedValues), nameof(SuggestedValues))]
[QueryProperty(nameof(ReadOnlyFields), nameof(ReadOnlyFields))]
[QueryProperty(nameof(UsedTypes), nameof(UsedTypes))]
[QueryProperty(nameof(SPA_Id), nameof(SPA_Id))]
[QueryProperty(nameof(SPI_Id), nameof(SPI_Id))]
[QueryProperty(nameof(DAM_Id), nameof(DAM_Id))]
[QueryProperty(nameof(DLB_Id), nameof(DLB_Id))]
[QueryProperty(nameof(CurrentChangesMode), nameof(CurrentChangesMode))]
[QueryProperty(nameof(ReadOnly), nameof(ReadOnly))]
[QueryProperty(nameof(DoNotSave), nameof(DoNotSave))]
[QueryProperty(nameof(AdditionalRequiredCET), nameof(AdditionalRequiredCET))]
[QueryProperty(nameof(DefaultDamagePackages), nameof(DefaultDamagePackages))]
[QueryProperty(nameof(ScanSourcePackages), nameof(ScanSourcePackages))]
[QueryProperty(nameof(IsModal), nameof(IsModal))]
public class ShipmentChangesViewModel : BaseViewModel
{
	/// <summary>
	/// Selects which target object and field table SetChangesMode and OnSaveChangesCommand use;
	/// SetChangesMode has no case for None, so that mode builds no rows.
	/// </summary>
	public enum ChangesMode
	{
		None,
		Shipment,
		Package,
		PriceItem,
		AddService,
		Damage,
		LooseItem,
		Order,
	}
	
	private      bool                    _readOnly;
	private      string                  _itemId;
	private      string                  _DEL_Id;
	private      int                     _SPA_Id;
	private      int                     _SPI_Id;
	private      int                     _DAM_Id;
	private      int                     _DLB_Id;
	private      bool                    _saved;
	private      bool                    _showUnsavedPopup;
	private      bool                    _showDeletePopup;
	private      ChangesMode             _changesMode;
	private      List<string>            _itemIds;
	/// <summary>
	/// Maps an element type to an id that SetSuggestedValues preselects among a row's dropdown
	/// options; only DAM_DAT_Id, DAM_DAE_Id and DAM_DAR_Id are matched.
	/// </summary>
	private      Dictionary<CET_ChangeElementType, int>    _suggestedValues;
	/// <summary>
	/// Element types whose rows CreateShipmentChangeItem creates with ReadOnly set; a null list
	/// makes every row editable.
	/// </summary>
	private      List<CET_ChangeElementType> _readOnlyFields;
	private      Dictionary<string, List<int>>             _usedTypes;
	
	/// <summary>
	/// The shipment every mode works against; LoadItemId loads it and CreateNewShipment makes one
	/// in Order mode. The package, price item, damage and loose-item lookups search its collections
	/// and give null when it is null.
	/// </summary>
	public Shipment    Shipment    { get; set; }
	public ShipmentPackage    Package    { get; set; }
	public ShipmentPriceItem  PriceItem  { get; set; }
	public ShipmentAddService AddService { get; set; }
	public ShipmentDamage     Damage     { get; set; }
	public LooseItem          LooseItem  { get; set; }
	
	public ICommand SaveChangesCommand    => new AsyncRelayCommand(OnSaveChangesCommand);
	public ICommand CloseSavePopupCommand => new Command(OnCloseSavePopupCommand);
	
	public ICommand DeleteItemCommand   => new AsyncRelayCommand(OnDeleteItemCommand);
	public ICommand NoDeleteItemCommand => new Command(OnNoDeleteItemCommand);
	
	/// <summary>
	/// True when the page builds a new object rather than editing one. It selects the save path,
	/// the titles and the SHI_OrderDate default, whether damage packages are listed, and whether
	/// pending changes are looked up.
	/// </summary>
	public bool CreateNew { get; set; }

	/// <summary>
	/// Rows bound to the page, in Order sequence. CreateAndSortChangeItems fills them in delayed
	/// batches, so for a few seconds after loading the list can be shorter than ChangeDictionary.
	/// </summary>
	public ObservableCollection<Change> Items { get; set; } = new ObservableCollection<Change>();
	/// <summary>
	/// One row per element type, filled synchronously while rows are created. Dropdown selection,
	/// reveal and required-value logic look up sibling rows here, and a non-empty dictionary stops
	/// CreateAndSortChangeItems from building again.
	/// </summary>
	public Dictionary<CET_ChangeElementType, Change> ChangeDictionary { get; set; } = new Dictionary<CET_ChangeElementType, Change>();
	/// <summary>
	/// Starts with the four selector fields. AdditionalRequiredCET appends to it, and
	/// CheckNewValueSettings adds or removes entries as damage types and events are chosen.
	/// </summary>
	public List<CET_ChangeElementType> RequiredCET = new List<CET_ChangeElementType>() { CET_ChangeElementType.SPI_SAR_Id, CET_ChangeElementType.SHA_SAT_Id, CET_ChangeElementType.DAM_DAT_Id, CET_ChangeElementType.DLB_LIT_Id};
	
	/// <summary>
	/// Items whose shipments receive the new package, price item, service, damage or loose item
	/// when a new object is saved.
	/// </summary>
	public List<Item> ShipmentItems { get; set; } = new List<Item>();
	
	/// <summary>
	/// Manual gate combined with ChangesMade in SaveEnabled; cleared while a save or delete is
	/// running and set back on failure.
	/// </summary>
	private bool _saveEnabled = true;
	private List<int> _defaultDamagePackages = new List<int>();
	private List<ScanResultDeliveryPackage> _scanSourcePackages = new List<ScanResultDeliveryPackage>();

	/// <summary>
	/// True when at least one row has been edited and that row does not report an error.
	/// </summary>
	public bool ChangesMade => Items.Any(x => x.IsChanged && !x.Error);

	public bool SaveEnabled
	{
		// Both conditions must hold, so setting SaveEnabled to true leaves it reading false until
		// a row is changed.
		get => ChangesMade && _saveEnabled;
		set => SetProperty(ref _saveEnabled, value);
	}

	public bool ReadOnly { get => _readOnly; set => SetProperty(ref _readOnly, value); }

	public string ItemId
	{
		get => _itemId;
		// The load runs only after the backing field is set and only for a non-blank id; it
		// appends the item to ShipmentItems and replaces Shipment and DEL_Id.
		set => SetProperty(ref _itemId, value, async () =>
		{
			if (!string.IsNullOrWhiteSpace(_itemId))
				await LoadItemId(_itemId);
		});
	}

	/// <summary>
	/// Copied from the loaded shipment's SHI_DEL_Id by LoadItemId.
	/// </summary>
	public string DEL_Id { get => _DEL_Id; set => SetProperty(ref _DEL_Id, value); }

	/// <summary>
	/// 0 = New Package
	/// </summary>
	public int SPA_Id { get => _SPA_Id; set => SetProperty(ref _SPA_Id, value); }
	
	/// <summary>
	/// 0 = New Price Item
	/// </summary>
	public int SPI_Id { get => _SPI_Id; set => SetProperty(ref _SPI_Id, value); }
	
	/// <summary>
	/// 0 = New Damage
	/// </summary>
	public int DAM_Id { get => _DAM_Id; set => SetProperty(ref _DAM_Id, value); }
	
	/// <summary>
	/// 0 = New Loose Item
	/// </summary>
	public int DLB_Id { get => _DLB_Id; set => SetProperty(ref _DLB_Id, value); }

	/// <summary>
	/// Set to true just before the page navigates back after a save or delete attempt.
	/// </summary>
	public bool Saved { get => _saved; set => SetProperty(ref _saved, value); }

	public bool ShowUnsavedPopup { get => _showUnsavedPopup; set => SetProperty(ref _showUnsavedPopup, value); }
	
	public bool ShowDeletePopup { get => _showDeletePopup; set => SetProperty(ref _showDeletePopup, value); }

	/// <summary>
	/// Stores the mode without raising a change notification. The mode is read when OnAppearing
	/// first runs SetChangesMode and again when saving.
	/// </summary>
	public ChangesMode CurrentChangesMode
	{
		get => _changesMode;
		set
		{
			if (_changesMode != value)
			{
				_changesMode = value;
			}
		}
	}
	
	/// <summary>
	/// Each id is loaded by blocking on GetItemAsync and appended to ShipmentItems before the list
	/// is stored. Assigning twice appends both lists, and assigning null throws in the foreach.
	/// </summary>
	public List<string> ItemIds
	{
		get => _itemIds;
		set
		{
			foreach (var itemId in value)
			{
				Item item = DataStore.GetItemAsync(itemId).ConfigureAwait(false).GetAwaiter().GetResult();
				ShipmentItems.Add(item);
			}
			
			_itemIds = value;
		}
	}

	/// <summary>
	/// Write-only; a non-empty list is appended to RequiredCET, null or empty is ignored, and
	/// repeated assignments accumulate.
	/// </summary>
	public List<CET_ChangeElementType> AdditionalRequiredCET
	{
		set
		{
			if (value?.Count > 0) RequiredCET.AddRange(value);
		}
	}
	
	public Dictionary<CET_ChangeElementType, int> SuggestedValues
	{
		get => _suggestedValues;
		set => SetProperty(ref _suggestedValues, value);
	}

	public List<int> DefaultDamagePackages
	{
		get => _defaultDamagePackages;
		set => SetProperty(ref _defaultDamagePackages, value);
	}
	
	public List<ScanResultDeliveryPackage> ScanSourcePackages
	{
		get => _scanSourcePackages;
		set => SetProperty(ref _scanSourcePackages, value);
	}

	public List<CET_ChangeElementType> ReadOnlyFields
	{
		get => _readOnlyFields;
		set => SetProperty(ref _readOnlyFields, value);
	}
	
	/// <summary>
	/// JSON of a ShipmentPackage or LooseItem passed in by the caller. When present it takes
	/// precedence over the id lookups in SetChangesMode; OnOpenChangePackage fills it with an
	/// existing package.
	/// </summary>
	public string LoadedItem { get; set; }

	public Dictionary<string, List<int>> UsedTypes { get => _usedTypes; set => SetProperty(ref _usedTypes, value); }

	private bool _isModal;
	public bool IsModal { get => _isModal; set => SetProperty(ref _isModal, value); }

	/// <summary>
	/// When true, saving does not sync or attach anything. OnSaveChangesCommand sends the result to
	/// the caller as a message and treats the save as successful.
	/// </summary>
	public bool DoNotSave { get; set; }

	/// <summary>
	/// Records the navigation inputs as a breadcrumb; each collection entry is its count, or null
	/// when the collection is null.
	/// </summary>
	public void OnAppearing()
	{
		Util.AddBreadcrumb("Changes data when OnAppearing", "Shipment Changes",
								   new Dictionary<string, string>()
								   {
									   { nameof(ChangesMode), CurrentChangesMode.ToString() },
									   { nameof(SPA_Id), SPA_Id.ToString() },
									   { nameof(SPI_Id), SPI_Id.ToString() },
									   { nameof(DAM_Id), DAM_Id.ToString() },
									   { nameof(DLB_Id), DLB_Id.ToString() },
									   { nameof(ReadOnly), ReadOnly.ToString() },
									   { nameof(DoNotSave), DoNotSave.ToString() },
									   { nameof(DefaultDamagePackages), DefaultDamagePackages?.Count.ToString() },
									   { nameof(ScanSourcePackages), ScanSourcePackages?.Count.ToString() },
									   { nameof(LoadedItem), LoadedItem },
									   { nameof(SuggestedValues), SuggestedValues?.Count.ToString() },
									   { nameof(ReadOnlyFields), ReadOnlyFields?.Count.ToString() },
									   { nameof(UsedTypes), UsedTypes?.Count.ToString() },
									   { nameof(ItemIds), ItemIds?.Count.ToString() },
								   });
		
		// Only the first appearance builds the rows; later appearances keep the current target
		// object, rows and edited values instead of reloading them.
		if (!_inited) // Dont call SetChanges again if returning from customize packages
			SetChangesMode(_changesMode);
		
		_inited = true;
	}

	/// <summary>
	/// Stops listening for LoadShipmentChangesMessage, then sends null payloads on the three result
	/// messages. A DoNotSave save sends its real payload two seconds before navigating back, so
	/// those listeners receive the result first and null afterwards.
	/// </summary>
	public void OnDisappearing()
	{
		WeakReferenceMessenger.Default.Unregister<LoadShipmentChangesMessage>(this);
		WeakReferenceMessenger.Default.Send(new PODNewShipmentChangesMessage(null));
		WeakReferenceMessenger.Default.Send(new NewShipmentDamageMessage(null));
		WeakReferenceMessenger.Default.Send(new PODNewShipmentPriceItemMessage(null));
	}

	/// <summary>
	/// Registers for LoadShipmentChangesMessage: each incoming value is written to the row with the
	/// same element type id, and ids with no row are ignored. Only Value is replaced; OriginalValue
	/// and ShownValue stay as they were.
	/// </summary>
	public ShipmentChangesViewModel()
	{
		WeakReferenceMessenger.Default.Register<LoadShipmentChangesMessage>(this, (r, m) =>
		{
			foreach (ShipmentChangeValue item in m.Value.ShipmentChangeValues)
			{
				if (ChangeDictionary.TryGetValue((CET_ChangeElementType)item.SCV_CET_Id,
												out Change change))
					change.Value = item.SCV_Value;
			}
		});
	}

	/// <summary>
	/// Picks or creates the target object for the mode, then builds its rows. In Package mode,
	/// LoadedItem JSON wins over SPA_Id and marks the package as new; an already set Package is
	/// kept. Order mode builds rows only when no Shipment is loaded, so an Order page opened with
	/// an ItemId shows nothing.
	/// </summary>
	private void SetChangesMode(ChangesMode mode)
	{
		Util.AddBreadcrumb("Opened Changes Page", "Shipment Changes",
								   new Dictionary<string, string> {{ "Change type", _changesMode.ToString()}});
		switch (mode)
		{
			case ChangesMode.Shipment:
				LoadShipmentProperties();
				break;
			case ChangesMode.Package:
				if (!string.IsNullOrWhiteSpace(LoadedItem))
				{
					CreateNew = true;
					Package = JsonConvert.DeserializeObject<ShipmentPackage>(LoadedItem);
				}
				else if (Package == null)
					LoadSPA_Id(SPA_Id);
				
				LoadPackageProperties();
				break;
			case ChangesMode.PriceItem:
				if (PriceItem == null)
					LoadSPI_Id(SPI_Id);
				
				LoadPriceItemProperties();
				break;
			case ChangesMode.AddService:
				AddService = InjectedObjectOrDefault.CreateShipmentAddServiceObject();
				CreateNew  = true;
				LoadAddServiceProperties();
				break;
			case ChangesMode.Damage:
				if (Damage == null)
					LoadDAM_Id(DAM_Id);
				
				LoadDamageProperties();
				break;
			case ChangesMode.LooseItem:
				if (!string.IsNullOrWhiteSpace(LoadedItem))
					LooseItem = JsonConvert.DeserializeObject<LooseItem>(LoadedItem);
				else if (LooseItem == null)
					LoadDLB_Id(DLB_Id);
				
				LoadLooseItemProperties();
				break;
			case ChangesMode.Order:
				if (Shipment == null)
				{
					CreateNewShipment();
					LoadOrderProperties();
				}
				break;
		}
	}

	/// <summary>
	/// Appends the loaded item to ShipmentItems so a new object saved later is attached to its
	/// shipment, then exposes that shipment and its DEL_Id; a null item throws on the Shipment
	/// access.
	/// </summary>
	private async Task LoadItemId(string itemId)
	{
		Item cItem = await DataStore.GetItemAsync(itemId);
		ShipmentItems.Add(cItem);
		DataMobile.Shipment sItem = cItem.Shipment;
		this.Shipment = sItem;
		DEL_Id        = Shipment.SHI_DEL_Id;
	}

	/// <summary>
	/// The parameter hides the SPA_Id property. An id of 0 with no match yields a fresh package and
	/// CreateNew. A non-zero id that is not found leaves Package null, and CreateShipmentChangeItem
	/// then drops every row because the source is null.
	/// </summary>
	private void LoadSPA_Id(int SPA_Id)
	{
		Package = Shipment?.ShipmentPackage.FirstOrDefault(x => x.SPA_Id == SPA_Id);

		if (Package == null && SPA_Id == 0) // New package
		{
			Package    = InjectedObjectOrDefault.CreateShipmentPackageObject();
			CreateNew  = true;
		}
	}

	/// <summary>
	/// Same lookup rule as packages: 0 with no match creates a new price item and sets CreateNew;
	/// an unknown non-zero id leaves PriceItem null.
	/// </summary>
	private void LoadSPI_Id(int SPI_Id)
	{
		PriceItem = Shipment?.ShipmentPriceItem.FirstOrDefault(x => x.SPI_Id == SPI_Id);

		if (PriceItem == null && SPI_Id == 0) // New price item
		{
			PriceItem = InjectedObjectOrDefault.CreateShipmentPriceItemObject();
			CreateNew = true;
		}
	}
	
	/// <summary>
	/// Follows the same 0-means-new rule as the other loaders; for an id that is not 0, the found
	/// or null damage is passed to CheckNewValueSettings.
	/// </summary>
	private void LoadDAM_Id(int DAM_Id)
	{
		Damage = Shipment?.ShipmentDamage.FirstOrDefault(x => x.DAM_Id == DAM_Id);

		if (Damage == null && DAM_Id == 0) // New damage
		{
			Damage = InjectedObjectOrDefault.CreateShipmentDamageObject();
			CreateNew = true;
		}
		else
			CheckNewValueSettings(CET_ChangeElementType.DAM_DAT_Id, Damage);
	}
	
	/// <summary>
	/// Runs only when no loose item is set yet. CreateNew is true only for id 0 with no match; a
	/// found item or an unknown non-zero id sets it to false.
	/// </summary>
	private void LoadDLB_Id(int DLB_Id)
	{
		if (LooseItem == null)
		{
			LooseItem = Shipment?.ShipmentLooseItem.FirstOrDefault(x => x.DLB_Id == DLB_Id);

			if (LooseItem == null && DLB_Id == 0) // New loose item
			{
				LooseItem = InjectedObjectOrDefault.CreateLooseItemObject();
				CreateNew = true;
			}
			else
				CreateNew = false;			
		}
	}

	/// <summary>
	/// viewOnly is true when the server grants no change permission whose element starts with
	/// "SHI", and it is passed into most fields. For fields given alternateShownValue, a null value
	/// is replaced by the named calculated property. For example, a null SHI_Weight shows
	/// SHI_CalculatedWeight. SHI_TimeMinutes is edited as a TimeSpan? but converted to decimal for
	/// the server.
	/// </summary>
	public void LoadShipmentProperties()
	{
		var viewOnly = !ServerProxy.DataContainer.AnyChangeElementPermissionExists($"SHI");

		var properties = new Dictionary<CET_ChangeElementType, FieldData>()
		{
			{ CET_ChangeElementType.SHI_Weight, new FieldData(CET_ChangeElementType.SHI_Weight, viewOnly, true, alternateShownValue: "SHI_CalculatedWeight") },
			{ CET_ChangeElementType.SHI_Volume, new FieldData(CET_ChangeElementType.SHI_Volume, viewOnly, true, alternateShownValue: "SHI_CalculatedVolume") },
			{ CET_ChangeElementType.SHI_Area, new FieldData(CET_ChangeElementType.SHI_Area, viewOnly, true, alternateShownValue: "SHI_CalculatedArea") },
			{ CET_ChangeElementType.SHI_LoadMeter, new FieldData(CET_ChangeElementType.SHI_LoadMeter, viewOnly, true, alternateShownValue: "SHI_CalculatedLoadMeter") },
			{ CET_ChangeElementType.SHI_Packages, new FieldData(CET_ChangeElementType.SHI_Packages, viewOnly, true, alternateShownValue: "SHI_CalculatedPackages") },
			{ CET_ChangeElementType.SHI_TimeMinutes, new FieldData(CET_ChangeElementType.SHI_TimeMinutes, viewOnly, true, typeof(TimeSpan?), typeof(decimal)) },
			{ CET_ChangeElementType.AgencyAccount, new FieldData(CET_ChangeElementType.AgencyAccount, viewOnly) },
			{ CET_ChangeElementType.SHI_FreightBill, new FieldData(CET_ChangeElementType.SHI_FreightBill, viewOnly) },
			{ CET_ChangeElementType.PrimaryAccount, new FieldData(CET_ChangeElementType.PrimaryAccount, viewOnly) },
			{ CET_ChangeElementType.SHI_ProjectNumber, new FieldData(CET_ChangeElementType.SHI_ProjectNumber, viewOnly) },
			{ CET_ChangeElementType.Main1, new FieldData(CET_ChangeElementType.Main1, viewOnly) },
			{ CET_ChangeElementType.Main2, new FieldData(CET_ChangeElementType.Main2, viewOnly) },
			{ CET_ChangeElementType.SHI_Message, new FieldData(CET_ChangeElementType.SHI_Message, viewOnly) },
			{ CET_ChangeElementType.Flow, new FieldData(CET_ChangeElementType.Flow, viewOnly) },
			{ CET_ChangeElementType.SHI_OrderDate, new FieldData(CET_ChangeElementType.SHI_OrderDate, false, true, typeof(DateTime?)) },
			{ CET_ChangeElementType.SHI_ShipmentDate, new FieldData(CET_ChangeElementType.SHI_ShipmentDate, false, true, typeof(DateTime?)) },
			{ CET_ChangeElementType.Ean128NoCarCode, new FieldData(CET_ChangeElementType.Ean128NoCarCode, viewOnly) },
		    { CET_ChangeElementType.POD, new FieldData(CET_ChangeElementType.POD, false) },
			{ CET_ChangeElementType.Ean128wCarCode, new FieldData(CET_ChangeElementType.Ean128wCarCode, false) },
			{ CET_ChangeElementType.SHI_ExtraId1, new FieldData(CET_ChangeElementType.SHI_ExtraId1, viewOnly) },
			{ CET_ChangeElementType.SHI_ExtraId2, new FieldData(CET_ChangeElementType.SHI_ExtraId2, viewOnly) },
			{ CET_ChangeElementType.SHI_ExtraId3, new FieldData(CET_ChangeElementType.SHI_ExtraId3, viewOnly) },
			{ CET_ChangeElementType.SHI_ExtraId4, new FieldData(CET_ChangeElementType.SHI_ExtraId4, viewOnly) },
			{ CET_ChangeElementType.SHI_ExtraId5, new FieldData(CET_ChangeElementType.SHI_ExtraId5, viewOnly) },
			{ CET_ChangeElementType.SHI_ExtraDimension1, new FieldData(CET_ChangeElementType.SHI_ExtraDimension1, viewOnly, true, alternateShownValue: "SHI_CalculatedExtraDimension1") },
			{ CET_ChangeElementType.SHI_ExtraDimension2, new FieldData(CET_ChangeElementType.SHI_ExtraDimension2, viewOnly, true, alternateShownValue: "SHI_CalculatedExtraDimension2") },
			{ CET_ChangeElementType.SHI_ExtraDimension3, new FieldData(CET_ChangeElementType.SHI_ExtraDimension3, viewOnly, true, alternateShownValue: "SHI_CalculatedExtraDimension3") },
			{ CET_ChangeElementType.SHI_ExtraDimension4, new FieldData(CET_ChangeElementType.SHI_ExtraDimension4, viewOnly, true, alternateShownValue: "SHI_CalculatedExtraDimension4") },
			{ CET_ChangeElementType.SHI_ExtraDimension5, new FieldData(CET_ChangeElementType.SHI_ExtraDimension5, viewOnly, true, alternateShownValue: "SHI_CalculatedExtraDimension5") },
		};

		// Rows read their values from the loaded Shipment; a null Shipment yields no rows because
		// CreateShipmentChangeItem rejects a null source.
		CreateAndSortChangeItems(properties, Shipment);
		
		Title = Util.GetLocalized("ShipmentChanges_Text_ChangeShipment");
	}

	/// <summary>
	/// Uses the "SPA" permission prefix in the same way as the shipment table; only fields the
	/// server allows survive CreateShipmentChangeItem.
	/// </summary>
	public void LoadPackageProperties()
	{
		var viewOnly = !ServerProxy.DataContainer.AnyChangeElementPermissionExists($"SPA");
		
		var properties = new Dictionary<CET_ChangeElementType, FieldData>()
		{
			{ CET_ChangeElementType.SPA_Quantity, new FieldData(CET_ChangeElementType.SPA_Quantity, viewOnly) }, // 71
			{ CET_ChangeElementType.SPA_GoodsType, new FieldData(CET_ChangeElementType.SPA_GoodsType, viewOnly) }, // 85
			{ CET_ChangeElementType.SPA_Text, new FieldData(CET_ChangeElementType.SPA_Text, viewOnly) },  // 83
			{ CET_ChangeElementType.SPA_PackageType, new FieldData(CET_ChangeElementType.SPA_PackageType, viewOnly) }, // 84
			{ CET_ChangeElementType.SPA_PackageId, new FieldData(CET_ChangeElementType.SPA_PackageId, viewOnly) }, // 86
			{ CET_ChangeElementType.SPA_ExtraId1, new FieldData(CET_ChangeElementType.SPA_ExtraId1, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraId2, new FieldData(CET_ChangeElementType.SPA_ExtraId2, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraId3, new FieldData(CET_ChangeElementType.SPA_ExtraId3, viewOnly) },
			{ CET_ChangeElementType.SPA_LoadMeter, new FieldData(CET_ChangeElementType.SPA_LoadMeter, viewOnly) },   // 74
			{ CET_ChangeElementType.SPA_Volume, new FieldData(CET_ChangeElementType.SPA_Volume, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraId4, new FieldData(CET_ChangeElementType.SPA_ExtraId4, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraId5, new FieldData(CET_ChangeElementType.SPA_ExtraId5, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraDimension1, new FieldData(CET_ChangeElementType.SPA_ExtraDimension1, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraDimension2, new FieldData(CET_ChangeElementType.SPA_ExtraDimension2, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraDimension3, new FieldData(CET_ChangeElementType.SPA_ExtraDimension3, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraDimension4, new FieldData(CET_ChangeElementType.SPA_ExtraDimension4, viewOnly) },
			{ CET_ChangeElementType.SPA_ExtraDimension5, new FieldData(CET_ChangeElementType.SPA_ExtraDimension5, viewOnly) },
			{ CET_ChangeElementType.SPA_Width, new FieldData(CET_ChangeElementType.SPA_Width, viewOnly) },
			{ CET_ChangeElementType.SPA_Height, new FieldData(CET_ChangeElementType.SPA_Height, viewOnly) },
			{ CET_ChangeElementType.SPA_Depth, new FieldData(CET_ChangeElementType.SPA_Depth, viewOnly) },
			{ CET_ChangeElementType.SPA_Weight, new FieldData(CET_ChangeElementType.SPA_Weight, viewOnly) },
			{ CET_ChangeElementType.SPA_Area, new FieldData(CET_ChangeElementType.SPA_Area, viewOnly) },
		};

		CreateAndSortChangeItems(properties, Package);
		
		// A package opened from LoadedItem also has CreateNew set, yet gets the change title; the
		// new-package title appears only for a package created from SPA_Id 0.
		Title = (CreateNew && LoadedItem == null) ? Util.GetLocalized("ShipmentChanges_Text_NewPackage") : Util.GetLocalized("ShipmentChanges_Text_ChangePackage");
	}

	/// <summary>
	/// SPI_SAR_Id is passed true regardless of permissions. SPI_Descr is ForceIncluded when the
	/// server grants its permission, which bypasses CreateShipmentChangeItem's filter. SPI_Remove
	/// is passed true only with delete permission on an existing price item.
	/// </summary>
	public void LoadPriceItemProperties()
	{
		var viewOnly = !ServerProxy.DataContainer.AnyChangeElementPermissionExists($"SPI");

		var properties = new Dictionary<CET_ChangeElementType, FieldData>()
		{
			{ CET_ChangeElementType.SPI_SAR_Id, new FieldData(CET_ChangeElementType.SPI_SAR_Id, true) },// 68
			{ CET_ChangeElementType.SPI_Descr, new FieldData(CET_ChangeElementType.SPI_Descr, true) { ForceIncluded = ServerProxy.DataContainer.GetPropertyChangePermission(CET_ChangeElementType.SPI_Descr, viewOnly) } },  // 59
			{ CET_ChangeElementType.SPI_Quantity, new FieldData(CET_ChangeElementType.SPI_Quantity, viewOnly) }, // 44
			{ CET_ChangeElementType.SPI_Unit1Quantity, new FieldData(CET_ChangeElementType.SPI_Unit1Quantity, viewOnly) }, // 45
			{ CET_ChangeElementType.SPI_Unit2Quantity, new FieldData(CET_ChangeElementType.SPI_Unit2Quantity, viewOnly) }, // 46
			{ CET_ChangeElementType.SPI_MAS_Id, new FieldData(CET_ChangeElementType.SPI_MAS_Id, viewOnly) }, //96
			{ CET_ChangeElementType.SPI_ExtraId1, new FieldData(CET_ChangeElementType.SPI_ExtraId1, viewOnly) },  // 49
			{ CET_ChangeElementType.SPI_ExtraId2, new FieldData(CET_ChangeElementType.SPI_ExtraId2, viewOnly) },  // 50
			{ CET_ChangeElementType.SPI_ExtraId3, new FieldData(CET_ChangeElementType.SPI_ExtraId3, viewOnly) },  // 51
			{ CET_ChangeElementType.SPI_ExtraId4, new FieldData(CET_ChangeElementType.SPI_ExtraId4, viewOnly) },  // 52
			{ CET_ChangeElementType.SPI_ExtraId5, new FieldData(CET_ChangeElementType.SPI_ExtraId5, viewOnly) },  // 53
			{ CET_ChangeElementType.SPI_ExtraId6, new FieldData(CET_ChangeElementType.SPI_ExtraId6, viewOnly) },  // 54
			{ CET_ChangeElementType.SPI_ExtraId7, new FieldData(CET_ChangeElementType.SPI_ExtraId7, viewOnly) },  // 55
			{ CET_ChangeElementType.SPI_ExtraId8, new FieldData(CET_ChangeElementType.SPI_ExtraId8, viewOnly) },  // 56
			{ CET_ChangeElementType.SPI_Remove, new FieldData(CET_ChangeElementType.SPI_Remove, StorageManager.Instance.DeletePriceItemPermission && !CreateNew) },  // 97
		};
		
		CreateAndSortChangeItems(properties, PriceItem);
		
		Title = CreateNew ? Util.GetLocalized("ShipmentChanges_Text_NewPriceItem") : Util.GetLocalized("ShipmentChanges_Text_ChangePriceItem");
	}

	/// <summary>
	/// All three fields are listed, but CreateShipmentChangeItem still filters them by server
	/// permission; the service object is always new here.
	/// </summary>
	public void LoadAddServiceProperties()
	{
		var viewOnly = !ServerProxy.DataContainer.AnyChangeElementPermissionExists($"SHA");
		var properties = new Dictionary<CET_ChangeElementType, FieldData>()
		{
			{ CET_ChangeElementType.SHA_SAT_Id, new FieldData(CET_ChangeElementType.SHA_SAT_Id, true) }, // 115
			{ CET_ChangeElementType.SHA_Number, new FieldData(CET_ChangeElementType.SHA_Number, true) }, // 116
			{ CET_ChangeElementType.SHA_Descr, new FieldData(CET_ChangeElementType.SHA_Descr, viewOnly) }, // 117
		};

		// The service object is recreated even though SetChangesMode has just created one, so rows
		// bind to this second instance, which is also the one saved.
		CreateNew  = true;
		AddService = InjectedObjectOrDefault.CreateShipmentAddServiceObject();
		
		CreateAndSortChangeItems(properties, AddService);
		
		Title = Util.GetLocalized("ShipmentChanges_Text_NewAddService");
	}

	/// <summary>
	/// Damage fields ignore change-element permissions and pass true. The attachment and package
	/// fields are collection-typed, and CreateShipmentChangeItem fills them itself instead of
	/// reading the damage object.
	/// </summary>
	public void LoadDamageProperties()
	{
		var properties = new Dictionary<CET_ChangeElementType, FieldData>()
		{
			{ CET_ChangeElementType.DAM_DAT_Id, new FieldData(CET_ChangeElementType.DAM_DAT_Id, true) }, // 101
			{ CET_ChangeElementType.DAM_DAE_Id, new FieldData(CET_ChangeElementType.DAM_DAE_Id, true, false, typeof(int?)) }, // 102
			{ CET_ChangeElementType.DAM_DAR_Id, new FieldData(CET_ChangeElementType.DAM_DAR_Id, true, false, typeof(int?)) }, // 103
			{ CET_ChangeElementType.DAM_Comment, new FieldData(CET_ChangeElementType.DAM_Comment, true) }, // 105
			{ CET_ChangeElementType.DAM_DEA_Id, new FieldData(CET_ChangeElementType.DAM_DEA_Id, true, true, typeof(ObservableCollection<DamageAttachmentViewModel>)) },// 104
			{ CET_ChangeElementType.DAM_SPA_Ids, new FieldData(CET_ChangeElementType.DAM_SPA_Ids, true, true, typeof(ObservableCollection<DamagePackage>)) }, // 120
			
		};

		CreateAndSortChangeItems(properties, Damage);
		
		Title = CreateNew ? Util.GetLocalized("ShipmentChanges_Text_NewDeviation") : Util.GetLocalized("ShipmentChanges_Text_InspectDeviation");
	}

	/// <summary>
	/// DLB_LIT_Id is passed true regardless of permissions; the two quantity fields depend on the
	/// "DLB" prefix and are edited as nullable ints.
	/// </summary>
	public void LoadLooseItemProperties()
	{
		var viewOnly = !ServerProxy.DataContainer.AnyChangeElementPermissionExists($"DLB");
		var properties = new Dictionary<CET_ChangeElementType, FieldData>()
		{
			{ CET_ChangeElementType.DLB_LIT_Id, new FieldData(CET_ChangeElementType.DLB_LIT_Id, true) }, // 98
			{ CET_ChangeElementType.DLB_StartingQuantity, new FieldData(CET_ChangeElementType.DLB_StartingQuantity, viewOnly, true, typeof(int?)) }, // 99
			{ CET_ChangeElementType.DLB_EndingQuantity, new FieldData(CET_ChangeElementType.DLB_EndingQuantity, viewOnly, true, typeof(int?)) }, // 100
		};
		
		CreateAndSortChangeItems(properties, LooseItem);
		
		Title = CreateNew ? Util.GetLocalized("ShipmentChanges_Text_NewLooseItem") : Util.GetLocalized("ShipmentChanges_Text_ChangeLooseItem");
	}

	/// <summary>
	/// The SHI_Packages row is tied to AddNewPackagePermission and carries a command that opens the
	/// package menu instead of a plain editor. SHI_OrderDate is typed as DateTime and starts at
	/// Time.Today because Order mode always creates a new shipment.
	/// </summary>
	public void LoadOrderProperties()
	{
		var viewOnly = !ServerProxy.DataContainer.AnyChangeElementPermissionExists($"SHI");

		var addPackagesData = new FieldData(CET_ChangeElementType.SHI_Packages, Storage.AddNewPackagePermission)
		{
			CustomCommand = new AsyncRelayCommand<Change>(OnOpenPackageMenu),
		};
		
		var properties = new Dictionary<CET_ChangeElementType, FieldData>()
		{
			{ CET_ChangeElementType.SHI_CustomerCode, new FieldData(CET_ChangeElementType.SHI_CustomerCode, viewOnly) },      // 22
			{ CET_ChangeElementType.SHI_CustomerReference, new FieldData(CET_ChangeElementType.SHI_CustomerReference, viewOnly) },  // 23
			{ CET_ChangeElementType.ADR_AddrLine1_From, new FieldData(CET_ChangeElementType.ADR_AddrLine1_From, true) },     // 118
			{ CET_ChangeElementType.ADR_AddrLine1_To, new FieldData(CET_ChangeElementType.ADR_AddrLine1_To, true) }, // 119
			{ CET_ChangeElementType.SHI_FreightBill, new FieldData(CET_ChangeElementType.SHI_FreightBill, viewOnly) },      // 30
			{ CET_ChangeElementType.SHI_ProjectNumber, new FieldData(CET_ChangeElementType.SHI_ProjectNumber, viewOnly) },      // 31
			{ CET_ChangeElementType.SHI_Products, new FieldData(CET_ChangeElementType.SHI_Products, viewOnly) },      // 29
			{ CET_ChangeElementType.SHI_Message, new FieldData(CET_ChangeElementType.SHI_Message, viewOnly) },      // 42
			{ CET_ChangeElementType.SHI_Packages, addPackagesData }, // 40
			{ CET_ChangeElementType.SHI_ServiceTypeCode, new FieldData(CET_ChangeElementType.SHI_ServiceTypeCode, viewOnly) },   // 25
			{ CET_ChangeElementType.SHI_OrderDate, new FieldData(CET_ChangeElementType.SHI_OrderDate, viewOnly, true, typeof(DateTime)) },   // 17
		};
		
		CreateAndSortChangeItems(properties, Shipment);
		
		Title = Util.GetLocalized("ShipmentChanges_Text_CreateOrder");
	}

	/// <summary>
	/// Rows are created eagerly, which fills ChangeDictionary, then sorted by Order (default 99)
	/// and added to Items in timed batches. For example, 23 rows are added as 10, 5, 5 and 3 rows
	/// at 0, 1000, 2000 and 3000 ms.
	/// </summary>
	private void CreateAndSortChangeItems(Dictionary<CET_ChangeElementType, FieldData> potentialChangeItems, object source)
	{
		// A second call, for example LoadAddServiceProperties after SetChangesMode, does nothing
		// once rows exist, so each instance builds one field list.
		if (ChangeDictionary.Count > 0) return;

		var changeProperties = potentialChangeItems.Values
													.Select(item => new { item, model = CreateShipmentChangeItem(source, item, potentialChangeItems)})
													.Where(a => a.model != null)
													.Select(a => a.model).ToList();

		var takeBatches = changeProperties?.OrderBy(c => c?.Order).ToList();
		
		int chunkSize = 0;
		int counter = 0;
		
		while(chunkSize < takeBatches.Count)
		{
			// The first batch takes up to 10 rows and later batches up to 5, never past the end of
			// the list.
			var chunk = takeBatches.Skip(chunkSize).Take(Math.Min(counter == 0 ? 10 : 5, takeBatches.Count - chunkSize)).ToList();
			
			// counter grows by one per batch, so each batch is scheduled one second after the
			// previous one on the current thread's dispatcher.
			Dispatcher.GetForCurrentThread()?.DispatchDelayed(TimeSpan.FromMilliseconds(1000 * (counter++)), () =>
			{
				try
				{
					chunk.ForEach(Items.Add);
					
					// Visibility of dependent rows is applied here with reset false, once the rows
					// are in Items, because RevealFields does nothing while Items is empty; reset
					// false keeps loaded values.
					chunk.ForEach(item => RevealFields(item.ChangeElementType, item.Value, false));
				
					OnPropertyChanged("items");					
				}
				catch (Exception e)
				{
					Util.LogError(e);
				}
			});
			
			
			// Advances by the real batch size, so the loop ends exactly when every sorted row has
			// been scheduled.
			chunkSize += chunk.Count;
		}
	}

	/// <summary>
	/// Turns one field description into a Change bound to the property named exactly like the
	/// element type, for example SHI_Weight reads source.SHI_Weight. It returns null for rejected
	/// fields. Otherwise it returns the row after registering it in ChangeDictionary, even if
	/// filling in values failed and was logged.
	/// </summary>
	private Change CreateShipmentChangeItem(object source, FieldData fieldData, Dictionary<CET_ChangeElementType, FieldData> potentialChangeItems)
	{
		// A field is dropped when its type is None, the source is null, or the server denies
		// permission (with DefaultValue as the fallback), unless ForceIncluded is set.
		if ((fieldData.CET.ToString() == "None" || source == null || !ServerProxy.DataContainer.GetPropertyChangePermission(fieldData.CET, fieldData.DefaultValue)) && !fieldData.ForceIncluded)  
			return null;
	
		PropertyInfo propertyInfo = source.GetType().GetProperty(fieldData.CET.ToString());
		Change shipmentChange = new Change(this)
								{
									ChangeElementType       = fieldData.CET,
									PropertyName 			= fieldData.CET.ToString(),
									ValueType                = fieldData.ValueType ?? propertyInfo?.PropertyType,
									ServerValueType			= fieldData.ServerValueType,
									Order					= ServerProxy.DataContainer.GetPropertyChangeOrder(fieldData.CET, 99),
									IsVisible               = fieldData.DefaultVisible,
									ReadOnly                = ReadOnlyFields?.Contains(fieldData.CET) ?? false,
									CustomCommand			= fieldData.CustomCommand,
                                };
		
		if (source is SyncBase sBase)
			shipmentChange.OFF_Id = sBase.OFF_Id;

		try
		{
			// A missing property or null value becomes an empty string before conversion, so the
			// row's ValueType decides what an absent value looks like.
			var value = propertyInfo?.GetValue(source) ?? string.Empty;
			shipmentChange.Value = Util.ConvertValueToType(value, shipmentChange.ValueType);
			
			if (shipmentChange.Value == null && !string.IsNullOrWhiteSpace(fieldData.AlternateShownValue))
			{
				var altProp = source.GetType().GetProperty(fieldData.AlternateShownValue);
				value = propertyInfo != null ? altProp?.GetValue(source) : string.Empty;
				shipmentChange.Value = Util.ConvertValueToType(value, shipmentChange.ValueType);
			}
			
			// OriginalValue is captured before the overrides below, so the empty attachment list,
			// the computed damage packages and today's order date count as new values rather than
			// loaded ones.
			shipmentChange.OriginalValue = shipmentChange.Value;
			shipmentChange.Value = fieldData.CET switch
			{
				CET_ChangeElementType.DAM_DEA_Id  => new ObservableCollection<DamageAttachmentViewModel>(),
				CET_ChangeElementType.DAM_SPA_Ids => LoadPotentialDamagePackages(shipmentChange),
				CET_ChangeElementType.SHI_OrderDate => CreateNew ?Time.Today : shipmentChange.Value,
				_ => shipmentChange.Value
			};
			
			shipmentChange.ShownValue = GetShownValue(shipmentChange);
			// Only the DAM_SPA_Ids row keeps whatever IsChanged the assignments above produced;
			// every other row starts unchanged.
			shipmentChange.IsChanged = shipmentChange.ChangeElementType == CET_ChangeElementType.DAM_SPA_Ids && shipmentChange.IsChanged;
			
			if (!CreateNew)
			{
				// Finds the last queued change for this element whose scope ids are 0 or equal to
				// the current ones and whose value differs from the current value converted to the
				// server type. For example, a current weight of 10 with queued "12" shows 12 as
				// pending; a queued "10" is ignored.
				shipmentChange.PendingChangeValue = Shipment?.ShipmentChange.SelectMany(x => x.ShipmentChangeValues).LastOrDefault(y => y.SCV_CET_Id == (int)fieldData.CET && (y.SCV_SPA_Id == 0 || y.SCV_SPA_Id == SPA_Id)  && (y.SCV_SPI_Id == 0 || y.SCV_SPI_Id == SPI_Id)  && (y.SCV_DAM_Id == 0 || y.SCV_DAM_Id == DAM_Id) && (y.SCV_DLB_Id == 0 || y.SCV_DLB_Id == DLB_Id) && Util.ConvertValueToType(shipmentChange.Value, shipmentChange.ServerValueType ?? shipmentChange.ValueType)?.ToString() != y.SCV_Value?.ToString())?.SCV_Value;
			}
			
			SetFieldName(shipmentChange);
			
			RevealFields(fieldData.CET, shipmentChange.Value, true, potentialChangeItems);
			
			// For value types the row's DefaultValue becomes that type's zero, for example 0 for
			// int or 0m for decimal; reference-typed values keep the row's existing DefaultValue.
			if (shipmentChange.OriginalValue?.GetType() is {IsValueType: true} type)
				shipmentChange.DefaultValue = Activator.CreateInstance(type);

			SetSuggestedValues(shipmentChange);
		}
		catch (Exception e)
		{
			Util.LogError(e);
		}

		// TryAdd keeps the first row registered for an element type.
		ChangeDictionary.TryAdd(shipmentChange.ChangeElementType, shipmentChange);

		return shipmentChange;
	}

	/// <summary>
	/// Editing an existing damage lists no packages. A new damage lists one entry per shipment
	/// package and per scanned package, each preselected against DefaultDamagePackages, and Union
	/// removes duplicates by DamagePackage equality.
	/// </summary>
	private ObservableCollection<DamagePackage> LoadPotentialDamagePackages(Change change)
	{
		if (!CreateNew)
		{
			return new ObservableCollection<DamagePackage>(new List<DamagePackage>());
		}
		
		var packages = Shipment?.ShipmentPackage?.Select(sp => new DamagePackage(change, sp, DefaultDamagePackages))
							   ??  new List<DamagePackage>();

		var scannedPackages = ScanSourcePackages.Select(scanPackage => new DamagePackage(change, scanPackage, DefaultDamagePackages));
		
		return new ObservableCollection<DamagePackage>(packages.Union(scannedPackages));
	}

	/// <summary>
	/// Applies a caller-suggested id only when the row has options. The option is found by casting
	/// each option's SourceObject to the matching damage type, event or reason and comparing ids; a
	/// match goes through SetChangeData, so linked rows update too.
	/// </summary>
	private void SetSuggestedValues(Change change)
	{
		if (SuggestedValues?.ContainsKey(change.ChangeElementType) == true && change.PossibleOptions != null)
		{
			int suggestedValue = SuggestedValues[change.ChangeElementType];
			var data = change.ChangeElementType switch
			{
				CET_ChangeElementType.DAM_DAT_Id   => change.PossibleOptions.FirstOrDefault(x => ((DefaultDamageType)x.SourceObject).DAT_Id == suggestedValue),
				CET_ChangeElementType.DAM_DAE_Id  => change.PossibleOptions.FirstOrDefault(x => ((DamageEvent)x.SourceObject).DAE_Id == suggestedValue),
				CET_ChangeElementType.DAM_DAR_Id => change.PossibleOptions.FirstOrDefault(x => ((DamageReason)x.SourceObject).DAR_Id == suggestedValue),
				_                                  => null
			};

			if (data != null) SetChangeData(data);
		}
	}

	/// <summary>
	/// Unit quantity rows take the price item's own unit name when it is not blank. Other rows use
	/// the server's name for the element, with a localized string keyed by the enum name as
	/// fallback, except SPI_Remove, which always gets the localized delete label.
	/// </summary>
	private void SetFieldName(Change change)
	{
		switch (change.ChangeElementType)
		{
			case CET_ChangeElementType.SPI_Unit1Quantity:
			case CET_ChangeElementType.SPI_Unit2Quantity:
				string unitName = change.ChangeElementType == CET_ChangeElementType.SPI_Unit1Quantity ? PriceItem.SPI_Unit1Name : PriceItem.SPI_Unit2Name;
				change.Name = !string.IsNullOrWhiteSpace(unitName) ? unitName : ServerProxy.DataContainer.GetPropertyChangeName(change.ChangeElementType, Util.GetLocalized(change.ChangeElementType.ToString()));
				break;
			case CET_ChangeElementType.SPI_Remove:
				change.Name = Util.GetLocalized("ShipmentChanges_Text_Delete");
				break;
			default:
				change.Name = ServerProxy.DataContainer.GetPropertyChangeName(change.ChangeElementType, Util.GetLocalized(change.ChangeElementType.ToString()));
				break;
		}
	}

	/// <summary>
	/// Shows or hides the next row in the damage chain: a DAM_DAT_Id value controls the DAM_DAE_Id
	/// row and a DAM_DAE_Id value controls the DAM_DAR_Id row. With reset, the dependent row's
	/// selection is also cleared, so changing the type clears a previously chosen event.
	/// </summary>
	public void RevealFields(CET_ChangeElementType cet, object value, bool reset = true, Dictionary<CET_ChangeElementType, FieldData> potentialChangeItems = null)
	{
		if (Items.Count == 0) return;
		
		// A value reveals the dependent row unless it is null or the default of its value type;
		// for example, an id of 0 hides the row, 5 shows it, and an empty string still shows it.
		bool shouldReveal = value != null && (!value.GetType().IsValueType || !value.Equals(Activator.CreateInstance(value.GetType())));

		switch (cet)
		{
			case CET_ChangeElementType.DAM_DAT_Id:
			{
				Change changeItem = null;
				FieldData fieldData = null;
				if (ChangeDictionary.TryGetValue(CET_ChangeElementType.DAM_DAE_Id, out Change dae))
				{
					changeItem = dae;
				}
				else if (potentialChangeItems is {} && potentialChangeItems.ContainsKey(CET_ChangeElementType.DAM_DEA_Id))
				{
					fieldData = potentialChangeItems[CET_ChangeElementType.DAM_DAE_Id];
				}

				if (changeItem != null)
				{
					changeItem.IsVisible = shouldReveal;

					if (reset) changeItem.Reset();
				}
				else if (fieldData != null)
				{
					fieldData.DefaultValue = shouldReveal;
				}
				
				break;
			}
			case CET_ChangeElementType.DAM_DAE_Id:
			{
				Change changeItem = null;
				FieldData fieldData = null;
				if (ChangeDictionary.TryGetValue(CET_ChangeElementType.DAM_DAR_Id, out Change dar))
				{
					changeItem = dar;
				}
				else if (potentialChangeItems is {} && potentialChangeItems.TryGetValue(CET_ChangeElementType.DAM_DAR_Id, out var fd))
				{
					fieldData = fd;
				}

				if (changeItem != null)
				{
					changeItem.IsVisible = shouldReveal;

					if (reset) changeItem.Reset();
				}
				else if (fieldData != null)
				{
					fieldData.DefaultValue = shouldReveal;
				}
				
				break;
			}
		}
	}

	/// <summary>
	/// Returns the first row in Items that fails its required-value check, or null when all pass;
	/// rows from batches not yet added are not checked.
	/// </summary>
	public Change CheckRequiredValues()
	{
		return Items.FirstOrDefault(x => !x.CheckRequiredValue());
	}
	
	/// <summary>
	/// Runs every row's check, so each row updates its own state instead of stopping at the first
	/// failure.
	/// </summary>
	public void CheckAllRequiredValues()
	{
		Items.ForEach(x => x.CheckRequiredValue());
	}

	/// <summary>
	/// Maps a selected id to its display name: articles come from the shipment, the rest from the
	/// server data cache. SAR, MAS and DAT ids are compared with Equals on the boxed value, so the
	/// boxed types must match; DAE, DAR and LIT ids are compared as strings. Unknown ids give null.
	/// </summary>
	private string GetShownValue(Change change)
	{
		var cache = ServerProxy.DataContainer;
		
		return change.ChangeElementType switch
		{
			CET_ChangeElementType.SPI_SAR_Id          => Shipment.ShipmentArticle.FirstOrDefault(x => x.SAR_Id.Equals(change.Value))?.SAR_Name,
			CET_ChangeElementType.SPI_MAS_Id            => cache.MaterialSites.FirstOrDefault(x => x.MAS_Id.Equals(change.Value))?.MAS_Name,
			CET_ChangeElementType.DAM_DAT_Id   => cache.DefaultDamageTypes.FirstOrDefault(x => x.DAT_Id.Equals(change.Value))?.DAT_Name,
			CET_ChangeElementType.DAM_DAE_Id  => cache.DamageEvents.FirstOrDefault(x => x.DAE_Id.ToString().Equals(change.Value?.ToString()))?.DAE_Name,
			CET_ChangeElementType.DAM_DAR_Id => cache.DamageReasons.FirstOrDefault(x => x.DAR_Id.ToString().Equals(change.Value?.ToString()))?.DAR_Name,
			CET_ChangeElementType.DLB_LIT_Id => cache.LooseItemTypes.FirstOrDefault(x => x.LIT_Id.ToString().Equals(change.Value?.ToString()))?.LIT_Name,
			_                                      => null
		};
	}

	/// <summary>
	/// Runs after a dropdown choice, with the chosen option's source object. It marks dependent
	/// rows to rebuild their options and updates RequiredCET. For example, a damage type with
	/// DAT_ForceComment true and DAT_ForcePicture false adds DAM_Comment and removes DAM_DEA_Id,
	/// and the affected rows then recheck themselves.
	/// </summary>
	private void CheckNewValueSettings(CET_ChangeElementType cet, object source)
	{
		List<(CET_ChangeElementType cet, bool value)> requiredValues = new List<(CET_ChangeElementType, bool)>();
		
		switch (cet)
		{
		case CET_ChangeElementType.DAM_DAT_Id: // Check if change event comment pictures are required
			if (ChangeDictionary.TryGetValue(CET_ChangeElementType.DAM_DAE_Id, out var change))
			{
				change.OptionsDirty = true;
				if (source is DefaultDamageType damageType)
				{
					requiredValues.Add((CET_ChangeElementType.DAM_Comment, damageType.DAT_ForceComment));
					requiredValues.Add((CET_ChangeElementType.DAM_DAE_Id, damageType.DAT_ForceEvent));
					requiredValues.Add((CET_ChangeElementType.DAM_DEA_Id, damageType.DAT_ForcePicture));
                }
			}
			break;
		case CET_ChangeElementType.DAM_DAE_Id: // Check if select damage reason is required
			if (ChangeDictionary.TryGetValue(CET_ChangeElementType.DAM_DAR_Id, out var change2))
			{
				change2.OptionsDirty = true;
				// The reason becomes required only when the chosen source is a DamageEvent with
				// DAE_ForceReason set; any other source removes the requirement.
				requiredValues.Add((CET_ChangeElementType.DAM_DAR_Id, source is DamageEvent { DAE_ForceReason: true }));
			}
			break;
		// Article and material site options are marked to rebuild together whenever either one is
		// chosen.
		case CET_ChangeElementType.SPI_SAR_Id:
		case CET_ChangeElementType.SPI_MAS_Id:
			if (ChangeDictionary.TryGetValue(CET_ChangeElementType.SPI_SAR_Id, out var change3))
				change3.OptionsDirty = true;
			if (ChangeDictionary.TryGetValue(CET_ChangeElementType.SPI_MAS_Id, out var change4))
				change4.OptionsDirty = true;
			break;
		}

		foreach (var value in requiredValues)
		{
			if (value.value)
			{
				if (!RequiredCET.Contains(value.cet))
					RequiredCET.Add(value.cet);
			}
			else
			{
				RequiredCET.Remove(value.cet);
			}

			if (ChangeDictionary.TryGetValue(value.cet, out var change))
				change.CheckRequiredValue();
		}
	}

	/// <summary>
	/// Copies the chosen option onto its row; a null option value keeps the row's current value
	/// while the name and shown text are still replaced. OnSelect then runs, and each
	/// AdditionalData entry updates its own row when that row exists in ChangeDictionary.
	/// </summary>
	public void SetChangeData(ChangeDropDownData changeDropDownData)
	{
		Change change = changeDropDownData.Change;
		
		change.OFF_Id = changeDropDownData.OFF_Id;
		change.Value = changeDropDownData.Value ?? change.Value;
		change.ShownValue = changeDropDownData.ShownValue;
		change.Name = changeDropDownData.Name;
		
		changeDropDownData.OnSelect?.Invoke();

		foreach (ChangeDropDownData additionalData in changeDropDownData.AdditionalData)
		{
			if (ChangeDictionary.TryGetValue(additionalData.changeElementType, out var cd) && cd != null)
			{
				cd.OFF_Id = additionalData.OFF_Id;
				cd.Value = additionalData.Value ?? cd.Value;
				cd.ShownValue = additionalData.ShownValue;
				cd.Name = additionalData.Name;
			}
		}
	}
	
	/// <summary>
	/// The same address objects serve as both plain and delivery addresses, so edits to one also
	/// appear in the other.
	/// </summary>
	private void CreateNewShipment()
	{
		CreateNew = true;
		Shipment = InjectedObjectOrDefault.CreateShipmentObject();
		Shipment.SHI_SMT_Id = 4;
		Shipment.AddressFrom = InjectedObjectOrDefault.CreateAddressObject();
		Shipment.AddressTo = InjectedObjectOrDefault.CreateAddressObject();
		Shipment.AddressFrom.Type = Address.AdressType.From;
		Shipment.AddressTo.Type = Address.AdressType.To;
		Shipment.DeliveryAddressFrom = Shipment.AddressFrom;
		Shipment.DeliveryAddressTo = Shipment.AddressTo;
	}

	/// <summary>
	/// The required-field check runs before the try block, so a missing value leaves the page open
	/// with an error. Every other path ends in the finally block: a two-second pause, then
	/// navigation back.
	/// </summary>
	public async Task OnSaveChangesCommand()
	{
		Change field = CheckRequiredValues();

		// Check for missing required data
		if (field != null)
		{
			// Asks the view to scroll the first failing row into sight.
			WeakReferenceMessenger.Default.Send(new ScrollToRequiredFieldMessage(field));
			
			ErrorMessage = Util.GetLocalized("ShipmentChanges_Text_RequiredValuesMissing");
			return;
		}
		
		// Disabled before any await so a second tap cannot start another save.
		SaveEnabled = false;
		
		bool changed = false;
		
		try
		{
			ShipmentChange shipmentChange = new ShipmentChange();
			
			if (!CreateNew)
			{
				// Existing objects: each changed row's value is converted to the server type or
				// the original value's type and recorded with the price item, package and loose
				// item ids as its scope (0 when not loaded). The row is then marked unchanged so a
				// repeated save does not resend it.
				Items.Where(change => change.IsChanged).ForEach(change =>
				{
					change.OriginalValue = change.OriginalValue == null ? change.Value
											: Util.ConvertValueToType(change.Value, change.ServerValueType ?? change.OriginalValue.GetType());
					
					shipmentChange.AddChangedValue(change.ChangeElementType,
												   0,
												   PriceItem?.SPI_Id ?? 0,
												   Package?.SPA_Id ?? 0,
												   LooseItem?.DLB_Id ?? 0,
												   change.OriginalValue);
					
					change.IsChanged = false;
				});
				
				
				if (!DoNotSave)
				{
					// changed reports whether the synchronize worker queued the change; with
					// DoNotSave the values stay only in shipmentChange, which is sent by message
					// below.
					changed = await ServerProxy.SynchronizeWorker.AddShipmentChange(Shipment, shipmentChange, true);
				}
			}
			else
			{
				// New objects: edited values are written onto this object, chosen by mode;
				// Shipment mode maps to null.
				object source = _changesMode switch
				{
					ChangesMode.Package   => Package,
					ChangesMode.PriceItem => PriceItem,
					ChangesMode.AddService=> AddService,
					ChangesMode.Damage    => Damage,
					ChangesMode.LooseItem => LooseItem,
					ChangesMode.Order     => Shipment,
					_                     => null
				};
				
				Items.Where(change => change.IsChanged).ForEach(change =>
				{
					// Attachment and package rows add objects to the damage's collections instead
					// of setting a property; only checked damage packages are added.
					if (change.ChangeElementType == CET_ChangeElementType.DAM_DEA_Id)
					{
						if (change.Value is ObservableCollection<DamageAttachmentViewModel> attachments)
							attachments.Select(x => x.DamageAttachment)
									   .ForEach(dea => Damage.DamageAttachments.Add(dea));
                    }
                    else if (change.ChangeElementType == CET_ChangeElementType.DAM_SPA_Ids)
                    {
                        if (change.Value is ObservableCollection<DamagePackage> packages)
	                        packages.Where(y => y.Checked)
		                        .Select(x => x.ShipmentDamagePackage)
		                        .ForEach(dpa => Damage.DamagePackages.Add(dpa));
                    }
                    else
					{
						// Other rows convert to the original value's type and are written to the
						// property with the row's name; a missing property is skipped, while
						// changed is still set to true.
						change.OriginalValue = change.OriginalValue == null ? change.Value
												: Util.ConvertValueToType(change.Value, change.OriginalValue.GetType());

						PropertyInfo property = source.GetType().GetProperty(change.PropertyName);
						property?.SetValue(source, change.OriginalValue);
					}
					
					changed = true;
                });
				
				if (!DoNotSave)
				{
					// The new object is added to every shipment in ShipmentItems. Order mode
					// matches none of these cases and is handled below.
					foreach (DataMobile.Shipment item in ShipmentItems.Select(x => x.Shipment))
					{
						switch (_changesMode)
						{
							case ChangesMode.Package:
								item.ShipmentPackage.Add(Package);
								break;
							case ChangesMode.PriceItem:
								item.ShipmentPriceItem.Add(PriceItem);
								break;
							case ChangesMode.AddService:
								item.ShipmentAddService.Add(AddService);
								break;
                            case ChangesMode.Damage:
                                item.ShipmentDamage.Add(Damage);
                                break;
							case ChangesMode.LooseItem:
								item.ShipmentLooseItem.Add(LooseItem);
								break;
						}
					}

					if (_changesMode == ChangesMode.Order)
					{
						// Package editing clears each package's Shipment link before serializing
						// it, so the links are restored before the order is created.
						Shipment.ShipmentPackage.ForEach(package => package.Shipment = Shipment);
						ServerProxy.CreateNewOrder(Shipment);
					}
					else
						ServerProxy.NewDataToSync();
				}
			}
			
			// With DoNotSave, the result goes to the calling page by message instead, and the save
			// counts as successful. LooseItem is sent with the ShipmentChange built here, which is
			// empty for a new loose item.
			if (DoNotSave)
			{
				switch (_changesMode)
				{
					case ChangesMode.Shipment:
						WeakReferenceMessenger.Default.Send(new PODNewShipmentChangesMessage(shipmentChange));
						break;
					case ChangesMode.Damage:
						WeakReferenceMessenger.Default.Send(new NewShipmentDamageMessage(Damage));
						break;
					case ChangesMode.PriceItem:
						WeakReferenceMessenger.Default.Send(new PODNewShipmentPriceItemMessage(PriceItem));
						break;
					case ChangesMode.LooseItem:
						WeakReferenceMessenger.Default.Send(new PODNewLooseItemMessage(Tuple.Create(LooseItem, shipmentChange)));
						break;
					case ChangesMode.Package:
						WeakReferenceMessenger.Default.Send(new PackageSaveMessage(Package));
						break;
				}
				
				changed = true;
			}
            
			// On failure the button is enabled again, but the finally block still navigates back
			// after the pause.
			if (changed)
				Message = Util.GetLocalized("ShipmentChanges_Text_SentMessage");
			else
			{
				ErrorMessage = Util.GetLocalized("ShipmentChanges_Text_SentMessageFailed");
				SaveEnabled  = true;
			}
		}
		catch (Exception e)
		{
			ErrorMessage = Util.GetLocalized("ShipmentChanges_Text_SentMessageFailed");
			SaveEnabled  = true;
			
			Util.LogError(e);
		}
		finally
		{
			await Task.Delay(2000);
			OnCloseSavePopupCommand();
		}
	}

	/// <summary>
	/// Marks the page saved and navigates back; also bound as the popup close command.
	/// </summary>
	private void OnCloseSavePopupCommand()
	{
		Saved = true;
		GoBack.Execute(null);
	}

	/// <summary>
	/// Queues deletion of the price item the same way as an edit and reports the result like a
	/// save; whatever the outcome, it waits two seconds and navigates back.
	/// </summary>
	private async Task OnDeleteItemCommand()
	{
		try
		{
			SaveEnabled = false;
			
			ShipmentChange shipmentChange = new ShipmentChange();
			
			// Deletion is queued as an SPI_Remove change for the row SPI_Id, carrying
			// the price item's name. PriceItem must be loaded.
			shipmentChange.AddChangedValue(CET_ChangeElementType.SPI_Remove, 0, SPI_Id, 0, 0, PriceItem.SPI_Name);
			
			bool changed = false;
			
			changed = await ServerProxy.SynchronizeWorker.AddShipmentChange(Shipment, shipmentChange, true);
				
			if (changed)
				Message = Util.GetLocalized("ShipmentChanges_Text_SentMessage");
			else
			{
				ErrorMessage = Util.GetLocalized("ShipmentChanges_Text_SentMessageFailed");
				SaveEnabled  = true;
			}
		}
		catch (Exception e)
		{
			ErrorMessage = Util.GetLocalized("ShipmentChanges_Text_SentMessageFailed");
			SaveEnabled  = true;
			
			Util.LogError(e);
		}
		finally
		{
			await Task.Delay(2000);
			Saved = true;
			GoBack.Execute(null);
		}
	}
	
	private void OnNoDeleteItemCommand()
	{
		ShowDeletePopup = false;
	}
	
	/// <summary>
	/// Shows the row's options in a bottom sheet, with 20 extra bottom padding on iOS. Choosing one
	/// applies it and its linked values, updates dependent requirements and option lists, then
	/// closes the sheet.
	/// </summary>
	public async Task OnOpenDropDown(Change change)
	{
		double bottomPaddingAmount = DeviceInfo.Platform == DevicePlatform.iOS ? 20 : 0;
		await Dispatcher.GetForCurrentThread()?.DispatchAsync(async () =>
		{
			await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new BottomMenuPage(new BottomMenuViewModel(new List<MenuListModel>
			{
				new MenuListModel
				{
					MenuItems = new ObservableCollection<MenuItemModel>(change.PossibleOptions.Select(data => new MenuItemModel
					{
						PrimaryText = data.ShownValue,
						Command = new Command(async () =>
						{
							SetChangeData(data);
							
							CheckNewValueSettings(data.changeElementType, data.SourceObject);
							
							await Util.PopModal(ignoreInUseBottomSheet: true);
						})
					}))
				}
			},Util.GetLocalized("Common_Choose"), bottomPaddingAmount: bottomPaddingAmount)));
		});			
	}
	
	/// <summary>
	/// With no packages the editor opens directly for a new one. Otherwise a sheet offers "create
	/// package" when the AddNewPackagePermission setting allows it (default true), plus one entry
	/// per non-revoked package labelled "type - quantity", with its package id underneath.
	/// </summary>
	private async Task OnOpenPackageMenu(Change sender)
	{
		if (!Shipment.ShipmentPackage.Any())
		{
			await OnOpenChangePackage(sender, null);
			return;
		}
		
		var menuItems = new ObservableCollection<MenuItemModel>();

		// Only allow to add new package (not read only permission)
		var permission = ServerProxy.DataContainer.GetSetting("AddNewPackagePermission", true);
		if (permission)
		{
			menuItems.Add(new MenuItemModel
			{
				PrimaryText = Util.GetLocalized("ItemDetails_Text_CreatePackage"),
				Command = new Command(async () => await OnOpenChangePackage(sender, null))
			});
		}

		var changedPackagesMenu = new ObservableCollection<MenuItemModel>();

		// Open changes for this package
		foreach (var package in Shipment.ShipmentPackage.Where(x => !x.SPA_Revoked))
		{
			string outputString = $"{package.SPA_PackageType} - {package.SPA_Quantity}";
					
			changedPackagesMenu.Add(new MenuItemModel
			{
				PrimaryText = outputString,
				SecondaryText = package.SPA_PackageId,
				Command = new Command(async () => await OnOpenChangePackage(sender, package))
			});
		}
		
		List<MenuListModel> listContent = new List<MenuListModel>
		{
			// System menu items
			new MenuListModel
			{
				MenuItems = menuItems
			},
			// Existing packages
			new MenuListModel
			{
				Title = Util.GetLocalized("ItemDetails_Text_ChangePackages"),
				MenuItems = changedPackagesMenu
			}
		};
		
		
		await MainThread.InvokeOnMainThreadAsync(async () =>
		{
			await Shell.Current.Navigation.PushModalAsync(
			  new BottomMenuPage(new BottomMenuViewModel(listContent, Util.GetLocalized("ItemDetails_Text_Packages"))));
		});
	}

	/// <summary>
	/// Opens this same page in Package mode with DoNotSave, so the nested page returns its result
	/// through PackageSaveMessage instead of syncing. Unregistering first leaves only one handler,
	/// bound to the latest sender and package.
	/// </summary>
	private async Task OnOpenChangePackage(Change sender, ShipmentPackage shipmentPackage)
	{
		WeakReferenceMessenger.Default.Unregister<PackageSaveMessage>(this);
		
		WeakReferenceMessenger.Default.Register<PackageSaveMessage>(this, (r, m) =>
		{
			// An edited package replaces the original instance at its position, which must still
			// be in the list; a new one is appended. The row then shows the new package count, and
			// the handler removes itself after one message.
			if (shipmentPackage != null)
			{
				int packageIndex                                = Shipment.ShipmentPackage.IndexOf(shipmentPackage);
				Shipment.ShipmentPackage[packageIndex] = m.Value;
			}
			else
				Shipment.ShipmentPackage.Add(m.Value);
			
			
			sender.ShownValue = Shipment.ShipmentPackage.Count.ToString();
			
			WeakReferenceMessenger.Default.Unregister<PackageSaveMessage>(this);				
		});
		
		async Task Nav()
		{
			Dictionary<string, object> navigationParameter = new Dictionary<string, object>
			{
				{ nameof(CurrentChangesMode), ChangesMode.Package },
				{ nameof(DoNotSave), true}
			};
			
			string loadedItem = "";

			if (shipmentPackage != null)
			{
				// The back-link to the shipment is cleared before the package is serialized;
				// OnSaveChangesCommand restores it when the order is created.
				shipmentPackage.Shipment = null;
				loadedItem               = JsonConvert.SerializeObject(shipmentPackage);
				navigationParameter.TryAdd(nameof(LoadedItem), loadedItem);
			}
			
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				await Shell.Current.GoToAsync(@"ShipmentChangesPage", navigationParameter);
			});
		}
		
		// When a bottom sheet is on top of the modal stack, it is popped first and navigation runs
		// in the pop callback; otherwise navigation happens directly.
		if (Shell.Current.Navigation.ModalStack.LastOrDefault()?.GetType() == typeof(BottomMenuPage)) // This will use another page, pop current modal
		{
			await Util.PopModal(1, false, async () =>
			{
				await Nav();
			});
		}
		else
		{
			await Nav();
		}
	}
}
