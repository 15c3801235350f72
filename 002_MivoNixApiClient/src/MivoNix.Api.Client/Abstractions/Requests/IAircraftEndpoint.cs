/*
 * Calls the aircraft endpoints. Create, Activate and Delete post an AircraftDto as JSON, while
 * CheckActivation issues a GET and decodes a boolean from the response. Unlike the account and
 * license classes, these URLs are built inline from EndpointUrls.BaseUrl rather than read from a
 * prebuilt property, so changing a path means editing this class. Every method catches exceptions
 * and returns them as an error result, so callers check the status instead of catching.
 */
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    public class AircraftEndpoint : BaseRequest, Abstractions.Requests.IAircraftEndpoint
    {
        public AircraftEndpoint(
            Func<HttpClient> getHttpClient,
            EndpointUrls endpointUrls) : base(getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult> Create(AircraftDto aircraftDto)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = $"{this.endpointUrls.BaseUrl}/api/aircraft/create";

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, aircraftDto));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> Activate(AircraftDto aircraftDto)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = $"{this.endpointUrls.BaseUrl}/api/aircraft/activate";

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, aircraftDto));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult<bool>> CheckActivation(string serialNumber)
        {
            try
            {
                var httpClient = this.getHttpClient();
                // For a base B and serial A1 the request goes to
                // B/api/aircraft/check_activation/A1. BaseUrl has had its trailing slashes
                // trimmed, so the inline leading slash does not double up.
                var url = $"{this.endpointUrls.BaseUrl}/api/aircraft/check_activation/{serialNumber}";

                // The generic conversion is awaited because it yields a typed value, here the
                // activation flag, and not just an outcome.
                return await ApiResult<bool>.FromHttpResponseAsync(
                    await httpClient.GetAsync(url));
            }
            catch (Exception ex)
            {
                return ApiResult<bool>.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> Delete(AircraftDto aircraftDto)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = $"{this.endpointUrls.BaseUrl}/api/aircraft/delete";

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, aircraftDto));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

    }
}

namespace MivoNix.Api.Client.Abstractions.Requests
{
    public interface IAircraftEndpoint
    {
        Task<ApiResult> Create(AircraftDto aircraftDto);
        Task<ApiResult> Activate(AircraftDto aircraftDto);
        Task<ApiResult<bool>> CheckActivation(string serialNumber);
        Task<ApiResult> Delete(AircraftDto aircraftDto);
    }
}
