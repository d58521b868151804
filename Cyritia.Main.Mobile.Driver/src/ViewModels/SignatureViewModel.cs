using System.Text;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using SkiaSharp;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

/// <summary>
/// The signature pad of a proof of delivery: the strokes being drawn and the finished ones, and the
/// items whose POD designs are shown above the pad.
/// </summary>
[QueryProperty(nameof(ItemIdJsonList), nameof(ItemIdJsonList))]
public class SignatureViewModel : BaseViewModel
{
    private bool _showPodLegalInformation;
    private float _pathOffset;

    public List<Item> Items { get; private set; } = [];

    public ProofOfDeliveryViewModel ProofOfDeliveryViewModel { get; set; }

    public List<SKPath> CompletedPaths { get; set; } = [];

    public Dictionary<long, SKPath> InProgressPaths { get; } = [];

    /// <summary>
    /// The signature as "x,y,x,y,…,-1,-1" (each stroke ends with -1,-1); the page hands it back to
    /// the proof of delivery when it closes.
    /// </summary>
    public string StartingSignature { get; set; }

    public bool SignatureOffCenter { get; set; }

    public string ItemIdJsonList
    {
        set
        {
            Items = JsonConvert.DeserializeObject<List<string>>(value)
                .Select(id => DataStore.GetItemAsync(id).ConfigureAwait(false).GetAwaiter().GetResult())
                .Where(item => item != null).ToList();
            // The legal information comes with the items, after the page has bound.
            OnPropertyChanged(nameof(PodLegalInformationAvailable));
        }
    }

    public string PodLegalInformation => Items.FirstOrDefault()?.Customer?.CUS_PodLegalInformation;

    public bool PodLegalInformationAvailable => !string.IsNullOrWhiteSpace(PodLegalInformation);

    public bool ShowPodLegalInformation { get => _showPodLegalInformation; set => SetProperty(ref _showPodLegalInformation, value); }

    /// <summary>
    /// The POD information above the pad takes at most a third of the screen.
    /// </summary>
    public double MaxInfoHeight => DeviceDisplay.MainDisplayInfo.Height / Math.Max(DeviceDisplay.MainDisplayInfo.Density, 1) / 3;

    public ICommand ClearSignatureCommand => new Command(() => WeakReferenceMessenger.Default.Send(new ClearSignatureMessage(true)));

    public ICommand ToggleLegalInfoCommand => new Command(() => ShowPodLegalInformation = !ShowPodLegalInformation);

    public ICommand SaveSignatureCommand => new Command(() =>
    {
        StartingSignature = SerializeSignature();
        ShowPodLegalInformation = false;
        GoBack.Execute(null);
    });

    /// <summary>
    /// While off centre (the information above the pad hidden, the pad taller), the strokes are
    /// moved down by half the extra canvas height; back on centre they move back.
    /// </summary>
    public void MovePath(bool offCenter)
    {
        float offset = offCenter ? (ProofOfDeliveryViewModel?.CanvasDiff ?? 0) / 2f : 0;
        var move = SKMatrix.CreateTranslation(0, offset - _pathOffset);
        CompletedPaths.ForEach(path => path.Transform(move));
        _pathOffset = offset;
    }

    /// <summary>
    /// The inverse of SignaturePage.ConvertSignatureToPath, in the pad's unmoved coordinates.
    /// </summary>
    private string SerializeSignature()
    {
        var signature = new StringBuilder();
        foreach (SKPath path in CompletedPaths)
        {
            foreach (SKPoint point in path.Points)
            {
                signature.Append($"{(int)point.X},{(int)(point.Y - _pathOffset)},");
            }
            signature.Append("-1,-1,");
        }
        return signature.ToString().TrimEnd(',');
    }
}
