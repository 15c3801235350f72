/*
 * Obtains an access token with an OAuth 2.0 resource owner password grant. The credentials and
 * client details are posted as a form to the absolute token endpoint. The JSON reply is read into
 * TokenResponse, and only access_token is used. Failures never throw out of GetToken; they come
 * back as error results whose prefix says whether the request or the reading of its response
 * failed.
 */
using MivoNix.Api.Client.Utilities;
using MivoNix.Api.Model.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security;
using System.Text.Json;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Requests
{
    internal class TokenResponse
    {
        /// <summary>
        /// Property names match the JSON field names of the token reply, so they bind without
        /// attributes.
        /// </summary>
        public string token_type { get; set; }
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }

    public static class AuthRequest
    {
        public static async Task<ApiResult<string>> GetToken(
            HttpClient httpClient,
            string username, SecureString password,
            string clientId, string clientSecret, string scope, string tokenEndpoint)
        {
            try
            {
                // get the token
                if (string.IsNullOrEmpty(username) || password == null)
                    throw new ArgumentNullException("Username and password must be specified.");

                var tokenRequestForm = new Dictionary<string, string>()
                {
                    { "grant_type", "password" },
                    { "username", username },
                    { "password", password.SecureStringToString() },
                    { "client_id", clientId },
                    { "client_secret", clientSecret },
                    { "scope", scope },
                };

                var httpResponse = await httpClient.PostAsync(
                    new Uri(tokenEndpoint, UriKind.Absolute),
                    new FormUrlEncodedContent(tokenRequestForm));

                // Only 200 counts as success. Any other status, including other 2xx codes, is
                // converted from the response as it stands.
                if (httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    return await ApiResult<string>.FromHttpResponseAsync(httpResponse);
                }

                try
                {
                    // A body that deserializes to null makes the next line throw, and the inner
                    // catch reports that as a read error.
                    var tokenResponse = await httpResponse.Content.ReadFromJsonAsync<TokenResponse>();

                    if (string.IsNullOrEmpty(tokenResponse.access_token))
                    {
                        return ApiResult<string>.Error("Error reading token response: Null or empty access token.");
                    }

                    return ApiResult<string>.Success(tokenResponse.access_token);
                }
                catch (Exception ex)
                {
                    return ApiResult<string>.Error("Error reading token response: ", ex.Message, ex.InnerException?.Message);
                }
            }
            catch (Exception ex)
            {
                return ApiResult<string>.Error("An error occurred executing the token request: ", ex.Message, ex.InnerException?.Message);
            }
        }
    }

}
