// Stand-in for the CommunityToolkit.Maui package (not served by any registry here):
// only the types and members the app calls. Status bar, touch feedback and colour animation
// are device/renderer work, so they are plain stand-ins; the converters do their real job.
using System.Globalization;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
	public static class AppBuilderExtensions
	{
		public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
	}
}

namespace CommunityToolkit.Maui.Core
{
	public enum StatusBarStyle { LightContent }
}

namespace CommunityToolkit.Maui.Core.Platform
{
	public static class KeyboardExtensions
	{
		// The keyboard belongs to the device: hands on to MAUI's own soft-input call.
		public static Task<bool> HideKeyboardAsync(this ITextInput targetView, CancellationToken token) => targetView.HideSoftInputAsync(token);
	}
}

namespace CommunityToolkit.Maui.Extensions
{
	public static class ColorAnimationExtensions
	{
		// No renderer animates here: the element takes the target colour at once.
		public static Task<bool> BackgroundColorTo(this VisualElement element, Color color, uint rate = 16, uint length = 250)
		{
			element.BackgroundColor = color;
			return Task.FromResult(true);
		}
	}
}

namespace CommunityToolkit.Maui.Behaviors
{
	public class StatusBarBehavior : Behavior<Page>
	{
		public static readonly BindableProperty StatusBarColorProperty = BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Black);

		public Color StatusBarColor
		{
			get => (Color)GetValue(StatusBarColorProperty);
			set => SetValue(StatusBarColorProperty, value);
		}

		public StatusBarStyle StatusBarStyle { get; set; }
	}

	// Taps and long presses come from the device's touch input; a host runs Command or LongPressCommand.
	public class TouchBehavior : Behavior<VisualElement>
	{
		public ICommand Command { get; set; }

		public ICommand LongPressCommand { get; set; }
	}
}

namespace CommunityToolkit.Maui.Views
{
	public class LazyView<TView> : ContentView where TView : View, new()
	{
		public virtual ValueTask LoadViewAsync(CancellationToken token = default)
		{
			Content = new TView();
			return ValueTask.CompletedTask;
		}
	}
}

namespace CommunityToolkit.Maui.Converters
{
	public class InvertedBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
	}

	public class IsStringNotNullOrEmptyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}
}
