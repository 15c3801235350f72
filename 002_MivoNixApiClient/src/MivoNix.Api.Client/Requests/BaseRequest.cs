/*
 * Holds what every endpoint wrapper needs: the shared EndpointUrls, and a delegate returning the
 * HttpClient. The delegate is invoked on each request, so the current client is used.
 */
using System;
using System.Net.Http;

namespace MivoNix.Api.Client.Requests
{
    public abstract class BaseRequest
    {
        protected readonly Func<HttpClient> getHttpClient;
        protected readonly EndpointUrls endpointUrls;

        public BaseRequest(
            Func<HttpClient> getHttpClient,
            EndpointUrls endpointUrls)
        {
            this.getHttpClient = getHttpClient;
            this.endpointUrls = endpointUrls;
        }
    }
}
