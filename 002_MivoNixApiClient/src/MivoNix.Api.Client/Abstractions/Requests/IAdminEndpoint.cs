/*
 * Sends role assignments to the admin endpoint. AdminEndpoint.AssignRole posts the DTO as JSON to
 * EndpointUrls.Admin.AssignRole, using the client supplied by the BaseRequest delegate. It
 * converts the response to an ApiResult and turns any exception into an error result with the
 * outer and inner messages. IAdminEndpoint exposes that single operation.
 */
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    public class AdminEndpoint : BaseRequest, Abstractions.Requests.IAdminEndpoint
    {
        public AdminEndpoint(
            Func<HttpClient> getHttpClient,
            EndpointUrls endpointUrls) : base(getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult> AssignRole(AssignRoleRequestDto assignRoleRequestDto)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Admin.AssignRole;

                return ApiResult.FromHttpResponse(
                    await httpClient.PostAsJsonAsync(url, assignRoleRequestDto));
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
    public interface IAdminEndpoint
    {
        Task<ApiResult> AssignRole(AssignRoleRequestDto assignRoleRequestDto);
    }
}
