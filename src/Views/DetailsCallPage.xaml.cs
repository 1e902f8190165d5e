/*
 * Lets the user check or edit a phone number and then dial it through the Plugin.Messaging phone
 * dialer. One constructor fills the page from a DetailViewModel and the other from a
 * LocationDetailViewModel. Each copies the item's Phone into the editable box and its InCharge
 * into the prompt and the dialer name.
 */
using System;

using FusionClientApp.ViewModels;

using Plugin.Messaging;

using Xamarin.Forms;

namespace FusionClientApp.Views
{
	public partial class DetailsCallPage : ContentPage
	{
		/// <summary>
		/// Only one of these two fields is set, depending on which constructor ran.
		/// </summary>
		private DetailViewModel DetailViewModel;
		private LocationDetailViewModel LocationDetailViewModel;

		/// <summary>
		/// Stays empty when the parameterless constructor runs or a null model is passed, so the
		/// call is then placed with an empty name.
		/// </summary>
		private string DialerName = "";

		public DetailsCallPage()
		{
			InitializeComponent();
		}

		public DetailsCallPage(DetailViewModel detailViewModel)
		{
			try
			{
				InitializeComponent();
				NavigationPage.SetHasNavigationBar(this, false);
				if (detailViewModel != null)
				{
					this.DetailViewModel = detailViewModel;
					lblEditCallText.Text = string.Format("Make sure the number for {0} is correct. Add a country or area code if necessary", detailViewModel.Item.InCharge);
					txtEditCall.Text = detailViewModel.Item.Phone;
					this.DialerName = this.DetailViewModel.Item.InCharge;
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		public DetailsCallPage(LocationDetailViewModel locationDetailViewModel)
		{
			try
			{
				InitializeComponent();
				NavigationPage.SetHasNavigationBar(this, false);
				if (locationDetailViewModel != null)
				{
					this.LocationDetailViewModel = locationDetailViewModel;
					lblEditCallText.Text = string.Format("Make sure the number for {0} is correct. Add a country or area code if necessary", locationDetailViewModel.Item.InCharge);
					txtEditCall.Text = locationDetailViewModel.Item.Phone;
					this.DialerName = this.LocationDetailViewModel.Item.InCharge;
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void btnCall_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The number is read from the box at tap time, so the user's edits are what gets
				// dialed. A blank box, or a device that reports it cannot call, does nothing.
				if (!string.IsNullOrWhiteSpace(txtEditCall.Text))
				{
					var dialer = CrossMessaging.Current.PhoneDialer;
					if (dialer.CanMakePhoneCall)
					{
						dialer.MakePhoneCall(txtEditCall.Text, this.DialerName);
					}
				}
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "Cancel");
			}
		}

		void btnCancel_Clicked(object sender, EventArgs e)
		{
			// Pops this page with animation and returns to the page that pushed it.
			Navigation.PopAsync(true);
		}
	}
}
