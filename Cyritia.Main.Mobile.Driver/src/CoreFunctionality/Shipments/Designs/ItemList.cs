/*
 * Item that stores only the path prefix passed to its constructor; the prefix can still be set
 * afterwards.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class ItemList : ItemBase
{
    public string PathStart { get; set; }

    public ItemList(string pathStart)
    {
        PathStart = pathStart;
    }
}
