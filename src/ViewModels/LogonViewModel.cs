/*
 * Drives the sign-in screen: it holds the entered email address and password, calls the web
 * service, and reports progress or failure through MessageText. Login sends staff credentials as a
 * base64 "email:password" value and keeps it in App.AuthorizationHeader for later requests.
 * CustomerLogin gets a token from the verification service, stores it as App.AuthorizationHeader,
 * then awaits CustomerDetails, which fetches the customer record with it and builds
 * App.CurrentUser. Each call shows a loading indicator, hides it in a finally block and rethrows
 * nothing, so callers read the outcome from App.CurrentUser and MessageText.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FusionClientApp.Models;
using static FusionClientApp.HttpWebRequestExtensions;
using DeliveryBusiness;
using Newtonsoft.Json;
using System.Net;
using FusionClientApp.ViewModels;
using ItemView = FusionClientApp.Models.ItemView;
using System.ComponentModel;

namespace FusionClientApp.ViewModels
{
    public class LogonViewModel : INotifyPropertyChanged
    {
        private bool _logonButtonIsEnabled;
        private string _messageText;
        private string _emailAddress;
        private string _password;

        public bool LogonButtonIsEnabled
        {
            get
            {
                return _logonButtonIsEnabled;
            }
            set
            {
                if (_logonButtonIsEnabled != value)
                {
                    _logonButtonIsEnabled = value;
                    OnPropertyChanged("LogonButtonIsEnabled");
                }
            }
        }

        /// <summary>
        /// Derived from MessageText, which is why the MessageText setter also raises a notification
        /// for this property.
        /// </summary>
        public bool MessageFieldIsVisible
        {
            get
            {
                return !String.IsNullOrEmpty(this.MessageText);
            }
        }

        public string MessageText
        {
            get
            {
                return _messageText;
            }
            set
            {
                if (_messageText != value)
                {
                    _messageText = value;
                    OnPropertyChanged("MessageText");
                    OnPropertyChanged("MessageFieldIsVisible");
                }
            }
        }

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                if (_emailAddress != value)
                {
                    _emailAddress = value;
                    OnPropertyChanged("EmailAddress");
                }
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// LogonButtonIsEnabled starts true; its setter raises a notification only on an actual
        /// change.
        /// </summary>
        public LogonViewModel()
        {
            this.LogonButtonIsEnabled = true;
        }

        public async Task Login()
        {
            UserDialogs.Instance.ShowLoading("Login...");
            var request = (HttpWebRequest)WebRequest.Create(
                $"{App.CurrentSettings.WebServiceUrl}AuthorizedStaff");
            request.Method = HttpWebRequestExtensions.HttpMethod.Get;
            request.Accept = "application/json";

            // The header is stored on App before the request is sent, so it stays in place even
            // when the login then fails.
            App.AuthorizationHeader = Convert.ToBase64String(
                Encoding.UTF8.GetBytes($"{this.EmailAddress}:{this.Password}"));
            request.Headers["Authorization"] = App.AuthorizationHeader;

            try
            {
                this.MessageText = "Logging in...";
                // The result is checked below for null and for its StatusCode, so failures can
                // arrive either as a returned value or as an exception.
                var response = await request.HttpExtensions().GetResponseAsync();

                // A null response and non-OK status codes are reported from here, apart from the
                // exception path below.
                if (response != null)
                {
                    Stream responseStream = response.GetResponseStream();
                    string data;
                    using (var reader = new StreamReader(responseStream))
                    {
                        data = reader.ReadToEnd();
                    }
                    responseStream.Dispose();

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // A JSON null body leaves CurrentUser null and MessageText still at
                        // "Logging in...".
                        App.CurrentUser = JsonConvert.DeserializeObject<StaffView>(data);
                        if (App.CurrentUser != null)
                        {
                            this.MessageText = String.Empty;
                            // The password is cleared only on success, so a failed attempt keeps
                            // it for a retry.
                            this.Password = String.Empty;
                        }
                    }
                    else
                    {
                        this.MessageText = "Unable to login: " + response.StatusCode;
                    }
                }
                else
                {
                    this.MessageText = "Unable to login: NotFound";
                }
            }
            catch (Exception ex)
            {
                // A WebException carried as the inner exception supplies the message; otherwise
                // the caught exception's own message is shown.
                var exception = ex.InnerException as WebException;
                if (exception != null)
                {
                    this.MessageText = "Unable to login: " + exception.Message;
                }
                else
                {
                    this.MessageText = "Unable to login: " + ex.Message;
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Expects App.AuthorizationHeader to hold the token from CustomerLogin; it looks the
        /// customer up by EmailAddress and turns the record into App.CurrentUser.
        /// </summary>
        public async Task CustomerDetails()
        {
            // Called from inside CustomerLogin, so this ShowLoading and its HideLoading run nested
            // within the outer indicator, whose own HideLoading follows when CustomerLogin
            // finishes.
            UserDialogs.Instance.ShowLoading("Login...");
            var request = (HttpWebRequest)WebRequest.Create(
                $"{App.CurrentSettings.WebServiceUrl}Customers/{this.EmailAddress}");
            request.Method = HttpWebRequestExtensions.HttpMethod.Get;
            request.Accept = "application/json";
            request.Headers["Authorization"] = App.AuthorizationHeader;

            try
            {
                this.MessageText = "Logging in...";
                var response = await request.HttpExtensions().GetResponseAsync();

                if (response != null)
                {
                    Stream responseStream = response.GetResponseStream();
                    string data;
                    using (var reader = new StreamReader(responseStream))
                    {
                        data = reader.ReadToEnd();
                    }
                    responseStream.Dispose();

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // A JSON null body leaves App.CurrentUser as it was and the message at
                        // "Logging in...".
                        var customer = JsonConvert.DeserializeObject<CustomerModel>(data);
                        if (customer != null)
                        {
                            // Only cus_name and cusid are kept; StaffId becomes the id used in the
                            // events request.
                            App.CurrentUser = new StaffView
                            {
                                Name = customer.cus_name,
                                StaffId = customer.cusid
                            };
                            // The password was checked by the verification service, which issued
                            // the token this request carries.
                            this.MessageText = String.Empty;
                            this.Password = String.Empty;
                        }
                    }
                    else
                    {
                        this.MessageText = "Unable to login: " + response.StatusCode;
                    }
                }
                else
                {
                    this.MessageText = "Unable to login: NotFound";
                }
                
            }
            catch (Exception ex)
            {
                var exception = ex.InnerException as WebException;
                if (exception != null)
                {
                    this.MessageText = "Unable to login: " + exception.Message;
                }
                else
                {
                    this.MessageText = "Unable to login: " + ex.Message;
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Signs a customer in through the verification service, then loads the customer's details
        /// with the token it returns, leaving the outcome in App.AuthorizationHeader,
        /// App.CurrentUser and MessageText.
        /// </summary>
        public async Task CustomerLogin()
        {
            UserDialogs.Instance.ShowLoading("Login...");

            // A null email or password becomes an empty string before escaping, since
            // Uri.EscapeDataString rejects null; escaping keeps characters such as & or = in a
            // password from breaking the query.
            var request = (HttpWebRequest)WebRequest.Create(
                $"{App.CurrentSettings.VerificationServiceUrl}Customer?id={Uri.EscapeDataString(this.EmailAddress ?? String.Empty)}&pwd={Uri.EscapeDataString(this.Password ?? String.Empty)}");
            request.Method = HttpWebRequestExtensions.HttpMethod.Get;
            request.Accept = "application/json";

            // This call carries its own header, base64 of DatabaseName and a fixed key joined by a
            // colon, rather than the user's credentials, which travel in the query string.
            string authenticationToken = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{App.CurrentSettings.DatabaseName}:{"YOUR_API_KEY"}"));
            request.Headers["Authorization"] = authenticationToken;

            try
            {
                this.MessageText = "Logging in...";
                var response = await request.HttpExtensions().GetResponseAsync();

                if (response != null)
                {
                    Stream responseStream = response.GetResponseStream();
                    string data;
                    using (var reader = new StreamReader(responseStream))
                    {
                        data = reader.ReadToEnd();
                    }
                    responseStream.Dispose();

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // On success the body is a JSON string holding the token; an empty token
                        // skips CustomerDetails and leaves MessageText at "Logging in...".
                        var result = JsonConvert.DeserializeObject<string>(data);

                        if (!String.IsNullOrEmpty(result))
                        {
                            App.AuthorizationHeader = result;

                            // Awaited after the header is replaced, because CustomerDetails sends
                            // App.AuthorizationHeader with its request.
                            await this.CustomerDetails();
                        }
                    }
                    else
                    {
                        // A 404 body is read as a JSON string; the "Invalid customer credentials"
                        // text is turned into guidance, and any other text is shown as returned.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            var result = JsonConvert.DeserializeObject<string>(data);
                            if (!String.IsNullOrEmpty(result) && result.Contains("Invalid customer credentials"))
                            {
                                this.MessageText = "Unable to login: Please check the Username & Password. If it is correct, please contact the catering company.";
                            }
                            else
                            {
                                this.MessageText = "Unable to login: " + result;
                            }
                        }
                        else if (!String.IsNullOrEmpty(data))
                        {
                            // Other statuses show the code and, when present, the raw body.
                            this.MessageText = "Unable to login: " + response.StatusCode + ": " + data;
                        }
                        else
                        {
                            this.MessageText = "Unable to login: " + response.StatusCode;
                        }
                    }
                }
                else
                {
                    // A null response is reported as NotFound, the same text the other two methods
                    // use.
                    this.MessageText = "Unable to login: NotFound";
                }
                
            }
            catch (Exception ex)
            {
                var exception = ex.InnerException as WebException;
                if (exception != null)
                {
                    this.MessageText = "Unable to login: " + exception.Message;
                }
                else
                {
                    this.MessageText = "Unable to login: " + ex.Message;
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by each property setter above when it sees a real change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
