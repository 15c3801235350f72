/*
 * Fetches user information asynchronously, as a UserInfoDto wrapped in an ApiResult.
 */
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Abstractions.Requests
{
    public interface IUserInfoRequest
    {
        Task<ApiResult<UserInfoDto>> Get();
    }
}
