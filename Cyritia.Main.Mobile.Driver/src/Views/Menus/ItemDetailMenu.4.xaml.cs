/*
 * Constructs the item detail bottom menu, loading its XAML-declared layout on creation.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

public partial class ItemDetailMenu : BottomMenuView, IDisposable
{
    public ItemDetailMenu()
    {
        // Creates the XAML-declared elements; named elements stay null until this runs.
        InitializeComponent();
    }
}
