// Stand-in for the Plugin.MediaManager.Forms package, which is not served here: the video
// view that YoutubeVideoPage.xaml names, holding the address it plays; no video is drawn here.
using Xamarin.Forms;

namespace Plugin.MediaManager.Forms
{
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(VideoView));

        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
