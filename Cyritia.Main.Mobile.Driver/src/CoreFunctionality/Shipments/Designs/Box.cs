namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

/// <summary>
/// One framed block of a design section, with an optional header above its items.
/// </summary>
public class Box
{
    public string HeaderName { get; set; }

    public bool HeaderSpace { get; set; }

    public Color? Color { get; set; }

    public Color? BackgroundColor { get; set; }

    public FontData Font { get; set; }

    public string? Condition { get; set; }

    public List<ItemBase> Items { get; set; } = new List<ItemBase>();
}
