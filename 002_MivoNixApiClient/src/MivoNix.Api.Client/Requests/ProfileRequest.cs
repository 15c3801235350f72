/*
 * Reads and writes the profile at the profile endpoint URL held by the base class. Each call
 * obtains its HttpClient from the inherited delegate and wraps the outcome in an ApiResult. Any
 * exception thrown along the way is caught and turned into an error result, so callers check the
 * result rather than catching exceptions.
 */
using MivoNix.Api.Client.Abstractions.Requests;
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    internal class ProfileRequest : BaseRequest, IProfileRequest
    {
        public ProfileRequest(Func<HttpClient> getHttpClient, EndpointUrls endpointUrls) :
            base(getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult<ProfileDto>> Get()
        {
            try
            {
                var client = getHttpClient();
                var url = endpointUrls.Profile;
                var response = await client.GetAsync(url);
                return await ApiResult<ProfileDto>.FromHttpResponseAsync(response);
            }
            catch (Exception e)
            {
                // The second entry is null when the exception has no inner exception.
                return ApiResult<ProfileDto>.Error(new string[]
                {
                    e.Message,
                    e.InnerException?.Message
                });
            }
        }

        /// <summary>
        /// Posts the DTO as a JSON body to the same URL that Get reads from, and returns a result
        /// with no payload.
        /// </summary>
        public async Task<ApiResult> Set(ProfileDto profileDto)
        {
            try
            {
                var client = getHttpClient();
                var url = endpointUrls.Profile;
                var response = await client.PostAsJsonAsync(url, profileDto);
                return ApiResult.FromHttpResponse(response);
            }
            catch (Exception e)
            {
                return ApiResult.Error(new string[]
                {
                    e.Message,
                    e.InnerException?.Message
                });
            }
        }
    }
}
