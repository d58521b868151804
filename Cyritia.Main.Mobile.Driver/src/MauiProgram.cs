using System.Globalization;
using System.Linq;
using BarcodeScanning;
using CommunityToolkit.Maui;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Sentry;
using Sentry.Extensions.Logging;
using Sentry.Maui;
using SkiaSharp.Views.Maui.Controls.Hosting;

using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Resx = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;

namespace Cyritia.Main.Mobile.Driver
{
    public static class MauiProgram
    {
        const string _sentryDsn = "https://public@sentry.example/1";

        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
            .UseMauiMaps()
            .UseBarcodeScanning()
            .UseSkiaSharp()
            .UseGeocoding((options, sp) => {
                options.GoogleApiKey = Resx.AppSettings["Google:Key"];
                options.GoogleApiLanguageCode = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            })
            .UseMauiCommunityToolkit()
            .UseSentry(options =>
            {
                options.Dsn = _sentryDsn;
#if DEBUG
                options.Debug = false;
#endif

                options.MinimumEventLevel = LogLevel.Critical;

                // Allows to filter Breadcrumbs before they are captured
                options.SetBeforeBreadcrumb((sentryEvent, hint) =>
                {
                    if (sentryEvent.Category == "Microsoft.Maui.Controls.Xaml.Diagnostics.BindingDiagnostics")
                    {
                        return null;
                    }

                    return sentryEvent;
                });

                // Allows to discard events before they are captured and prevent them from being sent to Sentry.
                options.SetBeforeSend((sentryEvent, hint) =>
                {
                    RemoveIdentifyingData(sentryEvent);

                    if (sentryEvent?.SentryExceptions.FirstOrDefault()?.Mechanism.Handled == false)
                    {
                        return sentryEvent;
                    }
                    return null;
                });
            })
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("Roboto-Regular.ttf", "Roboto");
                fonts.AddFont("Roboto-Bold.ttf", "RobotoBold");
                fonts.AddFont("FontAwesome6Free-Solid-900.otf", "FASolid");
                fonts.AddFont("FontAwesome6Free-Regular-400.otf", "FARegular");
            })
            .ConfigureMauiHandlers(handlers =>
            {
#if ANDROID
                handlers.AddHandler<Shell, Droid.Renderers.CustomShellRenderer>();

                handlers.AddHandler(typeof(Controls.BorderlessPicker), typeof(Handlers.BorderlessPickerHandler));
                handlers.AddHandler(typeof(Renderers.CustomMap), typeof(Maps.CustomMapHandler));
                handlers.AddHandler(typeof(Controls.SuperLabel), typeof(Handlers.SuperLabelHandler));
                handlers.AddHandler(typeof(Renderers.NullableTimePicker), typeof(Handlers.NullableTimePickerHandler));
#endif
            })
            .ConfigureEffects(effects =>
            {
#if ANDROID
                effects.Add<Touch.TouchEffect, Droid.TouchEffect>();
                effects.Add<Effects.PlainEntry, Droid.AndroidPlainEntryEffect>();
#endif
            })
            .UseSkiaSharp();

            // App resolves these from the service provider; they hand on the instances App registers with
            // DependencyService, which the rest of the app uses.
            builder.Services.AddSingleton(_ => DependencyService.Get<Loader>());
            builder.Services.AddSingleton(_ => DependencyService.Get<PersistentData>());
            builder.Services.AddSingleton(_ => DependencyService.Get<SessionManager>());
            builder.Services.AddSingleton(_ => DependencyService.Get<ServerProxy>());

            return builder.Build();
        }

        private static void RemoveIdentifyingData(SentryEvent sentryEvent)
        {
            sentryEvent.Contexts.Device.BootTime = null;
            sentryEvent.Contexts.App.StartTime = null;

            if (sentryEvent.Contexts.Device.DeviceUniqueIdentifier != null)
            {
                sentryEvent.Contexts.Device.DeviceUniqueIdentifier = null;
            }
            if (sentryEvent.Contexts.Device.ModelId != null)
            {
                sentryEvent.Contexts.Device.ModelId = null;
            }
            if (sentryEvent.Contexts.App.Hash != null)
            {
                sentryEvent.Contexts.App.Hash = null;
            }

            sentryEvent.UnsetTag("user");
            sentryEvent.UnsetTag("app.device");
            sentryEvent.User = null;
        }
    }
}
