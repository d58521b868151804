// Stand-in for the Sentry.Maui package (not served by any registry here): UseSentry hands its
// options on to the served Sentry.Extensions.Logging, which initializes Sentry with them when its
// hub is first resolved and sends log entries to it (builder.Logging.AddSentry()).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sentry.Extensions.Logging;
using Sentry.Extensions.Logging.Extensions.DependencyInjection;

namespace Sentry.Maui
{
	public class SentryMauiOptions : SentryHostOptions
	{
	}

	public static class SentryMauiAppBuilderExtensions
	{
		public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
		{
			builder.Services.Configure(configureOptions);
			builder.Services.AddSentry<SentryMauiOptions>();
			builder.Logging.AddSentry();
			return builder;
		}
	}
}
