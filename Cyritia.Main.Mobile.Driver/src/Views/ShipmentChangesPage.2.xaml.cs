using Cyritia.Main.Mobile.Driver.ViewModels;
using SkiaSharp.Views.Maui;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ShipmentChangesPage
{
    public ShipmentChangesPage()
    {
        InitializeComponent();
    }

    private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
    {
#if DEBUG
        var statusText = args.Type.ToString();
        System.Diagnostics.Debug.WriteLine($"{DateTime.Now:HH:mm:ss.ffff} -- TouchEffect.{statusText}");
#endif
        switch (args.Type)
        {
            case TouchActionType.Pressed:
                if (BindingContext is ViewModels.ShipmentChangesViewModel vm)
                {
                    vm.ChangesController.HandleTouchPressed(args.Id, args.Location);
                }
                break;
            case TouchActionType.Moved:
                if (BindingContext is ViewModels.ShipmentChangesViewModel vmMoved)
                {
                    vmMoved.ChangesController.HandleTouchMove(args.Id, args.Location);
                }
                break;
            case TouchActionType.Released:
            case TouchActionType.Cancelled:
                if (BindingContext is ViewModels.ShipmentChangesViewModel vmRelease)
                {
                    vmRelease.ChangesController.HandleTouchRelease(args.Id, args.Location, 40F, 15F);
                }
                break;
        }
        
    }
}
