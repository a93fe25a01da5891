using RestSharp;

namespace Calmeria.Service.Rest {
    /// <summary>
    /// Builds RestClient instances with the chosen authentication.
    /// </summary>
    public interface IRestService {
        /// <summary>
        /// Sets up the RestClient with HTTP Basic authentication
        /// </summary>
        /// <param name="url">Must be formatted as https://server.domene.ddd</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        RestClient GetClientHttpBasicAuthentication(string url, string username, string password);
        /// <summary>
        /// Sets up the RestClient with API Key authentication
        /// </summary>
        /// <param name="url">Must be formatted as https://server.domene.ddd</param>
        RestClient GetClientApiKeyAuthentication(string url, string apiKey);
    }
}
