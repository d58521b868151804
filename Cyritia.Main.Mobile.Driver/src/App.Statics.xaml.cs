/*
 * Adds shared static state to the App class: a list of open menus and a foreground flag.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Sentry;
using Sentry.Maui;

namespace Cyritia.Main.Mobile.Driver;

public partial class App : Microsoft.Maui.Controls.Application
{
	/// <summary>
	/// Getter-only, so the list object is never replaced; only its contents can change.
	/// </summary>
	public static List<object> OpenMenus { get; } = new();
	/// <summary>
	/// Starts as true until code sets it.
	/// </summary>
	public static bool InForeground { get; set; } = true;
}
