// Stand-ins for what the phone platform gives a MAUI app and plain net10.0 MAUI lacks: the UI
// thread with its dispatcher, and the Essentials (Preferences, DeviceInfo, FileSystem, Battery,
// DeviceDisplay, Connectivity, Geolocation, Launcher, MediaPicker, ...). Each is set through the
// Essentials' own internal SetDefault/SetCurrent/SetCustomImplementation hook.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;

namespace DriverHost;

// The one UI thread: runs posted work in order; whatever the work throws is printed.
sealed class UiThread : SynchronizationContext
{
	readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new();
	int _pending;
	public readonly Thread Thread;

	public UiThread()
	{
		Thread = new Thread(Run) { IsBackground = true, Name = "UI" };
		Thread.Start();
	}

	public bool IsCurrent => Thread.CurrentThread == Thread;

	void Run()
	{
		SetSynchronizationContext(this);
		foreach (var (callback, state) in _queue.GetConsumingEnumerable())
		{
			try { callback(state); }
			catch (Exception e) { Host.Error(e); }
			finally { Interlocked.Decrement(ref _pending); }
		}
	}

	public override void Post(SendOrPostCallback d, object state)
	{
		Interlocked.Increment(ref _pending);
		_queue.Add((d, state));
	}

	public override void Send(SendOrPostCallback d, object state)
	{
		if (IsCurrent) { d(state); return; }
		Invoke(() => d(state));
	}

	public override SynchronizationContext CreateCopy() => this;

	public void Post(Action action) => Post(_ => action(), null);

	// Runs the action on the UI thread and waits for it; its error is printed there.
	public void Invoke(Action action)
	{
		using var done = new ManualResetEventSlim();
		Post(_ => { try { action(); } finally { done.Set(); } }, null);
		done.Wait();
	}

	// Waits until no work has been queued for a quarter second (at most the given time).
	public void WaitIdle(TimeSpan max)
	{
		var end = DateTime.UtcNow + max;
		var quietSince = DateTime.UtcNow;
		while (DateTime.UtcNow < end)
		{
			Thread.Sleep(20);
			if (Volatile.Read(ref _pending) > 0) quietSince = DateTime.UtcNow;
			else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(250)) return;
		}
	}
}

sealed class HostDispatcher(UiThread ui) : IDispatcher, IDispatcherProvider
{
	public bool IsDispatchRequired => !ui.IsCurrent;
	public bool Dispatch(Action action) { ui.Post(action); return true; }
	public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => ui.Post(action)); return true; }
	public IDispatcherTimer CreateTimer() => new Timer(this);
	public IDispatcher GetForCurrentThread() => this;

	sealed class Timer(HostDispatcher dispatcher) : IDispatcherTimer
	{
		System.Threading.Timer _timer;
		public TimeSpan Interval { get; set; }
		public bool IsRepeating { get; set; } = true;
		public bool IsRunning { get; private set; }
		public event EventHandler Tick;

		public void Start()
		{
			Stop();
			IsRunning = true;
			var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
			_timer = new System.Threading.Timer(_ => dispatcher.Dispatch(OnTick), null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
		}

		public void Stop()
		{
			IsRunning = false;
			_timer?.Dispose();
			_timer = null;
		}

		void OnTick()
		{
			if (!IsRunning) return;
			if (!IsRepeating) Stop();
			Tick?.Invoke(this, EventArgs.Empty);
		}
	}
}

// The application's and the window's platform parts: MAUI's own handlers with no native object
// behind them, so that elements find the app's services (MauiContext) as on the phone.
sealed class HostApplicationHandler : Microsoft.Maui.Handlers.ApplicationHandler
{
	protected override object CreatePlatformElement() => new();
}

sealed class HostWindowHandler : Microsoft.Maui.Handlers.WindowHandler
{
	protected override object CreatePlatformElement() => new();
}

// The app's services, with animations ticking on the UI thread (as the phone's frame clock does).
sealed class HostServices(IServiceProvider services, UiThread ui) : IServiceProvider
{
	readonly IAnimationManager _animations = new AnimationManager(new Ticker(ui));

	public object GetService(Type serviceType) => serviceType == typeof(IAnimationManager) ? _animations : services.GetService(serviceType);

	sealed class Ticker(UiThread ui) : ITicker
	{
		readonly Microsoft.Maui.Animations.Ticker _timer = new();
		public bool IsRunning => _timer.IsRunning;
		public bool SystemEnabled => true;
		public Action Fire { get; set; }
		public int MaxFps { get => _timer.MaxFps; set => _timer.MaxFps = value; }
		public void Start() { _timer.Fire = () => ui.Post(() => Fire?.Invoke()); _timer.Start(); }
		public void Stop() => _timer.Stop();
	}
}

static class Platform
{
	public static string DataDir, AppDir;
	public static Location Location = new(59.3293, 18.0686);
	public static string Manufacturer = "Zebra Technologies", Model = "TC52";
	public static AppTheme Theme = AppTheme.Light;

	public static void Install(UiThread ui, Assembly app)
	{
		var dispatcher = new HostDispatcher(ui);
		DispatcherProvider.SetCurrent(dispatcher);
		Hook(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => ui.IsCurrent), (Action<Action>)ui.Post);

		Directory.CreateDirectory(Path.Combine(DataDir, "files"));
		Directory.CreateDirectory(Path.Combine(DataDir, "cache"));
		// The app's own paths (LocalApplicationData) are the app's files folder, as on Android.
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataDir, "files"));

		Hook(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(DataDir, "preferences.json")));
		Hook(typeof(AppInfo), "SetCurrent", new HostAppInfo(app.GetName().Version ?? new Version(1, 0, 0)));
		Hook(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
		Hook(typeof(FileSystem), "SetCurrent", new HostFileSystem());
		Hook(typeof(Battery), "SetDefault", new HostBattery());
		Hook(typeof(DeviceDisplay), "SetCurrent", new HostDisplay());
		Hook(typeof(Connectivity), "SetCurrent", new HostConnectivity());
		Hook(typeof(Geolocation), "SetDefault", new HostGeolocation());
		Hook(typeof(MediaPicker), "SetDefault", new HostMediaPicker());
		// What opens another app or a device part only tells what it would do.
		Hook(typeof(Launcher), "SetDefault", Printer.Create<ILauncher>("Launcher"));
		Hook(typeof(Browser), "SetDefault", Printer.Create<IBrowser>("Browser"));
		Hook(typeof(Share), "SetDefault", Printer.Create<IShare>("Share"));
		Hook(typeof(PhoneDialer), "SetDefault", Printer.Create<IPhoneDialer>("PhoneDialer"));
		Hook(typeof(Sms), "SetDefault", Printer.Create<ISms>("Sms"));
		Hook(typeof(Email), "SetDefault", Printer.Create<IEmail>("Email"));
		Hook(typeof(Flashlight), "SetDefault", Printer.Create<IFlashlight>("Flashlight"));
		Hook(typeof(HapticFeedback), "SetDefault", Printer.Create<IHapticFeedback>("HapticFeedback"));
		Hook(typeof(Vibration), "SetDefault", Printer.Create<IVibration>("Vibration"));
		// VersionTracking is MAUI's own, kept in the Preferences above.
		DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, FontNamedSizeService>();
	}

	static void Hook(Type type, string name, params object[] args) =>
		type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, args);
}

// Preferences kept in a JSON file under the data folder, so settings survive a restart.
sealed class FilePreferences : IPreferences
{
	readonly string _file;
	readonly Dictionary<string, string> _values;

	public FilePreferences(string file)
	{
		_file = file;
		_values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
	}

	static string Key(string key, string shared) => string.IsNullOrEmpty(shared) ? key : shared + "/" + key;

	void Save() => File.WriteAllText(_file, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));

	public bool ContainsKey(string key, string sharedName = null) { lock (_values) return _values.ContainsKey(Key(key, sharedName)); }

	public void Remove(string key, string sharedName = null) { lock (_values) { _values.Remove(Key(key, sharedName)); Save(); } }

	public void Clear(string sharedName = null)
	{
		lock (_values)
		{
			foreach (var k in _values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
				_values.Remove(k);
			Save();
		}
	}

	public void Set<T>(string key, T value, string sharedName = null)
	{
		lock (_values)
		{
			if (value == null) _values.Remove(Key(key, sharedName));
			else _values[Key(key, sharedName)] = value switch
			{
				DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
				DateTimeOffset o => o.ToString("O"),
				IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
				_ => value.ToString()
			};
			Save();
		}
	}

	public T Get<T>(string key, T defaultValue, string sharedName = null)
	{
		string s;
		lock (_values)
			if (!_values.TryGetValue(Key(key, sharedName), out s)) return defaultValue;
		var type = typeof(T);
		if (type == typeof(DateTime)) return (T)(object)DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture));
		if (type == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(s, CultureInfo.InvariantCulture);
		return (T)Convert.ChangeType(s, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
	}
}

sealed class HostAppInfo(Version version) : IAppInfo
{
	public string PackageName => "com.cyritia.driver2";
	public string Name => "Cyritia Driver";
	public string VersionString => version.ToString(3);
	public Version Version => version;
	public string BuildString => version.Revision.ToString(CultureInfo.InvariantCulture);
	public AppTheme RequestedTheme => Platform.Theme;
	public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
	public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
	public void ShowSettingsUI() => Host.Say("[platform] opens the app's system settings");
}

// An Android phone; the maker and model are host options (a scanner maker gives the app a hardware scanner).
sealed class HostDeviceInfo : IDeviceInfo
{
	public string Model => DriverHost.Platform.Model;
	public string Manufacturer => DriverHost.Platform.Manufacturer;
	public string Name => "DriverHost";
	public string VersionString => "13";
	public Version Version => new(13, 0);
	public DevicePlatform Platform => DevicePlatform.Android;
	public DeviceIdiom Idiom => DeviceIdiom.Phone;
	public DeviceType DeviceType => DeviceType.Physical;
}

// The app's files and cache folders under the data folder; package files from the app's Resources/Raw.
sealed class HostFileSystem : IFileSystem
{
	public string CacheDirectory => Path.Combine(Platform.DataDir, "cache");
	public string AppDataDirectory => Path.Combine(Platform.DataDir, "files");

	static string PackageFile(string name) =>
		new[] { Path.Combine(AppContext.BaseDirectory, name), Path.Combine(Platform.AppDir, "Resources", "Raw", name) }.FirstOrDefault(File.Exists);

	public Task<Stream> OpenAppPackageFileAsync(string filename) =>
		Task.FromResult<Stream>(File.OpenRead(PackageFile(filename) ?? throw new FileNotFoundException("No app package file " + filename, filename)));

	public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(PackageFile(filename) != null);
}

sealed class HostBattery : IBattery
{
	/// <summary>
	/// Fixed readings, and the change events are never raised, unlike MAUI, which reports the
	/// device's real charge and its changes.
	/// </summary>
	public double ChargeLevel => 0.8;
	public BatteryState State => BatteryState.Discharging;
	public BatteryPowerSource PowerSource => BatteryPowerSource.Battery;
	public EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Off;
	public event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;
	public event EventHandler<EnergySaverStatusChangedEventArgs> EnergySaverStatusChanged;
}

sealed class HostDisplay : IDeviceDisplay
{
	public bool KeepScreenOn { get; set; }
	public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
	public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
}

sealed class HostConnectivity : IConnectivity
{
	/// <summary>
	/// Always Wi-Fi with internet access, and ConnectivityChanged is never raised, unlike MAUI,
	/// which follows the real network.
	/// </summary>
	public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
	public NetworkAccess NetworkAccess => NetworkAccess.Internet;
	public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

// The device stands where the host's --location option says.
sealed class HostGeolocation : IGeolocation
{
	public bool IsListeningForeground { get; private set; }
	public bool IsEnabled => true;
	public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
	public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;

	static Location Now() => new(Platform.Location.Latitude, Platform.Location.Longitude, DateTimeOffset.Now) { Accuracy = 5 };

	public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Now());
	/// <summary>
	/// The request and the cancellation token are ignored, so this never cancels or fails, unlike
	/// MAUI's, which can throw when location permission is denied or location is off.
	/// </summary>
	public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Now());

	public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
	{
		IsListeningForeground = true;
		// LocationChanged is raised only once, on starting; MAUI keeps raising it as the position
		// changes.
		MainThread.BeginInvokeOnMainThread(() => LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(Now())));
		return Task.FromResult(true);
	}

	public void StopListeningForeground() => IsListeningForeground = false;
}

// Camera and gallery: the person hands over a file with `photo FILE` (or `photo` to cancel).
sealed class HostMediaPicker : IMediaPicker
{
	public bool IsCaptureSupported => true;

	async Task<FileResult> Photo(string what)
	{
		Host.Say($"[{what}] waiting for a photo: `photo FILE` (or `photo` to cancel)");
		var path = await Host.NextPhoto();
		return path == null ? null : new FileResult(path);
	}

	public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Photo("camera");
	public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Photo("gallery");
	/// <summary>
	/// Gives at most one photo, where MAUI's picker can return several.
	/// </summary>
	public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => await PickPhotoAsync() is { } f ? [f] : [];
	/// <summary>
	/// Video capture and picking always give nothing here, as when the person cancels; MAUI opens
	/// the camera or gallery.
	/// </summary>
	public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
	public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
	public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
}

// Any Essentials interface whose calls only open something outside the app: prints the call and
// answers as if it had been done.
class Printer : DispatchProxy
{
	string _name;

	public static T Create<T>(string name) where T : class
	{
		var proxy = DispatchProxy.Create<T, Printer>();
		((Printer)(object)proxy)._name = name;
		return proxy;
	}

	protected override object Invoke(MethodInfo method, object[] args)
	{
		var type = method.ReturnType;
		if (!method.Name.StartsWith("get_"))
			Host.Say($"[platform] {_name}.{method.Name}({string.Join(", ", args.Select(Describe))})");
		// Nothing is opened: calls answer true, a finished task or a default value, where MAUI's
		// implementations hand off to another app or a device part.
		if (type == typeof(bool)) return true;
		if (type == typeof(Task)) return Task.CompletedTask;
		if (type == typeof(Task<bool>)) return Task.FromResult(true);
		return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
	}

	static string Describe(object arg)
	{
		if (arg is null or string or Uri or IFormattable) return arg?.ToString() ?? "null";
		try { return JsonSerializer.Serialize(arg); } catch { return arg.ToString(); }
	}
}
