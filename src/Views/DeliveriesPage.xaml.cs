/*
 * Runs a deliveries page whose carousel shows past, today and future panels, all backed by one
 * lazily created DeliveriesModel that is also the binding context. Each appearance reloads the
 * model and re-registers for its carousel-position message, which moves the carousel to the panel
 * named by IsTodayPastFuture. Swiping the carousel writes that value back from the current item's
 * title. Sort and search handlers act on whichever panel is current, and the text-changed handler
 * keeps each panel's Entry so the search toggle can blank it later. A slide-down menu leads to
 * other pages, and most handlers report exceptions in an alert.
 */
using System;
using FusionClientApp.Models;
using FusionClientApp.ViewModels;
using Xamarin.Forms;

namespace FusionClientApp.Views
{
	public partial class DeliveriesPage : ContentPage
	{
		#region Members

		/// <summary>
		/// Each field holds the search Entry last seen raising TextChanged while its panel was
		/// current. It stays null until the user types there, which is why the search toggle checks
		/// it before clearing.
		/// </summary>
		private Entry txtSearchPastEvent;
		private Entry txtSearchTodaysEvent;
		private Entry txtSearchFutureEvent;

		/// <summary>
		/// Built on first access, so the constructor's BindingContext and every handler share this
		/// one instance for the page's life.
		/// </summary>
		public DeliveriesModel ViewModel
		{
			get
			{
				if (this._viewModel == null)
					this._viewModel = new DeliveriesModel();
				return this._viewModel;
			}
		}

		private DeliveriesModel _viewModel;

		#endregion

		public DeliveriesPage()
		{
			try
			{
				InitializeComponent();
				NavigationPage.SetHasNavigationBar(this, false);
				this.lblApplicationTitle.Text = LocalizedStrings.ApplicationTitle;
				this.BindingContext = this.ViewModel;
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// Runs on every appearance, including the return from any page pushed from here,
				// so data is reloaded before the message handler is re-registered.
				this.ViewModel.LoadData();
				// The earlier appearance's subscription is dropped first, so the handler is
				// registered once however often the page reappears.
				MessagingCenter.Unsubscribe<DeliveriesModel>(this, "SetCarouselItemsPosition");
				MessagingCenter.Subscribe<DeliveriesModel>(this, "SetCarouselItemsPosition", this.SetCarouselItemsPosition);
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		/// <summary>
		/// Positions follow the carousel's item order: Past is 0, Today is 1 and Future is 2. Any
		/// other value leaves the position unchanged.
		/// </summary>
		void SetCarouselItemsPosition(DeliveriesModel sender)
		{
			try
			{
				switch (this.ViewModel.IsTodayPastFuture)
				{
					case IsTodayPastFuture.Past:
						this.CarouselEvents.Position = 0;
						break;
					case IsTodayPastFuture.Today:
						this.CarouselEvents.Position = 1;
						break;
					case IsTodayPastFuture.Future:
						this.CarouselEvents.Position = 2;
						break;
				}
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
				// Tapping the main grid closes the slide-down menu without navigating.
				this.stackSlider.IsVisible = false;
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void MainListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// Setting SelectedItem to null below raises this event again with a null item, and
				// that call returns here without opening a second details page.
				if (e.SelectedItem == null) return;
				var item = e.SelectedItem as ItemView;
				if (item == null)
				{
					throw new InvalidOperationException("MainLongListSelector.SelectedItem must be an ItemView");
				}

				var detailsPage = new DetailsPage(item.Id, item.Type, item.OnSite);
				this.Navigation.PushAsync(detailsPage);

				// clear the selection
				var listview = (ListView)sender;
				if (listview != null)
				{
					listview.SelectedItem = null;
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void CarouselEvents_ItemSelected(object sender, CurrentItemChangedEventArgs e)
		{
			try
			{
				if (e.CurrentItem != null)
				{
					var item = (TodayAndFutureItemView)e.CurrentItem;
					if (item != null)
					{
						// Panels are told apart by exact, case-sensitive title text. "past events"
						// gives Past, "events today" gives Today, and any other title, such as
						// "Events Today", gives Future.
						if (item.Title.Equals("past events"))
							this.ViewModel.IsTodayPastFuture = IsTodayPastFuture.Past;
						else if (item.Title.Equals("events today"))
							this.ViewModel.IsTodayPastFuture = IsTodayPastFuture.Today;
						else
							this.ViewModel.IsTodayPastFuture = IsTodayPastFuture.Future;
					}
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void stackCustomerSortTapped(object sender, EventArgs e)
		{
			try
			{
				this.ViewModel.Sort(SortType.Customer);
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void stackTimeSortTapped(object sender, EventArgs e)
		{
			try
			{
				this.ViewModel.Sort(SortType.Time);
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void stackDriverSortTapped(object sender, EventArgs e)
		{
			try
			{
				this.ViewModel.Sort(SortType.Driver);
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void stackSearchTapped(object sender, EventArgs e)
		{
			try
			{
				// Whether search is being opened or closed, the current panel's remembered Entry
				// is blanked and the model's items are restored before SearchMode flips, so each
				// switch starts from restored items.
				switch (this.ViewModel.IsTodayPastFuture)
				{
					case IsTodayPastFuture.Past:
						if (this.txtSearchPastEvent != null)
							this.txtSearchPastEvent.Text = string.Empty;

						this.ViewModel.RestoreItems();
						this.ViewModel.PastItemView.SearchMode =
							!this.ViewModel.PastItemView.SearchMode;
						break;
					case IsTodayPastFuture.Today:
						if (this.txtSearchTodaysEvent != null)
							this.txtSearchTodaysEvent.Text = string.Empty;

						this.ViewModel.RestoreItems();
						this.ViewModel.TodayItemView.SearchMode =
							!this.ViewModel.TodayItemView.SearchMode;
						break;
					case IsTodayPastFuture.Future:

						if (this.txtSearchFutureEvent != null)
							this.txtSearchFutureEvent.Text = string.Empty;

						this.ViewModel.RestoreItems();
						this.ViewModel.FutureItemView.SearchMode =
							!this.ViewModel.FutureItemView.SearchMode;
						break;
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void txtSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// The sender is filed under whichever panel IsTodayPastFuture names at this
				// moment, and its full text is passed to the model on every keystroke.
				switch (this.ViewModel.IsTodayPastFuture)
				{
					case IsTodayPastFuture.Past:
						this.txtSearchPastEvent = (Entry)sender;
						if (this.txtSearchPastEvent != null)
							this.ViewModel.SearchTextChanged(this.txtSearchPastEvent.Text);
						break;
					case IsTodayPastFuture.Today:
						this.txtSearchTodaysEvent = (Entry)sender;
						if (this.txtSearchTodaysEvent != null)
							this.ViewModel.SearchTextChanged(this.txtSearchTodaysEvent.Text);
						break;
					case IsTodayPastFuture.Future:
						this.txtSearchFutureEvent = (Entry)sender;
						if (this.txtSearchFutureEvent != null)
							this.ViewModel.SearchTextChanged(this.txtSearchFutureEvent.Text);
						break;
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void stackCancelTapped(object sender, EventArgs e)
		{
			try
			{
				this.Navigation.PopAsync();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		void btnAppBarClicked(object sender, EventArgs e)
		{
			try
			{
				// Opening animates HeightRequest from 0 to 80 over 250 ms in 16 ms steps with a
				// cubic ease-out. Closing only hides the menu, so the height stays at 80 until the
				// next opening restarts it from 0.
				if (!this.stackSlider.IsVisible)
				{
					this.stackSlider.IsVisible = true;
					this.stackSlider.Animate("invis", input =>
					{
						this.stackSlider.HeightRequest = input;
					}, 0, 80, 16, 250, Easing.CubicOut);
				}
				else
				{
					this.stackSlider.IsVisible = false;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		void DisplayModeClicked(object sender, EventArgs e)
		{
			try
			{
				// The menu is hidden before the push, so it is already closed when the user
				// returns to this page.
				this.stackSlider.IsVisible = false;
				Navigation.PushAsync(new LocationsPage());
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void aboutClicked(object sender, EventArgs e)
		{
			try
			{
				this.stackSlider.IsVisible = false;
				Navigation.PushAsync(new Views.About());
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void settingsClicked(object sender, EventArgs e)
		{
			try
			{
				this.stackSlider.IsVisible = false;
				Navigation.PushAsync(new Views.SettingsPage());
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void btnStatusClicked(object sender, EventArgs e)
		{
			try
			{
				var btnStatus = (Button)sender;
				if (btnStatus != null && btnStatus.CommandParameter != null)
				{
					var itemView = (ItemView)btnStatus.CommandParameter;
					// Only an item whose Status is exactly "Pending" navigates, after the model's
					// IsDataLoaded flag is cleared. Every other status does nothing.
					if (itemView.Status == "Pending")
					{
						this.ViewModel.IsDataLoaded = false;
						//send to the contract page
						var clickThroughContractPage = new ClickThroughContractPage(itemView.Id);
						this.Navigation.PushAsync(clickThroughContractPage);
					}
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}
	}
}
