/*
 * Plays a video from the URL given at construction, sending MessagingCenter messages so
 * orientation is locked to landscape while the page shows and freed when it leaves. Exceptions in
 * each step are shown as an alert, not thrown.
 */
using FusionClientApp.Helpers;
using Plugin.MediaManager;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FusionClientApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YoutubeVideoPage : ContentPage
    {
        public string YoutubeVideoURL { get; set; }

        public YoutubeVideoPage(string youtubeURL)
        {
            try
            {
                InitializeComponent();
                YoutubeVideoURL = youtubeURL;
            }
            catch (Exception e)
            {
                DisplayAlert("Error", e.Message, "Cancel");
            }
        }

        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // A null or empty URL skips both the landscape message and setting the source.
                if (!string.IsNullOrEmpty(YoutubeVideoURL))
                {
                    MessagingCenter.Send<YoutubeVideoPage>(this, "RotateToLandScape");
                    videoView.Source = YoutubeVideoURL;

                }
            }
            catch (Exception e)
            {
                DisplayAlert("Error", e.Message, "Cancel");
            }
        }

        protected async override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // Playback is stopped first, so nothing keeps playing once orientation is
                // released.
                await CrossMediaManager.Current.Stop();
                MessagingCenter.Send<YoutubeVideoPage>(this, "AllowLandScapePortrait");
            }
            catch (Exception e)
            {
                DisplayAlert("Error", e.Message, "Cancel");
            }
        }

    }
}
