/*
 * Bottom menu view that binds to a LeaveAtTerminalViewModel built from the given id, or from an
 * empty string when none is given.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

public partial class LeaveAtTerminalMenu : BottomMenuView
{
    public LeaveAtTerminalMenu(string id)
    {
        InitializeComponent();
        BindingContext = new LeaveAtTerminalViewModel(id);
    }

    /// <summary>
    /// Parameterless constructor; it supplies no id of its own.
    /// </summary>
    public LeaveAtTerminalMenu()
    {
        InitializeComponent();
        BindingContext = new LeaveAtTerminalViewModel("");
    }
}
