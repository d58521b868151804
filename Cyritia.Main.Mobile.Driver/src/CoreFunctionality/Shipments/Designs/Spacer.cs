/*
 * A design item whose Height and Width are nullable and stay null unless set.
 */
using Microsoft.Maui.Layouts;
using static Cyritia.Main.Mobile.SyncData.ShipmentStatus;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class Spacer:ItemBase
{
    public int? Height;
   
    public int? Width;

}
