/*
 * XAML markup extension that returns the application resource color named by Name, optionally
 * replacing its saturation (S) and luminosity (L). Any failure, such as a missing key or a
 * non-Color resource, returns Crimson.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System;

namespace Cyritia.Main.Mobile.Driver.MarkupExtensions
{
    [ContentProperty(nameof(Name))]
    public class ColorMod : IMarkupExtension<Color>
    {
        public string Name { get; set; }
        public double? S {  get; set; }
        public double? L { get; set; }

        public Color ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                var mainColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources[Name];
                if (S.HasValue)
                {
                    // Saturation is replaced before luminosity, so setting both applies L to the
                    // already re-saturated color.
                    mainColor = mainColor.WithSaturation((float)S.Value);
                }
                if (L.HasValue)
                {
                    mainColor = mainColor.WithLuminosity((float)L.Value);
                }
                return mainColor;
            }
            catch
            {
                // The catch covers every exception, including a null Name or a missing
                // Application.Current.
                return Colors.Crimson;
            }
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return (this as IMarkupExtension<Color>).ProvideValue(serviceProvider);
        }
    }
}
