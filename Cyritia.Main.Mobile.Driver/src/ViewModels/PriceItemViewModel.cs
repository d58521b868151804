/*
 * Wraps a ShipmentPriceItem and exposes its quantities, unit names, extra ids, code, name and
 * description as read-only strings for binding. Every property reads the wrapped item when
 * accessed, so nothing is cached. No change notification is raised if the item's fields change
 * afterwards.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class PriceItemViewModel : BaseViewModel
{
    private ShipmentPriceItem _shipmentPriceItem;

    public string QUANTITY => _shipmentPriceItem.SPI_Quantity.ToString();
    public string UNIT1QUANTITY => _shipmentPriceItem.SPI_Unit1Quantity.ToString();
    public string UNIT1NAME => _shipmentPriceItem.SPI_Unit1Name;
    public string UNIT2QUANTITY => _shipmentPriceItem.SPI_Unit2Quantity.ToString();
    public string UNIT2NAME => _shipmentPriceItem.SPI_Unit2Name;


    public string EXTRAID1 => _shipmentPriceItem.SPI_ExtraId1;
    public string EXTRAID2 => _shipmentPriceItem.SPI_ExtraId2;
    public string EXTRAID3 => _shipmentPriceItem.SPI_ExtraId3;
    public string EXTRAID4 => _shipmentPriceItem.SPI_ExtraId4;
    public string EXTRAID5 => _shipmentPriceItem.SPI_ExtraId5;
    public string EXTRAID6 => _shipmentPriceItem.SPI_ExtraId6;
    public string EXTRAID7 => _shipmentPriceItem.SPI_ExtraId7;
    public string EXTRAID8 => _shipmentPriceItem.SPI_ExtraId8;
    public string CODE => _shipmentPriceItem.SPI_Code;
    public string NAME => _shipmentPriceItem.SPI_Name;
    public string DESCR => _shipmentPriceItem.SPI_Descr;

    /// <summary>
    /// Resolved on each read by handing the shared ServerProxy.DataContainer to the item, so the
    /// result reflects whatever that container holds at that moment.
    /// </summary>
    public string MATERIALSITE =>
        _shipmentPriceItem.GetMaterialSiteName(ServerProxy.DataContainer);

    public PriceItemViewModel(ShipmentPriceItem shipmentPriceItem)
    {
        _shipmentPriceItem = shipmentPriceItem;
    }
}
