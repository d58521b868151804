using System;
using NodaTime;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using static Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;

namespace Cyritia.Main.Mobile.Driver.Views
{
    /// <summary>
    /// Maps each Change row in the shipment change list to its input control. The XAML that uses
    /// this selector must set every template property below. A template left unset makes the
    /// matching field get a null template.
    /// </summary>
    public class ShipmentChangeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringEntryShipmentChangeTemplate { get; set; }
        public DataTemplate StringEditorShipmentChangeTemplate { get; set; }
        public DataTemplate DecimalShipmentChangeTemplate { get; set; }
        public DataTemplate NullableDecimalShipmentChangeTemplate { get; set; }
        public DataTemplate LabelShipmentChangeTemplate { get; set; }
        public DataTemplate DateShipmentChangeTemplate { get; set; }
        public DataTemplate TimeShipmentChangeTemplate { get; set; }
        public DataTemplate DropDownShipmentChangeTemplate { get; set; }
        public DataTemplate ImageListShipmentChangeTemplate { get; set; }
        public DataTemplate CommandShipmentChangeTemplate { get; set; }
        public DataTemplate CheckBoxListChangeTemplate { get; set; }
        public DataTemplate DropDownAndEntryShipmentChangeTemplate { get; set; }
        public DataTemplate DeleteButtonTemplate { get; set; }
        /// <summary>
        /// This reads the shared StorageManager singleton on each access. It only supplies the
        /// default codes below.
        /// </summary>
        public StorageManager Storage { get => StorageManager.Instance; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a Change. Any other object, or null, makes the "as" cast yield null
            // and this line throws a NullReferenceException.
            CET_ChangeElementType changeElement = (item as Change).ChangeElementType;
            // The action button only gets the command template in Order mode. In any other mode
            // there is no switch case for it, so it falls through to the value-type checks below.
            if (changeElement == CET_ChangeElementType.ActionButton && (item as Change).ChangesViewModel.CurrentChangesMode == ShipmentChangesViewModel.ChangesMode.Order) return CommandShipmentChangeTemplate;
            switch (changeElement)
            {
                case CET_ChangeElementType.ShipmentID:
                case CET_ChangeElementType.MilkRunPoint:
                case CET_ChangeElementType.MilkRunVehicleDriver:
                case CET_ChangeElementType.MilkRunVehicleRegistration:
                case CET_ChangeElementType.MilkRunFormName:
                case CET_ChangeElementType.MilkRunTransportNumber:
                case CET_ChangeElementType.MilkRunVehicleDriver1:
                case CET_ChangeElementType.MilkRunVehicleDriver1Phone:
                case CET_ChangeElementType.MilkRunVehicleDriver2:
                case CET_ChangeElementType.MilkRunVehicleDriver2Phone:
                case CET_ChangeElementType.MilkRunVehicleBackUpDriver:
                case CET_ChangeElementType.MilkRunVehicleBackUpDriverPhone:
                case CET_ChangeElementType.MilkRunVehicleRegistration1:
                case CET_ChangeElementType.MilkRunVehicleRegistration2:
                case CET_ChangeElementType.MilkRunVehicleBackUpRegistration:
                case CET_ChangeElementType.MilkRunVehicleFleet:
                case CET_ChangeElementType.MilkRunVehicleVin:
                case CET_ChangeElementType.MilkRunLoadingPayload:
                case CET_ChangeElementType.MilkRunLoadingMetrePayload:
                case CET_ChangeElementType.MilkRunLoadingVolume:
                case CET_ChangeElementType.MilkRunLoadingMetreVolume:
                case CET_ChangeElementType.MilkRunPalletsLoading:
                case CET_ChangeElementType.MilkRunWorkersAmount:
                case CET_ChangeElementType.MilkRunFormLocation:
                case CET_ChangeElementType.MilkRunUnloadingPayload:
                case CET_ChangeElementType.MilkRunUnloadingMetrePayload:
                case CET_ChangeElementType.MilkRunUnloadingVolume:
                case CET_ChangeElementType.MilkRunUnloadingMetreVolume:
                case CET_ChangeElementType.PostTripDeclClearingFormName:
                case CET_ChangeElementType.PostTripDeclClearingTripNumber:
                case CET_ChangeElementType.PostTripDeclClearingVehicleNumber:
                    return StringEntryShipmentChangeTemplate;
                case CET_ChangeElementType.Comment:
                case CET_ChangeElementType.Location:
                case CET_ChangeElementType.PublicComment:
                case CET_ChangeElementType.PersonalData:
                case CET_ChangeElementType.DpdDispatchListComment:
                case CET_ChangeElementType.PostTripDeclClearingComment:
                case CET_ChangeElementType.CustomerComment:
                case CET_ChangeElementType.Barcodes:
                    return StringEditorShipmentChangeTemplate;
                case CET_ChangeElementType.Weight:
                case CET_ChangeElementType.ChargeableWeight:
                case CET_ChangeElementType.MilkRunLoadingWeight:
                case CET_ChangeElementType.MilkRunLoadingWeightDifference:
                case CET_ChangeElementType.MilkRunUnloadingWeight:
                case CET_ChangeElementType.MilkRunUnloadingWeightDifference:
                case CET_ChangeElementType.MilkRunLoadedCarryEquipmentWeight:
                case CET_ChangeElementType.MilkRunCloseAssemblyEquipmentWeight:
                case CET_ChangeElementType.MilkRunCarryLoadedEquipmentWeight:
                case CET_ChangeElementType.MilkRunCloseVehicleEquipmentWeight:
                case CET_ChangeElementType.MilkRunCloseTransportEquipmentWeight:
                case CET_ChangeElementType.MileageKm:
                case CET_ChangeElementType.MileageKmAfter:
                case CET_ChangeElementType.MilkRunDeclareLoadingWeight:
                case CET_ChangeElementType.MilkRunDeclareLoadingWeightDifference:
                case CET_ChangeElementType.MilkRunDeclareUnloadingWeight:
                case CET_ChangeElementType.MilkRunDeclareUnloadingWeightDifference:
                case CET_ChangeElementType.PostTripDeclClearingWorkHour:
                    return DecimalShipmentChangeTemplate;
                // These fields use the nullable numeric template, so they may be left empty. The
                // fields in the list above always take a number.
                case CET_ChangeElementType.Pieces:
                case CET_ChangeElementType.ChargeableVolume:
                case CET_ChangeElementType.Volume:
                case CET_ChangeElementType.PalletSpaces:
                case CET_ChangeElementType.LoadingMetres:
                case CET_ChangeElementType.MilkRunDeclarePalletsLoading:
                case CET_ChangeElementType.MilkRunLoadingTime:
                case CET_ChangeElementType.MilkRunPointLoadingStart:
                case CET_ChangeElementType.MilkRunPointLoadingEnd:
                case CET_ChangeElementType.MilkRunPointOfferedLoadingStart:
                case CET_ChangeElementType.MilkRunPointOfferedLoadingEnd:
                case CET_ChangeElementType.MilkRunPointLoadingAcceptanceTime:
                case CET_ChangeElementType.MilkRunUnloadingTime:
                    return NullableDecimalShipmentChangeTemplate;
                case CET_ChangeElementType.MilkRunPointTime:
                case CET_ChangeElementType.MilkRunPointOfferedTime:
                case CET_ChangeElementType.AdvertisedTime:
                    return TimeShipmentChangeTemplate;
                case CET_ChangeElementType.AdvertisedDate:
                case CET_ChangeElementType.MilkRunPointDate:
                    return DateShipmentChangeTemplate;
                case CET_ChangeElementType.AttemptForTimeWindow:
                case CET_ChangeElementType.ShipmentType:
                case CET_ChangeElementType.ServiceCode:
                case CET_ChangeElementType.LoadingArea:
                case CET_ChangeElementType.MilkRunPointLoadingNotes:
                case CET_ChangeElementType.UnloadingArea:
                case CET_ChangeElementType.MilkRunVehicleType:
                    return DropDownShipmentChangeTemplate;
                case CET_ChangeElementType.PictureList:
                    return ImageListShipmentChangeTemplate;
                case CET_ChangeElementType.PostTripDeclClearingWorkers:
                    return CheckBoxListChangeTemplate;
                case CET_ChangeElementType.ZoneCode:
                    return DropDownAndEntryShipmentChangeTemplate;
                case CET_ChangeElementType.DefaultCustomerCode:
                    (item as Change).Value = Storage.AppDefaultCustomerCode;
                    return StringEntryShipmentChangeTemplate;
                case CET_ChangeElementType.DefaultServiceTypeCode:
                    (item as Change).Value = Storage.AppDefaultServiceTypeCode;
                    return StringEntryShipmentChangeTemplate;
                case CET_ChangeElementType.DeleteButton:
                    return DeleteButtonTemplate;
            }

            // This is the fallback for element types not listed in the switch, such as the action
            // button outside Order mode. The template is then picked from the CLR type of the
            // value alone.
            var valueType = (item as Change).ValueType;
            if (valueType == typeof(string)) return StringEntryShipmentChangeTemplate;
            // Int, decimal and double share one numeric template. Integer input is therefore not
            // separated from fractional input at this level.
            if (valueType == typeof(int) || valueType == typeof(decimal) || valueType == typeof(double))
                return DecimalShipmentChangeTemplate;
            // LocalTime values also get the date template here. Only element types listed in the
            // switch reach the separate time template.
            if (valueType == typeof(DateTime) || valueType == typeof(LocalTime) || valueType == typeof(LocalDate))
                return DateShipmentChangeTemplate;
            // Any other value type, including a null ValueType, is shown read-only as a label.
            return LabelShipmentChangeTemplate;
        }
    }
}
