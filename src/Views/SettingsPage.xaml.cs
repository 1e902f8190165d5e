/*
 * Copies the three stored settings into text boxes when the page is created and writes all three
 * back only on Save. Cancel leaves without saving anything.
 */
using System;
using Xamarin.Forms;

namespace FusionClientApp.Views
{
    /// <summary>
    /// Edits the addresses of the services and the company's database name.
    /// </summary>
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            txtWebServiceUrl.Text = App.CurrentSettings.WebServiceUrl;
            txtVerificationServiceUrl.Text = App.CurrentSettings.VerificationServiceUrl;
            txtDatabaseName.Text = App.CurrentSettings.DatabaseName;
        }

        void btnSaveClicked(object sender, EventArgs e)
        {
            // Each assignment is persisted at once through AppSettings, so the next request uses
            // the new addresses.
            App.CurrentSettings.WebServiceUrl = txtWebServiceUrl.Text;
            App.CurrentSettings.VerificationServiceUrl = txtVerificationServiceUrl.Text;
            App.CurrentSettings.DatabaseName = txtDatabaseName.Text;
            Navigation.PopAsync();
        }

        void btnCancelClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
