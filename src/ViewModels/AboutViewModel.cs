/*
 * Supplies the text for an about screen as bindable string properties, each raising
 * PropertyChanged only when its value actually changes. The constructor fills the displayed values
 * once through SetPropertyValues, taking the title from localized strings, the version from a
 * platform dependency service and the service address from the app's current settings.
 * OnPropertyChanged is the single notification path shared by every setter.
 */
using System.ComponentModel;
using FusionClientApp.DependencyServices_Portable;
using Xamarin.Forms;

namespace FusionClientApp.ViewModels
{
    public class AboutViewModel : INotifyPropertyChanged
    {

        #region Member Variables
        /// <summary>
        /// Backing fields; every write in this class goes through the matching property setter so
        /// that bindings are told of each change.
        /// </summary>
        private string _appName;
        private string _appDescription;
        private string _appUrl;
        private string _appVersion;
        private string _appBuild;
        private string _appWebServiceUrl;
        private string _appCopyright;
        #endregion

        #region Public Properties
        public string AppName
        {
            get
            {
                return _appName;
            }
            set
            {
                // Comparing first skips the event when the same value is written again, so bound
                // views are not refreshed for no change.
                if (_appName != value)
                {
                    _appName = value;
                    OnPropertyChanged("AppName");
                }
            }
        }
        public string AppDescription
        {
            get
            {
                return _appDescription;
            }
            set
            {
                if (_appDescription != value)
                {
                    _appDescription = value;
                    OnPropertyChanged("AppDescription");
                }
            }
        }
        public string AppUrl
        {
            get
            {
                return _appUrl;
            }
            set
            {
                if (_appUrl != value)
                {
                    _appUrl = value;
                    OnPropertyChanged("AppUrl");
                }
            }
        }
        public string AppVersion
        {
            get
            {
                return _appVersion;
            }
            set
            {
                if (_appVersion != value)
                {
                    _appVersion = value;
                    OnPropertyChanged("AppVersion");
                }
            }
        }
        public string AppBuild
        {
            get
            {
                return _appBuild;
            }
            set
            {
                if (_appBuild != value)
                {
                    _appBuild = value;
                    OnPropertyChanged("AppBuild");
                }
            }
        }
        public string AppWebServiceUrl
        {
            get
            {
                return _appWebServiceUrl;
            }
            set
            {
                if (_appWebServiceUrl != value)
                {
                    _appWebServiceUrl = value;
                    OnPropertyChanged("AppWebServiceUrl");
                }
            }
        }
        public string AppCopyright
        {
            get
            {
                return _appCopyright;
            }
            set
            {
                if (_appCopyright != value)
                {
                    _appCopyright = value;
                    OnPropertyChanged("AppCopyright");
                }
            }
        }
        #endregion

        #region Constructors
        public AboutViewModel()
        {
            // Runs during construction, before any view can subscribe, so the notifications it
            // raises reach no handler; bindings read the current values when the view model is
            // attached.
            SetPropertyValues();
        }
        #endregion

        #region Private Methods
        void SetPropertyValues()
        {
            AppName = LocalizedStrings.ApplicationTitle;
            // Only Android and iOS get a description; on any other platform AppDescription keeps
            // its default null.
            if (Device.OS == TargetPlatform.Android)
            {
                AppDescription = "Android phone application";
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                AppDescription = "iOS phone application";
            }
            AppUrl = "http://www.contoso-systems.example/";
            // Reads the build number from the platform's IDependencyMethods implementation;
            // DependencyService.Get yields null when none is registered, and the call here would
            // then throw.
            AppVersion = DependencyService.Get<IDependencyMethods>().GetBuildNumber();
            // App.CurrentSettings must already be set when this view model is created, or reading
            // WebServiceUrl fails.
            AppWebServiceUrl = App.CurrentSettings.WebServiceUrl;
            // The year comes from the device clock at construction time, so an instance kept past
            // a year change still shows the earlier year.
            AppCopyright = string.Format("Copyright © {0} Contoso Systems. All rights reserved.", System.DateTime.Now.Year);
        }
        #endregion

        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null check is needed because the constructor raises notifications before
            // anything has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
