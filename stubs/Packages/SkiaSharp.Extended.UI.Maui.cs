// Stand-in for the SkiaSharp.Extended.UI.Maui package (not served by any registry here): only the
// types and members the app calls. A Lottie animation is renderer work, so the view only keeps
// its settings.
using System.Globalization;

namespace SkiaSharp.Extended.UI.Controls
{
	public class SKLottieView : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(SKLottieView));

		public string Source
		{
			get => (string)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public int RepeatCount { get; set; }

		public bool IsAnimationEnabled { get; set; } = true;
	}
}

namespace SkiaSharp.Extended.UI.Controls.Converters
{
	// Turns an animation file name into the view's Source.
	public class SKLottieImageSourceConverter : System.ComponentModel.TypeConverter
	{
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value) => (value as string)?.Trim();
	}
}
