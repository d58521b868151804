/*
 * Central static hub for the driver app: it holds the shared single instances (persistent data,
 * server proxy, design loader, location manager, sync log) and ties them together through a fixed
 * lifecycle. Initialize loads local state, Start downloads and loads the design and starts the
 * server proxy, and Stop or LogoutAndClearPersistentData shut it down and write or wipe the data
 * container on disk. The _started flag makes Stop a no-op unless Start ran since the last Stop. It
 * also resolves themed colors from application resources, finds and loads the display-settings XML
 * with fallbacks, and looks up localized strings.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.SyncData.Server;
using Cyritia.Main.Mobile.SyncData.SyncBase;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using System.Reflection;
using Newtonsoft.Json;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality
{
    public class GlobalData
    {
        public static class CyritiaFonts
        {
            public static string Roboto { get { return "Roboto"; } }
            public static string RobotoBold { get { return "RobotoBold"; } }

            public static string Tahoma { get { return "Tahoma"; } }
        }

        public static class CyritiaColors
        {
            /// <summary>
            /// Each color is read from Application.Current.Resources on every access, so resources
            /// replaced at runtime take effect at once; `as Color?` gives null for a value that is
            /// not a Color, and the ?? then falls back to the built-in color.
            /// </summary>
            public static Xamarin.Forms.Color Green { get { return (Application.Current.Resources["CyritiaGreen"] as Color?) ?? Color.Green; } }
            public static Xamarin.Forms.Color Green1 { get { return (Application.Current.Resources["CyritiaGreen1"] as Color?) ?? Color.Green; } }
            public static Xamarin.Forms.Color Mint { get { return (Application.Current.Resources["CyritiaMint"] as Color?) ?? Color.MintCream; } }
            public static Xamarin.Forms.Color MintAttention { get { return (Application.Current.Resources["CyritiaMintAttention"] as Color?) ?? Color.MintCream; } }
            public static Xamarin.Forms.Color Yellow { get { return (Application.Current.Resources["CyritiaYellow"] as Color?) ?? Color.Yellow; } }
            public static Xamarin.Forms.Color Orange { get { return (Application.Current.Resources["CyritiaOrange"] as Color?) ?? Color.Orange; } }

            public static Xamarin.Forms.Color OrangeAlt { get { return (Application.Current.Resources["CyritiaOrangeAlt"] as Color?) ?? Color.Orange; } }
            /// <summary>
            /// The fallback here is Orange, not Red, so with no CyritiaRed resource red and orange
            /// elements look the same.
            /// </summary>
            public static Xamarin.Forms.Color Red { get { return (Application.Current.Resources["CyritiaRed"] as Color?) ?? Color.Orange; } }
            public static Xamarin.Forms.Color Blue { get { return (Application.Current.Resources["CyritiaBlue"] as Color?) ?? Color.Blue; } }
            public static Xamarin.Forms.Color LinkBlue { get { return (Application.Current.Resources["CyritiaLinkBlue"] as Color?) ?? Color.Blue; } }

            public static Xamarin.Forms.Color Gray4 { get { return (Application.Current.Resources["CyritiaGray4"] as Color?) ?? Color.Black; } }
            /// <summary>
            /// Keys use dots and minus signs, as in "CyritiaGray3.5" and "CyritiaGray-0.5", while
            /// property names use underscores and Negative; renaming one side breaks the lookup
            /// silently.
            /// </summary>
            public static Xamarin.Forms.Color Gray3_5 { get { return (Application.Current.Resources["CyritiaGray3.5"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color Gray3 { get { return (Application.Current.Resources["CyritiaGray3"] as Color?) ?? Color.DarkGray; } }
            public static Xamarin.Forms.Color Gray2_5 { get { return (Application.Current.Resources["CyritiaGray2.5"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color Gray2 { get { return (Application.Current.Resources["CyritiaGray2"] as Color?) ?? Color.DarkGray; } }

            public static Xamarin.Forms.Color Gray1_5 { get { return (Application.Current.Resources["CyritiaGray1.5"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color Gray1 { get { return (Application.Current.Resources["CyritiaGray1"] as Color?) ?? Color.DarkGray; } }

            public static Xamarin.Forms.Color Gray0_5 { get { return (Application.Current.Resources["CyritiaGray0.5"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color Gray0 { get { return (Application.Current.Resources["CyritiaGray0"] as Color?) ?? Color.DarkGray; } }

            public static Xamarin.Forms.Color GrayNegative0_5 { get { return (Application.Current.Resources["CyritiaGray-0.5"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color GrayNegative1 { get { return (Application.Current.Resources["CyritiaGray-1"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color GrayNegative1_5 { get { return (Application.Current.Resources["CyritiaGray-1.5"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color GrayNegative2 { get { return (Application.Current.Resources["CyritiaGray-2"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color GrayNegative2_5 { get { return (Application.Current.Resources["CyritiaGray-2.5"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color GrayNegative3 { get { return (Application.Current.Resources["CyritiaGray-3"] as Color?) ?? Color.Gray; } }
            public static Xamarin.Forms.Color GrayNegative4 { get { return (Application.Current.Resources["CyritiaGray-4"] as Color?) ?? Color.Gray; } }

            public static Xamarin.Forms.Color Black { get { return (Application.Current.Resources["CyritiaBlack"] as Color?) ?? Color.Black; } }
            public static Xamarin.Forms.Color White { get { return (Application.Current.Resources["CyritiaWhite"] as Color?) ?? Color.White; } }
            public static Xamarin.Forms.Color Transparent { get { return (Application.Current.Resources["CyritiaTransparent"] as Color?) ?? Color.Transparent; } }
        }

        public static class Constants
        {
            public const int MessageIdBase = 100000000;
        }

        private static DeviceInformation _deviceInformation;
        /// <summary>
        /// Created lazily on first access for iOS or Android only; on any other platform the field
        /// stays null, null is returned, and the platform check runs again on each later access.
        /// </summary>
        public static DeviceInformation DeviceInformation
        {
            get
            {
                if (_deviceInformation == null)
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    {
                        _deviceInformation = DeviceInformation.iOS();
                    }
                    else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    {
                        _deviceInformation = DeviceInformation.Android();
                    }
                }
                return _deviceInformation;
            }
        }

        public static PersistentData PersistentData { get; } = new PersistentData();

        public static LocationManager LocationManager { get; } = new LocationManager();
        public static ServerProxy ServerProxy { get; } = new ServerProxy();

        public static Loader DesignLoader { get; } = new Loader();
        public static SyncDataLog SyncDataLog { get; } = new SyncDataLog();
        private static bool _started;

        /// <summary>
        /// Resolved from DependencyService on every access rather than cached, so whatever platform
        /// implementation is registered at the time of the call is returned.
        /// </summary>
        public static INotificationManager NotificationManager
        {
            get { return DependencyService.Get<INotificationManager>(); }
        }
        /// <summary>
        /// Must be set before Start, which passes it to DesignLoader.Load.
        /// </summary>
        public static string DefaultDesignName { get; set; }


        public static void PrintDebug(string str)
        {
        }

        /// <summary>
        /// Order matters: persistent data loads first, the server is set up only when
        /// startConnection is true and server is not blank, then exactly one source fills the data
        /// container. A full container file wins and is deleted right after loading, so the next
        /// startup falls back to the diff file unless Stop saves a container again.
        /// MergeFileDiffFiles runs in both cases.
        /// </summary>
        public static void Initialize(bool startConnection = true, string server = "")
        {
            PersistentData.Load();

            if (startConnection && !String.IsNullOrWhiteSpace(server))
            {
                ServerProxy.Initialize(server);
            }

            if (ServerProxy.DataContainerFileExists())
            {
                ServerProxy.LoadDataContainerFromFile();
                ServerProxy.DeleteDataContainerFile();
            }
            else
            {
                ServerProxy.LoadDataContainerFromDiffFile();
            }

            ServerProxy.MergeFileDiffFiles();
        }

        /// <summary>
        /// Returns true only when the server sent non-blank text that parses as XML. LoadXml throws
        /// on malformed text before WriteFile runs, so a bad response never replaces the stored
        /// design; any exception is logged and gives false.
        /// </summary>
        private static bool DownloadDesign()
        {
            try
            {
                string text = ServerProxy.SynchronizeWorker.GetDesign();

                if (!String.IsNullOrWhiteSpace(text))
                {
                    // XmlResolver is null so external resources referenced by the downloaded text
                    // are not resolved while it is parsed.
                    XmlDocument doc = new XmlDocument { XmlResolver = null };

                    doc.LoadXml(text);

                    DesignLoader.WriteFile(text);

                    return true;
                }
                return false;

            }
            catch (Exception exc) {
                Util.LogError(exc);
                return false;
            }
        }

        /// <summary>
        /// The flag is set before any other step, so if a later step throws, Stop will still run
        /// its shutdown. DownloadDesign's result is ignored: on failure, Load uses whatever design
        /// file is already present. Property settings are fetched only after ServerProxy.Start.
        /// </summary>
        public static void Start()
        {
            _started = true;

            PrintDebug("GlobalData Start Start");

            DownloadDesign();
            DesignLoader.Load(DefaultDesignName);

            ServerProxy.Start(PersistentData.ACD_Guid);
            LoadDesignPropertySettings();
            PrintDebug("GlobalData Start Done");
        }

        /// <summary>
        /// Expects a JSON object of names to booleans, e.g. {"ShowSignature":true} gives one entry
        /// with value true. A blank response, or a failed request or parse (logged), leaves the
        /// previous DesignPropertySettings unchanged because the assignment happens only after
        /// deserialization succeeds.
        /// </summary>
        public static void LoadDesignPropertySettings()
        {
            try
            {
                var dps = ServerProxy.SynchronizeWorker.GetDesignPropertiesSettings(PersistentData.OFF_Id);
                if (!string.IsNullOrWhiteSpace(dps))
                {
                    PersistentData.DesignPropertySettings = JsonConvert.DeserializeObject<Dictionary<string, bool>>(dps);
                }
            }
            catch (Exception exception)
            {
                Util.LogError(exception);
            }
        }
        /// <summary>
        /// With writeDataToFile, the previous dynamic sync time is cleared before saving, and the
        /// diff files are deleted only if the save succeeded; after a failed save the diffs stay on
        /// disk, and Initialize reloads from them.
        /// </summary>
        public static void Stop(bool writeDataToFile)
        {
            if (!_started)
            {
                return;
            }
            _started = false;
            PrintDebug("GlobalData Stop Begin");

            if (ServerProxy != null)
            {
                ServerProxy.Stop(30);

                if (writeDataToFile)
                {
                    ServerProxy.DataContainer.ClearPreviousDynamicSyncTime();
                    if (ServerProxy.SaveDataContainerToFile())
                    {
                        ServerProxy.DeleteFileDiffs();
                    }
                }
            }

            PrintDebug("GlobalData Stop Done");
        }

        /// <summary>
        /// Stop(false) runs first so nothing is written during shutdown. The old container file is
        /// deleted and the cleared container is then saved, so the next Initialize loads the
        /// emptied data instead of the old data. On this path the method returns true; exceptions
        /// from these calls propagate.
        /// </summary>
        public static bool LogoutAndClearPersistentData(bool clearFixedData)
        {
            Stop(false);

            PersistentData.ClearObjectDataAndDeleteFile();

            ServerProxy.DataContainer.Clear(true, clearFixedData);
            ServerProxy.DeleteDataContainerFile();
            ServerProxy.SaveDataContainerToFile();
            ServerProxy.DeleteFileDiffs();

            return true;
        }

        /// <summary>
        /// Tries three sources in turn: the main design file, the backup file, then the design
        /// embedded in the assembly. Each file attempt gets a fresh XmlDocument so content from a
        /// failed attempt does not carry over. Returns null when all three fail.
        /// </summary>
        public static XmlDocument GetDisplaySettings(string validationPath)
        {
            XmlDocument doc = new XmlDocument();
            bool normal = GetDisplaySettings(doc, false, validationPath);
            if (normal)
            {
                return doc;
            }

            doc = new XmlDocument();
            bool backup = GetDisplaySettings(doc, true, validationPath);
            if (backup)
            {
                return doc;
            }

            try
            {
                doc = LoadBackupDesign();
                return doc;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The resource is looked up in the assembly that defines PersistentData's type. If the
        /// resource is missing, the null stream makes Load throw, and that failure, like any other,
        /// returns null.
        /// </summary>
        public static XmlDocument LoadBackupDesign()
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                var assembly = PersistentData.GetType().GetTypeInfo().Assembly;
                using (var stream = assembly.GetManifestResourceStream("Cyritia.Main.Mobile.Driver.Assets.Design_Backup.xml"))
                {
                    doc.Load(stream);
                }
                return doc;
            }
            catch
            {
                return null;
            }
        }

            /// <summary>
            /// validationPath is an XPath expression; a file that loads but matches no node is
            /// rejected, e.g. "//Design" against a file with no Design element gives a count of 0
            /// and false. Load or XPath errors are logged and also give false, so the caller moves
            /// on to the next source.
            /// </summary>
            private static bool GetDisplaySettings(XmlDocument doc, bool backup, string validationPath)
        {
            try
            {
                string path = GetDisplaySettingsPath(backup, true /* we need valid file */);
                if (path == null)
                {
                    return false;
                }

                doc.XmlResolver = null;
                doc.Load(path);

                if (!string.IsNullOrWhiteSpace(validationPath))
                {
                    XmlNodeList list = doc.SelectNodes(validationPath);
                    if (list?.Count == 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                Util.LogError(exception);

                return false;
            }
        }

        /// <summary>
        /// checkExists applies only to the main file; with checkExists false it returns the main
        /// path even when the file is absent. The backup path is always checked and is null when
        /// the file does not exist.
        /// </summary>
        public static string GetDisplaySettingsPath(bool backup, bool checkExists )
        {
            string path = "";
            if (!backup)
            {
                path = System.IO.Path.Combine(Util.GetCurrentPath(), "Cyritia.Main.Mobile.Driver.Client.Design.xml");

                if (!checkExists) return path;

                return System.IO.File.Exists(path) ? path : null;
            }

            path = System.IO.Path.Combine(Util.GetCurrentPath(), "Cyritia.Main.Mobile.Driver.Client.Design.Backup.xml");

            return System.IO.File.Exists(path) ? path : null;
        }

        /// <summary>
        /// A blank key gives "", and a key with no resource value gives the key itself.
        /// Placeholders are replaced by plain text substitution, not string.Format, so other braces
        /// are kept and placeholders without a matching argument stay in place. E.g. "Stop {0} of
        /// {1}" with ("3", "7") gives "Stop 3 of 7". A null args array skips the loop, and a null
        /// element removes its placeholder.
        /// </summary>
        public static string GetLocalized(string key, params string[] args)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return "";
            }
            var value = AppResources.ResourceManager.GetString(key, AppResources.Culture);
            if (String.IsNullOrEmpty(value))
            {
                return key;
            }

            for (int i = 0; i < args?.Length; i++)
            {
                value = value.Replace("{" + i + "}", args[i]);
            }
            return value;
        }
    }
}
