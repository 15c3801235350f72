/*
 * Performs mission create, read, update and delete calls over REST. Get, Put and Delete append the
 * id to the mission URL, which ends in a slash. GetAll and Post use that URL bare, and GetSummary
 * uses its own summary URL. Read, create and update calls decode a MissionDto or a collection
 * through the awaited generic factory, while Delete returns an untyped result. As in the other
 * wrappers, the client comes from the BaseRequest delegate and exceptions become error results.
 */
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    public class MissionRequest : BaseRequest, Abstractions.Requests.IMissionRequest
    {
        public MissionRequest(
            Func<HttpClient> getHttpClient,
            EndpointUrls endpointUrls) : base (getHttpClient, endpointUrls)
        { }

        public async Task<ApiResult<MissionDto>> Get(string id)
        {
            try
            {
                var httpClient = this.getHttpClient();
                // Plain concatenation: id 42 gives B/api/mission/42. A null id adds nothing and
                // requests the collection URL. The id summary reaches the same URL as GetSummary.
                var url = this.endpointUrls.Mission + id;

                return await ApiResult<MissionDto>.FromHttpResponseAsync(
                    await httpClient.GetAsync(url));
            }
            catch (Exception ex)
            {
                return ApiResult<MissionDto>.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult<IEnumerable<MissionDto>>> GetAll()
        {
            try
            {
                var httpClient = this.getHttpClient();
                // The trailing slash is kept, so the list is fetched from B/api/mission/ rather
                // than B/api/mission.
                var url = this.endpointUrls.Mission;

                return await ApiResult<IEnumerable<MissionDto>>.FromHttpResponseAsync(
                    await httpClient.GetAsync(url));
            }
            catch (Exception ex)
            {
                return ApiResult<IEnumerable<MissionDto>>.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult> Delete(string id)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Mission + id;

                // Only the outcome matters for a delete, so the non-generic converter is used and
                // no mission is returned.
                return ApiResult.FromHttpResponse(
                    await httpClient.DeleteAsync(url));
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult<MissionDto>> Post(MissionDto missionDTO)
        {
            try
            {
                var httpClient = this.getHttpClient();
                var url = this.endpointUrls.Mission;

                // Post sends the mission to the collection URL and decodes a MissionDto from the
                // response.
                return await ApiResult<MissionDto>.FromHttpResponseAsync(
                    await httpClient.PostAsJsonAsync(url, missionDTO));
            }
            catch (Exception ex)
            {
                return ApiResult<MissionDto>.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult<MissionDto>> Put(string id, MissionDto missionDTO)
        {
            try
            {
                var httpClient = this.getHttpClient();

                var url = this.endpointUrls.Mission + id;

                // The id argument alone chooses the URL; the DTO only forms the request body.
                return await ApiResult<MissionDto>.FromHttpResponseAsync(
                    await httpClient.PutAsJsonAsync(url, missionDTO));
            }
            catch (Exception ex)
            {
                return ApiResult<MissionDto>.Error(ex.Message, ex.InnerException?.Message);
            }
        }

        public async Task<ApiResult<IEnumerable<MissionMetaData>>> GetSummary()
        {
            try
            {
                var httpClient = this.getHttpClient();
                // The summary URL has no trailing slash, and its reply is decoded as
                // MissionMetaData items rather than full missions.
                var url = this.endpointUrls.MissionsSummary;

                return await ApiResult<IEnumerable<MissionMetaData>>.FromHttpResponseAsync(
                    await httpClient.GetAsync(url));
            }
            catch (Exception ex)
            {
                return ApiResult<IEnumerable<MissionMetaData>>.Error(ex.Message, ex.InnerException?.Message);
            }
        }

    }
}

namespace MivoNix.Api.Client.Abstractions.Requests
{
    public interface IMissionRequest
    {
        Task<ApiResult<MissionDto>> Get(string id);
        Task<ApiResult<IEnumerable<MissionDto>>> GetAll();
        Task<ApiResult> Delete(string id);
        Task<ApiResult<MissionDto>> Post(MissionDto missionDTO);
        Task<ApiResult<MissionDto>> Put(string id, MissionDto missionDTO);
        Task<ApiResult<IEnumerable<MissionMetaData>>> GetSummary();
    }
}
