/*
 * Shows the about page, binding it to a new AboutViewModel once its XAML has loaded.
 */
using FusionClientApp.ViewModels;
using Xamarin.Forms;

namespace FusionClientApp.Views
{
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();
            BindingContext = new AboutViewModel();
        }
    }
}
