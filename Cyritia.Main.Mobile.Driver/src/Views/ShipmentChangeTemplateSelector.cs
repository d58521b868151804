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
            // The package summary opens the package menu (its CustomCommand) and only gets the
            // command template in Order mode. In any other mode it falls through to the value-type
            // checks below.
            if (changeElement == CET_ChangeElementType.SHI_Packages && (item as Change).ChangesViewModel.CurrentChangesMode == ShipmentChangesViewModel.ChangesMode.Order) return CommandShipmentChangeTemplate;
            switch (changeElement)
            {
                // Free texts are edited in a multi-line editor.
                case CET_ChangeElementType.SHI_Message:
                case CET_ChangeElementType.SHI_DriverMessage:
                case CET_ChangeElementType.SHI_ExternalMessage:
                case CET_ChangeElementType.SHI_SenderInstruction:
                case CET_ChangeElementType.SHI_TimeFailureComment:
                case CET_ChangeElementType.DAM_Comment:
                    return StringEditorShipmentChangeTemplate;
                // The fields whose choices Change.PossibleOptions lists.
                case CET_ChangeElementType.SPI_SAR_Id:
                case CET_ChangeElementType.SPI_MAS_Id:
                case CET_ChangeElementType.DAM_DAT_Id:
                case CET_ChangeElementType.DAM_DAE_Id:
                case CET_ChangeElementType.DAM_DAR_Id:
                case CET_ChangeElementType.SHA_SAT_Id:
                case CET_ChangeElementType.DLB_LIT_Id:
                case CET_ChangeElementType.SHI_ProjectNumber:
                    return DropDownShipmentChangeTemplate;
                // The damaged packages, one check box each.
                case CET_ChangeElementType.DAM_SPA_Ids:
                    return CheckBoxListChangeTemplate;
                // The damage's photos, with buttons to add more.
                case CET_ChangeElementType.DAM_DEA_Id:
                    return ImageListShipmentChangeTemplate;
                // A new order starts from the app's default customer and service type.
                case CET_ChangeElementType.SHI_CustomerCode when (item as Change).ChangesViewModel.CurrentChangesMode == ShipmentChangesViewModel.ChangesMode.Order:
                    (item as Change).Value = Storage.AppDefaultCustomerCode;
                    return StringEntryShipmentChangeTemplate;
                case CET_ChangeElementType.SHI_ServiceTypeCode when (item as Change).ChangesViewModel.CurrentChangesMode == ShipmentChangesViewModel.ChangesMode.Order:
                    (item as Change).Value = Storage.AppDefaultServiceTypeCode;
                    return StringEntryShipmentChangeTemplate;
                case CET_ChangeElementType.SPI_Remove:
                    return DeleteButtonTemplate;
            }

            // This is the fallback for element types not listed in the switch, such as the package
            // summary outside Order mode. The template is then picked from the CLR type of the
            // value alone.
            var valueType = (item as Change).ValueType;
            if (valueType == typeof(string)) return StringEntryShipmentChangeTemplate;
            // Int, decimal and double share one numeric template. Integer input is therefore not
            // separated from fractional input at this level.
            if (valueType == typeof(int) || valueType == typeof(decimal) || valueType == typeof(double))
                return DecimalShipmentChangeTemplate;
            // Nullable numbers may be left empty.
            if (valueType == typeof(int?) || valueType == typeof(decimal?) || valueType == typeof(double?))
                return NullableDecimalShipmentChangeTemplate;
            // LocalTime values also get the date template here. Only element types listed in the
            // switch reach the separate time template.
            if (valueType == typeof(DateTime) || valueType == typeof(LocalTime) || valueType == typeof(LocalDate))
                return DateShipmentChangeTemplate;
            // Any other value type, including a null ValueType, is shown read-only as a label.
            return LabelShipmentChangeTemplate;
        }
    }
}
