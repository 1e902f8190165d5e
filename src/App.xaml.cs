/*
 * Keeps app-wide state in static members that any page can read: settings, a delivery cache, the
 * authorization header, the current user, delivery lists, the delivery type and the current event
 * id. The constructor creates the settings and starts the app at the logon page inside a
 * navigation stack.
 */
using System.Collections.Generic;
using DeliveryBusiness;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FusionClientApp.Views;
using Plugin.Settings;
using Newtonsoft.Json;

namespace FusionClientApp
{
    public partial class App : Application
    {
        public static AppSettings CurrentSettings { get; private set; }
        private static readonly DeliveryCacheService _deliveryCache = new DeliveryCacheService();
        public static DeliveryCacheService DeliveryCache { get { return _deliveryCache; } }
        public static string AuthorizationHeader { get; set; }
        public static StaffView CurrentUser { get; set; }
   
        private static List<DeliveryInfoView> _todaysDeliveries = new List<DeliveryInfoView>();

        /// <summary>
        /// These lists have only getters, so callers change their contents in place and cannot
        /// replace the list itself.
        /// </summary>
        public static List<DeliveryInfoView> TodaysDeliveries
        {
            get { return _todaysDeliveries; }
           
        }
        private static readonly List<DeliveryView> _selectedDeliveries = new List<DeliveryView>(); 
        public static List<DeliveryView> SelectedDeliveries
        {
            get { return _selectedDeliveries; }

        }

        public static string DeliveryType { get; set; }

        public static int CurrentEventId { get; set; }

        public App()
        {
            InitializeComponent();

            // Until this runs, CurrentSettings is null.
            CurrentSettings = new AppSettings();

            // Wrapping Logon in a NavigationPage lets later pages be pushed onto a back stack.
            MainPage = new NavigationPage(new Logon());
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
