/*
 * Represents one pickup or delivery stop as a map pin. It holds the item, a display position,
 * address and company text, and an earliest/latest time window. The constructor fixes the
 * descriptive fields and nudges the given coordinates by a tiny random amount. Item, position,
 * time window and status raise change notifications through SetProperty. Equals tells whether a
 * rebuilt pin carries the same data as an existing one.
 */
using System;
using Microsoft.Maui.Devices.Sensors;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class PinViewModel : BaseViewModel
{
    private Item _item;
    private Location _position;
    private StatusType _status;
    private string _timeEarliest;
    private string _timeLatest;

    public string Address { get; }
    public string Company { get; }
    public string StopKind { get; }

    public string Timestamp { get; }

    public bool IsNew { get; set; }

    public bool IsPickup { get; set; }

    public Item Item
    {
        get => _item;
        set => SetProperty(ref _item, value);
    }

    public Location Position
    {
        get => _position;
        set => SetProperty(ref _position, value);
    }

    public string TimeEarliest
    {
        get => _timeEarliest;
        set => SetProperty(ref _timeEarliest, value);
    }

    public string TimeLatest
    {
        get => _timeLatest;
        set => SetProperty(ref _timeLatest, value);
    }

    public StatusType Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// Returns false on null, on a different Item reference, on coordinates that differ after
    /// formatting with "#.###", or on any differing text field. For example, latitudes 52.3714 and
    /// 52.3716 format as "52.371" and "52.372" and so differ. Timestamp, IsPickup, IsNew and Status
    /// are not compared.
    /// </summary>
    public bool Equals(PinViewModel vm)
    {
        if (vm == null)
            return false;

        // Compare references
        if (Item != vm.Item)
            return false;

        //Update if the position changes to 3 decimals
        if (Position.Latitude.ToString("#.###") != vm.Position.Latitude.ToString("#.###") ||
            Position.Longitude.ToString("#.###") != vm.Position.Longitude.ToString("#.###"))
            return false;
        if (Address != vm.Address
          || Company != vm.Company || StopKind != vm.StopKind ||

          TimeEarliest != vm.TimeEarliest || TimeLatest != vm.TimeLatest)
        {
            return false;
        }

        return true;
    }

    public PinViewModel(Item item, string address, string companyName,
        Location position, bool isPickup = true, string timestamp = "")
    {
        Item = item;
        Address = address;
        Company = companyName;
        // Offset slightly so pins at the same place are not drawn on top of each other
        if (position is not null)
        {
            // NextDouble returns a value in [0,1), so each coordinate moves by less than 0.000025
            // degrees either way. For example, latitude 52.0 with a draw of 0.9 becomes 52.0 + 0.4
            // * 0.00005 = 52.00002. A null position leaves Position unset.
            var rand = new Random();
            Position = new Location(position.Latitude
                                    + ((rand.NextDouble() - 0.5) * 0.00005),
            position.Longitude + ((rand.NextDouble() - 0.5) * 0.00005));
        }

        // Pickups are labelled "From" and other stops "To".
        StopKind = isPickup ? "From" : "To";
        IsPickup = isPickup;
        Timestamp = timestamp;
        IsNew = true;
        Status = StatusType.Initial;
    }
}

/// <summary>
/// Display state of a map pin.
/// </summary>
public enum StatusType
{
    Initial
}
