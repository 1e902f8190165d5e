/*
 * Signs the customer in through LogonViewModel and, on success, pushes the deliveries page. A
 * separate button opens SettingsPage.
 */
using System;
using FusionClientApp.ViewModels;
using Xamarin.Forms;

namespace FusionClientApp.Views
{
    /// <summary>
    /// The customer's sign-in page, the first page the app shows.
    /// </summary>
    public partial class Logon : ContentPage
    {
        public LogonViewModel ViewModel { get; } = new LogonViewModel();

        public Logon()
        {
            InitializeComponent();
            Title = LocalizedStrings.ApplicationTitle;
            BindingContext = ViewModel;
        }

        async void btnLogonClicked(object sender, EventArgs e)
        {
            try
            {
                // Disabling the button while the call runs stops a second tap from starting
                // another login; finally turns it back on even after an error.
                ViewModel.LogonButtonIsEnabled = false;
                // Clearing the user first means a user left from an earlier login cannot pass the
                // check below.
                App.CurrentUser = null;
                await ViewModel.CustomerLogin();
                // Success needs both a user and an empty message text; any message means the view
                // model reported a problem.
                if (App.CurrentUser != null && string.IsNullOrEmpty(ViewModel.MessageText))
                {
                    await Navigation.PushAsync(new DeliveriesPage());
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Cancel");
            }
            finally
            {
                ViewModel.LogonButtonIsEnabled = true;
            }
        }

        void btnSettingsClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsPage());
        }
    }
}
