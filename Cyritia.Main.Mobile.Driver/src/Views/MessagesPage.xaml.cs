using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// The messages tab: the chat with dispatch, grouped by day.
/// </summary>
public partial class MessagesPage : ContentPage
{
    private readonly MessagesViewModel _vm;

    public MessagesPage()
    {
        InitializeComponent();
        BindingContext = _vm = new MessagesViewModel();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.OnAppearing();
        _vm.LoadItemsCommand.Execute(null);
    }
}
