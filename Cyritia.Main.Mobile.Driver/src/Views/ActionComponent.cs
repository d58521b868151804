using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// Base of the parts of the action page (buttons, proof of delivery, checklist, freight-bill
/// check); VM is the part's view model, which the page's view model collects as a child.
/// </summary>
public class ActionComponent : ContentView
{
    public BaseActionComponentViewModel VM { get; set; }
}
