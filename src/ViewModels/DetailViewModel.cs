/*
 * Loads one delivery event from the web service into a bindable DeliveryView and then moves that
 * delivery's status forward. GetDetails fetches the event JSON, maps it into Item, and also
 * records it app-wide in App.DeliveryType and App.DeliveryCache. GetDeliveryStatus derives the
 * status from the delivery's recorded timestamps. UpdateEventStatus picks the next status from
 * Item.Status and hands it to SendEventUpdate, which attaches the phone's GPS position and sends a
 * PUT. When the reply is non-blank, SendEventUpdate updates Item.Status and raises
 * DeliveryStatusChanged. Item must be loaded before the update, call and map methods run, and
 * failures those methods catch are reported through ErrorMsg instead of being thrown.
 */
using Acr.UserDialogs;
using DeliveryBusiness;
using FusionClientApp.Models;
using Newtonsoft.Json;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using FusionClientApp;
namespace FusionClientApp.ViewModels
{

    /// <summary>
    /// Only Item and OnSite raise PropertyChanged; ErrorMsg, Note and IsDataLoaded are plain
    /// properties, so a view has to read them again itself after a call finishes.
    /// </summary>
    public class DetailViewModel : INotifyPropertyChanged
    {
		 
        private DeliveryView _item;

        private DateTime _onSite;
        /// <summary>
        /// Raised only after a status PUT returns a non-blank body, and from the response callback
        /// rather than from the caller of SendEventUpdate, so handlers may run off the UI thread.
        /// </summary>
        public event EventHandler DeliveryStatusChanged;

        /// <summary>
        /// Cleared at the start of GetDetails, SendEventUpdate and ShowMap and set when they fail;
        /// SendEventUpdate's callbacks can set it after that method has already returned.
        /// </summary>
        public string ErrorMsg { get; set; }
        public DeliveryView Item
        {
            get { return _item; }
            set
            {
				// Notifies only when the new value differs by !=, so assigning the same instance
				// again raises nothing.
				if (_item != value) 

				{
                    _item = value;
                    OnPropertyChanged("Item");
                }
            }
        }

		/// <summary>
		/// Sent with an update only when the status is PartialDelivery or Note; a null Note is sent
		/// as an empty string.
		/// </summary>
		public string Note { get; set; }

		public DateTime OnSite
        {
            get
            {
                return _onSite;
            }
            set
            {
                if (_onSite != value)
                {
                    _onSite = value;
                    OnPropertyChanged("OnSite");
                }
            }
        }
		    public bool IsDataLoaded
		    {
		      get;
		      private set;
		     }

		    /// <summary>
		    /// Creates a new DetailViewModel instance.
		    /// </summary>
		    public DetailViewModel() 
		{
		}

        /// <summary>
        /// Sends a GET to {WebServiceUrl}Events/Id/{eventId}; for example, a base ending in "api/"
        /// with id 42 gives ".../api/Events/Id/42". A loading dialog covers the whole call and is
        /// hidden in the finally block.
        /// </summary>
        public async Task GetDetails(int eventId, string type)
        {
            ErrorMsg = string.Empty;

            UserDialogs.Instance.ShowLoading("Loading...");

            var request =
    (HttpWebRequest)WebRequest.Create(
        string.Format("{0}Events/Id/{1}", App.CurrentSettings.WebServiceUrl, eventId));


            request.Method = HttpWebRequestExtensions.HttpMethod.Get;
            request.Accept = "application/json";
            request.Headers["Authorization"] = App.AuthorizationHeader;
            try
            {
                var response = await request.HttpExtensions().GetResponseAsync();

                Stream streamResponse = response.GetResponseStream();
                string jsonResponse;
                using (var streamReader = new StreamReader(streamResponse))
                    jsonResponse = streamReader.ReadToEnd();
                streamResponse.Dispose();
                // Newtonsoft returns null for an empty or "null" body, and in that case Item is
                // left as it was and no error is set.
                Models.EventModel delObj = JsonConvert.DeserializeObject<Models.EventModel>(jsonResponse);

                if (delObj != null)
                {
                    DeliveryView view = new DeliveryView();
                    view.EventId = delObj.EventId;
                    view.EventName = delObj.EventName;
                    view.Location = delObj.Location;
                    view.Room = delObj.Location;
                    // Delivery and Delivery.Address are dereferenced directly, so if either is
                    // missing the NullReferenceException goes to the catch below and becomes
                    // ErrorMsg.
                    view.Address1 = delObj.Delivery.Address.Address1;
                    view.Address2 = delObj.Delivery.Address.Address2;
                    view.City = delObj.Delivery.Address.City;
                    view.State = delObj.Delivery.Address.State;
                    view.ZipCode = delObj.Delivery.Address.ZipCode;
                    view.Country = delObj.Delivery.Address.Country;
                    // When EventStart is absent, EventStart and TimeStart stay unset. Otherwise
                    // EventStart keeps only the calendar date in a fixed month/day/year pattern,
                    // and TimeStart holds the full value in the current culture's default format.
                    if (delObj.EventStart != null)
                    {
                        view.EventStart = delObj.EventStart.Value.Date.ToString("MM/dd/yyyy");
                        view.TimeStart = delObj.EventStart.Value.ToString();
                    }
                    view.InCharge = delObj.InCharge;
                    view.Phone = delObj.InChargePhone;
                    view.Type = delObj.Delivery.Type;
                    // The driver name comes from the driver field that matches the delivery type;
                    // any type other than E, F or P leaves DriverName unset.
                    switch (view.Type)
                    {
                        case "E":
                            view.DriverName = delObj.Delivery.EquipmentDriver;
                            break;
                        case "F":
                            view.DriverName = delObj.Delivery.FoodDriver;
                            break;
                        case "P":
                            view.DriverName = delObj.Delivery.PickupDriver;
                            break;
                    }
                    view.Status = GetDeliveryStatus(delObj);
                    view.Instructions = delObj.Notes;
                    // Only a value of exactly 10 characters is reformatted. Substring(3,3) and
                    // Substring(6) take characters 4–6 and 7–10, and Left(3) fills the
                    // parentheses, so "5551234567" becomes "(555) 123-4567". Any other length is
                    // shown as received.
                    if (!string.IsNullOrEmpty(view.Phone) && view.Phone.Length == 10)
                    {
                        view.Phone = string.Format("({0}) {1}-{2}", view.Phone.Left(3), view.Phone.Substring(3, 3), view.Phone.Substring(6));
                    }
                    // Setting Item raises PropertyChanged, and the view is also published
                    // app-wide: its Type goes to App.DeliveryType and the view itself is added to
                    // App.DeliveryCache.
                    Item = view;
                    App.DeliveryType = view.Type;
                    App.DeliveryCache.Add(Item);
                }
            }
            catch (Exception ex)
            {
                // A failure from the awaited extension may carry the WebException as its
                // InnerException; that message is used when present, otherwise the outer
                // exception's message.
                var wex = ex.InnerException as WebException;
                if (wex != null)
                    ErrorMsg = string.Format("Response Exception raised! Message:{0}", wex.Message);
                else
                    ErrorMsg = string.Format("Response Exception raised! Message:{0}", ex.Message);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Checks the latest stage first: complete, then arrive, then leave, using the timestamp
        /// fields for the delivery's type. For type "F" with FdActArrive set and FdActComplete
        /// null, the result is Arrived whatever FdActLeave holds; with none of the three set it is
        /// Scheduled. An unknown type gives Scheduled. Exceptions such as a null Delivery reach the
        /// caller.
        /// </summary>
        public DeliveryStatus GetDeliveryStatus(Models.EventModel eventModel)
        {
            try
            {
                switch (eventModel.Delivery.Type)
                {
                    case "E":
                        if (eventModel.Delivery.EqActComplete != null) return DeliveryStatus.Completed;
                        if (eventModel.Delivery.EqActArrive != null) return DeliveryStatus.Arrived;
                        return eventModel.Delivery.EqActLeave != null ? DeliveryStatus.Enroute : DeliveryStatus.Scheduled;
                    case "F":
                        if (eventModel.Delivery.FdActComplete != null) return DeliveryStatus.Completed;
                        if (eventModel.Delivery.FdActArrive != null) return DeliveryStatus.Arrived;
                        return eventModel.Delivery.FdActLeave != null ? DeliveryStatus.Enroute : DeliveryStatus.Scheduled;
                    case "P":
                        if (eventModel.Delivery.PuActComplete != null) return DeliveryStatus.Completed;
                        if (eventModel.Delivery.PuActArrive != null) return DeliveryStatus.Arrived;
                        return eventModel.Delivery.PuActLeave != null ? DeliveryStatus.Enroute : DeliveryStatus.Scheduled;
                    default:
                        return DeliveryStatus.Scheduled;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its errors; the outcome shows
        /// up later in Item.Status, DeliveryStatusChanged or ErrorMsg. Weight defaults to 0.
        /// </summary>
        public async void SendEventUpdate(DeliveryStatus status, decimal weight =0)
        {
            ErrorMsg = string.Empty;
            UserDialogs.Instance.ShowLoading("Loading...");
            try
            {

                var locator = CrossGeolocator.Current;
                // The Geolocator plugin takes DesiredAccuracy in metres. GetPositionAsync waits up
                // to 10000 ms for a fix, and a failed or timed-out fix ends in one of the catch
                // blocks below.
                locator.DesiredAccuracy = 100;

                var position = await locator.GetPositionAsync (timeoutMilliseconds: 10000);
                // The status is sent as its enum integer, and the coordinates are converted from
                // double to decimal. Item must already be set, because EventId and Type are read
                // from it.
                var eventView = new EventView()
                {
                    EventId = this.Item.EventId,
                    StaffId = App.CurrentUser.StaffId,
                    DeliveryStatus = (int)status,
                    
                    Latitude = System.Convert.ToDecimal(position.Latitude),
                    Note = status == DeliveryStatus.PartialDelivery || status == DeliveryStatus.Note
                        ? this.Note ?? string.Empty
                        : string.Empty,
                    Longtitude =  System.Convert.ToDecimal(position.Longitude),
                    Type = this.Item.Type,
                    Weight = weight
                };

                // The body goes as JSON in a PUT to {WebServiceUrl}Delivery/Status.
                var json = JsonConvert.SerializeObject(eventView);
                string putUrl = string.Format("{0}Delivery/Status", App.CurrentSettings.WebServiceUrl);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(putUrl);
                httpWebRequest.Method = HttpWebRequestExtensions.HttpMethod.Put;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Headers["Authorization"] = App.AuthorizationHeader;
                // The body is written and the response read in callbacks. These run after this
                // method's try/finally has already completed, so each catches its own failures.
                httpWebRequest.BeginGetRequestStream(delegate (IAsyncResult asynchronousResult)
                {
                    try
                    {
                        // The request reaches the callback as AsyncState, because it is passed as
                        // the last argument of BeginGetRequestStream.
                        HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                        var postStream = request.EndGetRequestStream(asynchronousResult);
                        var byteArray = Encoding.UTF8.GetBytes(json);
                        postStream.Write(byteArray, 0, byteArray.Length);
                        postStream.Dispose();

                        // The response is requested only after the body is written and its stream
                        // disposed, which finishes the upload.
                        request.BeginGetResponse(new AsyncCallback(delegate (IAsyncResult asyncResult)
                        {
                            try
                            {
                                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)asyncResult.AsyncState).EndGetResponse(asyncResult);
                                if (response != null)
                                {
                                    Stream streamResponse = response.GetResponseStream();
                                    StreamReader streamReader = new StreamReader(streamResponse);
                                    var jsonResponse = streamReader.ReadToEnd();
                                    // Any non-blank body counts as success and its content is not
                                    // parsed. Only then does Item.Status move to the sent status
                                    // and DeliveryStatusChanged fire; a blank body sets ErrorMsg
                                    // with no detail.
                                    if (jsonResponse != null && !string.IsNullOrWhiteSpace(jsonResponse))
                                    {
                                        this.Item.Status = status;
                                        OnDeliveryStatusChanged();
                                    }
                                    else
                                    {
                                        ErrorMsg = "Problem updating event status: ";
                                    }

                                    streamResponse.Dispose();
                                    streamReader.Dispose();
                                    response.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures while reading the response end here, including HTTP
                                // error statuses, which EndGetResponse throws as WebException.
                                ErrorMsg = "Problem updating event status: " + ex.Message;
                            }
                        }), request);
                    }
                    catch (Exception ex)
                    {
                        ErrorMsg = "Problem updating event status: " + ex.Message;
                    }
                }, httpWebRequest);
            }
            catch (UnauthorizedAccessException)
            {
                // An UnauthorizedAccessException from the position request is reported as location
                // being switched off.
                ErrorMsg = "location appears to be disabled in phone settings";
            }
            catch (Exception ex)
            {
                ErrorMsg = "Problem updating event status: " + ex.Message;

            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }


        /// <summary>
        /// Dials Item.Phone as reformatted by GetDetails and labels the call with InCharge; if the
        /// device cannot place calls it does nothing and sets no error.
        /// </summary>
        public void CallCustomer()
        {
            var dialer = CrossMessaging.Current.PhoneDialer;
            if (dialer.CanMakePhoneCall)
                dialer.MakePhoneCall(Item.Phone, Item.InCharge);
        }

        /// <summary>
        /// Opens the external maps app at Item's address, labelled with Location, or with a single
        /// space when Location is empty. Address2 is not passed, and failures go to ErrorMsg.
        /// </summary>
        public async void ShowMap()
        {
            try
            {
                ErrorMsg = string.Empty;
                var label = (!String.IsNullOrEmpty(Item.Location)) ? Item.Location : " ";

                await CrossExternalMaps.Current.NavigateTo(label, Item.Address1, Item.City, Item.State, Item.ZipCode, Item.Country, "", NavigationType.Default);

            }
            catch (Exception ex)
            {
                ErrorMsg = "Problem updating event status: " + ex.Message;
            }

        }


        /// <summary>
        /// Advances one step along Scheduled, Enroute, Arrived, Completed; for example, Enroute
        /// sends Arrived. Completed and any other status send nothing. Item.Status changes only
        /// once the reply arrives, so calling again before then sends the same step again.
        /// </summary>
        public void UpdateEventStatus()
        {
            switch (this.Item.Status)
            {
                case DeliveryStatus.Scheduled:
                    SendEventUpdate(DeliveryStatus.Enroute);
                    break;
                case DeliveryStatus.Enroute:
                    SendEventUpdate(DeliveryStatus.Arrived);
                    break;
                case DeliveryStatus.Arrived:
                    SendEventUpdate(DeliveryStatus.Completed);
                    break;
            }
         }

        /// <summary>
        /// Copies the delegate to a local so an unsubscribe between the null check and the call
        /// cannot cause a NullReferenceException.
        /// </summary>
        protected void OnDeliveryStatusChanged()
        {
            var handler = DeliveryStatusChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses the same local-copy pattern; only the Item and OnSite setters call it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }



    }
}
