namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// Takes or picks a photo and stores it on the shipment given as ItemId.
/// </summary>
[QueryProperty(nameof(ItemId), nameof(ItemId))]
public partial class AttachImagePage : ContentPage
{
    private string _itemId;

    public string ItemId
    {
        get => _itemId;
        set { _itemId = value; OnPropertyChanged(); }
    }

    public Command ImageSavedCommand => new(() => SentLabel.IsVisible = true);

    public AttachImagePage()
    {
        InitializeComponent();
    }
}
