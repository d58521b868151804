/*
 * Backs a menu that opens and closes and loads its content through the Load command on the first
 * open, and again after a ClearBaseMenuViewModelMessage marks it unloaded.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class BaseMenuViewModel : BaseViewModel
{
    private bool _isLoaded;
    private bool _isOpen;
    private BaseViewModel _parent;

    public bool IsOpen
    {
        get => _isOpen;
        set => SetProperty(ref _isOpen, value);
    }

    public BaseViewModel Parent
    {
        get => _parent;
        set => SetProperty(ref _parent, value);
    }
    
    public Command Close => new(() => ToggleMenu(false));
    public Command Open => new(() => ToggleMenu(true));
    public Command<bool?> Toggle => new(ToggleMenu);
    public Command Load { set; get; }

    protected void ToggleMenu(bool? open)
    {
        // A null argument flips the current state.
        IsOpen = open ?? !IsOpen;

        if (!IsOpen || _isLoaded)
            return;
        // The clear handler is registered before Load runs and removes itself, so each load
        // listens for a single clear.
        WeakReferenceMessenger.Default.Register<ClearBaseMenuViewModelMessage>(this, (_, _) =>
        {
            _isLoaded = false;
            WeakReferenceMessenger.Default.Unregister<ClearBaseMenuViewModelMessage>(this);
        });
        Load?.Execute(null);
        _isLoaded = true;
    }
}
