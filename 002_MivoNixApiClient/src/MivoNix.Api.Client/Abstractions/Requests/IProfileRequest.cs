/*
 * Reads a profile as a ProfileDto and writes one back; writing returns an ApiResult without a
 * value.
 */
using MivoNix.Api.Model;
using MivoNix.Api.Model.Common;
using System.Threading.Tasks;

namespace MivoNix.Api.Client.Abstractions.Requests
{
    public interface IProfileRequest
    {
        Task<ApiResult<ProfileDto>> Get();
        Task<ApiResult> Set(ProfileDto profileDto);
    }
}
