// Stand-in for the phone platform's application start (FormsAppCompatActivity.LoadApplication on
// a phone): it starts the app and, as a phone's renderer does, enables each page it shows and
// sends it Appearing and Disappearing.
using System;
using Xamarin.Forms;

namespace StandInPlatform
{
    public class PlatformApplication
    {
        public void LoadApplication(Application application)
        {
            application.SendStart();
            var navigation = application.MainPage as NavigationPage;
            if (navigation != null)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    Show(e.Page);
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                        page.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
            }
            Show(application.MainPage);
        }

        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            var container = page as IPageContainer<Page>;
            if (container != null && container.CurrentPage != null)
                container.CurrentPage.IsPlatformEnabled = true;
            page.SendAppearing();
        }
    }
}
