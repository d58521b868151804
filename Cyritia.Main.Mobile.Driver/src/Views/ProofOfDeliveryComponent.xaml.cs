/*
 * Backs a proof-of-delivery form: it creates its own view model, binds to it, loads its data once
 * the view is loaded and registers for scan result messages. The signature held by the view model
 * is redrawn on a Skia canvas, the type and sub-type pickers cycle on swipes, name entry focus and
 * text changes are broadcast through the weak-reference messenger, and the first detected barcode
 * becomes the comment. Dispose undoes the subscriptions and releases the camera view.
 */
using BarcodeScanning;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using IMessenger = CommunityToolkit.Mvvm.Messaging.IMessenger;

namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProofOfDeliveryComponent : ActionComponent, IDisposable
{
    public ProofOfDeliveryViewModel PODVM { get; set; }

    public ProofOfDeliveryComponent()
    {
        // VM and PODVM hold the same instance, so the base class and this view act on the same
        // state.
        VM = PODVM = new ProofOfDeliveryViewModel();
        BindingContext = VM;

        InitializeComponent();

        Loaded += OnLoaded;
        WeakReferenceMessenger.Default.Register<ScanResultMessage>(this, OnScanResultReceived);
    }

    private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        // With no signature the method returns before Clear, so the canvas keeps whatever it last
        // showed.
        if (string.IsNullOrEmpty(PODVM?.Signature) || sender is null || e is null || e?.Info is null || e.Surface?.Canvas is null)
            return;

        var canvas = e.Surface.Canvas;
        canvas.Clear();
        var strokes = SignaturePage.ConvertSignatureToPath(PODVM.Signature);
        // Translating and then scaling means each point is halved first and then moved down 25
        // pixels on the device surface.
        canvas.Translate(0F, 25F);
        canvas.Scale(.5f);

        foreach (var stroke in strokes)
        {
            if (stroke is not null)
                stroke.Transform(SKMatrix.CreateTranslation(e.Info.Width - PODVM.NormalCanvasWidth * .5F - 100F, e.Info.Height - 50 - PODVM.NormalCanvasHeight * .5F));
            canvas.DrawPath(stroke, SignaturePage.GetPaint());
        }

        // Restores the identity matrix so the translate and scale do not carry over into later
        // drawing.
        canvas.ResetMatrix();
    }

    private void Picker_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Use dispatcher to defer until the sub type collection has been updated
        Dispatcher.Dispatch(() =>
        {
            // Select first for the new collection
            PickerSubPodType.SelectedItem = PODVM.SubPodTypes.FirstOrDefault();
        });
    }

    private void PickerPodType_Tapped(object sender, EventArgs e)
    {
        PodTypePicker.Focus();
    }

    private void PickerSubPodType_Tapped(object sender, EventArgs e)
    {
        PickerSubPodType.Focus();
    }

    private void NameEntry_Focused(object sender, FocusEventArgs e)
    {
        // The selected message goes out only while the name is blank; Unfocused always sends its
        // message.
        if (string.IsNullOrWhiteSpace(PODVM.Name))
            WeakReferenceMessenger.Default.Send(new PODNameSelectedMessage(true));
    }

    private void NameEntry_Unfocused(object sender, FocusEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new PODNameUnSelectedMessage(true));
    }

    private void NameEntry_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            WeakReferenceMessenger.Default.Send(new PODNameChangedMessage(e.NewTextValue));
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    private async void OnLoaded(object sender, EventArgs e)
    {
        // Data loading waits until the view is loaded rather than running in the constructor.
        await PODVM.Init();
    }

    private void PickerPodType_Swiped(object sender, SwipedEventArgs e)
    {
        if (PODVM.PodTypes.Count == 0)
            return;
        // IndexOf gives -1 when the selection is not in the list, so a down swipe picks index 0
        // and an up swipe picks the last item; with 3 types and index 2, a down swipe wraps to 0.
        var currentIndex = PODVM.PodTypes.IndexOf(PODVM.SelectedPodType);
        if (e.Direction == SwipeDirection.Down)
        {
            // Wraps to the first item past the end.
            var newIndex = currentIndex + 1 >= PODVM.PodTypes.Count ? 0 : currentIndex + 1;
            PODVM.SelectedPodType = PODVM.PodTypes[newIndex];
        }
        else if (e.Direction == SwipeDirection.Up)
        {
            var newIndex = currentIndex - 1 < 0 ? PODVM.PodTypes.Count - 1 : currentIndex - 1;
            PODVM.SelectedPodType = PODVM.PodTypes[newIndex];
        }
    }

    private void PickerSubPodType_Swiped(object sender, SwipedEventArgs e)
    {
        if (PODVM.SubPodTypes.Count == 0)
            return;
        // Same wrapping as the pod type swipe, applied to the sub types.
        var currentIndex = PODVM.SubPodTypes.IndexOf(PODVM.SelectedSubPodType);
        if (e.Direction == SwipeDirection.Down)
        {
            var newIndex = currentIndex + 1 >= PODVM.SubPodTypes.Count ? 0 : currentIndex + 1;
            PODVM.SelectedSubPodType = PODVM.SubPodTypes[newIndex];
        }
        else if (e.Direction == SwipeDirection.Up)
        {
            var newIndex = currentIndex - 1 < 0 ? PODVM.SubPodTypes.Count - 1 : currentIndex - 1;
            PODVM.SelectedSubPodType = PODVM.SubPodTypes[newIndex];
        }
    }

    private void CameraView_OnOnDetectionFinished(object sender, OnDetectionFinishedEventArg e)
    {
        // Only the first barcode is used; with no results the text is null and the comment is left
        // unchanged.
        var text = e.BarcodeResults.FirstOrDefault()?.DisplayValue;
        if (text != null)
        {
            PODVM.Comment = text;
            PODVM.Refresh();
        }
    }

    private void TimeFailureReasonPicker_Tapped(object sender, TappedEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new DelayPickerSelectedMessage(true));
    }

    public void Dispose()
    {
        // Detaches the load and paint handlers and the scan registration so this view no longer
        // reacts once it is disposed.
        Loaded -= OnLoaded;
        canvasView.PaintSurface -= CanvasView_PaintSurface;
        WeakReferenceMessenger.Default.Unregister<ScanResultMessage>(this);
        PODVM.IsScanning = false;

        // The handler is disconnected before the reference is cleared, so the platform camera view
        // is let go while it can still be reached.
        CameraView.Handler?.DisconnectHandler();

        CameraView = null;
    }
}
