/*
 * Shows the details of the current event, lets the user call or map it, list its items and log a
 * weight, a note or a photo against it. The constructor stores the event id in the shared
 * App.CurrentEventId, which OnAppearing and the photo upload both read later. OnAppearing fills
 * the DetailViewModel from the cache or the service and only then makes it the binding context.
 * The weight and note overlays are added to MainGrid, and their values are read back when they are
 * removed. Photos are base64-encoded and posted as JSON through HttpWebRequest callbacks, and
 * those callbacks send their alerts back to the UI thread.
 */
using DeliveryBusiness;
using FusionClientApp.ViewModels;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FusionClientApp.HttpWebRequestExtensions;

namespace FusionClientApp.Views
{
    public partial class DetailsPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The type string passed in at construction. It is handed, together with the event id, to
        /// the cache lookup and to GetDetails in OnAppearing.
        /// </summary>
        string _type;
        DetailViewModel _viewModel;
        /// <summary>
        /// PropertyChanged is raised only when a different instance is assigned, so setting the
        /// same object again does nothing.
        /// </summary>
        public DetailViewModel ViewModel
        {
              get { return _viewModel; }
              set {
                if (_viewModel != value)
                {
                    _viewModel = value;
                    OnPropertyChanged("ViewModel");
                }
            }
        }

        public DetailsPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The shared App.CurrentEventId is overwritten here, so the page constructed last decides
        /// which event OnAppearing and the photo upload use.
        /// </summary>
        public DetailsPage(int eventId, string type, DateTime? onSite)
        {
            try
            {
                InitializeComponent();
                NavigationPage.SetHasNavigationBar(this, false);
                lblApplicationTitle.Text = LocalizedStrings.ApplicationTitle;
                ViewModel = new DetailViewModel();
                App.CurrentEventId = eventId;
                _type = type;
                // A null onSite or DateTime.MinValue both mean no on-site time, and
                // ViewModel.OnSite keeps its default.
                if (onSite != null && onSite != DateTime.MinValue)
                {
                    ViewModel.OnSite = onSite.Value;
                }
            }
            catch (Exception ex)
            {
                // A constructor cannot await, so the alert is started and not awaited.
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// Exceptions thrown after the await still land in this method's catch because they are
        /// inside the try.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

              
                
                // When the page appear, we immediately use the cached data, if any, for a better user experience.
                var cachedDelivery = App.DeliveryCache.Retreive(App.CurrentEventId, _type);

                
                    // On a cache hit no service call is made. On a miss, GetDetails is awaited
                    // with the same event id and type.
                    if (cachedDelivery == null)
                    await ViewModel.GetDetails(App.CurrentEventId, _type);

                else
                    ViewModel.Item = cachedDelivery;

                // The binding context is assigned only after Item has been set or fetched, so
                // bindings read the loaded data.
                this.BindingContext = ViewModel;
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void MainGridClicked(object sender, EventArgs e)
        {
            try
            {
                // Closes the bottom menu at once, without the opening animation.
                stackSlider.IsVisible = false; //Hides the opened bottom menu list.
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void stackCallTapped(object sender, EventArgs e)
        {
            try
            {
                // With no item or an empty phone number there is nothing to call, so the tap is
                // ignored.
                if (ViewModel.Item == null || String.IsNullOrEmpty(ViewModel.Item.Phone))
                    return;

                // The call page gets this page's own ViewModel instance, so both pages share the
                // same state.
                Navigation.PushAsync(new Views.DetailsCallPage(ViewModel), animated: true);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void stackMapTapped(object sender, EventArgs e)
        {
            try
            {
                if (ViewModel.Item == null)
                    return;

                ViewModel.ShowMap();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        void stackListTapped(object sender, EventArgs e)
        {
            try
            {
                // Uses the EventId of the loaded item, not App.CurrentEventId.
                Navigation.PushAsync(new Views.ItemsPage(ViewModel.Item.EventId), animated: true);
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
                // return to location screen
                Navigation.PopAsync(animated: true);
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
                if (!stackSlider.IsVisible) //If the bottom list is not visible then first make it visible and then do the animation for the list menu.
                {
                    stackSlider.IsVisible = true;
                    // Grows HeightRequest from 0 to 80 over 250 ms, one step about every 16 ms, so
                    // roughly 15 updates with CubicOut easing. Hiding in the else branch has no
                    // animation.
                    stackSlider.Animate("invis", new Action<double>((input) => stackSlider.HeightRequest = input), 0, 80, 16, 250, Easing.CubicOut);
                }
                else //If the bottom list is already visible then just hide it.
                {
                    stackSlider.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        //Bottom menu list button EnterWeight.
        void EnterWeightItem_Click(object sender, EventArgs e)
        {
            try
            {
                stackSlider.IsVisible = false;
                // The constructor resets the static weightToSave to 0 and sets its label to
                // "outbound" for type "D" and "inbound" for any other type.
                var view = new DetailsWeightView(ViewModel.Item.Type);
                // Placed at row 0, column 0 and spanned over 3 columns and 5 rows so it covers the
                // page. The view removes itself from its parent Grid when done, which triggers
                // MainGrid_ChildRemoved.
                MainGrid.Children.Add(view, 0, 0);
                Grid.SetColumnSpan(view, 3);
                Grid.SetRowSpan(view, 5);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
            
        }

        //Bottom menu list button EnterNote.
        void EnterNoteItem_Click(object sender, EventArgs e)
        {
            try
            {
                stackSlider.IsVisible = false;
                // The same overlay pattern as the weight view. Its static noteToSave is read when
                // the view leaves MainGrid.
                var view = new DetailsNoteView();
                MainGrid.Children.Add(view, 0, 0);
                Grid.SetColumnSpan(view, 3);
                Grid.SetRowSpan(view, 5);
            }
            catch (Exception ex)
            {

                DisplayAlert("Error", ex.Message, "Cancel");
            }
            
        }

        /// <summary>
        /// Runs for every child removed from MainGrid and tells the overlays apart by type name. A
        /// weight of 12.3 is stored in Item.Weight as 12.3 but sent as Math.Ceiling, which is 13.
        /// </summary>
        void MainGrid_ChildRemoved(object sender, ElementEventArgs e)
        {
            try
            {
                if (ViewModel.Item == null)
                    return;

                if (e.Element.GetType().Name.Contains("DetailsWeightView") && DetailsWeightView.weightToSave > 0)
                {
                    ViewModel.Item.Weight = DetailsWeightView.weightToSave;
                    ViewModel.SendEventUpdate(DeliveryBusiness.DeliveryStatus.UpdateWeight, Math.Ceiling(DetailsWeightView.weightToSave));
                }

                // The note goes into ViewModel.Note, and the update is sent with 0 as its number.
                if (e.Element.GetType().Name.Contains("DetailsNoteView") && !string.IsNullOrEmpty(DetailsNoteView.noteToSave))
                {
                    ViewModel.Note = DetailsNoteView.noteToSave;
                    ViewModel.SendEventUpdate(DeliveryBusiness.DeliveryStatus.Note, 0);
                }                
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }        

        /// <summary>
        /// Initialize must finish before the availability checks are read. If no camera is
        /// available, an alert is shown and nothing is captured.
        /// </summary>
        async void TakePhotoItem_OnClick(object sender, EventArgs e)
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (CrossMedia.Current.IsCameraAvailable == false || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    DisplayAlert("No Camera", "Camera not available.", "OK");
                    return;
                }
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = "Photo.jpg",
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 90
                });

                // A null file, which means no photo was returned, ends the handler without an
                // upload.
                if (file == null)
                    return;

                // The stream is rewound, and a buffer sized from stream.Length is filled with one
                // Read call. The stream and file are released before the upload starts.
                var stream = file.GetStream();
                byte[] bytes = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(bytes, 0, Convert.ToInt32(stream.Length));
                stream.Dispose();
                file.Dispose();
                // Base64 grows the data by about a third, so 300,000 JPEG bytes become 400,000
                // characters in the JSON.
                StoredFileView storedFile = new StoredFileView();
                storedFile.EventId = App.CurrentEventId;
                storedFile.StaffId = App.CurrentUser.StaffId;
                storedFile.Filename = "Photo";
                storedFile.StoredFileType = StoredFileType.Photo;
                storedFile.Data = Convert.ToBase64String(bytes);
                // SendPhoto returns as soon as the request stream has been requested. Its success
                // or failure alerts arrive later from the callbacks.
                SendPhoto(storedFile);
            }
            
            catch (Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// The try covers only building the request and starting BeginGetRequestStream. Errors that
        /// happen later are handled inside the callbacks.
        /// </summary>
        public void SendPhoto(StoredFileView view)
        {
            try
            {
                string json = JsonConvert.SerializeObject(view);

                // The path is appended with no separator, so WebServiceUrl must end in "/" for the
                // URL to be well formed.
                string url = $"{App.CurrentSettings.WebServiceUrl}StoredFile";
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = HttpMethod.Post;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Headers["Authorization"] = App.AuthorizationHeader;
                // The portable profile only offers the Begin/End asynchronous pattern for
                // HttpWebRequest.
                // The callback runs after this method has returned, so it catches its own
                // failures.
                httpWebRequest.BeginGetRequestStream(new AsyncCallback((asynchronousResult) =>
                {
                    try
                    {
                        // This is the same request object that was passed as the state argument to
                        // BeginGetRequestStream.
                        HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                        Stream body = request.EndGetRequestStream(asynchronousResult);
                        // The whole JSON body is written as UTF-8. Disposing the stream ends the
                        // body before the response is requested.
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
                        body.Write(data, 0, data.Length);
                        body.Dispose();
                        httpWebRequest.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);
                    }
                    catch (Exception ex)
                    {
                        // The callback runs off the UI thread, so the alert is marshalled back to
                        // the main thread.
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Problem sending photograph: " + ex.Message, "Cancel"));
                    }
                }), httpWebRequest);
            }
            catch (WebException wex)
            {
                this.DisplayAlert("Error", "Problem sending photograph: " + wex.Message, "Cancel");
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error","Problem sending photograph: " + ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// Any non-blank response body counts as success, and an empty one gives the retry message.
        /// An error status makes EndGetResponse throw a WebException, which the catch below
        /// reports.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                if (response != null)
                {
                    StreamReader streamReader = new StreamReader(response.GetResponseStream());
                    string responseString = streamReader.ReadToEnd();

                    if (responseString != null && !String.IsNullOrWhiteSpace(responseString))
                    {
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Delivery App", "Photograph send successfully.", "Ok"));
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Delivery App", "Error occured while sending Photograph. Please try again.", "Ok"));
                    }

                    // close the stream object
                    streamReader.Dispose();
                    // The reader is disposed first, then the response.
                    response.Dispose();
                }
            }
            catch (WebException wex)
            {
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Problem sending photograph: " + wex.Message, "Cancel"));
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Problem sending photograph: " + ex.Message, "Cancel"));
            }
        }

        //Bottom menu list item About.
        void AboutItem_Click(object sender, EventArgs e)
        {
            try
            {
                stackSlider.IsVisible = false;
                // The menu is hidden before the About page is pushed.
                Navigation.PushAsync(new About(), animated: true);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// This event hides the base class's PropertyChanged. Because the class lists
        /// INotifyPropertyChanged again, interface subscribers get this event, and the base event
        /// is not raised for ViewModel.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Hides the base OnPropertyChanged and raises only the event above. It does nothing if
        /// there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
