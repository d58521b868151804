/*
 * Shared static helpers for the driver app. They cover theme colors read from application
 * resources with fallbacks, settings loaded from the embedded appsettings.json, server-address
 * parsing and expansion, main-thread wrappers for permissions and modal navigation, shipment rules
 * (proof of delivery, freight-bill checks, delays, early pickup), value conversion, polyline
 * decoding and localized text lookup. Apart from the CyritiaColors singleton, state lives outside
 * this class: AppSettings is filled once during type initialization, and other helpers read
 * Application.Current, StorageManager and Shell.Current at call time. The conversion helpers form
 * a chain: ConvertValueToType → ConvertValueToTypeAndReturnError → ConvertValueToNumber →
 * ConvertValueToNullable, with failures reported as localized text from GetLocalized.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using BarcodeScanning;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Shapes;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2.MethodsSocketProxy;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.SyncData;
using Newtonsoft.Json.Linq;
using Sentry;
using SkiaSharp;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2.MethodsSocketProxy.PingPongV2;
using Attachment = Cyritia.Main.Mobile.SyncData.Attachment;
using Shipment = Cyritia.Main.Mobile.Driver.DataMobile.Shipment;
using ShipmentStatus = Cyritia.Main.Mobile.SyncData.ShipmentStatus;
using ShipmentCustomer = Cyritia.Main.Mobile.SyncData.ShipmentCustomer;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality
{
    public class Util
    {
        /// <summary>
        /// Fixed font family names, returned as the same strings on every read.
        /// </summary>
        public static class CyritiaFonts
        {
            public static string Roboto => "Roboto";
            public static string RobotoBold => "RobotoBold";
            public static string Tahoma => "Tahoma";
        }

        /// <summary>
        /// Each color is looked up in Application.Current.Resources on every read, not cached. When
        /// the key is missing or holds something other than a Color, the `as Color` yields null and
        /// the fixed system color after ?? is used instead, so a resource change shows up on the
        /// next read.
        /// </summary>
        public class CyritiaColors : ViewModels.BaseViewModel
        {
            /// <summary>
            /// One shared instance; the color properties themselves are static and do not depend on
            /// it.
            /// </summary>
            public static CyritiaColors Instance { get; } = new CyritiaColors();

            public static Color Green => Application.Current.Resources["CyritiaGreen"] as Color ?? Colors.DarkGreen;

            public static Color Green1 => Application.Current.Resources["CyritiaGreen1"] as Color ?? Colors.DarkGreen;

            public static Color Mint => Application.Current.Resources["CyritiaMint"] as Color ?? Colors.PaleGreen;

            public static Color MintAttention => Application.Current.Resources["CyritiaMintAttention"] as Color ??
                                                 Colors.PaleGreen;

            public static Color Yellow => Application.Current.Resources["CyritiaYellow"] as Color ?? Colors.Yellow;

            public static Color Orange => Application.Current.Resources["CyritiaOrange"] as Color ??
                                          Colors.OrangeRed;

            public static Color OrangeAlt => Application.Current.Resources["CyritiaOrangeAlt"] as Color ??
                                             Colors.Orange;

            public static Color Red => Application.Current.Resources["CyritiaRed"] as Color ?? Colors.DarkRed;

            public static Color Purple => Application.Current.Resources["CyritiaPurple"] as Color ?? Colors.MediumPurple;

            public static Color Blue => Application.Current.Resources["CyritiaBlue"] as Color ?? Colors.Blue;

            public static Color LinkBlue => Application.Current.Resources["CyritiaLinkBlue"] as Color ?? Colors.Blue;

            public static Color Gray5 => Application.Current.Resources["CyritiaGray5"] as Color ?? Colors.Black;

            public static Color Gray4_5 => Application.Current.Resources["CyritiaGray4.5"] as Color ?? Colors.Black;

            public static Color Gray4 => Application.Current.Resources["CyritiaGray4"] as Color ?? Colors.Black;

            public static Color Gray3_5 => Application.Current.Resources["CyritiaGray3.5"] as Color ?? Colors.Gray;

            public static Color Gray3 => Application.Current.Resources["CyritiaGray3"] as Color ?? Colors.DarkGray;

            public static Color Gray2_5 => Application.Current.Resources["CyritiaGray2.5"] as Color ?? Colors.Gray;

            public static Color Gray2 => Application.Current.Resources["CyritiaGray2"] as Color ?? Colors.DarkGray;

            public static Color Gray1_5 => Application.Current.Resources["CyritiaGray1.5"] as Color ?? Colors.Gray;

            public static Color Gray1 => Application.Current.Resources["CyritiaGray1"] as Color ?? Colors.DarkGray;

            public static Color Gray0_5 => Application.Current.Resources["CyritiaGray0.5"] as Color ?? Colors.Gray;

            public static Color Gray0 => Application.Current.Resources["CyritiaGray0"] as Color ?? Colors.DarkGray;

            public static Color GrayNegative0_5 =>
                Application.Current.Resources["CyritiaGray-0.5"] as Color ?? Colors.Gray;

            public static Color GrayNegative1 => Application.Current.Resources["CyritiaGray-1"] as Color ?? Colors.Gray;

            public static Color GrayNegative1_5 =>
                Application.Current.Resources["CyritiaGray-1.5"] as Color ?? Colors.Gray;

            public static Color GrayNegative2 => Application.Current.Resources["CyritiaGray-2"] as Color ?? Colors.Gray;

            public static Color GrayNegative2_5 =>
                Application.Current.Resources["CyritiaGray-2.5"] as Color ?? Colors.Gray;

            public static Color GrayNegative3 => Application.Current.Resources["CyritiaGray-3"] as Color ?? Colors.Gray;

            public static Color GrayNegative4 => Application.Current.Resources["CyritiaGray-4"] as Color ?? Colors.Gray;

            public static Color GrayNegative5 => Application.Current.Resources["CyritiaGray-5"] as Color ?? Colors.Gray;

            public static Color Black => Application.Current.Resources["CyritiaBlack"] as Color ?? Colors.Black;

            public static Color White => Application.Current.Resources["CyritiaWhite"] as Color ?? Colors.White;

            public static Color Transparent => Application.Current.Resources["CyritiaTransparent"] as Color ??
                                               Colors.Transparent;
        }

        public static class Constants
        {
            public const int MessageIdBase = 100000000;
        }

        public static class Enums
        {
            public enum ScanResult { FoundNone, FoundOne, FoundMultiple, FoundMisplaced, Error, TimedOut, Duplicate, Empty, Pending }

            public enum ScanDirectionType { Pickup, Delivery, Arrival, Departure, LoadCarrier }

            public enum ScanType { Shipment, Package }

            public enum Sound { Beep, Buzz, ScanAlarm }
        }

        /// <summary>
        /// Progress texts of the sync log, which stays in English whatever the app's language.
        /// </summary>
        public static class EnglishResources
        {
            public const string ContactingServer = "Contacting server";
            public const string ReceivingDataFromServer = "Receiving data from server";
        }

        /// <summary>
        /// The settings shipped with the app (embedded appsettings.json), keyed "Section:Key".
        /// </summary>
        public static Dictionary<string, string> AppSettings { get; } = LoadAppSettings();

        /// <summary>
        /// Runs once, through the AppSettings initializer. A missing embedded resource gives an
        /// empty dictionary rather than an exception, so callers must expect absent keys.
        /// </summary>
        private static Dictionary<string, string> LoadAppSettings()
        {
            using var stream = typeof(Util).Assembly.GetManifestResourceStream("Cyritia.Main.Mobile.Driver.appsettings.json");
            if (stream == null)
                return new Dictionary<string, string>();
            // Flattens every leaf value into one entry, turning the JSON path's dots into colons.
            // For example, {"Api":{"Port":80}} becomes the key "Api:Port" with the value "80".
            // Objects and arrays themselves are not stored, only their leaf values.
            return JObject.Parse(new StreamReader(stream).ReadToEnd()).Descendants().OfType<JValue>()
                .ToDictionary(v => v.Path.Replace('.', ':'), v => v.ToString());
        }

        /// <summary>
        /// Dialing codes by a culture's three-letter ISO language name.
        /// </summary>
        public static Dictionary<string, string> ISOToDialingCode { get; } = new()
        {
            ["SWE"] = "+46", ["NOR"] = "+47", ["NOB"] = "+47", ["NNO"] = "+47", ["DAN"] = "+45", ["FIN"] = "+358",
            ["ISL"] = "+354", ["EST"] = "+372", ["LAV"] = "+371", ["LIT"] = "+370", ["POL"] = "+48", ["DEU"] = "+49",
            ["NLD"] = "+31", ["FRA"] = "+33", ["SPA"] = "+34", ["ITA"] = "+39", ["ENG"] = "+44"
        };

        /// <summary>
        /// Thin pass-through to Sentry, so callers need no Sentry import; category and data may be
        /// null.
        /// </summary>
        public static void AddBreadcrumb(string message, string category = null, Dictionary<string, string> data = null)
        {
            SentrySdk.AddBreadcrumb(message, category, data: data);
        }

        /// <summary>
        /// Creates a new BinaryMessageExtensions for every call and returns its parsed header.
        /// </summary>
        public static BinaryMessage ParseBinaryHeader(byte[] data) => new BinaryMessageExtensions().ParseBinaryHeader(data);

        /// <summary>
        /// Treats null and "" as equal to each other. Otherwise it compares with ordinal ==, so "a"
        /// vs null is false and "a" vs "a" is true.
        /// </summary>
        public static bool StringEqualsNullOrEmptry(string a, string b) =>
            string.IsNullOrEmpty(a) ? string.IsNullOrEmpty(b) : a == b;

        /// <summary>
        /// Int32 only, parsed in the current culture: "42" is true, while "4.2", "" and values
        /// beyond int range are false.
        /// </summary>
        public static bool IsNumeric(string value) => int.TryParse(value, out _);

        /// <summary>
        /// An http(s) address, or a bare tenant name that GetServerUrl expands.
        /// </summary>
        public static bool IsValidHttpAddressOrCloudPrefix(string value)
        {
            // Null, empty or whitespace input is rejected before any parsing.
            if (string.IsNullOrWhiteSpace(value))
                return false;
            // Anything that parses as an absolute URI must use http or https; any other scheme is
            // rejected here rather than falling through to the name check.
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
            // A bare name may contain only letters, digits and hyphens and must not contain
            // "mobile" in any casing. For example, "acme-1" passes, while "acme mobile" and
            // "acmeMobile" fail.
            return Regex.IsMatch(value, "^[A-Za-z0-9-]+$") && !value.Contains("mobile", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A setup code or configuration link carries its values as query parameters: server, port and identifier.
        /// </summary>
        public static (string server, string port, string identifier) GetServer(string input)
        {
            // Only the text after the first '?' is parsed; input without '?' is parsed whole as a
            // query string. For example, "x?server=a&port=9&identifier=b" gives ("a", "9", "b").
            // Absent parameters come back as null, and a null input is not handled.
            var query = HttpUtility.ParseQueryString(input.Contains('?') ? input[(input.IndexOf('?') + 1)..] : input);
            return (query["server"], query["port"], query["identifier"]);
        }

        /// <summary>
        /// Pops count modal pages (all of them when count is negative), then runs completeFunc.
        /// </summary>
        public static async Task PopModal(int count = 1, bool ignoreInUseBottomSheet = false, Func<Task> completeFunc = null)
        {
            // All pops run on the main thread. The loop stops early once the modal stack is empty,
            // so count = 3 with one open modal pops just one, and count = -1 pops until none
            // remain.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var navigation = Shell.Current.Navigation;
                for (var i = 0; (count < 0 || i < count) && navigation.ModalStack.Count > 0; i++)
                    await navigation.PopModalAsync();
            });
            // Awaited after the main-thread block has finished, so it runs once every pop has
            // completed.
            if (completeFunc != null)
                await completeFunc();
        }

        /// <summary>
        /// Invariant culture keeps the digits and minus sign independent of the device language:
        /// (12, -5) always gives "12--5".
        /// </summary>
        public static string GetKeyFromId(int Id1, int Id2) =>
            $"{Id1.ToString(CultureInfo.InvariantCulture)}-{Id2.ToString(CultureInfo.InvariantCulture)}";

        /// <summary>
        /// Forwards to ReportsManager; message is optional.
        /// </summary>
        public static void LogError(Exception ex, string? message = null)
        {
            ReportsManager.LogError(ex, message);
        }

        public static void LogDebug(string message, Exception? ex = null)
        {
            ReportsManager.LogDebug(message, ex);
        }

        /// <summary>
        /// The per-user local application data folder of the platform.
        /// </summary>
        public static string GetCurrentPath() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// Expands a bare tenant name into the tenant's https mobile address. Input that is empty,
        /// or already contains "http", a '/' or "mobile", is returned unchanged, which matches what
        /// IsValidHttpAddressOrCloudPrefix accepts as a bare name.
        /// </summary>
        public static string GetServerUrl(string host)
        {
            if (!string.IsNullOrWhiteSpace(host) && !host.Contains("http") && !host.Contains('/') &&
                !host.Contains("mobile"))
            {
                return $"https://{host}.tenant.example/mobile";
            }

            return host;
        }

        /// <summary>
        /// Resolves a dotted property path by reflection, one segment per recursion.
        /// "Customer.Address.City" first reads Customer, then resolves "Address.City" on that
        /// value.
        /// </summary>
        public static object GetBindingValue(object src, string propertyName)
        {
            if (propertyName.Contains('.'))
            {
                var firstDot = propertyName.IndexOf('.');
                var prop1 = propertyName[..firstDot];
                var prop2 = propertyName[(firstDot + 1)..];
                // A null source or an unknown property name yields null here, and that null then
                // propagates through the remaining segments to the final result.
                var prop1Value = src?.GetType().GetProperty(prop1)?.GetValue(src, null);
                return GetBindingValue(prop1Value, prop2);
            }

            return src?.GetType().GetProperty(propertyName)?.GetValue(src, null);
        }

        /// <summary>
        /// False without permission or when the shipment has no queries. Otherwise one query that
        /// asks on pickup (during a pickup) or on delivery (during a delivery) is enough to return
        /// true.
        /// </summary>
        public static bool QueryRequired(bool delivery, bool pickup, Shipment shipment, bool permission)
        {
            return permission && shipment.ShipmentQuery.Any(query => query.SHQ_AskOnPickup && pickup || query.SHQ_AskOnDelivery && delivery);
        }

        /// <summary>
        /// Three independent checks can each set the result to true, and none of them resets it, so
        /// any one that matches sends the driver to proof of delivery.
        /// </summary>
        public static bool GetShouldGoToPOD(ShipmentStatus st, Shipment shipment, bool proofOfDeliveryPermission, bool showPodOnlyAtFinalDeliveryPermission)
        {
            var goToPod = false;
            // A delivery to a hub address (ADR_HUB_Id > 0) with a POD-flagged status goes to POD
            // only when the permission is held and the hub forces or offers POD on arrival.
            if (proofOfDeliveryPermission && st?.SHS_Pod == true && st?.SHS_Delivery == true &&
                shipment.AddressTo.ADR_HUB_Id > 0)
            {
                if (shipment.HUB_ForcePODOnArrival || shipment.HUB_OptionalPODOnArrival)
                {
                    goToPod = true;
                }
            }

            // A POD-flagged pickup, or a POD-flagged delivery to a non-hub address (hub id 0),
            // goes to POD without checking proofOfDeliveryPermission.
            if (st?.SHS_Pod == true)
            {
                if (st?.SHS_Pickup == true || (st?.SHS_Delivery == true && shipment.AddressTo.ADR_HUB_Id == 0))
                {
                    goToPod = true;
                }
            }

            // When POD is not restricted to the final delivery, any pickup or delivery status goes
            // to POD, whether or not SHS_Pod is set.
            if (!showPodOnlyAtFinalDeliveryPermission)
            {
                if (st.SHS_Delivery || st.SHS_Pickup)
                {
                    goToPod = true;
                }
            }

            return goToPod;
        }

        /// <summary>
        /// Returns whether to offer and whether to force a freight-bill check for this page. Which
        /// page kinds count depends on the shipment type, and alwaysCheck enables the side that the
        /// shipment type does not cover on its own.
        /// </summary>
        public static (bool checkFreightbill, bool forceCheckFreightbill) GetCheckFreightbillSetup(
            Shipment shi, ViewModels.ActionPageViewModel.PageMode pageMode,
            ShipmentCustomer cus, bool alwaysCheck = false)
        {
            bool checkFreightbill = false;
            bool forceCheckFreightbill = false;

            // With no page mode or no customer, both results are false.
            if (pageMode == ViewModels.ActionPageViewModel.PageMode.None || cus == null)
                return (checkFreightbill, forceCheckFreightbill);

            // The Scan variants count as the same direction as the plain pages.
            bool isPickup = pageMode == ViewModels.ActionPageViewModel.PageMode.Pickup ||
                            pageMode == ViewModels.ActionPageViewModel.PageMode.ScanPickup;
            bool isDelivery = pageMode == ViewModels.ActionPageViewModel.PageMode.Delivery ||
                              pageMode == ViewModels.ActionPageViewModel.PageMode.ScanDelivery;

            // Because && binds tighter than ||, alwaysCheck here gates only the delivery term. For
            // example, a pickup shipment on a Delivery page with CUS_FreightBillCheckDelivery set
            // gives false unless alwaysCheck is true.
            if (shi.ShipmentType == Shipment.ShipmentTypes.Pickup)
            {
                checkFreightbill = (isPickup && cus.CUS_FreightBillCheckPickup) ||
                                   (isDelivery && cus.CUS_FreightBillCheckDelivery) && alwaysCheck;

                forceCheckFreightbill = (isPickup && cus.CUS_ForceFreightBillCheckPickup) ||
                                        (isDelivery && cus.CUS_ForceFreightBillCheckDelivery) && alwaysCheck;
            }
            else if (shi.ShipmentType == Shipment.ShipmentTypes.Delivery)
            {
                // The mirror of the pickup case: the pickup term needs alwaysCheck, and the
                // delivery term stands alone.
                checkFreightbill = (isPickup && cus.CUS_FreightBillCheckPickup) && alwaysCheck ||
                                   (isDelivery && cus.CUS_FreightBillCheckDelivery);

                forceCheckFreightbill = (isPickup && cus.CUS_ForceFreightBillCheckPickup) && alwaysCheck ||
                                        (isDelivery && cus.CUS_ForceFreightBillCheckDelivery);
            }
            else if (shi.ShipmentType == Shipment.ShipmentTypes.PointToPoint)
            {
                // Point-to-point shipments use the customer's pickup and delivery flags with no
                // alwaysCheck condition.
                checkFreightbill = (isPickup && cus.CUS_FreightBillCheckPickup) ||
                                   (isDelivery && cus.CUS_FreightBillCheckDelivery);

                forceCheckFreightbill = (isPickup && cus.CUS_ForceFreightBillCheckPickup) ||
                                        (isDelivery && cus.CUS_ForceFreightBillCheckDelivery);
            }
            else
            {
                // Any other shipment type needs alwaysCheck on both terms, so both results stay
                // false without it.
                checkFreightbill = (isPickup && cus.CUS_FreightBillCheckPickup && alwaysCheck) ||
                                   (isDelivery && cus.CUS_FreightBillCheckDelivery && alwaysCheck);

                forceCheckFreightbill = (isPickup && cus.CUS_ForceFreightBillCheckPickup && alwaysCheck) ||
                                        (isDelivery && cus.CUS_ForceFreightBillCheckDelivery && alwaysCheck);
            }

            return (checkFreightbill, forceCheckFreightbill);
        }

        /// <summary>
        /// Non-digit characters are dropped first, so spaces and hyphens in the input do not
        /// matter. The last digit is the check digit, and it is compared with the one computed from
        /// the rest.
        /// </summary>
        public static bool IsValidLuhn(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            try
            {
                var arr = input.Where(char.IsDigit).Select(c => c - '0').ToArray();
                if (arr.Length == 0) return false;

                var sum = 0;
                var doubleUp = true; // przy ostatnim elemencie 'nie podwajamy' (cyfra sprawdzająca)
                // Walks from the second-to-last digit leftwards, doubling every other digit
                // starting with that one. A doubled value above 9 loses 9 (7 → 14 → 5).
                for (var i = arr.Length - 2; i >= 0; i--)
                {
                    var val = arr[i];
                    if (doubleUp)
                    {
                        val *= 2;
                        if (val > 9) val -= 9;
                    }

                    sum += val;
                    doubleUp = !doubleUp;
                }

                // Worked example "18": 1 doubled is 2, so sum = 2 and (10 − 2) % 10 = 8, which
                // matches the last digit, so the result is true. The outer % 10 makes a sum of 20
                // expect 0 rather than 10.
                var mod = (10 - (sum % 10)) % 10;
                return mod == arr[^1];
            }
            catch (Exception ex)
            {
                LogError(ex);
                return false;
            }
        }


        /// <summary>
        /// Maps statuses to app colors.
        /// </summary>
        /// <param name="mandatory">True if the action component must be done/required before proceeding.</param>
        /// <param name="exists">True if the action component exists.</param>
        public static Color GetActionComponentHighlightColor(bool mandatory, bool exists, Color? defaultOverride = null)
        {
            // An existing component wins over a mandatory one. The luminosity shifts are darker in
            // dark theme and slightly lighter otherwise.
            var isDark = App.CurrentTheme == AppTheme.Dark;
            
            if (exists)
                return CyritiaColors.Mint.AddLuminosity(isDark ? -0.1f : 0.05f);
            if (mandatory)
                return CyritiaColors.Yellow.AddLuminosity(isDark ? -0.35f : 0.05f);
            // Used when the component is neither present nor mandatory.
            return defaultOverride ?? (isDark ? CyritiaColors.GrayNegative3 : CyritiaColors.GrayNegative2);
        }

        public static (Color? bgColor, Color? txtColor) GetShipmentStatusColor(ShipmentStatus status, bool revoked)
        {
            // A missing status shows as black with white text.
            if (status == null)
                return (CyritiaColors.Black, CyritiaColors.White);

            var bgColor = CyritiaColors.OrangeAlt;
            var txtColor = CyritiaColors.Black;
            // Precedence runs rejected or revoked, then delivery, then pickup, then accepted; a
            // status with none of these keeps OrangeAlt. Only delivery switches the text to white,
            // which comes from the "White" resource rather than CyritiaColors.
            if (status.SHS_Rejected || revoked)
            {
                bgColor = CyritiaColors.Orange;
            }
            else if (status.SHS_Delivery)
            {
                bgColor = CyritiaColors.Green1;
                txtColor = (Color)Application.Current.Resources["White"];
            }
            else if (status.SHS_Pickup)
            {
                bgColor = CyritiaColors.Mint;
            }
            else if (status.SHS_Accepted)
            {
                bgColor = CyritiaColors.Yellow;
            }

            return (bgColor, txtColor);
        }

        /// <summary>
        /// Both connected states share Mint. Any value not listed falls back to Red, the same as
        /// Disconnected.
        /// </summary>
        public static Color GetConnectionStatusColor(ConnectionStatusType connectionStatusType)
        {
            return connectionStatusType switch
            {
                ConnectionStatusType.ConnectedAndLoggedOn => CyritiaColors.Green,
                ConnectionStatusType.InternetConnectionEstablished => CyritiaColors.Mint,
                ConnectionStatusType.Connected => CyritiaColors.Mint,
                ConnectionStatusType.Connecting => CyritiaColors.LinkBlue,
                ConnectionStatusType.Disconnected => CyritiaColors.Red,
                _ => CyritiaColors.Red
            };
        }

        /// <summary>
        /// Unlisted values map to "Disconnected", the same as the Disconnected state.
        /// </summary>
        public static string GetConnectionStatusKey(ConnectionStatusType connectionStatusType)
        {
            return connectionStatusType switch
            {
                ConnectionStatusType.ConnectedAndLoggedOn => "LoggedOn",
                ConnectionStatusType.InternetConnectionEstablished => "Internet",
                ConnectionStatusType.Connected => "Connected",
                ConnectionStatusType.Connecting => "Connecting",
                ConnectionStatusType.Disconnected => "Disconnected",
                _ => "Disconnected"
            };
        }

        /// <summary>
        /// Returns null when no internet base address is stored or when the attachment is null.
        /// </summary>
        public static string GetShipmentAttachmentUrl(Attachment attachment)
        {
            var currAddr = StorageManager.Instance.InternetBaseAddress;
            if (string.IsNullOrWhiteSpace(currAddr) || attachment == null)
                return null;

            // Drops one trailing slash so the appended path does not produce a double slash.
            currAddr = currAddr.EndsWith('/') ? currAddr[..^1] : currAddr;
            var fullUrl = $"{currAddr}/Report/TTShowAttachment?Id={attachment.DEA_Guid}&OFF_Id={attachment.OFF_Id}";

            return fullUrl;
        }

        /// <summary>
        /// Returns null without a base address or a shipment. The type parameter is 2 for package
        /// labels and 1 otherwise.
        /// </summary>
        public static string GetShipmentPdfUrl(Cyritia.Main.Mobile.SyncData.Shipment shipment, bool isPackageLabels)
        {
            var currAddr = StorageManager.Instance.InternetBaseAddress;
            if (string.IsNullOrWhiteSpace(currAddr) || shipment == null)
                return null;

            currAddr = currAddr.EndsWith('/') ? currAddr[..^1] : currAddr;
            var fullUrl = $"{currAddr}/Documents?id={shipment.SHI_OrderGuid}&type={(isPackageLabels ? 2 : 1)}";

            return fullUrl;
        }

        public static BarcodeFormats GetBarcodeOptions()
        {
            return (BarcodeFormats)8183;
        }

        /// <summary>
        /// Returns a negated predicate; f is called every time the result is called, not once up
        /// front.
        /// </summary>
        public static Func<T, bool> Complement<T>(Func<T, bool> f)
        {
            return x => !f(x);
        }

        /// <summary>
        /// Always uses a dot, at least one integer digit and two to three decimals: 12 gives
        /// "12.00", 0.5 gives "0.50" and 1.2346 gives "1.235".
        /// </summary>
        public static string GetDecimalString(decimal value)
        {
            return value.ToString("#0.00#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a string to an integer or 0.
        /// </summary>
        public static int IntegerOrZero(string value)
        {
            // Null and "" give 0; text that fails to parse or overflows Int32 also gives 0 through
            // the catch. Parsing uses the current culture.
            try
            {
                if (value == null || value == "")
                    return 0;

                return int.Parse(value);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts a string to a decimal or 0.
        /// </summary>
        public static decimal DecimalOrZero(string value)
        {
            // Uses the current culture, so whether "1,5" reads as 1.5 depends on the device
            // language. Null and unparsable text give 0 through the catch.
            try
            {
                return decimal.Parse(value);
            }
            catch (Exception ex)
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Gets if double value is numerical (not NaN).
        /// </summary>
        public static (bool isNumeric, double value) IsNumericDouble(string value)
        {
            // Commas become dots before an invariant parse, so "1,5" gives (true, 1.5). Text that
            // already has both separators, such as "1,000.5", becomes "1.000.5" and fails with
            // (false, 0). The value must not be null.
            value = value.Replace(',', '.');
            var isNumeric = double.TryParse(value, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var result);
            // Invariant parsing accepts "NaN", so the NaN check is what turns it into false.
            return (!double.IsNaN(result) && isNumeric, result);
        }

        /// <summary>
        /// Gets if string contains a valid DateTime.
        /// </summary>
        public static bool IsDate(string s)
        {
            // Parses in the current culture; null is false.
            return s == null ? false : DateTime.TryParse(s, out var dt);
        }

        /// <summary>
        /// Casts the boolean to 0 or 1.
        /// </summary>
        public static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Gets if PickUp type Shipment reaching its earliest pickup date and time was made earlier.
        /// </summary>
        public static bool ShouldWarnEarlyPickup(Cyritia.Main.Mobile.SyncData.Shipment shipment, bool isPickupStatus, DateTime current)
        {
            // Every condition must hold: both earliest-pickup ids set, a pickup status, SHI_Order
            // equal to 1, the warn flag on, and the earliest pickup still in the future relative
            // to current.
            return (shipment.SHI_EarliestPickUpTimeTTY_Id > 0 && shipment.SHI_EarliestPickUpDateTTY_Id > 0 &&
                    isPickupStatus && shipment.SHI_Order == 1 && shipment.SHI_WarnIfEarlyPickup &&
                    shipment.SHI_EarliestPickUpDateTime > current);
        }
        
        /// <summary>
        /// How the deadline is compared depends on which parts are set. Latest date and time set
        /// means a full timestamp comparison; date alone means calendar days; time alone means time
        /// of day only; neither set means never delayed.
        /// </summary>
        public static bool IsShipmentDelayed(Shipment sh, DateTime current)
        {
            //no times for deadlines, there is not latest date or time, don't care about earliest
            if (sh.SHI_LatestDeliveryTimeTTY_Id <= 0 && sh.SHI_LatestDeliveryDateTTY_Id <= 0)
                return false;

            //setup both, compare with times and 2 dates
            if (sh.SHI_LatestDeliveryTimeTTY_Id > 0 && sh.SHI_LatestDeliveryDateTTY_Id > 0)
            {
                // Any time past the deadline counts, since TotalMinutes is fractional: even 30
                // seconds late gives true.
                return current.Subtract(sh.SHI_LatestDeliveryDateTime).TotalMinutes > 0;
            }
            //no time but set date only
            else if (sh.SHI_LatestDeliveryTimeTTY_Id == 0 && sh.SHI_LatestDeliveryDateTTY_Id > 0)
            {
                // Dates only: a deadline of yesterday gives 1 day, which counts as delayed, while
                // any moment on the deadline day itself gives 0 and does not.
                return current.Date.Subtract(sh.SHI_LatestDeliveryDateTime.Date).TotalDays > 0;
            }
            //only time? Always this day
            else if (sh.SHI_LatestDeliveryTimeTTY_Id > 0 && sh.SHI_LatestDeliveryDateTTY_Id == 0)
            {
                // Time of day only, whatever the date: with a deadline of 14:00, 14:01 on any day
                // counts as delayed.
                return current.TimeOfDay.Subtract(sh.SHI_LatestDeliveryDateTime.TimeOfDay).TotalMinutes > 0;
            }

            return false;
        }
        
        /// <summary>
        /// Check and request happen together on the main thread; status is written inside that
        /// closure and read after it completes.
        /// </summary>
        public static async Task<PermissionStatus> GetOrRequestPermissionAsync<T>(T permission, bool doNotRequest = false) where T : BasePermission
        {
            var status = PermissionStatus.Unknown;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                status = await CheckStatusAsync(permission);
                // Any status other than Granted triggers a request unless doNotRequest is set, and
                // in that case the checked status is returned as is.
                if (!doNotRequest && status != PermissionStatus.Granted)
                {
                    status = await RequestAsync(permission);
                }
            });
            return status;
        }

        /// <summary>
        /// The permission's status (and, below, the answer to asking for it). Off the phone, Permissions has no platform part (and no hook to install one): there the
        /// person running the app has granted it.
        /// </summary>
        public static async Task<PermissionStatus> CheckStatusAsync(BasePermission permission)
        {
            try
            {
                return await permission.CheckStatusAsync();
            }
            catch (NotImplementedException)
            {
                return PermissionStatus.Granted;
            }
        }

        /// <summary>
        /// Same fallback as CheckStatusAsync: where there is no platform implementation, the
        /// request counts as granted.
        /// </summary>
        static async Task<PermissionStatus> RequestAsync(BasePermission permission)
        {
            try
            {
                return await permission.RequestAsync();
            }
            catch (NotImplementedException)
            {
                return PermissionStatus.Granted;
            }
        }

        /// <summary>
        /// Returns true only for Granted; Limited, Restricted and the rest all give false.
        /// </summary>
        public static async Task<bool> GrantMe<T>(T permission, bool force = false) where T : BasePermission
        {
            var status = PermissionStatus.Unknown;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                status = await CheckStatusAsync(permission);
                // Without force, a permission already Denied is not asked for again, and only
                // undecided states (such as Unknown) prompt the user.
                if (force || status != PermissionStatus.Granted && status != PermissionStatus.Denied)
                {
                    status = await RequestAsync(permission);
                }
            });

            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// The address is URL-encoded (spaces become '+') before it reaches the IMapsUrlLauncher
        /// registered with DependencyService.
        /// </summary>
        public static async Task LaunchMapsFromAddress(string address)
        {
            var encodedAddress = HttpUtility.UrlEncode(address);
            var launcher = Microsoft.Maui.Controls.DependencyService.Get< IMapsUrlLauncher> ();
            await launcher.Launch(encodedAddress);
        }

        /// <summary>
        /// Decodes the encoded polyline format: each coordinate is a zigzag-encoded delta in 5-bit
        /// chunks, and the running sums are divided by 100000 to give degrees.
        /// </summary>
        public static IEnumerable<Microsoft.Maui.Devices.Sensors.Location> DecodePolyline(string encodedPoints)
        {
            // Null or empty input throws. Because this is an iterator, the exception appears on
            // the first enumeration, not at the call.
            if (string.IsNullOrEmpty(encodedPoints))
                throw new ArgumentNullException(nameof(encodedPoints));

            var polylineChars = encodedPoints.ToCharArray();
            var index = 0;

            var currentLat = 0;
            var currentLng = 0;
            var next5Bits = 0;
            var sum = 0;
            var shifter = 0;
            
            while (index < polylineChars.Length)
            {
                sum = 0;
                shifter = 0;
                
                do
                {
                    // Each character minus 63 gives six bits: the low five are data, and a sixth
                    // bit (0x20) means another chunk follows. For example, 'A' gives 2 with no
                    // continuation.
                    next5Bits = polylineChars[index++] - 63;
                    sum |= (next5Bits & 0x1f) << shifter;
                    shifter += 5;
                } while (next5Bits >= 0x20 && index < polylineChars.Length);

                // When the string ends right after a latitude, that point has no longitude, so
                // decoding stops without yielding it.
                if (index >= polylineChars.Length)
                    break;

                // Zigzag decoding: an even sum halves to a positive delta (2 → 1), and an odd sum
                // gives its bitwise complement (1 → ~0 = −1).
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                sum = 0;
                shifter = 0;

                do
                {
                    next5Bits = polylineChars[index++] - 63;
                    sum |= (next5Bits & 0x1f) << shifter;
                    shifter += 5;
                } while (next5Bits >= 0x20 && index < polylineChars.Length);

                // Stops when the string ran out in the middle of a longitude, that is, its last
                // chunk still had the continuation bit.
                if (index >= polylineChars.Length && next5Bits >= 0x20)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                // Worked example "A@": the latitude delta is 1 and the longitude delta is −1,
                // giving one location (0.00001, −0.00001).
                yield return new Microsoft.Maui.Devices.Sensors.Location(Convert.ToDouble(currentLat) / 100000.0, Convert.ToDouble(currentLng) / 100000.0);
            }
        }

        /// <summary>
        /// Returns the segment right after the first "Views" segment: "App.Views.LoginPage" gives
        /// "LoginPage". Input without such a segment, including "App.Views", comes back unchanged.
        /// </summary>
        public static string GetPageName(string page)
        {
            var parts = page.Split('.');
            for (var i = 0; i < parts.Length; i++)
            {
                if (parts[i] == "Views" && i + 1 < parts.Length)
                    return parts[i + 1];
            }
            return page;
        }
        
        /// <summary>
        /// Ordinal, case-sensitive substring test. An empty string in substrings matches any
        /// non-empty s, while an empty s is always false.
        /// </summary>
        public static bool ContainsAny(string s, IEnumerable<string> substrings)
        {
            if (string.IsNullOrEmpty(s) || substrings == null)
                return false;

            return substrings.Any(substring => s.Contains(substring));
        }
        
        /// <summary>
        /// Exact ordinal equality with any listed string; an empty s is always false.
        /// </summary>
        public static bool StringEqualsList(string s, IEnumerable<string> substrings)
        {
            if (string.IsNullOrEmpty(s) || substrings == null)
                return false;

            return substrings.Any(substring => s.Equals(substring));
        }
        
        /// <summary>
        /// Drops the error text, so on failure the caller gets back either the original value or
        /// null.
        /// </summary>
        public static object ConvertValueToType(object value, Type type)
        {
            return ConvertValueToTypeAndReturnError(value, type).value;
        }

        /// <summary>
        /// Returns (converted value, "") on success and (original value, exception message) when a
        /// conversion throws. Target types it does not handle come back as (null, "").
        /// </summary>
        public static (object value, string error) ConvertValueToTypeAndReturnError(object value, Type type)
        {
            object newValue;
            string errorText;
            
            try
            {
                // An exact runtime type match is returned untouched. A boxed int has runtime type
                // int, not int?, so an int aimed at int? still goes through the numeric path.
                if (value?.GetType() == type)
                {
                    return (value, "");
                }

                newValue = null;
                // All six numeric targets, nullable or not, are delegated, and that method's
                // result and error are returned as they stand.
                if (typeof(decimal).IsAssignableFrom(type) ||
                    typeof(decimal?).IsAssignableFrom(type) ||
                    typeof(double).IsAssignableFrom(type) ||
                    typeof(double?).IsAssignableFrom(type) ||
                    typeof(int).IsAssignableFrom(type) ||
                    typeof(int?).IsAssignableFrom(type))
                {
                    return ConvertValueToNumber(value, type);
                }

                else if (typeof(DateTime).IsAssignableFrom(type) || typeof(DateTime?).IsAssignableFrom(type))
                {
                    if (value is string)
                        newValue = DateTime.Parse(value.ToString());
                    else if (value is double || value is decimal || value is int)
                        newValue = new DateTime((long)value);

                    //in case its nullable, but... we don't have nulls anyway
                    if (type == typeof(DateTime?) && value is DateTime dt)
                    {
                        newValue = dt;
                    }
                }
                else if (typeof(TimeSpan).IsAssignableFrom(type) || typeof(TimeSpan?).IsAssignableFrom(type))
                {
                    // Strings are parsed as TimeSpan text, and numbers are read as minutes: 90
                    // gives 01:30:00.
                    if (type == typeof(TimeSpan) || type == typeof(TimeSpan?))
                    {
                        if (value is string)
                            newValue = TimeSpan.Parse(value.ToString());
                        else if (value is int || value is decimal || value is double)
                            newValue = ConvertNumberToTimeSpanMinutes(value);
                        else if (type == typeof(TimeSpan?))
                        {
                            newValue = (TimeSpan?)value;
                        }
                    }
                }


                // Reached for every non-numeric target; types matched by no branch leave newValue
                // null.
                return (newValue, "");
            }
            catch (Exception e)
            {
                // Parse failures such as DateTime.Parse("abc") end here with the exception's
                // message as the error.
                return (value, e.Message);
            }
        }

        /// <summary>
        /// Numeric conversion used by ConvertValueToTypeAndReturnError; the error text is localized
        /// and is empty on success.
        /// </summary>
        public static (object value, string error) ConvertValueToNumber(object value, Type type)
        {
            object newValue = null;
            if (value is string str)
            {
                //little fix for not parsable types
                if (str.StartsWith(',') || str.StartsWith('.'))
                {
                    // A leading separator gets a zero, so ".5" is parsed as "0.5".
                    str = "0" + str;
                }

                // A trailing separator, such as "12.", is treated as unfinished input and returned
                // with the not-numerical error.
                if (str.EndsWith(',') || str.EndsWith('.'))
                {
                    return (str, GetLocalized("Change_ErrorText_NotNumerical")); //incomplete
                }

                // Only digits, commas, dots and minus signs pass. A non-empty matching string that
                // fails TryParse returns the error; an empty string falls through with value still
                // a string, which ends in the default or the error below.
                var pattern = @"^[0-9,.-]*$";
                // For example, "12" aimed at int? gives (12 as int?, ""), while "1.5" aimed at int
                // matches the pattern but fails int.TryParse, so it ends with the error. Parsing
                // uses the current culture.
                var match = Regex.Match(str, pattern, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    if (typeof(decimal).IsAssignableFrom(type) ||
                        typeof(decimal?).IsAssignableFrom(type))
                    {
                        if (decimal.TryParse(str, out var result))
                        {
                            if (type == typeof(decimal?))
                            {
                                return (((decimal?)result), "");
                            }
                            else
                                return (result, "");
                        }
                    }
                    else if (typeof(double).IsAssignableFrom(type) ||
                             typeof(double?).IsAssignableFrom(type))
                    {
                        if (double.TryParse(str, out var result))
                        {
                            if (type == typeof(double?))
                            {
                                return (((double?)result), "");
                            }
                            else
                                return (result, "");
                        }
                    }
                    else if (typeof(int).IsAssignableFrom(type) ||
                             typeof(int?).IsAssignableFrom(type))
                    {
                        if (int.TryParse(str, out var result))
                        {
                            if (type == typeof(int?))
                            {
                                return (((int?)result), "");
                            }
                            else
                                return (result, "");
                        }
                    }

                    // An empty string skips this, because value is still a string and it reaches
                    // the value-type default: "" aimed at int gives 0, and aimed at int? gives
                    // null, since Activator.CreateInstance of a nullable type returns null.
                    if (!string.IsNullOrEmpty(str))
                    {
                        return (str, GetLocalized("Change_ErrorText_NotNumerical"));
                    }
                }
                else
                {
                    return (str, GetLocalized("Change_ErrorText_NotNumerical"));
                }
            }else if (value is TimeSpan ts)
            {
                // A TimeSpan becomes its total minutes (as a double) and then goes through the
                // numeric conversion: 01:30:00 gives 90.
                value = ts.TotalMinutes;
            }

            // Boxed nullables box as their underlying type, so the nullable tests here match the
            // same values as the plain ones.
            if (value is int || value is int? || value is decimal || value is decimal? ||
                value is double || value is double?)
            {
                if (typeof(decimal).IsAssignableFrom(type))
                {
                    newValue = Convert.ToDecimal(value);
                }
                else if (typeof(double).IsAssignableFrom(type))
                {
                    newValue = Convert.ToDouble(value);
                }
                else if (typeof(int).IsAssignableFrom(type))
                {
                    // Convert.ToInt32 rounds half to even: 2.5 gives 2 and 3.5 gives 4.
                    newValue = Convert.ToInt32(value);
                }else if (typeof(decimal?).IsAssignableFrom(type) ||
                    typeof(double?).IsAssignableFrom(type) ||
                    typeof(int?).IsAssignableFrom(type))
                {
                    newValue = ConvertValueToNullable(value, type);
                }
            }
            else
            {
                // Non-numeric, non-string input becomes the default of a value-type target without
                // an error; for a reference type it is returned with the error.
                if (type.IsValueType)
                {
                    return (Activator.CreateInstance(type), "");
                }
                return (value, GetLocalized("Change_ErrorText_NotNumerical"));
            }

            return (newValue, "");
        }
        
        /// <summary>
        /// Converts by going through text in the current culture. Text that does not parse as the
        /// target gives null, so 3.7 aimed at int? yields null rather than 3. Targets that are none
        /// of the three are returned as they came in.
        /// </summary>
        public static object ConvertValueToNullable(object value, Type type)
        {
            if (typeof(decimal?).IsAssignableFrom(type))
            {
                decimal result;
                decimal? newValue = decimal.TryParse(value?.ToString(), out result)
                    ? result
                    : null;
                return newValue;
            }

            if (typeof(double?).IsAssignableFrom(type))
            {
                double result;
                double? newValue = double.TryParse(value?.ToString(), out result)
                    ? result
                    : null;
                return newValue;
            }

            if (typeof(int?).IsAssignableFrom(type))
            {
                int result;
                int? newValue = int.TryParse(value?.ToString(), out result)
                    ? result
                    : null;
                return newValue;
            }

            return value;
        }

        /// <summary>
        /// Numbers are read as minutes: 1.5 gives 00:01:30. Null, any other type, and values too
        /// large for TimeSpan (caught overflow) all give null.
        /// </summary>
        public static TimeSpan? ConvertNumberToTimeSpanMinutes(object value)
        {
            try
            {
                TimeSpan? ts = null;
                if (value is decimal dec)
                    ts = TimeSpan.FromMinutes(Decimal.ToDouble(dec));
                else if (value is double || value is int)
                {
                    ts = TimeSpan.FromMinutes(Convert.ToDouble(value));
                }else if (value == null)
                {
                    return null;
                }
                return ts;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks the key up in AppResources for the current culture and fills numbered placeholders
        /// by plain text replacement.
        /// </summary>
        public static string GetLocalized(string key, params string[] args)
        {
            // An empty or whitespace key gives "" without any lookup.
            if (string.IsNullOrWhiteSpace(key) || CultureInfo.CurrentCulture == null)
                return "";
            
            var localized = AppResources.ResourceManager.GetString(key, CultureInfo.CurrentCulture);
            // A missing or empty translation is reported to Sentry at Info level, and the key
            // itself is shown instead.
            if (string.IsNullOrEmpty(localized))
            {
                SentrySdk.CaptureMessage($"No terminology found for {key}.", level: SentryLevel.Info);
                return key;
            }

            // Replaces {0}, {1} and so on literally rather than with string.Format, so other
            // braces stay as they are: "Stop {0} of {1}" with "3", "5" gives "Stop 3 of 5". Null
            // args skip the loop.
            for (var i = 0; i < args?.Length; i++)
            {
                localized = localized.Replace("{" + i.ToString() + "}", args[i]);
            }
            return localized;
        }
    }
}
