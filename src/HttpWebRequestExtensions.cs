/*
 * Provides HTTP method name constants and a wrapper, reached through request.HttpExtensions(). The
 * wrapper's GetResponseAsync hands back the response of an error status instead of throwing, so a
 * 404 or 500 arrives as an ordinary HttpWebResponse. Failures that carry no response, such as a
 * refused connection, still throw.
 */
using System.Net;
using System.Threading.Tasks;

namespace FusionClientApp
{
    public static class HttpWebRequestExtensions
    {
        /// <summary>
        /// These are strings because HttpWebRequest.Method takes a string.
        /// </summary>
        public static class HttpMethod
        {
            public const string Get = "GET";
            public const string Post = "POST";
            public const string Put = "PUT";
        }

        public static HttpRequestExtensions HttpExtensions(this HttpWebRequest request)
        {
            return new HttpRequestExtensions(request);
        }

        public class HttpRequestExtensions
        {
            private readonly HttpWebRequest _request;

            public HttpRequestExtensions(HttpWebRequest request)
            {
                _request = request;
            }

            /// <summary>
            /// The response, that of an error status too, so callers can read its StatusCode.
            /// </summary>
            public async Task<HttpWebResponse> GetResponseAsync()
            {
                try
                {
                    return (HttpWebResponse)await _request.GetResponseAsync();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    // The filter lets through only exceptions that carry an HTTP response; a
                    // timeout or a name lookup failure has none and propagates.
                    return (HttpWebResponse)ex.Response;
                }
            }
        }
    }
}
