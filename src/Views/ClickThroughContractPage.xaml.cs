/*
 * Loads one event from the web service each time the page appears and binds the page to the
 * deserialized EventModel. Accept sends a bodiless PUT for the same event and leaves the page when
 * the service answers with any text; Cancel simply leaves. Both calls go through Send, which
 * builds the address from the settings, adds the shared authorization header and shows a loading
 * dialog while the call runs. Errors are caught and shown as alerts, so the page stays open.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FusionClientApp.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using static FusionClientApp.HttpWebRequestExtensions;

namespace FusionClientApp.Views
{
    /// <summary>
    /// Shows a pending event's order items with their contract notes, for the customer to accept.
    /// </summary>
    public partial class ClickThroughContractPage : ContentPage
    {
        /// <summary>
        /// Fills the {0} in each request path, so both calls target the same event.
        /// </summary>
        private readonly int _eventId;

        public ClickThroughContractPage(int eventId)
        {
            InitializeComponent();
            _eventId = eventId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Runs on every appearance, so returning to the page reloads the event.
                var data = await Send(HttpMethod.Get, "Events/Id/{0}");
                BindingContext = JsonConvert.DeserializeObject<EventModel>(data);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Response Exception raised! Message:" + ex.Message, "Cancel");
            }
        }

        async void btnAcceptClicked(object sender, EventArgs e)
        {
            try
            {
                var data = await Send(HttpMethod.Put, "Events/Contract/{0}");
                // An empty or whitespace answer counts as failure and leaves the page open without
                // any message.
                if (!string.IsNullOrWhiteSpace(data))
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Problem accepting the contract: " + ex.Message, "Cancel");
            }
        }

        void btnCancelClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Sends a bodiless request for this event to the web service and returns the answer.
        /// </summary>
        private async Task<string> Send(string method, string path)
        {
            UserDialogs.Instance.ShowLoading("Loading...");
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(App.CurrentSettings.WebServiceUrl + string.Format(path, _eventId));
                request.Method = method;
                request.Accept = "application/json";
                request.Headers["Authorization"] = App.AuthorizationHeader;
                // A PUT here has no body, so the length is set to 0 instead of opening a request
                // stream.
                if (method == HttpMethod.Put)
                    request.ContentLength = 0;
                using (var response = await request.GetResponseAsync())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            finally
            {
                // Placed in finally, so the loading dialog is hidden whether the call succeeds or
                // throws.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
