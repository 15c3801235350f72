/*
 * Fetches user info with a GET to the user-info endpoint URL held by the base class. It uses the
 * HttpClient from the inherited delegate and wraps the response body in an ApiResult. Any
 * exception is returned as an error result instead of being thrown.
 */
using MivoNix.Api.Client.Abstractions.Requests;
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    public class UserInfoRequest : BaseRequest, IUserInfoRequest
    {
        public UserInfoRequest(Func<HttpClient> getHttpClient, EndpointUrls endpointUrls) :
            base(getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult<UserInfoDto>> Get()
        {
            try
            {
                var client = getHttpClient();
                var url = endpointUrls.UserInfo;
                var response = await client.GetAsync(url);
                return await ApiResult<UserInfoDto>.FromHttpResponseAsync(response);
            }
            catch (Exception e)
            {
                // Holds the exception message plus the inner message, which is null if there is no
                // inner exception.
                return ApiResult<UserInfoDto>.Error(new string[]
                {
                    e.Message,
                    e.InnerException?.Message
                });
            }
        }
    }
}
