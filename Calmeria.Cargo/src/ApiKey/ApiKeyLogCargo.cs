/*
 * Records one use of an API key as an immutable entry: time, optional key id, result, IP address,
 * HTTP verb and endpoint. The private constructor and private setters leave CreateNew as the only
 * way to build one from outside.
 */
using System;

namespace Calmeria.Cargo.ApiKey
{
    public class ApiKeyLogCargo
    {
        private ApiKeyLogCargo()
        { }

        public DateTime TimeStamp { get; private set; }
        public int? ApikeyId { get; private set; }
        public ApiKeyUsageResult Result { get; private set; }
        public string IpAddress { get; private set; }
        public string Endpoint { get; private set; }
        public string Verb { get; private set; }

        /// <summary>
        /// Note the parameter order: verb comes before endpoint.
        /// </summary>
        public static ApiKeyLogCargo CreateNew(DateTime timestamp, int? apikeyId, ApiKeyUsageResult result, string ipAddress, string verb, string endpoint)
        {
            return new ApiKeyLogCargo()
            {
                TimeStamp = timestamp,
                ApikeyId = apikeyId,
                IpAddress = ipAddress,
                Result = result,
                Verb = verb,
                Endpoint = endpoint
            };
        }
    }
}
