using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// Picks the template of a row in the items lists: group headers take CollectionShipmentTemplate,
/// items are drawn from the loaded design by the page (single shipment or consignment summary),
/// anything else takes HeaderTemplate.
/// </summary>
public class ItemsTemplateSelector : DataTemplateSelector
{
    private readonly ItemsPage _page;

    public DataTemplate CollectionShipmentTemplate { get; set; }
    public DataTemplate HeaderTemplate { get; set; }

    public ItemsTemplateSelector(ItemsPage page)
    {
        _page = page;
    }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item switch
    {
        ItemCollectionViewModel => CollectionShipmentTemplate,
        Item shipment => ItemTemplate(shipment),
        _ => HeaderTemplate
    };

    /// <summary>
    /// Each item is drawn from the summary design for its customer, service type and vehicle type.
    /// </summary>
    private DataTemplate ItemTemplate(Item item)
    {
        var vm = item.ViewModel;
        var section = !item.ConsignmentItem ? Loader.DesignSection.Summary : Loader.DesignSection.SummaryConsignment;
        var design = DependencyService.Get<Loader>()?.GetDesign(vm?.CUSTOMERCODE ?? "", vm?.SERVICETYPECODE ?? "", vm?.VEHICLETYPECODE ?? "", section);
        return !item.ConsignmentItem
                   ? new DataTemplate(() => _page.ShipmentDataTemplate(design?.Summary))
                   : new DataTemplate(() => _page.ConsignmentDataTemplate(design));
    }
}
