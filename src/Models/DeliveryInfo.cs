/*
 * Requests the signed-in user's events with getAll=true and hands the parsed list to a
 * caller-supplied callback. The request reuses App.AuthorizationHeader and
 * App.CurrentUser.StaffId, so a login must have set both first. Failures are not thrown: the
 * callback is skipped, the static ErrorMsg records why, and the loading indicator is hidden on
 * every path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static FusionClientApp.HttpWebRequestExtensions;

namespace FusionClientApp.Models
{
    public class DeliveryInfo
    {
		public static string ErrorMsg = "";

        public static async Task GetCustomerEvents(Action<IEnumerable<EventModel>> setResult)
        {
            UserDialogs.Instance.ShowLoading("Loading...");
            var request = (HttpWebRequest)WebRequest.Create(
                $"{App.CurrentSettings.WebServiceUrl}Events/customer/{App.CurrentUser.StaffId}?getAll=true");
            request.Method = HttpWebRequestExtensions.HttpMethod.Get;

            request.Accept = "application/json";
            request.Headers["Authorization"] = App.AuthorizationHeader;

            try
            {
                var response = await request.GetResponseAsync();

                Stream responseStream = response.GetResponseStream();
                string data;
                using (var reader = new StreamReader(responseStream))
                {
                    data = reader.ReadToEnd();
                }
                responseStream.Dispose();

                IEnumerable<EventModel> root = JsonConvert.DeserializeObject<IEnumerable<EventModel>>(data);
                // Because the callback runs inside the try, an exception it throws is also caught
                // and reported through ErrorMsg.
                setResult(root);
            }
            catch (Exception ex)
            {
                // HttpWebRequest throws WebException for non-success status codes; it may arrive
                // directly or as the inner exception, and both forms get the response message.
                var exception = ex as WebException ?? ex.InnerException as WebException;
                if (exception != null)
                {
                    DeliveryInfo.ErrorMsg = string.Format("Response Exception raised. Message:{0}", exception.Message);
                }
                else
                {
                    DeliveryInfo.ErrorMsg = "Exception getting delivery info: " + ex.Message;
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
