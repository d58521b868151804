using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Models;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Platform;

namespace Cyritia.Main.Mobile.Driver.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailMenu : BottomMenuView, IDisposable
    {
    }
}
