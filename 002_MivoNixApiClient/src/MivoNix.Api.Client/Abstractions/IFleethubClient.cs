/*
 * Contract of an API client that exposes its request endpoints by area as settable properties and
 * one shared HttpClient. It can authenticate with a username and SecureString password, take a
 * token directly, log out, or check access as a user. Each asynchronous call returns an ApiResult.
 */
using MivoNix.Api.Client.Abstractions.Requests;
using MivoNix.Api.Model.Common;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Abstractions
{
    public interface IFleethubClient
    {
        IAccountRequest Account { get; set; }
        IMissionRequest Mission { get; set; }
        ILicenseRequest License { get; set; }
        IUserInfoRequest UserInfo { get; set; }
        IProfileRequest Profile { get; set; }
        IAircraftEndpoint Aircraft { get; set; }
        IEquipmentEndpoint Equipment { get; set; }
        IAdminEndpoint Admin { get; set; }
        HttpClient HttpClient { get; set; }

        Task<ApiResult<string>> Authenticate(string username, SecureString password);
        void SetToken(string token);
        void Logout();
        HttpClient GetHttpClient();
        Task<ApiResult<string>> CheckAccessAsUser();
    }
}
