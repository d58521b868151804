/*
 * XAML markup extension that returns Util.GetLocalized for Tag, which is the element's content
 * property. The untyped ProvideValue forwards to the typed one.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using System;

namespace Cyritia.Main.Mobile.Driver.MarkupExtensions
{
    [ContentProperty(nameof(Tag))]
    public class GetTerm : IMarkupExtension<string>
    {
        public string Tag { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return Util.GetLocalized(Tag);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return (this as IMarkupExtension<string>).ProvideValue(serviceProvider);
        }
    }
}
