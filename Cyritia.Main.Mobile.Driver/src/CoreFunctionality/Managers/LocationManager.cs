using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Models.GoogleDirections;
using Address = Cyritia.Main.Mobile.SyncData.Address;
using Position = Cyritia.Main.Mobile.SyncData.Position;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
/// <summary>
/// The device's position: while listening every fix is registered for upload, and on demand a
/// current or last known position is read. Also turns shipment addresses into text, map
/// positions and driving directions.
/// </summary>
public class LocationManager
{
    private static readonly HttpClient _httpClient = new HttpClient();
    private bool _listening;

    private ServerProxy ServerProxy => DependencyService.Get<ServerProxy>();

    /// <summary>
    /// Registers every new fix with the server proxy until StopListening.
    /// </summary>
    public async Task StartListening()
    {
        if (_listening)
            return;

        try
        {
            Geolocation.Default.LocationChanged += OnLocationChanged;
            _listening = await Geolocation.Default.StartListeningForegroundAsync(new GeolocationListeningRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(30)));
            if (!_listening)
                Geolocation.Default.LocationChanged -= OnLocationChanged;
        }
        catch (Exception e)
        {
            Geolocation.Default.LocationChanged -= OnLocationChanged;
            Util.LogError(e);
        }
    }

    public Task StopListening()
    {
        if (!_listening)
            return Task.CompletedTask;

        _listening = false;
        try
        {
            Geolocation.Default.LocationChanged -= OnLocationChanged;
            Geolocation.Default.StopListeningForeground();
        }
        catch (Exception e)
        {
            Util.LogError(e);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// A fresh fix; null when none can be had (no permission, no signal within 10 s).
    /// </summary>
    public async Task<Position> GetCurrentPosition()
    {
        try
        {
            return ToPosition(await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10))));
        }
        catch (Exception e)
        {
            Util.LogError(e);
            return null;
        }
    }

    /// <summary>
    /// The device's cached fix, else the latest registered one; null when there is neither.
    /// </summary>
    public async Task<Position> GetLastKnownPosition()
    {
        try
        {
            return ToPosition(await Geolocation.Default.GetLastKnownLocationAsync()) ?? GetLastKnownPositionOrNull();
        }
        catch (Exception e)
        {
            Util.LogError(e);
            return GetLastKnownPositionOrNull();
        }
    }

    /// <summary>
    /// The latest fix registered while listening, without asking the device.
    /// </summary>
    public Position GetLastKnownPositionOrNull() => ServerProxy?.DataContainer?.LatestPosition;

    /// <summary>
    /// "Street No, Zip City", leaving out the parts that are empty.
    /// </summary>
    public string GetAddressString(Address address)
    {
        if (address == null)
            return "";

        var street = $"{address.ADR_Street} {address.ADR_StreetNo}".Trim();
        var city = $"{address.ADR_ZipCode} {address.ADR_City}".Trim();
        return string.Join(", ", new[] { street, city }.Where(part => part.Length > 0));
    }

    public string GetCompanyName(Address address)
    {
        if (address == null)
            return "";

        return string.IsNullOrWhiteSpace(address.ADR_Company) ? address.ADR_AddrLine1 ?? "" : address.ADR_Company;
    }

    /// <summary>
    /// The address as text for a maps search; "lat,lng" when it has coordinates but no street or
    /// city.
    /// </summary>
    public string GetAddressOrLatLng(Address address)
    {
        var text = GetAddressString(address);
        if (text.Length == 0 && address != null && (address.ADR_Latitude != 0 || address.ADR_Longitude != 0))
        {
            text = string.Format(CultureInfo.InvariantCulture, "{0},{1}", address.ADR_Latitude, address.ADR_Longitude);
        }

        return text;
    }

    /// <summary>
    /// The address's own coordinates, else the first geocoding result for its text; null when
    /// it can't be placed.
    /// </summary>
    public async Task<Location> GetPositionFromAddrObj(Address address)
    {
        if (address == null)
            return null;

        if (address.ADR_Latitude != 0 || address.ADR_Longitude != 0)
            return new Location((double)address.ADR_Latitude, (double)address.ADR_Longitude);

        var text = GetAddressString(address);
        if (text.Length == 0)
            return null;

        try
        {
            return (await Geocoding.Default.GetLocationsAsync(text))?.FirstOrDefault();
        }
        catch (Exception e)
        {
            Util.LogError(e);
            return null;
        }
    }

    /// <summary>
    /// Driving directions from the Google Directions service with the app's Google key; no
    /// routes when the service can't be reached or finds none.
    /// </summary>
    public async Task<GoogleDirection> GetDirections(Location start, Location end)
    {
        try
        {
            Util.AppSettings.TryGetValue("Google:Key", out var key);
            var url = string.Format(CultureInfo.InvariantCulture,
                "https://maps.googleapis.com/maps/api/directions/json?origin={0},{1}&destination={2},{3}&key={4}",
                start.Latitude, start.Longitude, end.Latitude, end.Longitude, Uri.EscapeDataString(key ?? ""));
            var direction = JsonConvert.DeserializeObject<GoogleDirection>(await _httpClient.GetStringAsync(url));
            if (direction?.Routes != null)
                return direction;
        }
        catch (Exception e)
        {
            Util.LogError(e);
        }

        return new GoogleDirection { Routes = new List<Route>() };
    }

    private void OnLocationChanged(object sender, GeolocationLocationChangedEventArgs e)
    {
        var location = e.Location;
        ServerProxy?.RegisterNewLocation((decimal)location.Longitude, (decimal)location.Latitude,
            (decimal)(location.Altitude ?? 0), (decimal)(location.Course ?? 0), (decimal)(location.Speed ?? 0));
    }

    private static Position ToPosition(Location location)
    {
        if (location == null)
            return null;

        return new DataMobile.Position
        {
            POS_Latitude = (decimal)location.Latitude,
            POS_Longitude = (decimal)location.Longitude,
            POS_Altitude = (decimal)(location.Altitude ?? 0),
            POS_Direction = (decimal)(location.Course ?? 0),
            // Location speed is in m/s, positions keep km/h.
            POS_Speed = (decimal)(location.Speed ?? 0) * 3.6m,
            POS_Time = location.Timestamp.LocalDateTime
        };
    }
}
