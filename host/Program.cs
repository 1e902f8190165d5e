/*
 * Starts the app the way a phone's platform project would. It initializes Forms, registers
 * DependencyMethods as the IDependencyMethods service, creates App and hands it to
 * PlatformApplication to be shown. Main then prints the type and title of the current page.
 */
using System;
using FusionClientApp.DependencyServices_Portable;
using StandInPlatform;
using Xamarin.Forms;

namespace FusionClientApp.Host
{
    /// <summary>
    /// The app's start on this machine: what a phone's platform project does.
    /// </summary>
    public static class Program
    {
        public static App Start()
        {
            Forms.Init();
            // Registered before App is created, so every lookup made from then on resolves.
            DependencyService.Register<IDependencyMethods, DependencyMethods>();
            var app = new App();
            new PlatformApplication().LoadApplication(app);
            return app;
        }

        public static int Main(string[] args)
        {
            var app = Start();
            // Main expects MainPage to be a NavigationPage; any other page type makes this cast
            // throw.
            var page = ((NavigationPage)app.MainPage).CurrentPage;
            Console.WriteLine("Showing {0}: {1}", page.GetType().Name, page.Title);
            return 0;
        }
    }
}
