/*
 * Holds one selectable entry of a drop-down that belongs to a Change and a change element type.
 * Each entry carries the value to store, the text to show, a display name, and either a source
 * object or a select callback. The first constructor builds a real entry and takes its name from
 * the caller or from the server proxy's data container. The second builds a "none" entry with no
 * value and a callback.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.SyncData;
using System;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class ChangeDropDownData
    {
        public Change Change { get; set; }

        public ShipmentChangeValue.CET_ChangeElementType changeElementType;
        public int OFF_Id { get; set; }
        public object Value { get; set; }
        public string ShownValue { get; set; }
        public string Name { get; set; }
        public object SourceObject { get; set; }
        public List<ChangeDropDownData> AdditionalData { get; set; } = new List<ChangeDropDownData>();
        public Action OnSelect { get; set; }

        ServerProxy _serverProxy;
        /// <summary>
        /// Fetched from the DependencyService on first use and then cached. It is read only when
        /// the first constructor gets no usable name.
        /// </summary>
        ServerProxy ServerProxy => _serverProxy ?? (_serverProxy = DependencyService.Get<ServerProxy>());

        public ChangeDropDownData(Change change, ShipmentChangeValue.CET_ChangeElementType cet, int OFF_Id, object value, string shownValue, string name = null, object ObjectContext = null)
        {
            Change = change;
            this.changeElementType = cet;
            this.OFF_Id = OFF_Id;
            Value = value;
            ShownValue = shownValue;
            // A null, empty or whitespace name falls back to the container's name for the element
            // type, with the localized enum name passed as the second argument.
            Name = !string.IsNullOrWhiteSpace(name) ? name : ServerProxy.DataContainer.GetPropertyChangeName(cet, cet.ToString().GetLocalized());
            SourceObject = ObjectContext;
        }

        public ChangeDropDownData(Change change, ShipmentChangeValue.CET_ChangeElementType cet, Action onSelect)
        {
            Change = change;
            this.changeElementType = cet;

            // Id 0, a null Value and the localized "none" text make up the empty choice.
            OFF_Id = 0;
            Value = null;
            ShownValue = "Common_None".GetLocalized();
            OnSelect = onSelect;
            Name = cet.ToString().GetLocalized();
        }
    }
}
