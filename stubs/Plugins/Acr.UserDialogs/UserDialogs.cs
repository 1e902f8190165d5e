// Stand-in for the Acr.UserDialogs package, which is not served here: only the loading
// indicator the app calls, kept as a flag since this machine has no screen to draw it on.
namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public bool IsLoading { get; private set; }

        public void ShowLoading(string title = null)
        {
            IsLoading = true;
        }

        public void HideLoading()
        {
            IsLoading = false;
        }
    }
}
