// Part of the package stand-ins: the app's XAML names the packages' own assemblies in its
// clr-namespace xmlns (assembly=SimpleToolkit.Core, …); those names resolve to this assembly,
// which holds the stand-ins, when XAML is inflated at run time.
using System.Reflection;
using System.Runtime.CompilerServices;

static class PackageAssemblies
{
	static readonly string[] Names = ["SimpleToolkit.Core", "BarcodeScanning.Native.Maui", "SkiaSharp.Views.Maui.Controls", "SkiaSharp.Extended.UI.Maui"];

	[ModuleInitializer]
	internal static void Init() =>
		AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
			Names.Contains(new AssemblyName(args.Name).Name) ? typeof(PackageAssemblies).Assembly : null;
}
