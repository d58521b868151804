// Stand-ins for the platform services the Android head (Cyritia.Main.Mobile.Driver/src/Droid/MainActivity.cs) registers
// with DependencyService; each tells what it would do instead of doing it on a device.
using Cyritia.Main.Mobile.Driver.Services;
using Microsoft.Maui.Controls.Internals;

namespace DriverHost;

static class PlatformServices
{
	// As MainActivity.OnCreate registers them.
	public static void Register()
	{
		DependencyService.Register<IAudioPlayService, AudioPlayService>();
		DependencyService.Register<IDevice, HostDevice>();
		DependencyService.Register<INotificationManager, NotificationManager>();
		DependencyService.Register<ILatestVersion, LatestVersion>();
		DependencyService.Register<IRequestLocationPermissionService, RequestLocationPermissionService>();
		DependencyService.Register<IMapsUrlLauncher, MapsUrlLauncher>();
		DependencyService.Register<IKeyboardService, KeyboardService>();
		DependencyService.Register<IExternalStoragePath, ExternalStoragePath>();
		DependencyService.Register<IFontScaleService, FontScaleService>();
	}
}

// Stands in for MAUI's Android font-size service (named sizes such as FontSize="Small" in XAML):
// Android's sizes, in device-independent units. MAUI's platform part registers it before the app starts.
sealed class FontNamedSizeService : IFontNamedSizeService
{
	public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
	{
		NamedSize.Micro => 10,
		NamedSize.Small or NamedSize.Default => 14,
		NamedSize.Medium => 17,
		NamedSize.Large => 22,
		NamedSize.Body or NamedSize.Subtitle => 16,
		NamedSize.Caption => 12,
		NamedSize.Header => 96,
		NamedSize.Title => 24,
		_ => 14
	};
}

// Stands in for Droid.Services.AudioPlayService (plays a sound file from the app package).
sealed class AudioPlayService : IAudioPlayService
{
	public void PlayAudioFile(string fileName) => Host.Say($"[sound] {fileName}");
}

// Stands in for Droid.Services.DroidDevice (the Android id): one id per data folder.
sealed class HostDevice : IDevice
{
	public string GetIdentifier()
	{
		var file = Path.Combine(Platform.DataDir, "device-id");
		if (!File.Exists(file))
			File.WriteAllText(file, Guid.NewGuid().ToString("N")[..16]);
		return File.ReadAllText(file);
	}
}

// Stands in for AndroidNotificationManager (local notifications): prints what it would show.
sealed class NotificationManager : INotificationManager
{
	public event EventHandler NotificationReceived;

	public void SendNotification(string title, string message, NotificationCategory notificationCategory, NotificationType notificationType = NotificationType.Info, object[] eventIdentifier = null, bool sendNotification = true, int resendIntervalInMinutes = 0)
	{
		Host.Say($"[notification{(sendNotification ? "" : ", silent")}] {notificationCategory}/{notificationType}: {title}: {message}" + (resendIntervalInMinutes > 0 ? $" (repeats every {resendIntervalInMinutes} min)" : ""));
	}

	public void ReceiveNotification(string title, string message) =>
		NotificationReceived?.Invoke(null, new NotificationEventArgs { Title = title, Message = message });

	public void CancelNotification(int id) => Host.Say($"[notification] cancelled {id}");

	public void CancelPendingNotifications() { }
}

// Stands in for Droid.Services.LatestVersion (reads the store's page): the installed version is the latest.
sealed class LatestVersion : ILatestVersion
{
	public Task<StoreApp> LookupApp(int versionOffset = 0) =>
		Task.FromResult(versionOffset != 0 ? null : new StoreApp { Version = AppInfo.VersionString, IsLatest = true });
}

// Stands in for Droid.Services.RequestLocationPermissionService: the person grants location access.
sealed class RequestLocationPermissionService : IRequestLocationPermissionService
{
	public Task<bool> EnsureGranted() => Task.FromResult(true);
}

// Stands in for Droid.Services.MapsUrlLauncher (opens the maps app at an address).
sealed class MapsUrlLauncher : IMapsUrlLauncher
{
	public Task Launch(string address)
	{
		Host.Say($"[platform] maps app opens geo:0,0?q={address}");
		return Task.CompletedTask;
	}
}

// Stands in for Droid.Services.KeyboardService (watches the soft keyboard); no member is called.
sealed class KeyboardService : IKeyboardService
{
}

// Stands in for Droid.Services.ExternalStoragePath (the shared storage root): a folder in the data folder.
sealed class ExternalStoragePath : IExternalStoragePath
{
	public string GetExternalStoragePath() => Directory.CreateDirectory(Path.Combine(Platform.DataDir, "external")).FullName;
}

// Stands in for Droid.Services.FontScaleService (the system font scale): normal size.
sealed class FontScaleService : IFontScaleService
{
	public double GetFontScale() => 1.0;
}
