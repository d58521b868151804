/*
 * Builds two buttons that share one Attach routine, each passing its own ImageManager call as the
 * photo source. Tapping either button runs OnOpenCommand and awaits the stream. When a stream
 * comes back, its bytes go into a new ImageAttachment stamped with Kind, Change and POD, and the
 * attachment is saved under ItemId. OnFinishedCommand runs only when Save reports success. A null
 * stream ends the tap after OnOpenCommand has already run. ItemId, POD, Change and Kind are read
 * at the moment of the tap, so they must be set by then.
 */
using System.Windows.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.Views;

/// <summary>
/// Take-picture and pick-image buttons: the photo is stored on the item (ItemId) as an
/// ImageAttachment of the given Kind. OnOpenCommand runs when a button is tapped, OnFinishedCommand
/// after the photo was saved.
/// </summary>
public class AttachImageButtons : ContentView
{
    /// <summary>
    /// These five are bindable so a page can supply them through bindings; Kind below is a plain
    /// property.
    /// </summary>
    public static readonly BindableProperty ItemIdProperty = BindableProperty.Create(nameof(ItemId), typeof(string), typeof(AttachImageButtons));
    public static readonly BindableProperty OnOpenCommandProperty = BindableProperty.Create(nameof(OnOpenCommand), typeof(ICommand), typeof(AttachImageButtons));
    public static readonly BindableProperty OnFinishedCommandProperty = BindableProperty.Create(nameof(OnFinishedCommand), typeof(ICommand), typeof(AttachImageButtons));
    public static readonly BindableProperty PODProperty = BindableProperty.Create(nameof(POD), typeof(ViewModels.ProofOfDeliveryViewModel), typeof(AttachImageButtons));
    public static readonly BindableProperty ChangeProperty = BindableProperty.Create(nameof(Change), typeof(Change), typeof(AttachImageButtons));

    public string ItemId { get => (string)GetValue(ItemIdProperty); set => SetValue(ItemIdProperty, value); }
    public ICommand OnOpenCommand { get => (ICommand)GetValue(OnOpenCommandProperty); set => SetValue(OnOpenCommandProperty, value); }
    public ICommand OnFinishedCommand { get => (ICommand)GetValue(OnFinishedCommandProperty); set => SetValue(OnFinishedCommandProperty, value); }
    /// <summary>The proof of delivery a photo of Kind POD goes to.</summary>
    public ViewModels.ProofOfDeliveryViewModel POD { get => (ViewModels.ProofOfDeliveryViewModel)GetValue(PODProperty); set => SetValue(PODProperty, value); }
    /// <summary>The change (a damage's photo list) a photo of Kind Change goes to.</summary>
    public Change Change { get => (Change)GetValue(ChangeProperty); set => SetValue(ChangeProperty, value); }
    public ImageAttachment.Kind Kind { get; set; }

    public AttachImageButtons()
    {
        // Each button captures the method group itself, so the photo is fetched only when the
        // button is tapped, not here.
        var take = new MenuItemViewButton(Util.GetLocalized("Attach_Btn_TakePicture"), "AttachImage_TakePicture", () => Attach(ImageManager.TakePhoto));
        var pick = new MenuItemViewButton(Util.GetLocalized("Attach_Btn_PickImage"), "AttachImage_PickImage", () => Attach(ImageManager.PickImage));
        Content = new HorizontalStackLayout { Spacing = 10, Children = { take, pick } };
    }

    private async Task Attach(Func<Task<MemoryStream>> getPhoto)
    {
        OnOpenCommand?.Execute(null);
        // The using declaration disposes the stream when Attach returns, on the early return too;
        // ToArray below copies the bytes out before that.
        using var stream = await getPhoto();
        if (stream == null)
            return;

        // The name comes from the local clock to the second, so a photo taken at 14:05:09 gets a
        // name ending in _140509.jpg, and two photos in the same second share a name. Change and
        // POD are both copied as they stand, whatever Kind is.
        var attachment = new ImageAttachment
        {
            Data = stream.ToArray(),
            Name = $"{DateTime.Now:yyyyMMdd_HHmmss}.jpg",
            AttachmentKind = Kind,
            Change = Change,
            POD = POD
        };
        // A false result from Save leaves OnFinishedCommand unrun.
        if (await attachment.Save(ItemId))
            OnFinishedCommand?.Execute(null);
    }

    private class MenuItemViewButton : Button
    {
        public MenuItemViewButton(string text, string automationId, Func<Task> action)
        {
            Text = text;
            AutomationId = automationId;
            Clicked += async (_, _) => await action();
        }
    }
}
