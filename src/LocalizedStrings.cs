using FusionClientApp.Resx;

namespace FusionClientApp
{
    /// <summary>
    /// The app's localized strings, read from Resx/AppResources.resx.
    /// </summary>
    public static class LocalizedStrings
    {
        public static string ApplicationTitle
        {
            get { return AppResources.ApplicationTitle; }
        }

        public static string SampleProperty
        {
            get { return AppResources.SampleProperty; }
        }
    }
}
