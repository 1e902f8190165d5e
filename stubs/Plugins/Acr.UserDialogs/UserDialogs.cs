// Stand-in for the Acr.UserDialogs package, which is not served here: only the loading
// indicator the app calls, which has no screen to show on here.
namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title = null)
        {
        }

        public void HideLoading()
        {
        }
    }
}
