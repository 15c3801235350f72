/*
 * Wraps the license endpoints. Create asks the service for a new license and decodes a LicenseDto.
 * Two Activate overloads post either a license key or a UAV serial, each to its own URL from
 * EndpointUrls.License. The compiler picks the overload by DTO type, so both share a name but
 * reach different endpoints. Each method returns failures as an ApiResult instead of throwing.
 */
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using MivoNix.Api.Model.Requests;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    public class LicenseRequest : BaseRequest, Abstractions.Requests.ILicenseRequest
    {
        public LicenseRequest(
            Func<HttpClient> getHttpClient,
            EndpointUrls endpointUrls) : base(getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult<LicenseDto>> Create()
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.License.Create;

                // Despite its name, Create uses GET with no body; the new license is read from the
                // response.
                return await ApiResult<LicenseDto>.FromHttpResponseAsync(
                    await httpClient.GetAsync(url));
            }
            catch (Exception ex)
            {
                return ApiResult<LicenseDto>.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> Activate(LicenseKeyDto licenseKeyDto)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.License.ActivateKey;

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, licenseKeyDto));
            }
            catch (Exception ex)
            {
                // Here the error result carries only the outer exception message; the inner
                // message is not passed on as it is in the other request classes.
                return ApiResult.Error(ex.Message);
            }
        }

        public async Task<ApiResult> Activate(LicenseUAVSerialDto licenseUAVSerialDto)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.License.ActivateUAVSerial;

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, licenseUAVSerialDto));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message);
            }
        }
    }
}

namespace MivoNix.Api.Client.Abstractions.Requests
{
    public interface ILicenseRequest
    {
        Task<ApiResult<LicenseDto>> Create();
        Task<ApiResult> Activate(LicenseKeyDto licenseKeyDto);
        Task<ApiResult> Activate(LicenseUAVSerialDto licenseUAVSerialDto);
    }
}
