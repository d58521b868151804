using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CET_ChangeElementType = Cyritia.Main.Mobile.SyncData.ShipmentChangeValue.CET_ChangeElementType;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    /// <summary>
    /// Driver-side data container: reads the server's settings and adds the driver's views of the
    /// synced data (stop order, hub choice, daily purge).
    /// </summary>
    public class DataContainer : SyncData.DataContainer
    {
        #region Public Methods

        /// <summary>
        /// The value of the active setting with this name, converted to the type of the default.
        /// A missing setting, or a value that does not convert, gives the default. Booleans also
        /// accept 1 and 0.
        /// </summary>
        public T GetSetting<T>(string name, T defaultValue)
        {
            // A copy, as the sync thread may be adding settings meanwhile.
            var setting = Settings.ToArray().FirstOrDefault(set => set.SET_Active && set.SET_Name == name);
            return setting == null ? defaultValue : ConvertSetting(setting.SET_Value, defaultValue);
        }

        /// <summary>
        /// Whether the server lets the driver change this element. The setting is named after the
        /// element and the setting type, e.g. "SHI_Weight.Permission".
        /// </summary>
        public bool GetPropertyChangePermission(CET_ChangeElementType cet, bool defaultValue)
        {
            return GetSetting(PropertySettingName(cet, PropertySettingType.Permission), defaultValue);
        }

        public int GetPropertyChangeOrder(CET_ChangeElementType cet, int defaultValue)
        {
            return GetSetting(PropertySettingName(cet, PropertySettingType.Order), defaultValue);
        }

        /// <summary>
        /// The server's caption for the element; the default when it has none or an empty one.
        /// </summary>
        public string GetPropertyChangeName(CET_ChangeElementType cet, string defaultValue)
        {
            var name = GetSetting(PropertySettingName(cet, PropertySettingType.Name), defaultValue);
            return string.IsNullOrWhiteSpace(name) ? defaultValue : name;
        }

        /// <summary>
        /// True when any element whose name starts with the table prefix (e.g. "SHI") is granted
        /// change permission.
        /// </summary>
        public bool AnyChangeElementPermissionExists(string prefix)
        {
            string suffix = "." + PropertySettingType.Permission;

            return Settings.ToArray().Any(set => set.SET_Active
                && set.SET_Name != null
                && set.SET_Name.StartsWith(prefix, StringComparison.Ordinal)
                && set.SET_Name.EndsWith(suffix, StringComparison.Ordinal)
                && ConvertSetting(set.SET_Value, false));
        }

        /// <summary>
        /// Delivery ids of the shipments with a current status, not revoked, in stop order
        /// (address index, unset index 9999 last). With activeOnly, completed shipments are left
        /// out.
        /// </summary>
        public List<string> ShipmentsSortedByAddressIndex(bool activeOnly)
        {
            return Shipments.OfType<Shipment>()
                .Where(shi => !shi.SAS_Revoked && shi.CurrentStatus != null && (!activeOnly || !shi.CurrentStatus.SHS_Completed))
                .OrderBy(shi => shi.CurrentStatusAddressIndex)
                .ThenBy(shi => shi.SHI_DEL_Id)
                .Select(shi => shi.SHI_DEL_Id)
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Active hubs, the ones this caller used most in this session first (as counted by
        /// StorageManager.SaveAndUpdateRecentHubs), then the nearest to the latest position. The
        /// secondary text is the distance, when both positions are known. With
        /// availableInMobileDeviceOnly, hubs not offered on the device are left out.
        /// </summary>
        public List<Models.Hub> GetHubsDistanceAndUse(bool availableInMobileDeviceOnly, string usedBy, string ACD_Guid)
        {
            var uses = StorageManager.Instance.GetRecentHubs(usedBy, ACD_Guid);
            var position = LatestPosition;

            return Hubs
                .Where(hub => hub.HUB_Active && (!availableInMobileDeviceOnly || hub.HUB_AvailableInMobileDevice))
                .Select(hub => new
                {
                    Hub = hub,
                    Uses = uses.TryGetValue((hub.OFF_Id, hub.HUB_Id), out var count) ? count : 0,
                    Distance = DistanceKm(position, hub)
                })
                .OrderByDescending(h => h.Uses)
                .ThenBy(h => h.Distance ?? double.MaxValue)
                .ThenBy(h => h.Hub.HUB_Name)
                .Select(h => new Models.Hub
                {
                    OFF_Id = h.Hub.OFF_Id,
                    HUB_Id = h.Hub.HUB_Id,
                    HUB_Name = h.Hub.HUB_Name,
                    SecondaryText = h.Distance == null ? null : h.Distance.Value.ToString("0.0", CultureInfo.CurrentCulture) + " km"
                })
                .ToList();
        }

        /// <summary>
        /// Removes the shipments and positions whose own DailyCleanup rule allows it.
        /// </summary>
        public void DailyCleanup(DateTime date)
        {
            foreach (var shipment in Shipments.OfType<Shipment>().Where(shi => shi.DailyCleanup(date)).ToList())
            {
                Shipments.Remove(shipment);
            }

            foreach (var position in Positions.OfType<Position>().Where(pos => pos.DailyCleanup(date)).ToList())
            {
                Positions.Remove(position);
            }
        }

        #endregion Public Methods

        #region Private Methods

        private static T ConvertSetting<T>(string value, T defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }

            value = value.Trim();
            try
            {
                if (typeof(T) == typeof(bool) && (value == "1" || value == "0"))
                {
                    return (T)(object)(value == "1");
                }

                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static string PropertySettingName(CET_ChangeElementType cet, PropertySettingType type)
        {
            return cet + "." + type;
        }

        /// <summary>
        /// Great-circle distance in km; null when either side has no coordinates.
        /// </summary>
        private static double? DistanceKm(SyncData.Position position, SyncData.Hub hub)
        {
            if (position == null || (position.POS_Latitude == 0 && position.POS_Longitude == 0) || (hub.HUB_Latitude == 0 && hub.HUB_Longitude == 0))
            {
                return null;
            }

            return Location.CalculateDistance((double)position.POS_Latitude, (double)position.POS_Longitude,
                (double)hub.HUB_Latitude, (double)hub.HUB_Longitude, DistanceUnits.Kilometers);
        }

        #endregion Private Methods
    }
}
