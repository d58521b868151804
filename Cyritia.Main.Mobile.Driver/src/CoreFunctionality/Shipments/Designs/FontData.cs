/*
 * Mutable font description held in public fields: size, MAUI font attributes and family name.
 */
using Microsoft.Maui.Controls;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class FontData
{
    public double FontSize;
    public FontAttributes FontAttributes;
    public string FontFamily;
}
