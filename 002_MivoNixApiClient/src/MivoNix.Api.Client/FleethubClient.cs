/*
 * Ties the API together. The constructor points the injected HttpClient at the configured URL,
 * then builds one instance of each endpoint wrapper. All wrappers share the same EndpointUrls and
 * a delegate that returns the HttpClient property. Because every wrapper sends through that one
 * client, the bearer header set by Authenticate or SetToken goes out with all later requests, and
 * Logout removes it. Authenticate uses the token URL plus the client id and secret from the
 * options.
 */
using MivoNix.Api.Client.Abstractions;
using MivoNix.Api.Client.Abstractions.Requests;
using MivoNix.Api.Client.Requests;
using MivoNix.Api.Model.Common;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;

namespace MivoNix.Api.Client
{
    public class FleethubClient : IFleethubClient
    {
        private EndpointUrls endpointUrls;

        // Endpoints:
        public IAccountRequest Account { get; set; }
        public IMissionRequest Mission { get; set; }
        public ILicenseRequest License { get; set; }
        public IUserInfoRequest UserInfo { get; set; }
        public IProfileRequest Profile { get; set; }
        public IAircraftEndpoint Aircraft { get; set; }
        public IEquipmentEndpoint Equipment { get; set; }
        public IAdminEndpoint Admin { get; set; }

        public HttpClient HttpClient { get; set; }
        private readonly FleethubClientOptions fleethubClientOptions;

        public FleethubClient(FleethubClientOptions fleethubClientOptions, HttpClient httpClient)
        {
            this.fleethubClientOptions = fleethubClientOptions;

            // The passed client is modified, not copied. A relative or malformed Url makes the Uri
            // constructor throw here, before any wrapper exists.
            httpClient.BaseAddress = new Uri(fleethubClientOptions.Url);

            this.HttpClient = httpClient;

            // Runs after HttpClient is assigned. The wrappers call GetHttpClient on every request,
            // so they use whatever instance the property holds at that moment.
            this.SetupRequests(fleethubClientOptions.Url);
        }

        private void SetupRequests(string baseUrl)
        {
            this.endpointUrls = new EndpointUrls(baseUrl);

            this.Account = new AccountRequest(GetHttpClient, endpointUrls);
            this.Mission = new MissionRequest(GetHttpClient, endpointUrls);
            this.License = new LicenseRequest(GetHttpClient, endpointUrls);
            this.UserInfo = new UserInfoRequest(GetHttpClient, endpointUrls);
            this.Profile = new ProfileRequest(GetHttpClient, endpointUrls);
            this.Aircraft = new AircraftEndpoint(GetHttpClient, endpointUrls);
            this.Equipment = new EquipmentEndpoint(GetHttpClient, endpointUrls);
            this.Admin = new AdminEndpoint(GetHttpClient, endpointUrls);
        }

        public async Task<ApiResult<string>> Authenticate(string username, SecureString password)
        {
            return await this._Authenticate(username, password,
                this.fleethubClientOptions.ClientId,
                this.fleethubClientOptions.ClientSecret,
                null,
                this.endpointUrls.Token);
        }

        private async Task<ApiResult<string>> _Authenticate(
            string username, SecureString password,
            string clientId, string clientSecret, string scope, string tokenEndpoint)
        {
            var result = await AuthRequest.GetToken(
                this.GetHttpClient(), username, password, clientId, clientSecret, scope, tokenEndpoint);
            // A failed token request is returned unchanged, and the current Authorization header
            // is left as it was.
            if (result.Status != ApiResultStatus.Ok)
            {
                return result;
            }

            this.SetToken(result.Value);

            return ApiResult<string>.Success(result.Value);
        }

        /// <summary>
        /// Replaces any previous Authorization header on the shared client.
        /// </summary>
        public void SetToken(string token)
        {
            this.HttpClient.DefaultRequestHeaders.Authorization
                = new AuthenticationHeaderValue("Bearer", token);
        }

        public void Logout()
        {
            this.HttpClient.DefaultRequestHeaders.Authorization = null;
        }

        public HttpClient GetHttpClient()
        {
            return this.HttpClient;
        }

        public async Task<ApiResult<string>> CheckAccessAsUser()
        {
            // The relative path resolves against BaseAddress. If Url has a path without a trailing
            // slash, its last segment is replaced, so base B/v1 yields B/api/sample_protected/.
            // Unlike the wrappers, this method does not catch exceptions.
            var httpResult = await this.HttpClient.GetAsync("api/sample_protected/");
            if (!httpResult.IsSuccessStatusCode)
            {
                return ApiResult<string>.Error();
            }

            return ApiResult<string>.Success(await httpResult.Content.ReadAsStringAsync());
        }
    }

    public class FleethubClientOptions
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Url { get; set; }
    }
}
