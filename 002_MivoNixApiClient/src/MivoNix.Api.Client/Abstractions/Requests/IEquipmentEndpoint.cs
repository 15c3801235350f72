/*
 * Fetches the equipment description with a single GET to BaseUrl plus /api/equipment, using the
 * client from the BaseRequest delegate. The awaited generic factory converts the response into a
 * typed ApiResult of EquipmentDto. Exceptions from the request or the conversion come back as an
 * error result instead of propagating. IEquipmentEndpoint declares just this operation.
 */
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    public class EquipmentEndpoint : BaseRequest, Abstractions.Requests.IEquipmentEndpoint
    {
        public EquipmentEndpoint(
            Func<HttpClient> getHttpClient,
            EndpointUrls endpointUrls) : base(getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult<EquipmentDto>> Get()
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = $"{this.endpointUrls.BaseUrl}/api/equipment";

                return await ApiResult<EquipmentDto>.FromHttpResponseAsync(
                    await httpClient.GetAsync(url));
            }
            catch (Exception ex)
            {
                return ApiResult<EquipmentDto>.Error(ex.Message, ex.InnerException?.Message);
            }
        }
    }
}

namespace MivoNix.Api.Client.Abstractions.Requests
{
    public interface IEquipmentEndpoint
    {
        Task<ApiResult<EquipmentDto>> Get();
    }
}
