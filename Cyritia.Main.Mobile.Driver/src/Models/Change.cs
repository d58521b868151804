/*
 * Holds one editable field of a shipment change form and lets the UI bind to its value, its
 * messages and its drop-down options. Every value written through Value is converted to ValueType,
 * clamped to MinValue for numeric types, compared with OriginalValue to set IsChanged, and checked
 * against the required rules. After each write it asks the owning ShipmentChangesViewModel to
 * recheck all required fields and reveal dependent fields. Option lists are built from the
 * parent's ChangeDictionary and the server data container, so one field's choices depend on the
 * values of related fields. The parent view model must be passed in before any property that
 * reaches it is read or written.
 */
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData;
using System.Collections.ObjectModel;
using System.Timers;
using static Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;

namespace Cyritia.Main.Mobile.Driver.Models;

public class Change : BaseViewModel
{
    #region Properties

    /// <summary>
    /// Set only while ErrorMessage holds the required-value text written by CheckRequiredValue, so
    /// a later passing check clears that text and leaves other errors alone.
    /// </summary>
    private bool      _requiredValueMissing;
    private bool      _isVisible;
    private string    _name;
    private string    _errorMessage;
    private bool      _isChanged;
    private string    _shownValue;
    private bool      _readOnly;
    /// <summary>
    /// Backing store for Value; writing it directly skips conversion, change tracking and the
    /// required checks done in the Value setter.
    /// </summary>
    public  object    _value;

    #region JSON Schema

    /// <summary>
    /// Property designated as Type in JSON schema, enums are imported from protobuf generated files
    /// </summary>
    public ShipmentChangeValue.CET_ChangeElementType ChangeElementType { get; set; }
    public string                                    PropertyName       { get; set; }
    /// <summary>
    /// Value Type
    /// </summary>
    public Type                     ValueType      { get; set; }
    public Type                     ServerValueType      { get; set; }
    public object                   OriginalValue  { get; set; }
    public object                   DefaultValue   { get; set; }
    public int                      Order          { get; set; }
    public int                      OFF_Id         { get; set; }
    /// <summary>
    /// Lower bound applied by the Value setter to int, double and decimal types and their nullable
    /// forms; the constructor starts it at 0.
    /// </summary>
    public int                      MinValue       { get; set; }
    public object                   PendingChangeValue       { get; set; }
    public bool                     IsVisible        { get => _isVisible; set => SetProperty(ref _isVisible, value); }
    public string                   Name             { get => _name; set => SetProperty(ref _name, value); }
    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            // SetProperty notifies only ErrorMessage, so the derived Message, MessageColor and
            // ChangeShowMessage are raised by hand below.
            SetProperty(ref _errorMessage, value);
            OnPropertyChanged(nameof(Message));
            if (!string.IsNullOrWhiteSpace(value))
                MessageColor       = CyritiaColors.Orange;
            else
            {
                // With no error and no pending change, MessageColor keeps whatever color it
                // already held.
                if(PendingChangeValue != null)
                    MessageColor = App.CurrentTheme == AppTheme.Light ? CyritiaColors.Green : CyritiaColors.Mint;
            }

            OnPropertyChanged(nameof(MessageColor));
            OnPropertyChanged(nameof(ChangeShowMessage));
            // A field with an error does not count as a change (ChangesMade), so saving follows it.
            ChangesViewModel.OnPropertyChanged(nameof(ChangesViewModel.SaveEnabled));
        }
    }
    public bool Error => !string.IsNullOrWhiteSpace(ErrorMessage);
    /// <summary>
    /// With no error, shows the localized pending-change text formatted with PendingChangeValue,
    /// which may be null.
    /// </summary>
    public string Message => Error ? ErrorMessage : Util.GetLocalized("Change_Text_PendingChange", PendingChangeValue?.ToString());
    public bool ChangeShowMessage => Error || PendingChangeValue != null;
    /// <summary>
    /// Picked once from the theme when the instance is created; later theme changes reach it only
    /// through the ErrorMessage setter.
    /// </summary>
    public Color MessageColor { get;                             set; } = App.CurrentTheme == AppTheme.Light ? CyritiaColors.Green : CyritiaColors.Mint;
    public ShipmentChangesViewModel ChangesViewModel { get; set; }
    public Change ChangeViewModel => this;

    /// <summary>
    /// If value is changed, since loading
    /// </summary>
    public bool IsChanged {
        get => _isChanged;
        // The callback runs only when the value actually changes, and then it refreshes the
        // parent's save state and reruns the required check.
        set => SetProperty(ref _isChanged, value, () =>
        {
            ChangesViewModel.OnPropertyChanged(nameof(ChangesViewModel.SaveEnabled));
            CheckRequiredValue();
        });
    }

    /// <summary>
    /// ShownValue
    /// </summary>
    public string ShownValue
    {
        get => _shownValue;
        set => SetProperty(ref _shownValue, value);
    }

    /// <summary>
    /// ReadOnly
    /// </summary>
    public bool ReadOnly
    {
        // A field is read-only when its own flag is set or when the whole parent form is
        // read-only, and the setter stores only the local flag.
        get => _readOnly || ChangesViewModel.ReadOnly;
        set => SetProperty(ref _readOnly, value);
    }

    /// <summary>
    /// Value
    /// </summary>
    public object Value
    {
        get => _value;
        set
        {
            try
            {

                // Attachment and damage-package collections are stored as given, while every other
                // value is converted to ValueType and the conversion error, possibly empty,
                // becomes the new ErrorMessage.
                if (ValueType != typeof(ObservableCollection<DamageAttachment>) && ValueType != typeof(ObservableCollection<DamagePackage>))
                {
                    (value, ErrorMessage) = CoreFunctionality.Util.ConvertValueToTypeAndReturnError(value, ValueType);
                    // The message is now the conversion's: a passing required check must not clear it.
                    _requiredValueMissing = false;
                }

                // For example, ValueType int? with MinValue 0 and input -3 parses to -3, which is
                // below 0, so the stored value becomes the int 0. Values that do not parse as
                // decimal, such as null, pass through unchanged.
                if (
                    typeof(decimal).IsAssignableFrom(ValueType) ||
                    typeof(decimal?).IsAssignableFrom(ValueType) ||

                    typeof(double).IsAssignableFrom(ValueType) ||
                    typeof(double?).IsAssignableFrom(ValueType) ||

                    typeof(int).IsAssignableFrom(ValueType) ||
                    typeof(int?).IsAssignableFrom(ValueType)
                    )
                    if (decimal.TryParse(value?.ToString(), out var numValue) && numValue < MinValue)
                        value = MinValue;

                // only acknowledge if there is a change
                if (_value != value)
                {
                    // Written before OnPropertyChanged, so listeners reading Value see the new
                    // content.
                    _value = value;
                    // make sure updated properties are send to UI
                    OnPropertyChanged(nameof(Value));

                    // None is excluded here, so changing that element never updates IsChanged. For
                    // every other type the rule is this: with no original value and a non-null new
                    // value, the field counts as changed. With an original value, the new value is
                    // converted to the original's runtime type and compared by Equals. Clearing to
                    // null counts as a change only when the original differs from DefaultValue as
                    // text.
                    if (ChangeElementType != CET_ChangeElementType.None)
                        IsChanged = OriginalValue != null || _value == null ?
                                    OriginalValue          != null &&
                                    !OriginalValue.Equals(Util.ConvertValueToType(_value, OriginalValue?.GetType()))
                                      || _value == null && OriginalValue?.ToString() != DefaultValue?.ToString() :
                                    true;

                    // Raised so the bound display text refreshes; ShownValue itself is not
                    // recomputed here.
                    OnPropertyChanged(nameof(ShownValue));
                }
            }
            catch // wrong value
            {
                // Any exception during conversion or comparison reverts to OriginalValue through
                // this same setter, so the revert is converted and checked like any other write.
                Value = OriginalValue;
            }
            finally
            {
                // Runs after the normal path and after a revert. CheckRequiredValue already writes
                // the required message on failure, and this writes the same localized text again.
                if (!CheckRequiredValue())
                {
                    ErrorMessage = Util.GetLocalized("Change_ErrorText_Required");
                }

                // Order matters: all required fields are rechecked first, then fields that depend
                // on this element type are revealed using the final Value.
                ChangesViewModel.CheckAllRequiredValues();
                ChangesViewModel.RevealFields(ChangeElementType, Value);
            }
        }
    }

    /// <summary>
    /// True only for devices whose manufacturer is "samsung" in any letter case and whose Android
    /// API level is below 32.
    /// </summary>
    public bool IsOldSamsungDevice => string.Equals(DeviceInfo.Manufacturer, "samsung", StringComparison.InvariantCultureIgnoreCase) && !OperatingSystem.IsAndroidVersionAtLeast(32);

    /// <summary>
    /// The same list instance is cleared and refilled on every rebuild, so a caller holding a
    /// reference to it sees the new contents.
    /// </summary>
    public List<ChangeDropDownData> Options { get; set; } = new();

    /// <summary>
    /// Starts true so the first read of PossibleOptions builds the list. The getter resets it to
    /// false, so it must be set true again to rebuild.
    /// </summary>
    public bool OptionsDirty { get; set; } = true;

    public List<ChangeDropDownData> PossibleOptions {
        get
        {
            if(OptionsDirty)
            {
                Options.Clear();
                // The first entry of every list is a reset option whose action calls Reset,
                // clearing both Value and ShownValue.
                Options.Add(new(this, ChangeElementType, () => { Reset(); }));

                // Receives the related field looked up in ChangeDictionary by the branches below;
                // it is null when the lookup fails.
                Change type;
                switch (ChangeElementType)
                {
                    case CET_ChangeElementType.SPI_SAR_Id:
                        var sros              = ChangesViewModel.Shipment.ShipmentArticle.ToList();
                        ChangesViewModel.ChangeDictionary.TryGetValue(CET_ChangeElementType.SPI_MAS_Id, out var mas);
                        // If no SPI_MAS_Id value is selected, or it is not a positive int, all shipment
                        // articles are offered unfiltered.
                        var selectedMasId = mas?.Value is int masId ? masId : 0;
                        if (selectedMasId > 0)
                        {
                            // Price rows count when they belong either to the shipment's own price
                            // list or to its parent price list.
                            int[] validPliIds = {ChangesViewModel.Shipment.SHI_PLI_Id, ChangesViewModel.Shipment.SHI_PLI_Id_Parent};

                            // Collects the MAP_PCC_Id of each price row for the selected site and
                            // compares those ids to article SAR_Id values below.
                            var allowedSarIds = ServerProxy.DataContainer.MaterialSitePriceCollectionCalculations.Where(ms =>
                                                                        validPliIds.Contains(ms.PLI_Id) &&
                                                                        ms.MAP_MAS_Id  == selectedMasId)
                                                                    .Select(ms => ms.MAP_PCC_Id)
                                                                    .ToHashSet();

                            // Filter shipment articles by known SAR_IDs
                            sros       = sros.Where(sar => allowedSarIds.Contains(sar.SAR_Id)).ToList();
                        }

                        foreach (var sro in sros)
                        {
                            // Each article option carries the description and both unit names as
                            // additional data.
                            var articleOption = new ChangeDropDownData(this, CET_ChangeElementType.SPI_SAR_Id, sro.OFF_Id, sro.SAR_Id, sro.SAR_Name);
                            articleOption.AdditionalData = new()
                                                                {
                                                                    new(this, CET_ChangeElementType.SPI_Descr, sro.OFF_Id, sro.SAR_Descr, ""),
                                                                };
                            articleOption.AdditionalData.Add(new (this, CET_ChangeElementType.SPI_Unit1Name,  sro.OFF_Id,  sro.SAR_Unit1Name, sro.SAR_Unit1Name));
                            articleOption.AdditionalData.Add(new (this, CET_ChangeElementType.SPI_Unit2Name, sro.OFF_Id,  sro.SAR_Unit2Name, sro.SAR_Unit2Name));

                            Options.Add(articleOption);
                        }
                        break;
                    case CET_ChangeElementType.SPI_MAS_Id:
                        // Without a SPI_SAR_Id entry in the dictionary, no sites are offered at all. With
                        // the entry present but no article selected (parsed as 0), every site that
                        // has price rows is offered.
                        if (ChangesViewModel.ChangeDictionary.TryGetValue(CET_ChangeElementType.SPI_SAR_Id, out type))
                        {
                            var validPliIds = new []{ChangesViewModel.Shipment.SHI_PLI_Id, ChangesViewModel.Shipment.SHI_PLI_Id_Parent};
                            // Groups price rows by MAP_MAS_Id. For example, rows (site 3, 10),
                            // (site 3, 10) and (site 3, 11) give 3 -> [10, 11], because Distinct
                            // removes the repeated id.
                            var sarToMasMap = ServerProxy.DataContainer.MaterialSitePriceCollectionCalculations
                                                         .Where(msPcc => validPliIds.Contains(msPcc.PLI_Id))
                                                         .GroupBy(msPcc => msPcc.MAP_MAS_Id)
                                                         .ToDictionary(
                                                                       g => g.Key,
                                                                       g => g.Select(ms => ms.MAP_PCC_Id).Distinct().ToList()
                                                                      );

                            foreach (var masOption in ServerProxy.DataContainer.MaterialSites)
                            {
                                // Sites with no price row on either price list are skipped, even
                                // when no article is selected.
                                if (sarToMasMap.TryGetValue(masOption.MAS_Id, out var allowedSarIds))
                                {
                                    // A missing, null or non-integer article value parses to 0,
                                    // which means no article filter.
                                    int.TryParse(type?.Value?.ToString(), out var selectedSarId);

                                    if (selectedSarId == 0 || allowedSarIds.Contains(selectedSarId))
                                    {
                                        Options.Add(new (this, CET_ChangeElementType.SPI_MAS_Id, masOption.OFF_Id, masOption.MAS_Id, masOption.MAS_Name));
                                    }
                                }
                            }
                        }
                        break;
                    // Damage types are not filtered by any other field.
                    case CET_ChangeElementType.DAM_DAT_Id:
                        foreach (var damageType in ServerProxy.DataContainer.DefaultDamageTypes)
                        {
                            Options.Add(new (this, CET_ChangeElementType.DAM_DAT_Id, damageType.OFF_Id, damageType.DAT_Id, damageType.DAT_Name, ObjectContext: damageType));
                        }
                        break;
                    // Offered damage events are those linked to the selected damage type through
                    // DamageTypeEvents. A link whose event id is not found in DamageEvents is
                    // skipped, and without a DAM_DAT_Id field no events are offered.
                    case CET_ChangeElementType.DAM_DAE_Id:
                        if (ChangesViewModel.ChangeDictionary.TryGetValue(CET_ChangeElementType.DAM_DAT_Id, out type))
                        {
                            foreach (var damageTypeEvent in ServerProxy.DataContainer.DamageTypeEvents.Where(x => x.DTE_DAT_Id.Equals(type?.Value)))
                            {
                                var damageEvent = ServerProxy.DataContainer.DamageEvents.FirstOrDefault(x => x.DAE_Id == damageTypeEvent.DTE_DAE_Id);
                                if(damageEvent != null)
                                    Options.Add(new (this, CET_ChangeElementType.DAM_DAE_Id, damageEvent.OFF_Id, damageEvent.DAE_Id, damageEvent.DAE_Name, ObjectContext: damageEvent));
                            }
                        }
                        break;
                    // Reasons are linked to the selected damage event through DamageEventReasons,
                    // and links whose reason id is missing from DamageReasons are skipped.
                    case CET_ChangeElementType.DAM_DAR_Id:
                        if (ChangesViewModel.ChangeDictionary.TryGetValue(CET_ChangeElementType.DAM_DAE_Id, out type))
                        {
                            // This comparison is done as strings, so it works whatever numeric
                            // type the DAM_DAE_Id value holds.
                            foreach (var damageEventReasons in ServerProxy.DataContainer.DamageEventReasons.Where(x => x.DER_DAE_Id.ToString().Equals(type?.Value?.ToString())))
                            {
                                var damageReason = ServerProxy.DataContainer.DamageReasons.FirstOrDefault(x => x.DAR_Id == damageEventReasons.DER_DAR_Id);
                                if(damageReason != null)
                                    Options.Add(new (this, CET_ChangeElementType.DAM_DAR_Id, damageReason.OFF_Id, damageReason.DAR_Id, damageReason.DAR_Name, ObjectContext: damageReason));
                            }
                        }
                        break;
                    // Options come from the shipment's own additional service types, not from the
                    // shared data container.
                    case CET_ChangeElementType.SHA_SAT_Id:
                        foreach (var addServ in ChangesViewModel.Shipment.ShipmentAddServiceType)
                        {
                            Options.Add(new (this, CET_ChangeElementType.SHA_SAT_Id, addServ.OFF_Id, addServ.SAT_Id, addServ.SAT_Name));
                        }
                        break;
                    // A loose item type is offered only when the shipment has no loose item of
                    // that type yet and the parent's UsedTypes has no entry for it under the
                    // "DLB_LIT_Id" key.
                    case CET_ChangeElementType.DLB_LIT_Id:
                        foreach (var looseItemType in ServerProxy.DataContainer.LooseItemTypes)
                        {
                            if (ChangesViewModel.Shipment?.ShipmentLooseItem.Any(x => x.DLB_LIT_Id == looseItemType.LIT_Id) != true)
                            {
                                if (ChangesViewModel.UsedTypes?.ContainsKey("DLB_LIT_Id") != true || !ChangesViewModel.UsedTypes["DLB_LIT_Id"].Contains(looseItemType.LIT_Id))
                                    Options.Add(new (this, CET_ChangeElementType.DLB_LIT_Id, looseItemType.OFF_Id, looseItemType.LIT_Id, looseItemType.LIT_Name, ObjectContext: looseItemType));
                            }
                        }
                        break;
                    // Project options use SPR_Name both as the stored value and as the shown text.
                    case CET_ChangeElementType.SHI_ProjectNumber:
                        foreach (var project in ChangesViewModel.Shipment.ShipmentProject)
                        {
                            Options.Add(new (this, CET_ChangeElementType.SHI_ProjectNumber, project.OFF_Id, project.SPR_Name, project.SPR_Name));
                        }
                        break;
                }
            }

            // Also reached on a clean read, so the cached list is returned without a rebuild.
            OptionsDirty = false;
            return Options;
        }
    }

    #endregion JSON Schema

    #region Command Interfaces
    #region Icommands

    /// <summary>
    /// ModifyNumberCommand
    /// </summary>
    public ICommand ModifyNumberCommand => new Command<bool>((positive) =>
    {
        // Adds 1 or subtracts 1 through ModifyNumericalValue.
        ModifyNumericalValue(positive ? 1 : -1);
    });

    /// <summary>
    /// ClearCommand
    /// </summary>
    public ICommand ClearCommand => new Command(OnClearCommand);

    /// <summary>
    /// OpenDropDownCommand
    /// </summary>
    public ICommand OpenDropDownCommand => new AsyncRelayCommand<bool>(async param =>
    {
        // Its bool parameter is passed to OnOpenDropDown, which opens the list only when that
        // value is false.
        await OnOpenDropDown(param);
    });

    /// <summary>
    /// Custom Command, eg. for customAttachment button in changes
    /// </summary>
    public ICommand CustomCommand { get; set; }

    /// <summary>
    /// OpenDeletePopupCommand
    /// </summary>
    public ICommand OpenDeletePopupCommand => new Command(OnOpenDeletePopupCommand);

    #endregion Icommands
    #endregion Command Interfaces
    #endregion  Properties

    #region Constructors

    /// <summary>
    /// The parent view model is needed by ReadOnly, ErrorMessage, IsChanged, Value and the option
    /// building, so it must not be null.
    /// </summary>
    public Change(ShipmentChangesViewModel changesViewModel)
    {
        ChangesViewModel = changesViewModel;
        MinValue         = 0; //set default minimum value as 0
    }

    #endregion Constructors

    #region Methods

    #region Public
    public void Reset()
    {
        // For a nullable ValueType such as int?, Activator.CreateInstance returns null, so the
        // field is cleared. For int it yields 0, which the required check treats as missing.
        if(ValueType.IsValueType)
            Value         = Activator.CreateInstance(ValueType);
        else
            Value = null;

        // Cleared after Value, so the displayed text ends empty even when the reset value is 0.
        ShownValue    = "";
    }

    /// <summary>
    /// Returns true for any element type not listed in RequiredCET, and in that case it also clears
    /// a message it set earlier.
    /// </summary>
    public bool CheckRequiredValue()
    {
        var isValid = true;

        // Rules for required fields in order: when Value is null it is missing; a value type is
        // missing when it equals its default, such as 0 or false; a DAM_DEA_Id attachment
        // collection is missing when it is empty; a string is missing when it is blank.
        if(ChangesViewModel.RequiredCET.Contains(ChangeElementType))
        {
            // When creating new, DAM_DAT_Id and SPI_SAR_Id satisfy each other. Either one having a value makes
            // both valid.
            if(  ChangesViewModel.CreateNew &&
               ( ChangeElementType.Equals(CET_ChangeElementType.DAM_DAT_Id) || ChangeElementType.Equals(CET_ChangeElementType.SPI_SAR_Id)) )
            {
                // Looks up both fields in the dictionary rather than using this.Value, so it gives
                // the same result whichever of the two calls it.
                ChangesViewModel.ChangeDictionary.TryGetValue(CET_ChangeElementType.DAM_DAT_Id, out Change damageType);
                ChangesViewModel.ChangeDictionary.TryGetValue(CET_ChangeElementType.SPI_SAR_Id, out Change articleType);
                isValid = damageType?.Value != null || articleType?.Value != null;
            }
            else if(Value == null)
                isValid = false;
            else if(ValueType.IsValueType)
                isValid = !Util.ConvertValueToType(Value, ValueType).Equals(
                    Activator.CreateInstance(ValueType));
            else if(ChangeElementType.Equals(CET_ChangeElementType.DAM_DEA_Id) && Value is ObservableCollection<DamageAttachmentViewModel>)
            {
                var attachmentCollection = Value as ObservableCollection<DamageAttachmentViewModel>;

                isValid = attachmentCollection?.Count > 0;
            }
            else if(Value is string stringValue)
                isValid = !string.IsNullOrWhiteSpace(stringValue);
            else
                isValid = Value != null;
        }

        // On failure, the required text replaces any current message, including a conversion
        // error.
        if(!isValid)
        {
            ErrorMessage         = Util.GetLocalized("Change_ErrorText_Required");
            _requiredValueMissing = true;

        } else
        {
            // Clears the message only if this check wrote it, so a conversion error set by the
            // Value setter survives a passing check.
            if(_requiredValueMissing)
                ErrorMessage = "";

            _requiredValueMissing = false;
        }

        return isValid;
    }

    #endregion Public

    #region Private

    private void ModifyNumericalValue(int mod)
    {
        // Only these six numeric types react, and any other ValueType leaves Value unchanged.
        if(ValueType == typeof(int) || ValueType == typeof(double) || ValueType == typeof(decimal) || ValueType == typeof(int?) ||
           ValueType == typeof(double?) || ValueType == typeof(decimal?))
        {
            // The current value is converted to ValueType first, so a stored string such as "2.5"
            // still parses.
            var val          = Util.ConvertValueToType(Value, ValueType);
            var castValue = decimal.TryParse(val?.ToString(), out var numValue);

            // For example, Value 2.5 with mod -1 becomes 1.5. A null or unparsable value becomes
            // mod itself, so -1 on an empty field passes through the Value setter and is clamped
            // to MinValue, giving 0 by default.
            if(castValue)
                Value = numValue + mod;
            else
                Value = mod;
        }
    }

    private void OnClearCommand()
    {
        // Goes through the Value setter, so clearing a required field raises its required message
        // and may change IsChanged.
        Value = null;
    }

    #endregion Private

    #endregion Methods

    #region Command Methods

    private async Task OnOpenDropDown(object param)
    {
        // A null or false parameter opens the parent's drop-down for this field, and true does
        // nothing.
        if(param == null || !(bool) param)
            await ChangesViewModel.OnOpenDropDown(this);
    }


    private void OnOpenDeletePopupCommand()
    {
        // Only raises the parent's flag, and the parent is left to show and handle the popup.
        ChangesViewModel.ShowDeletePopup = true;
    }

    #endregion
}
