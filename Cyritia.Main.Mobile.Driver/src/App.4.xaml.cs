/*
 * Part of the MAUI App class; its constructor calls MainTask.InternetConnectivity.SetConnectivity
 * each time the application object is created.
 */
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.Service;
using Cyritia.Main.Mobile.Driver.Task;
using Sentry.Extensions.Logging.Extensions.DependencyInjection;

namespace Cyritia.Main.Mobile.Driver
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            MainTask.InternetConnectivity.SetConnectivity();
        }
    }
}
