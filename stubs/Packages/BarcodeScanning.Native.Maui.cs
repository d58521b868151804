// Stand-in for the BarcodeScanning.Native.Maui package (not served by any registry here): only the
// types and members the app calls. There is no camera: a host delivers a scanned code with
// CameraView.Detect, which raises OnDetectionFinished and runs OnDetectionFinishedCommand as a
// detection on the device would.
using System.Windows.Input;

namespace BarcodeScanning
{
	[Flags]
	public enum BarcodeFormats
	{
		None = 0,
		QRCode = 1
	}

	public enum CaptureQuality { Medium }

	public class BarcodeResult
	{
		public string DisplayValue { get; set; }
	}

	public class OnDetectionFinishedEventArg : EventArgs
	{
		public HashSet<BarcodeResult> BarcodeResults { get; set; }
	}

	public class CameraView : View
	{
		public static readonly BindableProperty CameraEnabledProperty = BindableProperty.Create(nameof(CameraEnabled), typeof(bool), typeof(CameraView), false);

		public static readonly BindableProperty TorchOnProperty = BindableProperty.Create(nameof(TorchOn), typeof(bool), typeof(CameraView), false);

		public static readonly BindableProperty BarcodeSymbologiesProperty = BindableProperty.Create(nameof(BarcodeSymbologies), typeof(BarcodeFormats), typeof(CameraView), BarcodeFormats.None);

		public static readonly BindableProperty OnDetectionFinishedCommandProperty = BindableProperty.Create(nameof(OnDetectionFinishedCommand), typeof(ICommand), typeof(CameraView));

		public bool CameraEnabled
		{
			get => (bool)GetValue(CameraEnabledProperty);
			set => SetValue(CameraEnabledProperty, value);
		}

		public bool TorchOn
		{
			get => (bool)GetValue(TorchOnProperty);
			set => SetValue(TorchOnProperty, value);
		}

		public BarcodeFormats BarcodeSymbologies
		{
			get => (BarcodeFormats)GetValue(BarcodeSymbologiesProperty);
			set => SetValue(BarcodeSymbologiesProperty, value);
		}

		public ICommand OnDetectionFinishedCommand
		{
			get => (ICommand)GetValue(OnDetectionFinishedCommandProperty);
			set => SetValue(OnDetectionFinishedCommandProperty, value);
		}

		public CaptureQuality CaptureQuality { get; set; }

		public bool VibrationOnDetected { get; set; }

		public bool TapToFocusEnabled { get; set; }

		public bool AimMode { get; set; }

		public bool CameraExpanded { get; set; }

		public int PoolingInterval { get; set; }

		public event EventHandler<OnDetectionFinishedEventArg> OnDetectionFinished;

		// A host hands a scanned code to the camera; a disabled camera sees nothing, so returns false.
		public bool Detect(string code)
		{
			if (!CameraEnabled)
				return false;

			var results = new HashSet<BarcodeResult> { new BarcodeResult { DisplayValue = code } };
			OnDetectionFinished?.Invoke(this, new OnDetectionFinishedEventArg { BarcodeResults = results });
			if (OnDetectionFinishedCommand?.CanExecute(results) == true)
				OnDetectionFinishedCommand.Execute(results);
			return true;
		}
	}

	public static class Methods
	{
		public static MauiAppBuilder UseBarcodeScanning(this MauiAppBuilder builder) => builder;
	}
}
