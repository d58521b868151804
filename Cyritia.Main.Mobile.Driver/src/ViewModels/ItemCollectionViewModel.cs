using System.Windows.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// A group row in the items list (new or revoked shipments to confirm); tapping it runs the given
/// action, which switches the list to that group.
/// </summary>
public class ItemCollectionViewModel : BaseViewModel
{
    private string _primaryText;
    private string _secondaryText;

    public ItemCollectionViewModel(Action onTapped, string titleKey)
    {
        Command = new Command(onTapped);
        Title = Util.GetLocalized(titleKey);
    }

    public ICommand Command { get; }

    public string PrimaryText { get => _primaryText; set => SetProperty(ref _primaryText, value); }

    public string SecondaryText { get => _secondaryText; set => SetProperty(ref _secondaryText, value); }
}
