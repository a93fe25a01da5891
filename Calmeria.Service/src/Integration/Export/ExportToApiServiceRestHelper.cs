/*
 * Serializes a batch of export records to JSON and posts it to an external API, blocking until the
 * reply arrives. SendBatchOfRowsToExternalApi builds the payload through ExportService. It then
 * makes sure a RestClient matching the setup's API configuration exists, sends the request and
 * throws when the reply is not 200 OK. The client and the settings it was built from are kept on
 * the instance and shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration.Export;
using Calmeria.Service.Rest;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Export
{
    public class ExportToApiServiceRestHelper : IExportToApiServiceRestHelper
    {

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportToApiServiceRestHelper));
        /// <summary>
        /// Typed as the interface but filled from the concrete RestService given to the
        /// constructor; it builds the authenticated clients.
        /// </summary>
        private readonly IRestService _restService;

        private RestClient _restClient;
        /// <summary>
        /// Holds the settings tuple the current _restClient was built from; the two fields are only
        /// changed together in EnsureRestClientIsInitialized.
        /// </summary>
        private object _restClientSettings;

        public ExportToApiServiceRestHelper(Rest.RestService restService)
        {
            _restService = restService;
        }

        public void SendBatchOfRowsToExternalApi(ExportSetupCargo exportSetup, IEnumerable<IApiExportRecord> rowsToExport)
        {
            ExportService exportService = new ExportService();
            string payloadInJson = exportService.GetExportDataAsJson(rowsToExport.Select(x => x.GetExportCargo), exportSetup, null);
            ApiConfigurationCargo configuration = exportSetup.ApiConfiguration;


            // The client is reused while the configuration stays the same and rebuilt when a
            // setup with different connection settings is passed.
            EnsureRestClientIsInitialized(configuration);

            // The empty resource sends the request to the client's base URL, which is the
            // configured Url.
            RestRequest restRequest = new RestRequest("", Method.Post) { RequestFormat = DataFormat.Json };
            if (Log.IsDebugEnabled)
            {
                Log.Debug("HTTP POST BODY: " + payloadInJson);
            }
            restRequest.AddHeader("Content-Type", "application/json");
            restRequest.AddBody(payloadInJson, "application/json");
            // The asynchronous call is waited on synchronously, so the calling thread is held
            // until the response or a transport failure returns.
            System.Threading.Tasks.Task<RestResponse> requestTask = _restClient.ExecuteAsync(restRequest);
            RestResponse restResponse = requestTask.GetAwaiter().GetResult();

            // Any other status fails the whole batch, other 2xx codes included. The exception
            // keeps the transport exception as its inner exception.
            if (restResponse.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new WinTidApplicationException($"Error posting records to external api: {restResponse.StatusCode}. " + RestService.GetFilteredResponseContent(restResponse) + " " + RestService.GetFilteredErrorMessage(restResponse.ErrorMessage), restResponse.ErrorException);
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Records successfully sent: " + restResponse.Content);
            }
        }

        private void EnsureRestClientIsInitialized(ApiConfigurationCargo configuration)
        {
            // Tuple equality compares the five values by value, so a changed password or API key
            // alone forces a new client.
            object settings = Tuple.Create(configuration.AuthType, configuration.Url, configuration.UserId, configuration.Password, configuration.ApiKey);
            if (_restClient == null || !Equals(_restClientSettings, settings))
            {
                // Only ApiAuthType.Http uses basic authentication with user and password; every
                // other auth type gets API key authentication.
                _restClient = configuration.AuthType == ApiAuthType.Http 
                    ? _restService.GetClientHttpBasicAuthentication(configuration.Url, configuration.UserId, configuration.Password)
                    : _restService.GetClientApiKeyAuthentication(configuration.Url, configuration.ApiKey);
                _restClientSettings = settings;
            }
        }

    }
}
