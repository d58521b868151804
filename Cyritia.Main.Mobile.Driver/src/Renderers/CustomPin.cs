/*
 * Defines a map pin that carries a delivery item, a company name, a stop kind, a pickup flag and a
 * status. The pin is built either from raw values or from a PinViewModel, and both constructors
 * start its status at Initial. Item, Company, StopKind and Status are plain auto-properties next
 * to the static bindable property declarations.
 */
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using System;

using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Renderers
{
    public class CustomPin : Pin
    {
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(nameof(Item), typeof(Item), typeof(CustomPin), new Item(), BindingMode.TwoWay);
        public static readonly BindableProperty CompanyProperty = BindableProperty.Create(nameof(Company), typeof(string), typeof(CustomPin), String.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty StopKindProperty = BindableProperty.Create(nameof(StopKind), typeof(string), typeof(CustomPin), String.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty TimestampProperty = BindableProperty.Create("Timestamp", typeof(string), typeof(CustomPin), String.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(StatusType), typeof(CustomPin), StatusType.Initial, BindingMode.TwoWay);

        public Item Item { get; set; }

        public string Company { get; set; }

        public string StopKind { get; set; }

        public bool IsPickup { get; set; }

        public StatusType Status { get; set; }

        public CustomPin(Item item, Location pos, string address, string company, string stopKind = "From", bool isNew = true, string timestamp = "") : base()
        {
            Item = item;
            Location = pos;
            Address = address;
            // Here the pin label shows the company name.
            Label = company;
            Company = company;
            StopKind = stopKind;
            // The pin is a pickup only when stopKind is exactly "From", which is the default. The
            // comparison is case-sensitive, so any other value marks a delivery stop.
            IsPickup = stopKind == "From";
            Status = StatusType.Initial;
        }

        public CustomPin(PinViewModel location) : base()
        {
            Item = location.Item;
            Location = location.Position;
            // Unlike the other constructor, this one fills the pin Address from the company and
            // the Label from the view model's address.
            Address = location.Company;
            Label = location.Address;
            Company = location.Company;
            StopKind = location.StopKind;
            // The pickup flag is copied from the view model rather than derived from StopKind.
            IsPickup = location.IsPickup;
            Status = StatusType.Initial;
        }
    }
}
