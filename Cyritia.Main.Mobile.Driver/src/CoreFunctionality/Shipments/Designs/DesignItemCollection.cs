/*
 * Adds to ItemBase only a collection type flag, which is either Row or ScrollList.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class DesignItemCollection : ItemBase
{
    public enum CollectionType
    {
        Row,
        ScrollList
    };

    public CollectionType ItemCollectionType { get; set; }
}
