/*
 * Builds RestSharp clients that carry either a bearer token or HTTP Basic credentials, and formats
 * response details into short text fragments. The client factories log only the length of each
 * secret, never its value, and return a new client on every call. The static helpers return an
 * empty string when there is nothing worth showing.
 */
using System;
using SupportLibrary.Logging;
using RestSharp;
using RestSharp.Authenticators;

namespace Calmeria.Service.Rest
{
    public class RestService : AbstractService, IRestService
    {
        #region
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RestService));
        #endregion

        public RestClient GetClientApiKeyAuthentication(string url, string apiKey)
        {
            // The null-conditional length means a null key is logged as an empty count instead of
            // throwing.
            Log.TraceEntry(url, string.Format("ApiKey length {0} characters.", apiKey?.Length));

            // RestSharp's JwtAuthenticator sends the key as an "Authorization: Bearer" header on
            // each request.
            var restClient = new RestClient(new RestClientOptions(url)
            {
                Authenticator = new JwtAuthenticator(apiKey)
            });

            Log.TraceExit(restClient);
            return restClient;
        }

        public RestClient GetClientHttpBasicAuthentication(string url, string username, string password)
        {
            Log.TraceEntry(url, username, string.Format("Password length {0} characters.", password?.Length));

            // A username such as "a:b" is rejected here.
            if (username.Contains(":"))
            {
                throw new ArgumentException("Username '" + username + "' contains a colon character(:). As the colon is used to separate the username from the password in HTTP Basic authentication, this will not work.", nameof(username));
            }

            var restClient = new RestClient(new RestClientOptions(url)
            {
                Authenticator = new HttpBasicAuthenticator(username, password)
            });

            Log.TraceExit(restClient);
            return restClient;
        }

        public static string GetFilteredResponseContent(RestResponse response)
        {
            // Contains also matches parameterised types such as "text/html; charset=utf-8", so
            // HTML error pages are dropped entirely.
            if (response.ContentType != null && response.ContentType.Contains("text/html"))
            {
                return "";
            }
            else
            {
                return "Response: " + response.Content + ". ";
            }
        }

        public static string GetFilteredErrorMessage(string errorMessage)
        {
            // Null and empty both yield "", so there is never a bare "ErrorMessage: " label with
            // no text after it.
            if (string.IsNullOrEmpty(errorMessage))
            {
                return "";
            }
            else
            {
                return "ErrorMessage: " + errorMessage;
            }
        }
    }
}
