/*
 * Shows the order items of one event and lets the user open each item's photo or video, approve
 * the event, or go back. When the page is opened with an event id, it binds to an ItemViewModel.
 * On its first successful appearance it fetches the event from the web service and passes the
 * order items to the view model. Tapping a row or its image first looks for a photo already saved
 * on the device. If there is none, it asks the service for the equipment record, downloads the
 * stored file that record points to, saves it and lays an ItemImageView over the grid. Saved
 * photos are deleted whenever the page disappears, and every request sends App.AuthorizationHeader
 * to an address built from App.CurrentSettings.WebServiceUrl.
 */
using FusionClientApp.DependencyServices_Portable;
using FusionClientApp.Helpers;
using FusionClientApp.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DeliveryBusiness;
using FusionClientApp.Models;
using static FusionClientApp.HttpWebRequestExtensions;
using Acr.UserDialogs;
using ItemView = DeliveryBusiness.ItemView;

namespace FusionClientApp.Views
{
	public partial class ItemsPage : ContentPage, INotifyPropertyChanged
	{
		/// <summary>
		/// The setter raises PropertyChanged only when a different instance is assigned. The
		/// constructor binds the page to whatever instance is held at that moment, so replacing it
		/// later does not change BindingContext.
		/// </summary>
		public ItemViewModel ViewModel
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

		/// <summary>
		/// Created with the page, so ViewModel is never null when the constructor uses it as
		/// BindingContext.
		/// </summary>
		private ItemViewModel _viewModel = new ItemViewModel();
		/// <summary>
		/// Path of the saved photo for the last chosen item, as returned by the dependency service;
		/// null or empty means no saved copy was found.
		/// </summary>
		public string ImagePath { get; set; }
        public int SelectedItemPk { get; set; }
        public string SelectedItemName { get; set; }
        /// <summary>
        /// Set only after the event is parsed into a non-null model, so a failed or null load is
        /// retried on the next OnAppearing.
        /// </summary>
        public bool isDataLoaded { get; set; }
		/// <summary>
		/// The event whose items are listed; it stays 0 when the parameterless constructor is used.
		/// </summary>
		private int _eventId;

		/// <summary>
		/// Hides the inherited event; OnPropertyChanged below raises only this one.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Builds the page from XAML only: no event id, no navigation bar setting and no binding
		/// context.
		/// </summary>
		public ItemsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hides the navigation bar and binds the page to ViewModel, but loads nothing here because
		/// loading waits for OnAppearing. Errors are shown in an alert that is not awaited.
		/// </summary>
		public ItemsPage(int eventId)
		{
			try
			{
				InitializeComponent();
				NavigationPage.SetHasNavigationBar(this, false);
				lblApplicationTitle.Text = LocalizedStrings.ApplicationTitle;
				_eventId = eventId;
                BindingContext = ViewModel;
			}
			catch (Exception ex) {
				DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		/// <summary>
		/// With no subscribers the call does nothing.
		/// </summary>
		protected new void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Fetches the event, copies each order item's key, description, contract notes and
		/// quantity into an ItemView, and hands the list to the view model. The loading dialog is
		/// hidden in finally whether the call succeeds or fails.
		/// </summary>
		private async Task GetOrderItems()
		{
			UserDialogs.Instance.ShowLoading("Loading...");
            // The base URL is joined with no separator added, so it must already end with one; for
            // event 42 the address is the base followed by "Events/Id/42".
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}Events/Id/{1}", App.CurrentSettings.WebServiceUrl, _eventId));
			request.Method = HttpMethod.Get;
			request.Accept = "application/json";
			request.Headers["Authorization"] = App.AuthorizationHeader;			
			try
			{           
				var response = await request.GetResponseAsync();
				var responseStream = response.GetResponseStream();
				string responseJson;
				using (var sr = new StreamReader(responseStream))
					responseJson = sr.ReadToEnd();
				responseStream.Dispose();
          
				// A body of "null" gives a null model, which leaves the list and isDataLoaded
				// unchanged.
				var eventModel = JsonConvert.DeserializeObject<EventModel>(responseJson);
				if (eventModel != null)
				{
                    List<ItemView> items = new List<ItemView>();              
                    foreach (var orderItem in eventModel.OrderItems)
                    {
                        ItemView item = new ItemView();    
                        item.ItemPk = orderItem.ItemPk;
                                               
                        item.Description = orderItem.Description;
                        item.Notes = orderItem.ContractNotes;
                        item.Quantity = orderItem.Quantity;
                        items.Add(item);
                    }                    
                    ViewModel.LoadData(items);
					isDataLoaded = true;
				}
            }
            catch (Exception ex)
            {
                // When the caught exception wraps a WebException, the alert shows the inner
                // message; otherwise it shows the outer one.
                var exception = ex.InnerException as WebException;
                if (exception != null)
                {
                    DisplayAlert("Error", string.Format("Response Exception raised! Message:{0}", exception.Message), "Cancel");
                }
                else
                {
                    DisplayAlert("Error", string.Format("Response Exception raised! Message:{0}", ex.Message), "Cancel");
                }                
            }
			finally{
				UserDialogs.Instance.HideLoading();
			}
		}

        /// <summary>
        /// Looks up the equipment record, using the item key as the equipment id in the address. On
        /// failure it shows an alert and returns null, so callers just skip the photo or video.
        /// </summary>
        private async Task<EquipmentModel> GetOrderItemImagePhotoFK(int equipmentId)
		{
			EquipmentModel equipmentModel = null;
			UserDialogs.Instance.ShowLoading("Loading...");
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}Equipment/Id/{1}", App.CurrentSettings.WebServiceUrl, equipmentId));
			
			request.Method = HttpMethod.Get;
			request.Accept = "application/json";
			request.Headers["Authorization"] = App.AuthorizationHeader;
            
			try
			{
				var response = await request.GetResponseAsync();
				var responseStream = response.GetResponseStream();
				string responseJson;
				using (var sr = new StreamReader(responseStream))
					responseJson = sr.ReadToEnd();
				responseStream.Dispose();
                equipmentModel = JsonConvert.DeserializeObject<EquipmentModel>(responseJson);			
			}
			catch (Exception ex)
			{
				var exception = ex.InnerException as WebException;
				if (exception != null)
				{
					DisplayAlert("Error", string.Format("Response Exception raised! Message:{0}", exception.Message), "Cancel");
				}
				else
				{
					DisplayAlert("Error", string.Format("Response Exception raised! Message:{0}", ex.Message), "Cancel");
				}
			}

			finally{
				UserDialogs.Instance.HideLoading();

			}
            return equipmentModel;
		}

        /// <summary>
        /// Starts a POST to the stored-file endpoint for photoFK and returns as soon as the request
        /// stream has been asked for. Nothing is awaited, so the finally block hides the loading
        /// dialog before the download ends, and the image appears later from GetResponseCallback.
        /// </summary>
        private async Task GetOrderItemImage(int itemPk, string itemName, int? photoFK)
        {
            try
            {
                // Callers pass only values above 0, so the id in the address is always a positive
                // number.
                var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}storedfile/Id/{1}", App.CurrentSettings.WebServiceUrl, photoFK));
                request.Method = HttpMethod.Post;
                request.Headers["Authorization"] = App.AuthorizationHeader;

                // This lambda runs on a background thread once the stream is ready. The request is
                // passed as state, so GetResponseCallback can read it back from AsyncState.
                request.BeginGetRequestStream(asynchronousResult =>
                {
                    try
                    {
                        var postData = "";                
                        var postBytes = Encoding.UTF8.GetBytes(postData);
                        var stream = request.EndGetRequestStream(asynchronousResult);
                        stream.Write(postBytes, 0, postData.Length);
                        stream.Dispose();
                        // The item travels with the request, so a later tap on another item
                        // cannot change where this photo is saved or whose name it shows.
                        request.BeginGetResponse(result => GetResponseCallback(result, itemPk, itemName), request);
                    }
                    catch (Exception ex)
                    {
                        // Alerts have to be shown from the UI thread, so errors on this background
                        // path are marshaled there.
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", string.Format("Response Exception raised! Message:{0}", ex.Message), "Cancel"));
                    }
                }, request);
            }
            catch (Exception ex)
            {
                var exception = ex.InnerException as WebException;
                if (exception != null)
                {
                    DisplayAlert("Error", string.Format("Response Exception raised! Message:{0}", exception.Message), "Cancel");
                }
                else
                {
                    DisplayAlert("Error", string.Format("Response Exception raised! Message:{0}", ex.Message), "Cancel");
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Finishes the download on a background thread, copying the body into memory in 16 KiB
        /// chunks until Read returns 0, then saves it under the item key. GetImagePath is later
        /// queried with that same key, so a second tap on this item shows the saved file without a
        /// new request. Because this is async void, every exception is caught here.
        /// </summary>
        private async void GetResponseCallback(IAsyncResult asynchronousResult, int itemPk, string itemName)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                // EndGetResponse throws WebException for error statuses, and the first catch below
                // handles it.
                var webResponse = (HttpWebResponse)httpWebRequest.EndGetResponse(asynchronousResult);
                if (webResponse != null)
                {
                    using (var stream = webResponse.GetResponseStream())
                    {
                        var buffer = new byte[16*1024];
                        var ms = new MemoryStream();
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            ms.Write(buffer, 0, read);
                        }
                        var imagePath = DependencyService.Get<IDependencyMethods>().SaveImage(itemPk.ToString(), ms);
                        // The grid may be changed only on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                                ms.Position = 0;

                            ItemImageView media = new ItemImageView(imagePath, itemName);
                            // The view is placed at the top-left cell and spans three columns and
                            // five rows; each display adds a new child.
                            MainGrid.Children.Add(media, 0, 0);
                            Grid.SetColumnSpan(media, 3);
                            Grid.SetRowSpan(media, 5);
                        });
                    }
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
		/// Loads the items only until one load succeeds, so coming back from the signature or video
		/// page shows the existing list without a new request.
		/// </summary>
		protected async override void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				if (!isDataLoaded)
				{
					await GetOrderItems();
				}
			}
			catch (Exception ex) {
				DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		/// <summary>
		/// This also runs when another page is pushed over this one. Saved photos are removed then,
		/// and they are downloaded again on the next tap after returning.
		/// </summary>
		protected override void OnDisappearing()
		{
			try
			{
				base.OnDisappearing();
				DependencyService.Get<IDependencyMethods>().DeleteOrderImages();
			}
			catch (Exception ex) {
				DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

        /// <summary>
        /// Follows the same path as showItemImageTapped, but shows no loading dialog of its own;
        /// GetOrderItemImagePhotoFK shows one during the lookup.
        /// </summary>
        private async void MainListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {                
                // Clearing the selection at the end raises this event again with a null item, and
                // this return ends that second call.
                if (e.SelectedItem == null)
                    return;// just in case nothing selected              
                var item = (ItemView)e.SelectedItem;
				if (item != null)
				{
                    SelectedItemName = item.Description;
                    SelectedItemPk = item.ItemPk;

					// Items with a key of 0 or below skip the photo lookup.
					if (SelectedItemPk > 0)
					{
                        ImagePath = DependencyService.Get<IDependencyMethods>().GetImagePath(SelectedItemPk.ToString());

                        if (string.IsNullOrEmpty(ImagePath))
						{
                            EquipmentModel equipmentModel = await GetOrderItemImagePhotoFK(SelectedItemPk);
                            if (equipmentModel != null)
                            {
                                // PhotoFk is nullable, and only a positive value names a stored
                                // file.
                                if (equipmentModel.PhotoFk != null && equipmentModel.PhotoFk > 0)
                                {
                                    await GetOrderItemImage(item.ItemPk, item.Description, equipmentModel.PhotoFk);
                                }
							}
						}
						else
						{
                            ItemImageView media = new ItemImageView(ImagePath, SelectedItemName);
                            MainGrid.Children.Add(media, 0, 0);
                            Grid.SetColumnSpan(media, 3);
                            Grid.SetRowSpan(media, 5);
						}
					}
				}                
                // This runs after the awaited lookup, so the row stays highlighted while the
                // lookup runs; clearing it lets the same row be chosen again.
                MainListView.SelectedItem = null; // de-select the row                
            }			
			catch (Exception ex) {
				DisplayAlert("Error", ex.Message, "Cancel");
			}
        }

        /// <summary>
        /// Opens the signature page for the same event. The push is not awaited, so only errors
        /// thrown before it starts reach the catch.
        /// </summary>
        private void stackApproveTapped(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushAsync(new SignaturePage(_eventId));
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void stackCancelTapped(object sender, EventArgs e)
        {
            try
            {
                // Not awaited, so the catch sees only errors thrown synchronously.
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// The sender is the tapped Image, whose BindingContext is the row's ItemView. The loading
        /// dialog is hidden both at the end of the try and in finally, and the inner calls show and
        /// hide it too, so it can vanish while work is still going on.
        /// </summary>
        private async void showItemImageTapped(object sender, EventArgs e)
        {
            try
            {
               
                UserDialogs.Instance.ShowLoading();
                var image = (Image)sender;
                if (image != null)
                {
                    var item = (ItemView)image.BindingContext;
                    if (item != null)
                    {
                        SelectedItemName = item.Description;
                        SelectedItemPk = item.ItemPk;

                        if (SelectedItemPk > 0)
                        {
                            ImagePath = DependencyService.Get<IDependencyMethods>().GetImagePath(SelectedItemPk.ToString());

                            if (string.IsNullOrEmpty(ImagePath))
                            {
                                EquipmentModel equipmentModel = await GetOrderItemImagePhotoFK(SelectedItemPk);
                                if (equipmentModel != null)
                                {
                                    if (equipmentModel.PhotoFk != null && equipmentModel.PhotoFk > 0)
                                    {
                                        await GetOrderItemImage(item.ItemPk, item.Description, equipmentModel.PhotoFk);
                                    }
                                }
                            }
                            else
                            {
                                ItemImageView media = new ItemImageView(ImagePath, SelectedItemName);
                                MainGrid.Children.Add(media, 0, 0);
                                Grid.SetColumnSpan(media, 3);
                                Grid.SetRowSpan(media, 5);
                            }
                        }
                    }                    
                }
                UserDialogs.Instance.HideLoading();
               
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
            finally{
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// Fetches the equipment record on every tap, even when a photo is saved, because only that
        /// record holds EquipmentUrl. The URL is reduced to a video id, resolved to a playable
        /// address and opened in a YoutubeVideoPage. If any of these steps gives an empty value,
        /// the handler stops without an alert.
        /// </summary>
        private async void playYoutubeVideoTapped(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading();
                var image = (Image)sender;
                if (image != null)
                {
                    var item = (ItemView)image.BindingContext;
                    if (item != null)
                    {
                        SelectedItemName = item.Description;
                        SelectedItemPk = item.ItemPk;

                        if (SelectedItemPk > 0)
                        {
                            EquipmentModel equipmentModel = await GetOrderItemImagePhotoFK(SelectedItemPk);
                            if (equipmentModel != null)
                            {
                                if (!string.IsNullOrEmpty(equipmentModel.EquipmentUrl))
                                {
                                    YoutubeHelper youtubeHelper = new YoutubeHelper();
                                    var videoId = youtubeHelper.GetVideoId(equipmentModel.EquipmentUrl);
									if (!string.IsNullOrEmpty(videoId))
									{
										var validUrl = await youtubeHelper.GetYouTubeUrl(videoId);
										if (!string.IsNullOrEmpty(validUrl))
										{
											var newPage = new YoutubeVideoPage(validUrl);
                                            // The new page is titled with the item's description.
                                            newPage.Title = SelectedItemName;
											Navigation.PushAsync(newPage);
										}
									}
                                    
                                }
                            }
                        }
                    }
                }
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

        }
	}
}
