namespace Cyritia.Main.Mobile.Driver.Effects
{
    /// <summary>
    /// Marks an entry or editor to be drawn without the platform's underline and padding; the
    /// platform's effect does the drawing.
    /// </summary>
    public class PlainEntry : RoutingEffect
    {
    }
}
