/*
 * Presents a ShipmentPod's date, time and name as read-only strings, formatting them on each read
 * as yyyy-MM-dd and 24-hour HH:mm.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class PodViewModel(ShipmentPod shipmentPod) : BaseViewModel
{
    public string DATE => shipmentPod.SHP_Date.ToString("yyyy-MM-dd");
    public string TIME => shipmentPod.SHP_Time.ToString("HH:mm");
    public string NAME => shipmentPod.SHP_Name;
}
