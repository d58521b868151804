/*
 * Chooses which of four settable templates renders each bound object. Collection view models are
 * checked first, then Item models split on their ConsignmentItem flag, and anything else falls
 * through to the header template.
 */
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Xamarin.Forms;

namespace Cyritia.Main.Mobile.Driver.Views
{
    public partial class ProofOfDeliveryPage : ContentPage
    {
    }

    public class ItemsTemplateSelactor : DataTemplateSelector
    {
        public DataTemplate CollectionShipmentTemplate { get; set; }
        public DataTemplate SingleShipmentTemplate { get; set; }
        public DataTemplate ConsignmentTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object type, BindableObject container)
        {
            if (type is ItemCollectionViewModel)
            {
                return CollectionShipmentTemplate;
            }

            if (type is Item itemModel)
            {
                // Only false selects the single-shipment template; every other value takes the
                // default branch to the consignment template.
                switch (itemModel.ConsignmentItem)
                {
                    case false:
                        return SingleShipmentTemplate;
                    default:
                        return ConsignmentTemplate;
                }
            }

            // Any other object, including null, gets the header template.
            return HeaderTemplate;
        }
    }
}
