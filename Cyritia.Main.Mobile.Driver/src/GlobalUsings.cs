// The usings a MAUI app project gets implicitly (UseMaui), which a plain net10.0 library lacks.
global using Microsoft.Maui;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Controls.Hosting;
global using Microsoft.Maui.Controls.Xaml;
global using Microsoft.Maui.Graphics;
global using Microsoft.Maui.Hosting;
global using Microsoft.Maui.ApplicationModel;
global using Microsoft.Maui.ApplicationModel.Communication;
global using Microsoft.Maui.ApplicationModel.DataTransfer;
global using Microsoft.Maui.Authentication;
global using Microsoft.Maui.Devices;
global using Microsoft.Maui.Devices.Sensors;
global using Microsoft.Maui.Media;
global using Microsoft.Maui.Networking;
global using Microsoft.Maui.Storage;

// The app's own names that its files use without importing them: Util and its nested CyritiaColors, CyritiaFonts and
// Enums (ScanType, ScanDirectionType, ...), StorageManager and the extension methods.
global using Cyritia.Main.Mobile.Driver.CoreFunctionality;
global using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
global using Cyritia.Main.Mobile.Driver.Extensions;
global using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
global using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util.Enums;
