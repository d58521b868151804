using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality
{
    /// <summary>
    /// The logged-on session: account, office, resource and vehicle as the logon gave them. Every
    /// change is written to a file in the app's data folder, so a session the app did not end
    /// (the app was killed) is still known at the next start.
    /// </summary>
    public class PersistentData
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "PersistentData.json");

        #region Public Properties

        public string ACD_Guid { get => Get(string.Empty); set => Set(value); }
        public DateTime LoginTime { get => Get<DateTime>(); set => Set(value); }

        public int OFF_Id { get => Get<int>(); set => Set(value); }
        public string OFF_Version { get => Get(string.Empty); set => Set(value); }
        public bool OFF_ChooseVehicle { get => Get<bool>(); set => Set(value); }
        public bool OFF_ChooseVehicleIfSupplier { get => Get<bool>(); set => Set(value); }
        public bool OFF_ShowOnlySuppliersVehicles { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// The office's version as a date-like number: "2023.06.00" (or "20230600") gives
        /// 20230600; 0 when there is no version.
        /// </summary>
        public int OFF_MajorVersion
        {
            get
            {
                var parts = (OFF_Version ?? "").Split('.');
                if (parts.Length == 1)
                {
                    return int.TryParse(parts[0], out int number) ? number : 0;
                }

                int.TryParse(parts[0], out int year);
                int month = parts.Length > 1 && int.TryParse(parts[1], out month) ? month : 0;
                int day = parts.Length > 2 && int.TryParse(parts[2], out day) ? day : 0;
                return year * 10000 + month * 100 + day;
            }
        }

        public int RES_Id { get => Get<int>(); set => Set(value); }
        public int RES_OFF_Id { get => Get<int>(); set => Set(value); }
        public string RES_Name { get => Get<string>(); set => Set(value); }
        public string RES_ShortId { get => Get<string>(); set => Set(value); }
        public int RES_ExternalSupplierId { get => Get<int>(); set => Set(value); }

        public int VHC_Id { get => Get<int>(); set => Set(value); }
        public int VHC_OFF_Id { get => Get<int>(); set => Set(value); }
        public string VHC_Name { get => Get<string>(); set => Set(value); }
        public string VHC_Number { get => Get<string>(); set => Set(value); }
        public int VHC_ExternalSupplierId { get => Get<int>(); set => Set(value); }

        public bool MOT_VehicleDevice { get => Get<bool>(); set => Set(value); }
        public bool MOT_AssignToDriver { get => Get<bool>(); set => Set(value); }
        public bool MOT_AssignToVehicle { get => Get<bool>(); set => Set(value); }

        public bool ChooseSecondaryResourceOptional { get => Get<bool>(); set => Set(value); }
        public bool ChooseSecondaryResourceOptionalIfSupplier { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// Which design properties the office shows (servers before 20230600), by property name.
        /// </summary>
        public Dictionary<string, bool> DesignPropertySettings { get => Get<Dictionary<string, bool>>(); set => Set(value); }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Reads the session the file holds; with no file or an unreadable one nothing changes.
        /// </summary>
        public void Load()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }

                var stored = JObject.Parse(File.ReadAllText(FilePath));
                lock (_values)
                {
                    foreach (var property in stored.Properties())
                    {
                        _values[property.Name] = property.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
            }
        }

        /// <summary>
        /// Forgets the session, in memory and in the file.
        /// </summary>
        public void ClearObjectData()
        {
            lock (_values)
            {
                _values.Clear();
                Save();
            }
        }

        #endregion Public Methods

        #region Private Methods

        private T Get<T>(T defaultValue = default, [CallerMemberName] string key = "")
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var value))
                {
                    return defaultValue;
                }

                // Values read from the file are converted on first use.
                if (value is JToken token)
                {
                    _values[key] = value = token.ToObject<T>();
                }

                return (T)value;
            }
        }

        private void Set<T>(T value, [CallerMemberName] string key = "")
        {
            lock (_values)
            {
                _values[key] = value;
                Save();
            }
        }

        private void Save()
        {
            try
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values));
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
            }
        }

        #endregion Private Methods
    }
}
