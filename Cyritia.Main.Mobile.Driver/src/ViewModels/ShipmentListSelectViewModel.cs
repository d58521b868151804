/*
 * Drives a shipment-choice menu through messages. A ToggleSelectShipmentMenuMessage supplies the
 * candidate shipments and whether the menu is shown; the list is rebuilt into one titled menu
 * group. Picking an entry, or closing, sends a ShipmentListSelectChosenMessage carrying the
 * shipment or null, then hides the menu. FieldData is a settings holder that pairs a
 * change-element type with default value, visibility, inclusion and value-type details through
 * overlapping constructors.
 */
using BarcodeScanning;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.AdjustedTime;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.SyncData;
using System.Collections.ObjectModel;
using static Cyritia.Main.Mobile.SyncData.ShipmentChangeValue;
using System.Windows.Input;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class FieldData
    {
        public CET_ChangeElementType CET { get; set; }
        public bool DefaultValue { get; set; }
        public bool DefaultVisible { get; set; }
        public bool ForceIncluded { get; set; }
        public Type ValueType { get; set; }
        public Type ServerValueType { get; set; }
        public string AlternateShownValue { get; set; }
        public ICommand CustomCommand { get; set; }

        /// <summary>
        /// Only this constructor fixes DefaultVisible to true instead of taking it as a parameter;
        /// ForceIncluded stays false.
        /// </summary>
        public FieldData(CET_ChangeElementType CET, bool defaultValue)
        {
            this.CET = CET;
            this.DefaultValue = defaultValue;
            this.DefaultVisible = true;
        }

        public FieldData(CET_ChangeElementType CET, bool defaultValue, bool defaultVisible, bool forceIncluded)
        {
            this.CET = CET;
            this.DefaultValue = defaultValue;
            this.DefaultVisible = defaultVisible;
            this.ForceIncluded = forceIncluded;
        }
        /// <summary>
        /// ForceIncluded stays false here, and ValueType and AlternateShownValue are null unless
        /// passed.
        /// </summary>
        public FieldData(CET_ChangeElementType CET, bool defaultValue, bool defaultVisible, Type valueType = null, string alternateShownValue = null)
        {
            this.CET = CET;
            this.DefaultValue = defaultValue;
            this.DefaultVisible = defaultVisible;
            this.ValueType = valueType;
            this.AlternateShownValue = alternateShownValue;
        }

        /// <summary>
        /// Chains to the previous constructor, so the only extra step is storing originalValueType
        /// as ServerValueType.
        /// </summary>
        public FieldData(CET_ChangeElementType CET, bool defaultValue, bool defaultVisible, Type valueType, Type originalValueType, string alternateShownValue = null)
            : this(CET, defaultValue, defaultVisible, valueType, alternateShownValue)
        {
            this.ServerValueType = originalValueType;
        }
    }

    public class ShipmentListSelectViewModel : BaseMenuViewModel
    {
        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand CloseSelectCommand => new Command(OnCloseSelectCommand);

        /// <summary>
        /// Every menu item binds this command, with its own shipment as the parameter.
        /// </summary>
        public ICommand ChooseShipmentCommand => new Command<ScanResultDelivery>(ChooseShipment);

        public List<ScanResultDelivery?> Shipments { get; set; } = new List<ScanResultDelivery?>();

        public List<MenuListModel> ShipmentOptions
        {
            get
            {
                // With no shipments, no group is returned, rather than a titled group with no
                // entries.
                if (Shipments.Count == 0) return new List<MenuListModel>();
                return new List<MenuListModel>()
                {
                    new MenuListModel()
                    {
                        Title = Util.GetLocalized("Common_Shipments"),
                        MenuItems = new ObservableCollection<MenuItemModel>(Shipments.Select(s => new MenuItemModel()
                        {
                            PrimaryText = s.ADR_AddrLine1From + " " + Util.GetLocalized("Design_ArrowRight") + " " + s.ADR_AddrLine1To,
                            SecondaryText = s.DEL_Id.ToString(),
                            Command = ChooseShipmentCommand,
                            CommandParameter = s,
                        })),
                    }
                };
            }
        }

        public ShipmentListSelectViewModel()
        {
            // Load only raises the change notification; the getter then rebuilds the options from
            // whatever Shipments holds at that moment.
            this.Load = new Command(() => { OnPropertyChanged("ShipmentOptions"); });

            WeakReferenceMessenger.Default.Register<ShipmentListSelectViewModel, ToggleSelectShipmentMenuMessage>(this, (r, m) =>
            {
                // Clear empties the previous list object itself, so any other holder of that list
                // also sees it empty.
                this.Shipments.Clear();
                this.Shipments = m.Value.Item1;
                // Runs after the reassignment so the refresh reads the new shipments before Item2
                // shows or hides the menu.
                this.Load.Execute(null);
                this.ToggleMenu(m.Value.Item2);
            });
        }

        private void OnCloseSelectCommand()
        {
            // Listeners receive null when the menu is closed without a choice.
            WeakReferenceMessenger.Default.Send(new ShipmentListSelectChosenMessage(null));
            this.ToggleMenu(false);
        }

        private void ChooseShipment(ScanResultDelivery chosenShipment)
        {
            WeakReferenceMessenger.Default.Send(new ShipmentListSelectChosenMessage(chosenShipment));
            this.ToggleMenu(false);
        }
    }
}
