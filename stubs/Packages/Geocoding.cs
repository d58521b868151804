// Stand-in for the geocoding package behind MauiProgram's UseGeocoding (the code names no package
// and no registry serves one): it only keeps the options the app configures, in the services.
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui.Hosting
{
	public class GeocodingOptions
	{
		public string GoogleApiKey { get; set; }

		public string GoogleApiLanguageCode { get; set; }
	}

	public static class GeocodingAppBuilderExtensions
	{
		public static MauiAppBuilder UseGeocoding(this MauiAppBuilder builder, Action<GeocodingOptions, IServiceProvider> configure)
		{
			builder.Services.AddSingleton(sp =>
			{
				var options = new GeocodingOptions();
				configure(options, sp);
				return options;
			});
			return builder;
		}
	}
}
