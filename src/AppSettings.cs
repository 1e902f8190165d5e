/*
 * Exposes three persisted settings through CrossSettings.Current. Each getter reads the stored
 * value on every access and falls back to a default, and each setter writes through at once, so
 * this class caches nothing.
 */
using Plugin.Settings;

namespace FusionClientApp
{
    /// <summary>
    /// The app's settings, kept by the settings plugin so they outlive the app.
    /// </summary>
    public class AppSettings
    {
        public string WebServiceUrl
        {
            get { return CrossSettings.Current.GetValueOrDefault("WebServiceUrl", "http://127.0.0.1:5080/api/"); }
            set { CrossSettings.Current.AddOrUpdateValue("WebServiceUrl", value); }
        }

        public string VerificationServiceUrl
        {
            get { return CrossSettings.Current.GetValueOrDefault("VerificationServiceUrl", "http://verification-service.example/api/"); }
            set { CrossSettings.Current.AddOrUpdateValue("VerificationServiceUrl", value); }
        }

        public string DatabaseName
        {
            // Stays an empty string until a database name is saved.
            get { return CrossSettings.Current.GetValueOrDefault("DatabaseName", ""); }
            set { CrossSettings.Current.AddOrUpdateValue("DatabaseName", value); }
        }
    }
}
