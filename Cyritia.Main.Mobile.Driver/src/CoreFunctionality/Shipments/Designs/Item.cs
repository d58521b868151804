/*
 * Design item with a name, a font, an optional width and height, and an optional alignment on each
 * axis. Copy reuses the base copy and casts the result to Item.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class Item : ItemBase
{
    private int? _width;
    private int? _height;
    public string Name { get; set; } = "";

    public FontData Font { get; set; }

    public enum Alignment
    {
        START,
        CENTER,
        END
    }

    public Alignment? HorizontalAlignment { get; set; }

    public Alignment? VerticalAlignment { get; set; }

    public bool SaveWidth { get; set; }

    public override Item Copy() => (Item)base.Copy();


    public int? Width
    {
        get
        {
            return _width;
        }
        set
        {
            // A null value compares false here and is stored as null, while 0 or a negative value
            // becomes -1; for example, Width = 0 reads back as -1.
            if (value < 1)
            {
                _width = -1;
            }
            else
            {
                _width = value;
            }
        }
    }

    public int? Height
    {
        get
        {
            return _height;
        }
        set
        {
            // Unlike Width, a value under 1 clears Height to null, and null also stays null.
            if (value < 1)
            {
                _height = null;
            }
            else
            {
                _height = value;
            }
        }
    }
}
