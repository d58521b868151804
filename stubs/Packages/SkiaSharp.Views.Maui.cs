// Stand-in for the SkiaSharp.Views.Maui.Controls package (not served by any registry here): only
// the types and members the app calls. There is no screen: InvalidateSurface draws into an
// off-screen SKSurface of the view's size and raises PaintSurface, so the app's drawing code runs.
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace SkiaSharp.Views.Maui
{
	public class SKPaintSurfaceEventArgs : EventArgs
	{
		public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
		{
			Surface = surface;
			Info = info;
		}

		public SKSurface Surface { get; }

		public SKImageInfo Info { get; }
	}
}

namespace SkiaSharp.Views.Maui.Controls
{
	public class SKCanvasView : View
	{
		public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

		public SKSize CanvasSize { get; private set; }

		// One canvas pixel per device-independent unit; a view that has no size yet is not drawn.
		public void InvalidateSurface()
		{
			var width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest);
			var height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest);
			if (width <= 0 || height <= 0)
				return;

			var info = new SKImageInfo(width, height);
			using var surface = SKSurface.Create(info);
			CanvasSize = new SKSize(width, height);
			PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			InvalidateSurface();
		}
	}
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
	public static class AppHostBuilderExtensions
	{
		public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
	}
}
