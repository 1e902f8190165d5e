/*
 * Gathers every delivery at one stop and updates their status together. GetSelectedDeliveries
 * filters App.TodaysDeliveries by room, customer, driver and on-site time, then calls GetDetails
 * for each match so the fetched views build up in Items, and makes the first one the bound Item.
 * SendEventUpdate sends a single PUT carrying all EventIds in Items with one status, position and
 * note, and on success moves Item.Status and raises DeliveryStatusChanged. Item's status drives
 * UpdateEventStatus, and Item also supplies the phone number for CallCustomer and the address for
 * ShowMap.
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
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using FusionClientApp;
namespace FusionClientApp.ViewModels
{
    /// <summary>
    /// Only Item and OnSite notify. Items is a plain List, so a view learns of new contents through
    /// the Item change raised at the end of GetSelectedDeliveries.
    /// </summary>
    public class LocationDetailViewModel : INotifyPropertyChanged
    {
       
        public static List<Pair<int, string>> EventInfo { get; set; }

        /// <summary>
        /// The same list instance lasts for the object's lifetime; GetSelectedDeliveries clears and
        /// refills it, and SendEventUpdate reads event ids from it.
        /// </summary>
        private readonly List<DeliveryView> _items = new List<DeliveryView>();
        public List<DeliveryView> Items
        {
            get { return _items; }
        }

        private DeliveryView _item;

        private DateTime _onSite;
        /// <summary>
        /// Raised from the PUT response callback, so handlers may run off the UI thread.
        /// </summary>
        public event EventHandler DeliveryStatusChanged;

        /// <summary>
        /// Set when a call fails; SendEventUpdate's callbacks can set it after that method has
        /// returned.
        /// </summary>
        public string ErrorMsg { get; set; }
      
        public DeliveryView Item
        {
            get { return _item; }
            set
            {
                // Notifies only when the new value differs by !=.
                if (_item != value)
                {
                    _item = value;
                    OnPropertyChanged("Item");
                }
            }
        }
  
		/// <summary>
		/// Sent only when the status is PartialDelivery or POD; a null Note is sent as an empty
		/// string.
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

		    /// <summary>
		    /// Starts false and becomes true after the first complete run of GetSelectedDeliveries,
		    /// which then returns immediately on every later call.
		    /// </summary>
		    public bool IsDataLoaded
		    {
		      get;
		      private set;
		     }

		    /// <summary>
		    /// Creates a new LocationDetailViewModel instance.
		    /// </summary>
		    public LocationDetailViewModel() 
		{
            IsDataLoaded = false;
		}

        /// <summary>
        /// Runs at most once per instance, and later calls with different arguments return at once
        /// without reloading. Deliveries are fetched one at a time, each with its own loading
        /// dialog. Exceptions, such as one from a null App.TodaysDeliveries, are rethrown to the
        /// caller and leave IsDataLoaded false, so a later call tries again.
        /// </summary>
        public async Task GetSelectedDeliveries(int roomPk, string customer, string driver, DateTime? onSite)
        {
            try
            {
                if (IsDataLoaded) return;

                // A delivery without RoomPk, Customer or DriverName matches no stop.
                var deliveries = App.TodaysDeliveries
                    .Where(d => d.RoomPk == roomPk && d.Customer == customer && d.DriverName == driver && d.OnSite == onSite);
                // Cleared just before the loop because GetDetails only appends to this list.
                Items.Clear();
                foreach (var delivery in deliveries)
                {
                    // GetDetails catches its own failures and clears ErrorMsg on entry. A failed
                    // event is left out of Items, the loop goes on, and afterwards ErrorMsg
                    // reflects only the last event. For example, with three matches where the
                    // first fails, Items holds two views and ErrorMsg is empty.
                    await GetDetails(delivery.EventId, delivery.Type);
                }
                // This is the first fetched view in App.TodaysDeliveries order, or null if nothing
                // matched or every fetch failed.
                Item = Items.FirstOrDefault();
                // Set even when Items is empty, so this instance never retries a stop that loaded
                // nothing.
                IsDataLoaded = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches one event with a GET to {WebServiceUrl}Events/Id/{eventId} and appends its view
        /// to Items; it leaves Item alone, since GetSelectedDeliveries chooses Item afterwards.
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
                // A null result from an empty or "null" body appends nothing and sets no error.
                EventModel delObj = JsonConvert.DeserializeObject<EventModel>(jsonResponse);

                if (delObj != null)
                {
                    DeliveryView view = new DeliveryView();
                    view.EventId = delObj.EventId;
                    view.EventName = delObj.EventName;
                    view.Location = delObj.Location;
                    view.Room = delObj.Location;
                    // Delivery and Delivery.Address are dereferenced directly, so if either is
                    // missing the exception becomes ErrorMsg and no view is added.
                    view.Address1 = delObj.Delivery.Address.Address1;
                    view.Address2 = delObj.Delivery.Address.Address2;
                    view.City = delObj.Delivery.Address.City;
                    view.State = delObj.Delivery.Address.State;
                    view.ZipCode = delObj.Delivery.Address.ZipCode;
                    // Only TimeStart is filled from EventStart, as the full value in the current
                    // culture's default format.
                    if (delObj.EventStart != null) view.TimeStart = delObj.EventStart.Value.ToString();
                    view.InCharge = delObj.InCharge;
                    view.Phone = delObj.InChargePhone;
                    view.Type = delObj.Delivery.Type;
                    // DriverName stays unset for any type other than E, F or P.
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
                    // Reformats only 10-character numbers; for example, "5551234567" becomes
                    // "(555) 123-4567", with Left(3) inside the parentheses and Substring(3,3) and
                    // Substring(6) after it.
                    if (!string.IsNullOrEmpty(view.Phone) && view.Phone.Length == 10)
                    {
                        view.Phone = string.Format("({0}) {1}-{2}", view.Phone.Left(3), view.Phone.Substring(3, 3), view.Phone.Substring(6));
                    }
                    Items.Add(view);
                }
            }
            catch (Exception ex)
            {
                // The InnerException's message is used when it is a WebException, otherwise the
                // outer message.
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
        /// Checks the latest stage first. For type "E" with EqActComplete set, the result is
        /// Completed even if EqActArrive and EqActLeave are null; if only EqActLeave is set it is
        /// Enroute. An unknown type gives Scheduled, and exceptions reach the caller.
        /// </summary>
        public DeliveryStatus GetDeliveryStatus(EventModel eventModel)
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
        /// Sends one status for every delivery in Items in a single request. Declared async void,
        /// so the result appears only later in Item.Status, DeliveryStatusChanged or ErrorMsg.
        /// </summary>
        public async void SendEventUpdate(DeliveryStatus status, decimal weight = 0)
        {
            ErrorMsg = string.Empty;
            UserDialogs.Instance.ShowLoading("Loading...");
            try
            {

                var locator = CrossGeolocator.Current;
                // The plugin takes accuracy in metres and waits up to 10000 ms for a fix; failure
                // lands in a catch block below.
                locator.DesiredAccuracy = 100;

                var position = await locator.GetPositionAsync(timeoutMilliseconds: 10000);
                var eventView = new EventView()
                {
                     EventId = 0, // must be hardcoded to zero for sending the list of events 
                    StaffId = App.CurrentUser.StaffId,
                    DeliveryStatus = (int)status,
                    Latitude = System.Convert.ToDecimal(position.Latitude),
                    Note = status == DeliveryStatus.PartialDelivery || status == DeliveryStatus.POD
                        ? this.Note ?? string.Empty
                        : string.Empty,
                    Longtitude = System.Convert.ToDecimal(position.Longitude),
                    Type = this.Item.Type,
                    Weight = weight
                };

                // Ids are collected in Items order; for example, loaded events 101 and 102 give
                // EventPks [101, 102].
                List<int> eventPks = new List<int>();
                foreach (var item in Items)
                {
                    eventPks.Add(item.EventId);
                }
                LocationView locationView = new LocationView()
                { EventPks = eventPks, EventView = eventView };

                var json = JsonConvert.SerializeObject(locationView);
                // The PUT goes to {WebServiceUrl}Location/0, and the event ids travel in the body.
                string putUrl = string.Format("{0}Location/{1}", App.CurrentSettings.WebServiceUrl, 0);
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
                        // The request is passed through AsyncState as the last argument of
                        // BeginGetRequestStream.
                        HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                        var postStream = request.EndGetRequestStream(asynchronousResult);
                        var byteArray = Encoding.UTF8.GetBytes(json);
                        postStream.Write(byteArray, 0, byteArray.Length);
                        postStream.Dispose();

                        // The response is requested only after the body is fully written and its
                        // stream disposed.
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
                                    // Any non-blank body counts as success. Only Item.Status is
                                    // updated here, so the other views in Items keep their
                                    // previous status until they are fetched again.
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
                                // HTTP error statuses arrive here as a WebException thrown by
                                // EndGetResponse.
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
        /// Dials the first delivery's reformatted phone number labelled with InCharge, and does
        /// nothing on a device that cannot place calls.
        /// </summary>
        public void CallCustomer()
        {
            var dialer = CrossMessaging.Current.PhoneDialer;
            if (dialer.CanMakePhoneCall)
                dialer.MakePhoneCall(Item.Phone, Item.InCharge);
        }

        /// <summary>
        /// Navigates to the first delivery's address, labelled with Location or a single space when
        /// Location is empty; failures go to ErrorMsg.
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
        /// The next step for the whole stop is chosen from the first delivery's status: Scheduled
        /// sends Enroute, Enroute sends Arrived, and Arrived sends Completed. Any other status
        /// sends nothing.
        /// </summary>
        public void UpdateEventStatus()
        {
            switch (Item.Status)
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
        /// The delegate is copied to a local so an unsubscribe between the check and the call
        /// cannot cause a NullReferenceException.
        /// </summary>
        protected void OnDeliveryStatusChanged()
        {
            var handler = DeliveryStatusChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses the same local-copy pattern; the Item and OnSite setters call it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
