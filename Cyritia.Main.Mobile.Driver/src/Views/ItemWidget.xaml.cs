/*
 * A Grid whose child elements are built from its XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ItemWidget : Grid
{
    public ItemWidget()
    {
        // Named XAML elements stay null until this call has run.
        InitializeComponent();
    }
}
