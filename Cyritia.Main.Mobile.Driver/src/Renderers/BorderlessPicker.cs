/*
 * Declares a Picker subtype that adds no members or behavior of its own.
 */
using Microsoft.Maui.Controls;

namespace Cyritia.Main.Mobile.Driver.Controls
{
    public class BorderlessPicker : Picker
    {
        public BorderlessPicker() : base()
        {
        }
    }
}
