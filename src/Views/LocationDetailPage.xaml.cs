/*
 * Shows the deliveries for one room and customer and lets the driver act on them: call, map,
 * approve by signature, add a weight or note, or send a photo. The constructor stores the lookup
 * keys, and OnAppearing loads the deliveries through LocationDetailViewModel before binding the
 * page to it. Weight and note entry work as overlays on MainGrid, and their values are read back
 * in MainGrid_ChildRemoved when an overlay leaves the grid. A photo is Base64-encoded and posted
 * as JSON with HttpWebRequest callbacks, and results are shown back on the main thread. Each
 * handler catches its own exceptions and shows them as an alert.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using DeliveryBusiness;
using FusionClientApp.ViewModels;
using System.Net;
using Newtonsoft.Json;
using FusionClientApp.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using Acr.UserDialogs;

namespace FusionClientApp.Views
{
	public partial class LocationDetailPage : ContentPage, INotifyPropertyChanged
	{
	    /// <summary>
	    /// Keys passed to GetSelectedDeliveries on every OnAppearing. They are set only by the
	    /// four-argument constructor.
	    /// </summary>
	    int RoomPk;
        string Customer;
        string Driver;
	    DateTime? OnSite;

        #region Properties

        private LocationDetailViewModel _viewModel;
	    /// <summary>
	    /// Raises PropertyChanged only when a different instance is assigned, so assigning the same
	    /// model again notifies nobody.
	    /// </summary>
	    public LocationDetailViewModel ViewModel
	    {
	        get { return _viewModel; }
	        set
	        {
	            if (_viewModel != value)
	            {
	                _viewModel = value;
	                OnPropertyChanged("ViewModel");
	            }
	        }
	    }
        #endregion

        /// <summary>
        /// Builds only the XAML controls; ViewModel and the delivery keys keep their defaults, and
        /// OnAppearing relies on ViewModel being set.
        /// </summary>
        public LocationDetailPage ()
		{
			InitializeComponent ();
		}

        public LocationDetailPage(int roomPk, string customer, DateTime? onSite, string driver)
		{
		    try
		    {
		        InitializeComponent();
		        // The page draws its own title bar from lblApplicationTitle, so the navigation bar
		        // is hidden.
		        NavigationPage.SetHasNavigationBar(this, false);
		        lblApplicationTitle.Text = LocalizedStrings.ApplicationTitle;

		        ViewModel = new LocationDetailViewModel();
		        RoomPk = roomPk;
                Customer = customer;
                Driver = driver;
                OnSite = onSite;
            }
        catch (Exception ex)
        {
            DisplayAlert("Error", ex.Message, "Cancel");
        }
		}

		protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // BindingContext is set only after the deliveries load. OnAppearing runs each time
                // the page shows again, e.g. on return from the signature page, but IsDataLoaded
                // makes the list load only once.
                await ViewModel.GetSelectedDeliveries(RoomPk, Customer, Driver, OnSite);
                BindingContext = ViewModel;
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// A tap anywhere on the main grid closes the slide-down menu.
        /// </summary>
        void MainGridClicked(object sender, EventArgs e)
        {
            try
            {
                stackSlider.IsVisible = false;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }  

        void stackCallTapped(object sender, EventArgs e)
        {
            //call
            try
            {
                // With no selected item or no phone number, the tap does nothing and shows no
                // message.
                if (ViewModel.Item == null || string.IsNullOrEmpty(ViewModel.Item.Phone))
                {
                    return;
                }

                // PushAsync is not awaited, so the catch below sees only failures raised before
                // its first await.
                Navigation.PushAsync(new DetailsCallPage(ViewModel));
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void stackMapTapped(object sender, EventArgs e)
        {
            //map
            try
            {
                if (ViewModel.Item == null)
                {
                    return;
                }

                ViewModel.ShowMap();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void stackApproveTapped(object sender, EventArgs e)
        {
            try
            {
                // The check is on Item, but the whole Items list is handed on below.
                if (ViewModel.Item == null)
                {
                    return;
                }

                // App.SelectedDeliveries is shared with the signature page; it is cleared first so
                // deliveries from an earlier page don't stay in the list.
                App.SelectedDeliveries.Clear();
                App.SelectedDeliveries.AddRange(ViewModel.Items);

                Navigation.PushAsync(new SignaturePage(-1));
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void stackCancelTapped(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void btnAppBarClicked(object sender, EventArgs e)
        {
            try
            {
                if (!stackSlider.IsVisible)
                {
                    stackSlider.IsVisible = true;
                    // Grows the menu's HeightRequest from 0 to 120 over 250 ms at a 16 ms frame
                    // rate, with CubicOut easing. Hiding doesn't reset the height, but each
                    // opening starts the animation again at 0.
                    stackSlider.Animate("invis", input => stackSlider.HeightRequest = input, 0, 120, 16, 250, Easing.CubicOut);
                }
                else
                {
                    stackSlider.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void EnterWeightItem_Click(object sender, EventArgs e)
        {
            try
            {
                stackSlider.IsVisible = false;
                // Throws if no item is selected; the catch below turns that into an alert.
                var details = new DetailsWeightView(ViewModel.Item.Type);

                // The overlay sits at row 0, column 0 and spans 3 columns and 5 rows, so it lies
                // over the page content until it removes itself.
                MainGrid.Children.Add(details, 0, 0);
                Grid.SetColumnSpan(details, 3);
                Grid.SetRowSpan(details, 5);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void EnterNoteItem_Click(object sender, EventArgs e)
        {
            try
            {
                stackSlider.IsVisible = false;
                var details = new DetailsNoteView();
                MainGrid.Children.Add(details, 0, 0);
                Grid.SetColumnSpan(details, 3);
                Grid.SetRowSpan(details, 5);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// Runs for any child leaving MainGrid. The overlays hand back their values through static
        /// fields, which are read here once the overlay is gone.
        /// </summary>
        void MainGrid_ChildRemoved(object sender, ElementEventArgs e)
        {
            try
            {
                if (ViewModel.Item == null) return;

                // The removed element is matched by type name. A weight of 0 or less sends
                // nothing.
                if (e.Element.GetType().Name.Contains("DetailsWeightView") && DetailsWeightView.weightToSave > 0)
                {
                    ViewModel.Item.Weight = DetailsWeightView.weightToSave;
                    // The item keeps the exact weight, but the event gets it rounded up: 12.3 is
                    // stored as 12.3 and sent as 13.
                    ViewModel.SendEventUpdate(DeliveryStatus.LoadedOnToVehicle, Math.Ceiling(DetailsWeightView.weightToSave));
                }

                // An empty note sends nothing. Otherwise the note goes out as a POD event with a
                // weight of 0.
                if (e.Element.GetType().Name.Contains("DetailsNoteView") && !string.IsNullOrEmpty(DetailsNoteView.noteToSave))
                {
                    ViewModel.Note = DetailsNoteView.noteToSave;
                    ViewModel.SendEventUpdate(DeliveryStatus.POD, 0);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        async void TakePhotoItem_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Initialize must complete before the camera flags below can be read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Not awaited, so the method returns while the alert is still open.
                    DisplayAlert("No Camera", "Camera not available.", "OK");
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = "Photo.jpg",
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 90,
                });

                // A null file means no photo came back, for example when the camera was closed
                // without taking one, so nothing is sent.
                if (file == null)
                    return;

                // The static EventInfo list is rebuilt for each photo with one (EventId, Type)
                // pair per loaded delivery. The photo reaches the server linked to those events,
                // which is why its own EventId is 0.
                LocationDetailViewModel.EventInfo = new List<Pair<int, string>>();
                foreach (var item in ViewModel.Items)
                {
                    LocationDetailViewModel.EventInfo.Add(new Pair<int, string>(item.EventId, item.Type));
                }

                var stream = file.GetStream();
                // The whole photo is read into memory in a single Read call. The length is cast to
                // int, so the stream must stay under 2 GB.
                var bytes = new Byte[(int)stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(bytes, 0, (int)stream.Length);
                stream.Dispose();
                file.Dispose();

                // The JSON body carries the bytes as Base64, which makes it about a third larger
                // than the photo.
                string data = Convert.ToBase64String(bytes);
                var storedFile = new StoredFileView
                {
                    EventId = 0,
                    StaffId = App.CurrentUser.StaffId,
                    Filename = "Photo",
                    StoredFileType = StoredFileType.Photo,
                    Data = data
                };

                var view = new LocationStoredFileView() { EventInfo = LocationDetailViewModel.EventInfo, StoredFileView = storedFile };

                SendPhoto(view);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// These handlers cover only building the request. The stream callback runs later, after
        /// this method has returned, and catches its own failures.
        /// </summary>
        public void SendPhoto(LocationStoredFileView view)
        {
            try
            {
                string json = JsonConvert.SerializeObject(view);

                // Nothing is put between the base URL and the route, so WebServiceUrl must end
                // with its own separator: "X/" gives "X/LocationStoredFile".
                string url = string.Format("{0}LocationStoredFile", App.CurrentSettings.WebServiceUrl);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = HttpWebRequestExtensions.HttpMethod.Post;
                request.ContentType = "application/json";

                request.Headers["Authorization"] = App.AuthorizationHeader;

                // The request itself is passed as the state object, and the response callback gets
                // it back through AsyncState.
                request.BeginGetRequestStream(asynchronousResult =>
                {
                    try
                    {
                        //End the stream request operation
                        HttpWebRequest postRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                        // Runs on a background thread once the request stream is ready.
                        Stream postStream = request.EndGetRequestStream(asynchronousResult);

                        //Create the post data
                        byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(json);

                        //Add post data to request
                        postStream.Write(byteArray, 0, byteArray.Length);
                        // The body stream is closed before the response is requested, so the
                        // request is complete when it is sent.
                        postStream.Dispose();

                        request.BeginGetResponse(new AsyncCallback(GetResponseCallback), postRequest);
                    }
                    catch (Exception ex)
                    {
                        // UI calls must run on the main thread, so the alert is marshalled there
                        // from the callback thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Error", "Problem sending photograph: " + ex.Message, "Cancel");
                        });
                    }
                }, request);
            }
            catch (WebException wex)
            {
                // These catches cover only failures while building the request and starting the
                // upload.
                DisplayAlert("Error", "Problem sending photograph: " + wex.Message, "Cancel");
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Problem sending photograph: " + ex.Message, "Cancel");
            }
        }

        void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                // EndGetResponse throws WebException for a failed HTTP status, so those failures
                // go to the catch blocks rather than the else branch.
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                if (response != null)
                {
                    var stream = response.GetResponseStream();
                    var streamReader = new StreamReader(stream);

                    string content = streamReader.ReadToEnd();

                    // Any non-blank body counts as success; an empty or whitespace body counts as
                    // failure. The status code itself is not checked.
                    if (content != null && !String.IsNullOrWhiteSpace(content))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Delivery App", "Photograph send successfully.", "Ok");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Delivery App", "Error occured while sending Photograph. Please try again.", "Ok");
                        });
                    }

                    //Dispose everthing
                    stream.Dispose();
                    streamReader.Dispose();
                    response.Dispose();
                }
            }
            catch (WebException wex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "Problem sending signature: " + wex.Message, "Cancel");
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "Problem sending signature: " + ex.Message, "Cancel");
                });
            }
        }

        /// <summary>
        /// The menu is closed before navigating, so it isn't still open when the user comes back.
        /// </summary>
        void AboutItem_Click(object sender, EventArgs e)
        {
            try
            {
                stackSlider.IsVisible = false;

                Navigation.PushAsync(new About());
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// This new event replaces the base page's for this class. Because the class lists
        /// INotifyPropertyChanged again, the interface's event maps to this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only this class's PropertyChanged event and does not call the base page's
        /// OnPropertyChanged. With no subscribers it does nothing.
        /// </summary>
        protected new void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
