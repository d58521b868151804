namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

/// <summary>
/// What every design element shares: its place in the layout, colours, a visibility condition and child items.
/// </summary>
public class ItemBase
{
    public bool NewRow { get; set; }

    public Color? Color { get; set; }

    public Color? BackgroundColor { get; set; }

    public string? Condition { get; set; }

    public bool? MultiLine { get; set; }

    public int? MinWidth { get; set; }

    /// <summary>
    /// Set when the design section replaces the default one, so the old layout rules don't apply.
    /// </summary>
    public bool SectionIsReplaced { get; set; }

    public List<ItemBase> Items { get; set; } = new List<ItemBase>();

    /// <summary>
    /// A copy with its own Items list (the items themselves are shared).
    /// </summary>
    public virtual ItemBase Copy()
    {
        var copy = (ItemBase)MemberwiseClone();
        copy.Items = new List<ItemBase>(Items);
        return copy;
    }
}
